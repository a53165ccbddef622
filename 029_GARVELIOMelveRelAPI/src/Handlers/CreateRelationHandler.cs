/*
 * Handles a MediatR command that creates a relation between two existing data items and returns it
 * as a DataModel flagged as a relation. After the project id and both ends are checked, the
 * relational creation service for the request's meta class builds the item on the Avalonia UI
 * thread. The request's value is then written to the new item and its product-tree node name is
 * refreshed. Type, icon and diagram flag are filled from the customization target schema or a
 * custom diagram, as for plain models. Requested stereotypes are attached and the project is
 * marked changed. Exceptions are logged and returned as an error response with code 500.
 */
using System.Diagnostics.Metrics;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core;
using Avalonia.Threading;
using MediatR;
using Serilog;
using GARVELIO.MelveRel.API.Commands;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.ORM;

namespace GARVELIO.MelveRel.API.Handlers
{
    /// <summary>
    /// 创建关系请求
    /// </summary>
    public class CreateRelationHandler : IRequestHandler<CreateRelationCommand, ApiResponse<DataModel>>
    {

        /// <summary>
        /// Validation order is project, then source, then target. A missing source and a missing
        /// target both return code 2000, so the response does not say which end was absent.
        /// </summary>
        public async Task<ApiResponse<DataModel>> Handle(CreateRelationCommand request, CancellationToken cancellationToken)
        {
            try
            {
                if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
                {
                    return await Task.FromResult(ApiResponse<DataModel>.Error("", 1001));
                }
                //检查源头是否存在
                if (!SingleApp.Instance().CurrentWork.TryGetDataItem(request.sourceId, out DataItem sourceItem))
                {
                    return await Task.FromResult(ApiResponse<DataModel>.Error("", 2000));
                }
                //检查目标是否存在
                if (!SingleApp.Instance().CurrentWork.TryGetDataItem(request.targetId, out DataItem targetItem))
                {
                    return await Task.FromResult(ApiResponse<DataModel>.Error("", 2000));
                }
                // Invoke runs the creation synchronously on the UI thread and hands back the
                // created item or null.
                var dataItem = Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
                {
                    return DataCreationService.GetService<IRelationalDataCreation>(request.metaClass.ToSchemaId()).CreateNew(request.sourceId, request.sourceId, request.targetId);
                });
                if (dataItem != null)
                {
                    // The value is set after creation and outside the UI thread. The tree node
                    // name is refreshed for just this one item.
                    dataItem.Value = request.value;
                    var proxyService = GARVELIO.MelveRel.DataService.ProductTreeServiceProxyer.Instance();
                    proxyService.RefreshTreeNodeName(new DataItem[] { dataItem });
                    // Name is read through a cast to DataProperty, so an item of another type
                    // throws here and ends in the 500 response. OwnerId is the request's source,
                    // while SourceId and TargetId are read from the created item.
                    var model = new DataModel()
                    {
                        Id = dataItem.Id,
                        Name = ((DataProperty)dataItem).Value,
                        OwnerId = request.sourceId,
                        ProjectId = request.projectId,
                        SourceId = dataItem.SourceId,
                        TargetId = dataItem.TargetId,
                        IsRelation = true,
                    };
                    // A customization entry wins, and a custom diagram is only looked up when no
                    // customization exists for the schema.
                    if (SingleApp.Instance().CurrentWork!.TryGetCustomizationItem(dataItem.SchemaId, out var custom))
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(custom.CustomizationTarget[0], out var target)
                            && target != null)
                        {
                            var schemaData = target as SchemaDataItem;
                            if (!string.IsNullOrEmpty(schemaData.Icon))
                            {
                                model.Icon = schemaData.Icon;
                            }
                            model.Type = schemaData.NameAs;
                            model.IsDiagram = false;
                        }
                    }
                    else
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(dataItem.SchemaId, out MetaDiagram diagram))
                        {
                            model.IsDiagram = true;
                            model.Type = diagram.Caption;
                            model.Icon = diagram.Icon;
                        }
                    }
                    // Every id in request.stereotype is attached in turn, and attach results are
                    // not checked.
                    foreach (var stereo in request.stereotype)
                    {
                        SingleApp.Instance().CurrentWork.TryAttachExtraStereotypes(dataItem, stereo.ToStereotypeId());
                    }
                    // The project is marked changed only on this success path, never after a
                    // validation or creation failure.
                    CommFunc.MarkProjectChanged();
                    return await Task.FromResult(ApiResponse<DataModel>.Success(model, "success"));
                }
                else
                {
                    return await Task.FromResult(ApiResponse<DataModel>.Error("", 2011));
                }
              
            }
            catch (Exception e)
            {
                APISysLog.Output(APILogType.Error,"创建关系模型错误: " + e.Message);
                return await Task.FromResult(ApiResponse<DataModel>.Error("服务异常:" + e.Message, 500));
            }
        }
    }
}
