/*
 * Answers a GetRootCommand with a DataModel for the loaded project's root item. It follows the
 * same steps as the model lookup: check projectId against the loaded project's Key, find the data
 * item, copy its fields, then fill Type and Icon from a schema customization or a custom diagram.
 * A project mismatch and a missing root item both return code 1001. Exceptions are logged and
 * returned as 500.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MediatR;
using GARVELIO.MelveRel.API.Commands;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.API.Handlers;

public class GetRootHandler : IRequestHandler<GetRootCommand , ApiResponse<DataModel>>
{
    public async Task<ApiResponse<DataModel>> Handle(GetRootCommand request, CancellationToken cancellationToken)
    {
        try
        {
            if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
            {
                return await Task.FromResult(ApiResponse<DataModel>.Error("", 1001));
            }

            // The root is the data item whose Id equals the project id, so the request needs no
            // separate item id.
            if (!SingleApp.Instance().CurrentWork.TryGetDataItem(request.projectId, out var dataItem))
            {
                return await Task.FromResult(ApiResponse<DataModel>.Error("", 1001));
            }
            DataModel des = new DataModel()
            {
                Id = dataItem.Id, Name = dataItem.Value, OwnerId = dataItem.OwnerId, ProjectId = request.projectId,
                SourceId = dataItem.SourceId,
                TargetId = dataItem.TargetId, IsRelation = string.IsNullOrEmpty(dataItem.SourceId) ? false : true
            };
            // The customization branch wins over the diagram branch. An empty CustomizationTarget
            // throws at index 0 and is reported as 500.
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(dataItem.SchemaId , out var ci))
            {
                if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(ci.CustomizationTarget[0], out var sd))
                {
                    if (sd != null)
                    {
                        var source =(sd) ;
                        if (!string.IsNullOrEmpty(source.Icon))
                        {
                            des.Icon = source.Icon;
                        }
                        des.Type = source.NameAs;
                        des.IsDiagram = false;
                    }
                }
            }
            else if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(dataItem.SchemaId, out var md))
            {
                des.IsDiagram = true;
                des.Type = md.Caption;
                des.Icon = md.Icon;
            }

            // A root with neither a customization nor a diagram is still returned as success, with
            // only its copied fields.
            return await Task.FromResult(ApiResponse<DataModel>.Success(des , "success"));
        }
        catch (Exception ex)
        {
            APISysLog.Output(APILogType.Error, $"获取root信息错误: {ex.Message}");
            return await Task.FromResult(ApiResponse<DataModel>.Error($"服务异常:{ex.Message}", 500));
        }
    }
}
