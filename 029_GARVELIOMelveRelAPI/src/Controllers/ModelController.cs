/*
 * Exposes a key-protected HTTP facade over model operations such as opening and closing diagrams,
 * creating, deleting and renaming models, querying properties, children, relations and shapes, and
 * importing requirements. Every action follows the same path: take the bound body or query values,
 * usually rebuild a MediatR command from them, send it through the injected mediator, and
 * translate the result. A result whose Code is 1000 becomes HTTP 200. Any other code becomes HTTP
 * 400 with the same result as the body. An exception is logged through Serilog and answered with
 * HTTP 500. Actions share no state beyond the mediator, so they can be called in any order.
 */
using MelveRel.AppFrame.Interface;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using GARVELIO.MelveRel.API.Commands;
using GARVELIO.MelveRel.API.Dto;
using GARVELIO.MelveRel.API.Auth;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.API.Controllers
{
    /// <summary>
    /// With ApiController, simple parameters without an attribute, such as the second query string
    /// on several GET actions, are still bound from the query string.
    /// </summary>
    [ApiController]
    [Route("openApi/model")]
    [ApiKey]
    public class ModelController : ControllerBase
    {
        /// <summary>
        /// This is the only dependency. Every action routes its work through it, so handler
        /// registration decides what each endpoint actually does.
        /// </summary>
        private readonly IMediator _mediator;
        public ModelController(IMediator mediator)
        {
            _mediator = mediator;
        }


        /// <summary>
        /// The command type doubles as the request body. Only projectId and diagramId are copied
        /// into the command that is sent.
        /// </summary>
        [HttpPost("openDiagram")]
        public async Task<ActionResult<ApiResponse<string>>> OpenDiagram([FromBody] OpenDiagramCommand request)
        {
    try
    {
        // The command is rebuilt from the bound request, so properties the constructor does not
        // take are not carried over to the handler.
        var diagramCommand = new OpenDiagramCommand(request.projectId, request.diagramId);
        var result = await _mediator.Send(diagramCommand);
        // Code 1000 is the only value treated as success. For example, a result with Code 1001 is
        // still returned in full, but as a 400.
        if (result.Code == 1000)
        {
            return Ok(result);
        }
        return BadRequest(result);
    }
    catch (Exception ex)
    {
        Log.Error(ex, "打开模型图失败");
        // The 500 body is an anonymous object with Code 500 and a fixed message. It is not the
        // handler's result, so clients see a different shape than on 200 or 400.
        return StatusCode(500, new { Code = 500, Message = "服务器内部错误" });
    }
        }

        /// <summary>
        /// This mirrors OpenDiagram: projectId and diagramId are copied into a fresh command, and
        /// the outcome is mapped with the same 1000, 400 and 500 rules.
        /// </summary>
        [HttpPost("closeDiagram")]
        public async Task<ActionResult<ApiResponse<string>>> CloseDiagram([FromBody] CloseDiagramCommand request)
        {
    try
    {
        var diagramCommand = new CloseDiagramCommand(request.projectId, request.diagramId);
        var result = await _mediator.Send(diagramCommand);
        if (result.Code == 1000)
        {
            return Ok(result);
        }
        return BadRequest(result);
    }
    catch (Exception ex)
    {
        Log.Error(ex, "关闭模型图失败");
        return StatusCode(500, new { Code = 500, Message = "服务器内部错误" });
    }
        }

        /// <summary>
        /// Unlike most actions here, the bound body is sent to the mediator as is, so every
        /// property the client supplied reaches the handler.
        /// </summary>
        [HttpPost("export/image")]
        public async Task<ActionResult<ApiResponse<bool>>> ExportImage([FromBody] ExportImageCommand request)
        {
            try
            {
                var result = await _mediator.Send(request);
                if (result.Code == 1000)
                {
                    return Ok(result);
                }
                return BadRequest(result);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "导出模型图失败");
                return StatusCode(500, new { Code = 500, Message = "服务器内部错误" });
            }
        }

        /// <summary>
        /// The bound LocateCommand is forwarded unchanged, with the same status mapping as the
        /// other actions.
        /// </summary>
        [HttpPost("locate")]
        public async Task<ActionResult<ApiResponse<bool>>> Locate([FromBody] LocateCommand request)
        {
            try
            {
                var result = await _mediator.Send(request);
                if (result.Code == 1000)
                {
                    return Ok(result);
                }
                return BadRequest(result);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "模型定位失败");
                return StatusCode(500, new { Code = 500, Message = "服务器内部错误" });
            }
        }


        /// <summary>
        /// Only projectId, parentId, metaClass and applyStereotypes are passed on. On success, the
        /// created DataModel comes back inside the result.
        /// </summary>
        [HttpPost("create")]
        public async Task<ActionResult<ApiResponse<DataModel>>> CreateModel([FromBody] CreateModelCommand request)
        {
    try
    {
        var diagramCommand = new CreateModelCommand(request.projectId, request.parentId, request.metaClass, request.applyStereotypes);
        var result = await _mediator.Send(diagramCommand);
        if (result.Code == 1000)
        {
            return Ok(result);
        }
        return BadRequest(result);
    }
    catch (Exception ex)
    {
       Log.Error(ex, "模型创建失败");
        return StatusCode(500, new { Code = 500, Message = "服务器内部错误" });
    }
        }

        /// <summary>
        /// modelIds is handed to the command exactly as bound, with no check here for null or
        /// empty; any such case is left to the handler.
        /// </summary>
        [HttpPost("delete")]
        public async Task<ActionResult<ApiResponse<bool>>> DeleteModel([FromBody] DeleteModelCommand request)
        {
    try
    {
        var diagramCommand = new DeleteModelCommand(request.projectId, request.modelIds);
        var result = await _mediator.Send(diagramCommand);
        if (result.Code == 1000)
        {
            return Ok(result);
        }
        return BadRequest(result);
    }
    catch (Exception ex)
    {
       Log.Error(ex, "模型删除失败");
        return StatusCode(500, new { Code = 500, Message = "服务器内部错误" });
    }
        }

        /// <summary>
        /// projectId, modelId and newName are forwarded; the name is not validated at this layer.
        /// </summary>
        [HttpPost("rename")]
        public async Task<ActionResult<ApiResponse<bool>>> UpdateModelName([FromBody] UpdateModelNameCommand request)
        {
    try
    {
        var diagramCommand = new UpdateModelNameCommand(request.projectId, request.modelId, request.newName);
        var result = await _mediator.Send(diagramCommand);
        if (result.Code == 1000)
        {
            return Ok(result);
        }
        return BadRequest(result);
    }
    catch (Exception ex)
    {
       Log.Error(ex, "模型名称更新失败");
        return StatusCode(500, new { Code = 500, Message = "服务器内部错误" });
    }
        }

        /// <summary>
        /// Both identifiers come from the query string, and the result carries a string-to-string
        /// dictionary of properties.
        /// </summary>
        [HttpGet("propertyList")]
        public async Task<ActionResult<ApiResponse<Dictionary<string,string>>>> GetPropertyList([FromQuery] string projectId,[FromQuery] string modelId)
        {
    try
    {
        // Calling ToString on projectId throws if the query value is absent and projectId is null.
        // The catch block then turns that into a 500 instead of a 400.
        var diagramCommand = new GetModelPropertyListCommand(projectId.ToString(),modelId);
        var result = await _mediator.Send(diagramCommand);
        if (result.Code == 1000)
        {
            return Ok(result);
        }
        return BadRequest(result);
    }
    catch (Exception ex)
    {
       Log.Error(ex, "获取模型属性失败");
        return StatusCode(500, new { Code = 500, Message = "服务器内部错误" });
    }
        }

        /// <summary>
        /// modelId has no attribute but is a simple type, so it is read from the query string just
        /// like projectId.
        /// </summary>
        [HttpGet("children")]
        public async Task<ActionResult<ApiResponse<ModelView>>> GetChildren([FromQuery] string projectId,string modelId)
        {
    try
    {
        var diagramCommand = new GetChildrenListCommand(projectId, modelId);
        var result = await _mediator.Send(diagramCommand);
        if (result.Code == 1000)
        {
            return Ok(result);
        }
        return BadRequest(result);
    }
    catch (Exception ex)
    {
        Log.Error(ex, "获取模型子节点失败");
        return StatusCode(500, new { Code = 500, Message = "服务器内部错误" });
    }
        }

        /// <summary>
        /// This uses the GetModelInfo request type and returns the model's DataModel. Failures are
        /// logged with the same message text as the children lookup.
        /// </summary>
        [HttpGet("info")]
        public async Task<ActionResult<ApiResponse<DataModel>>> GetModel([FromQuery] string projectId, string modelId)
        {
    try
    {
        var diagramCommand = new GetModelInfo(projectId, modelId);
        var result = await _mediator.Send(diagramCommand);
        if (result.Code == 1000)
        {
            return Ok(result);
        }
        return BadRequest(result);
    }
    catch (Exception ex)
    {
        Log.Error(ex, "获取模型子节点失败");
        return StatusCode(500, new { Code = 500, Message = "服务器内部错误" });
    }
        }

        /// <summary>
        /// Six values go into the relation command: project, source, target, metaClass, stereotype
        /// and value. The created relation is returned as a DataModel.
        /// </summary>
        [HttpPost("createRelation")]
        public async Task<ActionResult<ApiResponse<DataModel>>> CreateRelationModel([FromBody] CreateRelationCommand request)
        {
    try
    {
        var diagramCommand = new CreateRelationCommand(request.projectId, request.sourceId,request.targetId,request.metaClass,request.stereotype,request.value);
        var result = await _mediator.Send(diagramCommand);
        if (result.Code == 1000)
        {
            return Ok(result);
        }
        return BadRequest(result);
    }
    catch (Exception ex)
    {
       Log.Error(ex, "关系创建失败");
        return StatusCode(500, new { Code = 500, Message = "服务器内部错误" });
    }
        }

        /// <summary>
        /// The connector id from the query string selects whose bound item flows are listed; the
        /// list arrives inside the result.
        /// </summary>
        [HttpGet("getItemFlow")]
        public async Task<ActionResult<ApiResponse<List<DataModel>>>> GetConnectorBindingItemFlows([FromQuery] string projectId, string connectorId)
        {
    try
    {
        var diagramCommand = new GetConnectorBindingItemFlowsCommand(projectId, connectorId);
        var result = await _mediator.Send(diagramCommand);
        if (result.Code == 1000)
        {
            return Ok(result);
        }
        return BadRequest(result);
    }
    catch (Exception ex)
    {
       Log.Error(ex, "获取对象流失败");
        return StatusCode(500, new { Code = 500, Message = "服务器内部错误" });
    }
        }

        /// <summary>
        /// Given a project and model id from the query string, the handler returns a
        /// DataRelationView.
        /// </summary>
        [HttpGet("getGenerations")]
        public async Task<ActionResult<ApiResponse<DataRelationView>>> GetGenerations([FromQuery] string projectId, string modelId)
        {
    try
    {
        var diagramCommand = new GetGenerationsCommand(projectId, modelId);
        var result = await _mediator.Send(diagramCommand);
        if (result.Code == 1000)
        {
            return Ok(result);
        }
        return BadRequest(result);
    }
    catch (Exception ex)
    {
        Log.Error(ex, "获取泛化关系失败");
        return StatusCode(500, new { Code = 500, Message = "服务器内部错误" });
    }
        }

        /// <summary>
        /// This lookup uses POST with a body so that direction and relationType can be sent
        /// alongside the ids.
        /// </summary>
        [HttpPost("getRelationships")]
        public async Task<ActionResult<ApiResponse<DataRelationView>>> GetRelationshipModel([FromBody] GetRelationshipModelCommand request)
        {
    try
    {
        var diagramCommand = new GetRelationshipModelCommand(request.projectId, request.modelId,request.direction, request.relationType);
        var result = await _mediator.Send(diagramCommand);
        if (result.Code == 1000)
        {
            return Ok(result);
        }
        return BadRequest(result);
    }
    catch (Exception ex)
    {
        Log.Error(ex, "获取关系数据失败");
        return StatusCode(500, new { Code = 500, Message = "服务器内部错误" });
    }
        }

        /// <summary>
        /// The name is passed to the handler unchanged, and any matching rules live there.
        /// </summary>
        [HttpGet("searchByName")]
        public async Task<ActionResult<ApiResponse<List<DataModel>>>> SearchByName([FromQuery] string projectId, string name)
        {
    try
    {
        var diagramCommand = new SearchByNameCommand(projectId, name);
        var result = await _mediator.Send(diagramCommand);
        if (result.Code == 1000)
        {
            return Ok(result);
        }
        return BadRequest(result);
    }
    catch (Exception ex)
    {
       Log.Error(ex, "根据名称获取模型数据失败");
        return StatusCode(500, new { Code = 500, Message = "服务器内部错误" });
    }
        }

        /// <summary>
        /// The result wraps a list of ElementItem values for the given model.
        /// </summary>
        [HttpGet("getShapes")]
        public async Task<ActionResult<ApiResponse<List<ElementItem>>>> GetShapesByModel([FromQuery] string projectId, string modelId)
        {
    try
    {
        var diagramCommand = new GetShapesByModelCommand(projectId, modelId);
        var result = await _mediator.Send(diagramCommand);
        if (result.Code == 1000)
        {
            return Ok(result);
        }
        return BadRequest(result);
    }
    catch (Exception ex)
    {
        Log.Error(ex, "获取模型图元数据失败");
        return StatusCode(500, new { Code = 500, Message = "服务器内部错误" });
    }
        }
        /// <summary>
        /// Only filePath, projectId and modelId are forwarded. The path is handed over as a plain
        /// string for the handler to resolve.
        /// </summary>
        [HttpPost("importRequirement")]
        public async Task<ActionResult<ApiResponse<bool>>> ImportRequirement([FromBody] ImportRequirementCommand request)
        {
            try
            {
                // 调用核心模块的需求导入逻辑

               var importCommand = new ImportRequirementCommand(request.filePath,request.projectId,request.modelId);
                 var result = await _mediator.Send(importCommand);
        if (result.Code == 1000)
        {
            return Ok(result);
        }
        return BadRequest(result);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "导入需求失败");
                return StatusCode(500, new { Code = 500, Message = "服务器内部错误" });
            }
        }
        /// <summary>
        /// The declared return type is bool, but Ok and BadRequest both wrap the whole mediator
        /// result.
        /// </summary>
        [HttpPost("updateRequirementId")]
        public async Task<ActionResult<bool>> UpdateRequirementId([FromBody] UpdateRequirementIdCommand request)
        {
            try
            {
                var updateCommand = new UpdateRequirementIdCommand(request.projectId, request.modelId, request.newId);
                
                var result = await _mediator.Send(updateCommand);
                if (result.Code == 1000)
                {
                    return Ok(result);
                }
                return BadRequest(result);
            }
            catch (Exception ex)
            {
                Log.Error(ex,"修改需求ID失败");
                return StatusCode(500, new { Code = 500, Message = "服务器内部错误" });
            }
        }

        /// <summary>
        /// This is the only action that needs just a project id. The handler returns the root model
        /// as a DataModel.
        /// </summary>
        [HttpGet("root")]
        public async Task<ActionResult<ApiResponse<DataModel>>> GetRoot([FromQuery] string projectId)
        {
            try
            {
                var command = new GetRootCommand(projectId);
                var result = await _mediator.Send(command);
                if (result.Code == 1000)
                {
                    return Ok(result);
                }

                return BadRequest(result);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "获取根节点失败");
                return StatusCode(500, new { Code = 500, Message = "服务器内部错误" });
            }
        }
    }
}
