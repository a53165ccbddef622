/*
 * Exposes project operations under openApi/project and diagram shape operations under
 * openApi/shape. Each action either builds a command from query data or takes one bound from the
 * JSON body, then hands it to a private Send helper. Send passes the command through MediatR and
 * maps a Code of 1000 to 200 OK and any other code to 400, returning the same ApiResponse body in
 * both cases. An exception is logged with the action's own error text and turned into a generic
 * 500 reply.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using GARVELIO.MelveRel.API.Auth;
using GARVELIO.MelveRel.API.Commands;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.API.Controllers
{
    /// <summary>
    /// 工程接口：与 ModelController 相同，命令经 MediatR 交给处理器，Code 1000 返回 200，否则 400。
    /// </summary>
    [ApiController]
    [Route("openApi/project")]
    [ApiKey]
    public class ProjectController : ControllerBase
    {
        /// <summary>
        /// The only state the controller holds; the mediator arrives through constructor injection.
        /// </summary>
        private readonly IMediator _mediator;

        public ProjectController(IMediator mediator)
        {
            _mediator = mediator;
        }

        /// <summary>
        /// GET actions create commands with no arguments, so these requests need no body.
        /// </summary>
        [HttpGet("active")]
        public Task<IActionResult> Active() => Send(new ActiveCommand(), "获取当前工程失败");

        [HttpGet("list")]
        public Task<IActionResult> List() => Send(new ListCommand(), "获取工程列表失败");

        [HttpGet("view")]
        public Task<IActionResult> GetProjectView([FromQuery] string projectId) => Send(new GetProjectViewCommand(projectId), "获取工程模型失败");

        /// <summary>
        /// POST actions pass the bound record through unchanged, so the body's field names must
        /// match the record's parameters.
        /// </summary>
        [HttpPost("open")]
        public Task<IActionResult> Open([FromBody] OpenProjectCommand request) => Send(request, "打开工程失败");

        [HttpPost("create")]
        public Task<IActionResult> Create([FromBody] CreateProjectCommand request) => Send(request, "新建工程失败");

        [HttpPost("save")]
        public Task<IActionResult> Save([FromBody] SaveProjectCommand request) => Send(request, "保存工程失败");

        [HttpPost("close")]
        public Task<IActionResult> Close([FromBody] CloseProjectCommand request) => Send(request, "关闭工程失败");

        [HttpPost("merge")]
        public Task<IActionResult> Merge([FromBody] MergeCommand request) => Send(request, "合并工程失败");

        /// <summary>
        /// T is inferred from the command's response type, so this one generic helper serves bool,
        /// string, list and view payloads alike.
        /// </summary>
        private async Task<IActionResult> Send<T>(IRequest<ApiResponse<T>> command, string error)
        {
            try
            {
                var result = await _mediator.Send(command);
                // The handler's code decides the status: Error("...", 2000) becomes a 400 whose
                // body still carries Code 2000 and its message.
                return result.Code == 1000 ? Ok(result) : BadRequest(result);
            }
            catch (Exception ex)
            {
                // The detailed error text and the exception go only to the log; the client always
                // gets the same generic message.
                Log.Error(ex, error);
                // The anonymous body mirrors ApiResponse's Code and Message but has no Data field.
                return StatusCode(500, new { Code = 500, Message = "服务器内部错误" });
            }
        }
    }

    /// <summary>
    /// 图元接口：显示/隐藏端口、显示关系、自动布局、拖放、删除
    /// </summary>
    [ApiController]
    [Route("openApi/shape")]
    [ApiKey]
    public class ShapeController : ControllerBase
    {
        private readonly IMediator _mediator;

        public ShapeController(IMediator mediator)
        {
            _mediator = mediator;
        }

        /// <summary>
        /// Each shape action, like those that follow, only compiles with Send if its command
        /// answers ApiResponse&lt;bool&gt;.
        /// </summary>
        [HttpPost("showAllPorts")]
        public Task<IActionResult> ShowAllPorts([FromBody] ShowAllPortsCommand request) => Send(request, "显示端口失败");

        [HttpPost("hideAllPorts")]
        public Task<IActionResult> HideAllPorts([FromBody] HideAllPortsCommand request) => Send(request, "隐藏端口失败");

        [HttpPost("showRelationEdge")]
        public Task<IActionResult> ShowRelationEdge([FromBody] ShowRelationEdgeCommand request) => Send(request, "显示关系失败");

        [HttpPost("autoLayout")]
        public Task<IActionResult> AutoLayout([FromBody] AutoLayoutCommand request) => Send(request, "自动排布失败");

        [HttpPost("treeDrop")]
        public Task<IActionResult> TreeDrop([FromBody] TreeDropCommand request) => Send(request, "拖拽至画布失败");

        [HttpPost("remove")]
        public Task<IActionResult> Remove([FromBody] RemoveCommand request) => Send(request, "删除图元失败");

        /// <summary>
        /// Non-generic, unlike ProjectController's helper: it accepts only commands whose payload
        /// is bool.
        /// </summary>
        private async Task<IActionResult> Send(IRequest<ApiResponse<bool>> command, string error)
        {
            try
            {
                var result = await _mediator.Send(command);
                return result.Code == 1000 ? Ok(result) : BadRequest(result);
            }
            catch (Exception ex)
            {
                Log.Error(ex, error);
                return StatusCode(500, new { Code = 500, Message = "服务器内部错误" });
            }
        }
    }
}
