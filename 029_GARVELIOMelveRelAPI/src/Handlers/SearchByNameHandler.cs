/*
 * Two MediatR request handlers that build lists of DataModel summaries for the project currently
 * loaded. Each handler first checks that the requested project id equals the key of the project
 * held by DataStorageService. The search handler then takes the items owned by the project whose
 * Value equals the requested name. The item-flow handler takes the items associated with a
 * connector as source whose schema generalizes from the main-system ItemFlow schema. Each item is
 * mapped to a DataModel, taking its type and icon from a customization target schema or else from
 * a custom diagram.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MediatR;
using GARVELIO.MelveRel.API.Commands;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.API.Handlers
{
    /// <summary>
    /// Finds items by name; when nothing matches, the result is an empty list returned as success.
    /// </summary>
    public class SearchByNameHandler : IRequestHandler<SearchByNameCommand, ApiResponse<List<DataModel>>>
    {
        public async Task<ApiResponse<List<DataModel>>> Handle(
            SearchByNameCommand request,
            CancellationToken cancellationToken)
        {
            List<DataModel> result = new List<DataModel>();

            // 验证工程是否存在
            if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
            {
                return ApiResponse<List<DataModel>>.Error("", 1001); // 工程不存在
            }

            try
            {
                // 获取所有类
                if (!SingleApp.Instance().CurrentWork.TryGetAllDataItemsByOwner(request.projectId, out var items))
                {
                    return ApiResponse<List<DataModel>>.Error("", 2012); // 找不到驱动类列表
                }

                // 根据不同条件查询

                items = items.FindAll(a => a.Value == request.name);

                // 转换为摘要模型并返回 
                foreach (var item in items)
                {
                    // IsRelation comes from SourceId, so an item whose SourceId is null or empty
                    // counts as a plain element rather than a relation.
                    var dataItem = new DataModel()
                    {
                        Id = item.Id,
                        Name = item.Value,
                        OwnerId = item.OwnerId,
                        ProjectId = request.projectId,
                        SourceId = item.SourceId,
                        TargetId = item.TargetId,
                        IsRelation = !string.IsNullOrEmpty(item.SourceId)
                    };
                    // The customization lookup wins; the custom diagram lookup runs only when the
                    // schema id has no customization item. Indexing CustomizationTarget[0] when
                    // there are no targets throws, which the catch turns into a 500 response.
                    if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(item.SchemaId, out var customItem))
                    {
                        if(SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(customItem.CustomizationTarget[0], out var schemaDataItem,SchemaOrigin.MainSys) && schemaDataItem != null)
                        {
                            // An empty schema icon leaves dataItem.Icon unset, while Type is still
                            // overwritten with NameAs.
                            if (!string.IsNullOrEmpty(schemaDataItem.Icon))
                            {
                                dataItem.Icon = schemaDataItem.Icon;
                            }
                            dataItem.Type = schemaDataItem.NameAs;
                            dataItem.IsDiagram = false;
                        }
                    }else if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(item.SchemaId, out var diagram))
                    {
                        // The diagram icon is copied even when empty, unlike the schema branch
                        // above.
                        dataItem.IsDiagram = true;
                        dataItem.Type = diagram.Caption;
                        dataItem.Icon = diagram.Icon;
                    }
                    // An item with neither a customization item nor a custom diagram is still
                    // added, with Type and Icon left unset.
                    result.Add(dataItem);
                }

                return ApiResponse<List<DataModel>>.Success(result);
            }
            catch (Exception ex)
            {
                // The exception message is both logged and sent back to the caller in the error
                // text.
                APISysLog.Output(APILogType.Error, $"创建关系模型错误: {ex.Message}");
                return ApiResponse<List<DataModel>>.Error($"服务异常:{ex.Message}", 500);// 服务端错误
            }
        }
    }
    /// <summary>
    /// 获取对象流
    /// </summary>
    public class GetItemFlowHandler : IRequestHandler<GetConnectorBindingItemFlowsCommand, ApiResponse<List<DataModel>>>
    {

        /// <summary>
        /// Returns the item flows attached to a connector, in the order the data access service
        /// yields them.
        /// </summary>
        public async Task<ApiResponse<List<DataModel>>> Handle(
            GetConnectorBindingItemFlowsCommand request,
            CancellationToken cancellationToken)
        {
            var result = new List<DataModel>();

            // 验证工程是否存在
            if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
            {
                return ApiResponse<List<DataModel>>.Error("", 1001); // 工程不存在
            }

            // Returns code 2000 when the connector id is not a known data item. This check runs
            // before the try block, so an exception thrown here is not turned into a 500 response.
            if (!SingleApp.Instance().CurrentWork.TryGetDataItem(request.connectorId, out var item))
            {
                return ApiResponse<List<DataModel>>.Error("", 2000);
            }

            try
            {
                // If the IDataItemAccess service cannot be obtained, the block is skipped and an
                // empty list is returned as success.
                if (GARVELIO.MelveRel.DataAccess.DataAccessService.GetProxy().GetService<GARVELIO.MelveRel.Interface.DataAccess.IDataItemAccess>(out var dataItemAccess))
                {
                    var dataItems = new List<DataItem>();
                    var datas = dataItemAccess.GetAssociatedDataItemBySource(request.connectorId);
                    foreach (var customData in datas)
                    {
                        // Keeps only associated items for which IsGeneralizationFrom returns true
                        // against the main-system ItemFlow schema id.
                        if (customData.SchemaId.IsGeneralizationFrom("ItemFlow".ToSchemaId(SchemaOrigin.MainSys)))
                        {
                            dataItems.Add(customData);
                        }
                    }

                    // 转换为摘要模型并返回 
                    foreach (var data in dataItems)
                    {
                        // IsRelation is set to true for every item here, rather than being derived
                        // from SourceId as in the search handler.
                        var dataItem = new DataModel()
                        {
                            Id = data.Id,
                            Name = data.Value,
                            OwnerId = data.OwnerId,
                            ProjectId = request.projectId,
                            SourceId = data.SourceId,
                            TargetId = data.TargetId,
                            IsRelation = true
                        };
                        // Type and icon are resolved the same way as in SearchByNameHandler, with
                        // the customization lookup taking priority over the diagram lookup.
                        if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(data.SchemaId, out var customItem))
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(customItem.CustomizationTarget[0], out var schemaDataItem, SchemaOrigin.MainSys) && schemaDataItem != null)
                            {
                                if (!string.IsNullOrEmpty(schemaDataItem.Icon))
                                {
                                    dataItem.Icon = schemaDataItem.Icon;
                                }
                                dataItem.Type = schemaDataItem.NameAs;
                                dataItem.IsDiagram = false;
                            }
                        }
                        else if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(data.SchemaId, out var diagram))
                        {
                            dataItem.IsDiagram = true;
                            dataItem.Type = diagram.Caption;
                            dataItem.Icon = diagram.Icon;
                        }
                        result.Add(dataItem);
                    }
                }
                return ApiResponse<List<DataModel>>.Success(result);
            }
            catch (Exception ex)
            {
                APISysLog.Output(APILogType.Error, $"获取对象流错误: {ex.Message}");
                return ApiResponse<List<DataModel>>.Error($"服务异常:{ex.Message}", 500);// 服务端错误
            }
        }
    }
}
