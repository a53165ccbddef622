/*
 * Answers a property query for one model with a map from display labels to text values. After
 * confirming the request targets the loaded project, it adds fixed entries for name, owning
 * element and qualified name. It then adds one entry per visible schema property, using either a
 * referenced item's default value or the display text from the data-property access service.
 * Exceptions are logged and reported as a 500 error carrying the message.
 */
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;
using GARVELIO.MelveRel.API;
using GARVELIO.MelveRel.API.Commands;
using MelveRel.AppFrame.Core;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ORM;
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;
using MelveRel.AppFrame.Core.Extends;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.API.Handlers
{
    /// <summary>
    /// 获取模型的属性列表。
    /// 使用示例：
    /// var response = await _mediator.Send(new GetModelPropertyListCommand { projectId = "xxx", modelId = "xxx" });
    /// </summary>
    public class PropertyListHandlers : IRequestHandler<GetModelPropertyListCommand, ApiResponse<Dictionary<string,string>>>
    {
        /// <summary>
        /// Handle 方法是 MediatR 的请求处理方法，当有 GetModelPropertyListCommand 类型的请求被发送时，
        /// MediatR 框架会自动调用该方法来处理该请求。
        /// </summary>
        /// <param name="request">传入的 GetModelPropertyListCommand 请求对象。</param>
        /// <param name="cancellationToken">取消操作的令牌。</param>
        /// <returns>返回一个异步任务，该任务的结果是请求的响应。</returns>
        public async Task<ApiResponse<Dictionary<string, string>>> Handle(GetModelPropertyListCommand request, CancellationToken cancellationToken)
        {
            try
            {
                Dictionary<string, string> dicResult = new Dictionary<string, string>();
                // This is the same project guard: a mismatch with the loaded project's key,
                // including no project loaded while projectId is set, returns error 1001.
                if(request.projectId!= DataStorageService.Instance().ProjectInstance?.Key)
                {
                    return await Task.FromResult(ApiResponse<Dictionary<string,string>>.Error("", 1001));
                }
                // An unknown modelId yields error 2001 rather than an empty map.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(request.modelId, out DataItem model))
                {
                    dicResult["名称"] = model.Value;
                    // The owner label is added only when the owner id resolves to an item, so
                    // models whose owner cannot be found have no such entry.
                    if(SingleApp.Instance().CurrentWork.TryGetDataItem(model.OwnerId, out DataItem owner))
                    {
                        dicResult["所属元素"] = owner.Value;
                    }
                    dicResult["全称"] = SingleApp.Instance().CurrentWork.QualifiedName(model.Id);

                    SchemaPropertyItem schemaPropertyItem = default;

                    // Indexer assignment replaces existing keys, so a property whose NameAs equals
                    // an earlier label, fixed or not, overwrites that entry.
                    foreach (var modeProperty in model.DataProperties) 
                    { 
                        if(SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(modeProperty.SchemaId,out schemaPropertyItem))
                        {
                            // Properties whose control visibility is 0 are left out of the result.
                            if (schemaPropertyItem.Control.Visblity != 0)
                            {
                                // The access service is fetched for each property; if it cannot be
                                // obtained, that property is omitted without any error.
                                if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess propertyAccessService))
                                {
                                    // If the property's Value is the id of an item with a
                                    // non-empty default value type, that item's default value is
                                    // shown; otherwise the service builds the display text from
                                    // the model and the property's schema id. The && short-circuit
                                    // means valueItem is read only after a successful lookup.
                                    dicResult[schemaPropertyItem.NameAs] = SingleApp.Instance().CurrentWork.TryGetDataItem(modeProperty.Value, out DataItem valueItem) && valueItem.GetDefaultValueType().Length > 0 ? valueItem.GetValueOfDefaultValue() : propertyAccessService.GetSimpleDisplayValueOfProperty(model, modeProperty.SchemaId);
                                }
                            }
                        }
                    }
                    return await Task.FromResult(ApiResponse<Dictionary<string, string>>.Success(dicResult, "success"));
                }
                else
                {
                    return await Task.FromResult(ApiResponse<Dictionary<string, string>>.Error("", 2001));
                }
            }
            catch(Exception ex)
            {
                APISysLog.Output(APILogType.Error, $"OpenDiagram 错误: {ex.Message}");
                return await Task.FromResult(ApiResponse<Dictionary<string, string>>.Error($"获取模型属性异常:{ex.Message}", 500));
            }
        }
    }
}
