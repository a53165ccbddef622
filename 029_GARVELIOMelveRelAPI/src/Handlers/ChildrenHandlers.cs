/*
 * Builds the list of one model's direct children for the API, turning each child item of the
 * current workspace into a DataModel. It first checks that the request targets the loaded project,
 * then looks the children up by owner id. Each child's type, icon and diagram flag come from its
 * customization's schema or from a custom diagram definition. Any exception is logged and returned
 * as a 500 response, so it does not reach the MediatR caller.
 */
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;
using GARVELIO.MelveRel.API;
using GARVELIO.MelveRel.API.Commands;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.DataService;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using Microsoft.Extensions.Logging;
using GARVELIO.MelveRel.ORM;
using GARVELIO.MelveRel.Extend;
using System.Collections.Generic;
using MelveRel.DiagramMap.Core;

namespace GARVELIO.MelveRel.API.Handlers
{
    public class ChildrenHandlers : IRequestHandler<GetChildrenListCommand, ApiResponse<ModelView>>
    {
        /// <summary>
        /// Handle 方法是 MediatR 的请求处理方法，当有 GetChildrenListCommand 类型的请求被发送时，
        /// MediatR 框架会自动调用该方法来处理该请求。
        /// </summary>
        /// <param name="request">传入的 GetChildrenListCommand 请求对象。</param>
        /// <param name="cancellationToken">取消操作的令牌。</param>
        /// <returns>返回一个异步任务，该任务的结果是请求的响应。</returns>
        public async Task<ApiResponse<ModelView>> Handle(GetChildrenListCommand request, CancellationToken cancellationToken)
        {
            try
            {
                ModelView modelView = new ModelView();
                modelView.DataModels = new List<DataModel>();
                // The null-conditional yields null when no project is loaded, so the check passes
                // only when projectId equals the loaded project's key; two nulls also compare
                // equal.
                if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
                {
                    return await Task.FromResult(ApiResponse<ModelView>.Error("", 1001));
                }
                // When the owner lookup fails, error 2005 is returned instead of an empty success
                // list.
                if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(request.modelId, out var childrenItems))
                {
                    DataModel dataModel;
                    // These are declared once outside the loop as out targets, and each TryGet
                    // overwrites them, so a value left from one child must not be relied on for
                    // the next.
                    CustomizationItem customizationItem = default;
                    SchemaDataItem schemaDataItem = default;
                    MetaDiagram metaDiagram = default;
                    foreach (var childrenItem in childrenItems)
                    {
                        dataModel = new DataModel
                        {
                            Id = childrenItem.Id,
                            Name = childrenItem.Value,
                            OwnerId = childrenItem.OwnerId,
                            SourceId = childrenItem.SourceId,
                            TargetId = childrenItem.TargetId,
                            ProjectId = SingleApp.Instance().CurrentWork.ProjectMode.Key,

                        };
                        // Customization items take precedence: a SchemaId found as a customization
                        // never reaches the diagram lookup. A SchemaId that matches neither leaves
                        // Type, Icon and IsDiagram at their defaults.
                        if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(childrenItem.SchemaId, out customizationItem))
                        {
                            // Only the first entry of CustomizationTarget is used to find the
                            // schema that supplies the display type.
                            if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(customizationItem.CustomizationTarget[0], out schemaDataItem) && schemaDataItem != null)
                            {
                                // An empty schema icon keeps the Icon the new DataModel already
                                // has, whereas the diagram branch assigns its icon
                                // unconditionally.
                                if (!string.IsNullOrEmpty(schemaDataItem.Icon))
                                {
                                    dataModel.Icon = schemaDataItem.Icon;
                                }
                                dataModel.Type = schemaDataItem.NameAs;
                                dataModel.IsDiagram = false;
                            }
                        }
                        else if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(childrenItem.SchemaId, out metaDiagram))
                        {
                            dataModel.IsDiagram = true;
                            dataModel.Type = metaDiagram.Caption;
                            dataModel.Icon = metaDiagram.Icon;
                        }
                        // A child counts as a relation only when both ends are set; for example
                        // SourceId "a" with an empty TargetId stays a non-relation.
                        if(!string.IsNullOrEmpty(dataModel.SourceId) && !string.IsNullOrEmpty(dataModel.TargetId))
                        {
                            dataModel.IsRelation = true;
                        }
                        modelView.DataModels.Add(dataModel);
                    }
                    return await Task.FromResult(ApiResponse<ModelView>.Success(modelView, "success"));
                }
                else
                {
                    return await Task.FromResult(ApiResponse<ModelView>.Error("", 2005));
                }
            }
            catch (Exception ex)
            {
                APISysLog.Output(APILogType.Error, $"GetChildren 错误: {ex.Message}");
                return await Task.FromResult(ApiResponse<ModelView>.Error($"获取子模型属性异常:{ex.Message}", 500));
            }
        }
    }
}
