/*
 * Exposes POST endpoints under openApi/action: a readiness probe and two export actions. Each
 * export endpoint rebuilds its command from the bound body fields and sends it through the
 * mediator, so the handler that receives the command decides the result. A response code of 1000
 * becomes HTTP 200, and any other code becomes 400 with the same body. An exception is logged and
 * replaced by a fixed 500 JSON object. Only the two export endpoints carry [ApiKey]; isReady has
 * no such attribute.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using GARVELIO.MelveRel.API.Auth;
using GARVELIO.MelveRel.API.Commands;


namespace GARVELIO.MelveRel.API.Controllers
{
    [ApiController]
    [Route("openApi/action")]
    public class ActionController : ControllerBase
    {
        /// <summary>
        /// The mediator is injected once per controller instance and is the only route from these
        /// endpoints to the export handlers.
        /// </summary>
        private readonly IMediator _mediator;

        public ActionController(IMediator mediator)
        {
            _mediator = mediator;
        }
        /// <summary>
        /// 是否就绪
        /// </summary>
        [HttpPost("isReady")]
        public async Task<ActionResult<ApiResponse<bool>>> IsReady()
        {
            try
            {
                // This always yields true with "success". Task.FromResult completes at once, so
                // the catch below runs only if building the response throws.
                var response = await Task.FromResult(ApiResponse<bool>.Success(true, "success"));
                return Ok(response);
            }
            catch (Exception e)
            {
                Log.Error(e, "失败");
                return StatusCode(500, new
                {
                    code = 500,
                    message = "服务器内部错误",
                });
            }

        }
        /// <summary>
        /// 导出xmi
        /// </summary>
        /// <param name="request">导出参数</param>
        /// <returns>API响应</returns>
        [HttpPost("exportXmi")]
        [ApiKey]
        public async Task<ActionResult<ApiResponse<bool>>> ExportXmi([FromBody] ExportXmiCommand request)
        {
            try
            {
                // The four bound fields are copied into a new command instead of sending the bound
                // instance itself.
                var command = new ExportXmiCommand(
                    request.filePath,
                    request.projectId,
                    request.instanceIds,
                    request.isExportRelation
                );
                ApiResponse<bool> response = await _mediator.Send(command);
                // 根据响应状态码确定返回状态
                if (response.Code == 1000)
                {
                    return Ok(response);
                }
                else
                {
                    // A code other than 1000 keeps the handler's body unchanged and only changes
                    // the HTTP status to 400.
                    return BadRequest(response);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "导出xmi失败");
                // The exception detail goes only to the log; the client always sees code 500 and a
                // fixed message.
                return StatusCode(500, new
                {
                    code = 500,
                    message = "服务器内部错误",
                });
            }
        }
        /// <summary>
        /// 导出excel
        /// </summary>
        /// <param name="request">导出参数</param>
        /// <returns>API响应</returns>
        [HttpPost("exportExcel")]
        [ApiKey]
        public async Task<ActionResult<ApiResponse<bool>>> ExportExcel([FromBody] ExportExcelCommand request)
        {
            try
            {
                // This follows the same flow as ExportXmi, with three fields: project id, model id
                // and file path.
                var command = new ExportExcelCommand(
                    request.projectId,
                    request.modelId,
                    request.filePath
                );
                ApiResponse<bool> response = await _mediator.Send(command);
                // 根据响应状态码确定返回状态
                if (response.Code == 1000)
                {
                    return Ok(response);
                }
                else
                {
                    return BadRequest(response);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "导出xmi失败");
                return StatusCode(500, new
                {
                    code = 500,
                    message = "服务器内部错误",
                });
            }
        }
    }
}
