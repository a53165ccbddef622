/*
 * Builds the connectivity table for exchange elements: InitData chooses the fixed and hidden
 * column sets from the main data's schema id, and CreateSysCellBy fills each cell by its column
 * caption. The Realizeby cell lists the elements named by the row's realizingActivityEdge,
 * realizingConnector and realizingMessage properties. The sender and receiver cells follow the
 * row's realizing connector to its ConnectorEnd children, then through partWithPort or role, then
 * through that item's type property. If the row has no realizing connector id, the row's own
 * SourceId or TargetId is used. Every lookup goes against SingleApp.Instance().CurrentWork, and
 * all other columns are left to the base class.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;

namespace GARVELIO.MelveRel.Property.TableViewModels;
public class ConnectivityTableViewModel:BaseTableViewModel
{
    public ConnectivityTableViewModel()
    {
    }

    protected override void InitData()
    {

        // The row's schema properties are read once and reused by every GetSchemaProperty call
        // below; ?.Id leaves a column id null when a property name is not found.
        var customIdList = GetCustomIds();
        // Schema ids are grouped by the column set they share, and each set has seven columns.
        // There is no default case, so any other schema id leaves fixedCols as it was before this
        // call.
        switch (MainData.SchemaId)
        {
            case "7055932d-77c7-416d-bde7-438a55fa9442":
            case "571c52d9-145f-49ea-8e15-c40a7340b737":
            case "05f0aba0-7ae9-4691-a73d-6fd7c9e36e9d":
            case "1dcaa92d-9b76-f5ad-4b5f-48fd1d81a454":
                // This group reads informationSource and informationTarget for the performers and
                // producingActivity and consumingActivity for the activity columns.
                fixedCols = new List<TableColumnEntity>
                {
                    new TableColumnEntity("交换名称",GetSchemaProperty(customIdList,"name")?.Id),
                    new TableColumnEntity("运行交换主题", GetSchemaProperty(customIdList,"conveyed")?.Id),
                    new TableColumnEntity("发送执行者", GetSchemaProperty(customIdList,"informationSource")?.Id),
                    new TableColumnEntity("接收执行者", GetSchemaProperty(customIdList,"informationTarget")?.Id),
                    new TableColumnEntity("引起的运行活动", GetSchemaProperty(customIdList, "producingActivity")?.Id),
                    new TableColumnEntity("使用的运行活动",GetSchemaProperty(customIdList, "consumingActivity")?.Id),
                    new TableColumnEntity("Realizeby",""),
                };
                break;
            // This case alone reads the plain source and target properties for the performer
            // columns rather than informationSource and informationTarget.
            case "4dfed578-46d8-48e0-89e7-5475c581bd74":
                fixedCols = new List<TableColumnEntity>
                {
                    new TableColumnEntity("交换名称",GetSchemaProperty(customIdList,"name")?.Id),
                    new TableColumnEntity("资源交换主题", GetSchemaProperty(customIdList,"conveyed")?.Id),
                    new TableColumnEntity("发送执行者", GetSchemaProperty(customIdList,"source")?.Id),
                    new TableColumnEntity("接收执行者", GetSchemaProperty(customIdList,"target")?.Id),
                    new TableColumnEntity("引起的功能", GetSchemaProperty(customIdList, "producingFunction")?.Id),
                    new TableColumnEntity("使用的功能",GetSchemaProperty(customIdList, "consumingFunction")?.Id),
                    new TableColumnEntity("Realizeby",""),
                };
                break;
            // Same property names as the next group; only the subject and function captions
            // differ.
            case "d6a5269e-0110-476f-b316-fdfc41eb21bf":
            case "31fc541a-f0cf-dce5-912e-52bd584182de":
                fixedCols = new List<TableColumnEntity>
                {
                    new TableColumnEntity("交换名称",GetSchemaProperty(customIdList,"name")?.Id),
                    new TableColumnEntity("服务交换主题", GetSchemaProperty(customIdList,"conveyed")?.Id),
                    new TableColumnEntity("发送执行者", GetSchemaProperty(customIdList,"informationSource")?.Id),
                    new TableColumnEntity("接收执行者", GetSchemaProperty(customIdList,"informationTarget")?.Id),
                    new TableColumnEntity("引起的服务功能", GetSchemaProperty(customIdList, "producingFunction")?.Id),
                    new TableColumnEntity("使用的服务功能",GetSchemaProperty(customIdList, "consumingFunction")?.Id),
                    new TableColumnEntity("Realizeby",""),
                };
                break;
            case "6415822f-ab47-44b9-8823-0705b4197511":
            case "a9a11281-f7df-457e-8012-34f51cfa3f80":
            case "23b0b784-2883-429b-b0d2-31fdee3aceef":
            case "74c55a40-e117-3441-22c7-034432b3cab7":
                fixedCols = new List<TableColumnEntity>
                {
                    new TableColumnEntity("交换名称",GetSchemaProperty(customIdList,"name")?.Id),
                    new TableColumnEntity("资源交换主题", GetSchemaProperty(customIdList,"conveyed")?.Id),
                    new TableColumnEntity("发送执行者", GetSchemaProperty(customIdList,"informationSource")?.Id),
                    new TableColumnEntity("接收执行者", GetSchemaProperty(customIdList,"informationTarget")?.Id),
                    new TableColumnEntity("引起的功能", GetSchemaProperty(customIdList, "producingFunction")?.Id),
                    new TableColumnEntity("使用的功能",GetSchemaProperty(customIdList, "consumingFunction")?.Id),
                    new TableColumnEntity("Realizeby",""),
                };
                break;
            // The properties and captions here are the same as in the previous group of four
            // schema ids.
            case "210338a5-18c1-4b23-b25a-6b69182ae3d2":
                fixedCols = new List<TableColumnEntity>
                {
                    new TableColumnEntity("交换名称",GetSchemaProperty(customIdList,"name")?.Id),
                    new TableColumnEntity("资源交换主题", GetSchemaProperty(customIdList,"conveyed")?.Id),
                    new TableColumnEntity("发送执行者", GetSchemaProperty(customIdList,"informationSource")?.Id),
                    new TableColumnEntity("接收执行者", GetSchemaProperty(customIdList,"informationTarget")?.Id),
                    new TableColumnEntity("引起的功能", GetSchemaProperty(customIdList, "producingFunction")?.Id),
                    new TableColumnEntity("使用的功能", GetSchemaProperty(customIdList, "consumingFunction")?.Id),
                    new TableColumnEntity("Realizeby",""),
                };
                break;
        }
        // Realizeby is also one of the fixed columns, so that column appears in both the fixed and
        // the hidden lists; the element id column is bound to the "id" property.
        CustomHideColumns = new List<TableColumnEntity> 
        { 
            new TableColumnEntity("Realizeby", ""),
            new TableColumnEntity("元素ID",GetSchemaProperty(customIdList, "id")?.Id),
        };
    }

    /// <summary>
    /// Uses the caption as the column key, so CreateSysCellBy later sees ColumnId equal to the
    /// caption. The listed captions get the same kind of column as every other caption.
    /// </summary>
    public override SysColumn GetSpecialSysColumn(TableColumnEntity tableColumn)
    {
        SysColumn column = new SysColumn { Caption = tableColumn.Caption, Key = tableColumn.Caption };
        switch (tableColumn.Caption)
        {
            case "Realizeby":
            case "发送执行者":
            case "接收执行者":
                column = new SysColumn { Caption = tableColumn.Caption, Key = tableColumn.Caption };
                break;
        }
        return column;
    }

    public override SysCell CreateSysCellBy(DataItem data, SysColumn column)
    {
        // A fresh cell keyed by row id and column key; the default branch replaces it with the
        // base implementation's cell.
        var cell = new SysCell();
        cell.RowId = data.Id;
        cell.ColumnId = column.Key;
        cell.ColumnCaption = (column.Caption);

        List<DisplayModel> dispsList = new List<DisplayModel>();
        // The cases match on caption text, so these literals must stay identical to the captions
        // built in InitData.
        switch (column.Caption)
        {
            case "Realizeby":
                if (GetRealizeData(data, out var childrenDataItems))
                {
                    foreach (var realizeDataItem in childrenDataItems)
                    {
                        DisplayModel dis = new DisplayModel()
                        {
                            Icon = realizeDataItem.SchemaId,
                            Text = realizeDataItem.GetCaptionOfNode(),
                            DataId = realizeDataItem.Id
                        };
                        dispsList.Add(dis);
                    }
                }
                // The editor is attached even when the list is empty, so a row without realizing
                // elements shows an empty read-only cell rather than the base cell.
                SetCellEditor(cell, dispsList);
                break;
            case "发送执行者":
            case "接收执行者":
                // One body serves both performer columns; the flag selects the connector's
                // SourceId for the sender column and its TargetId for the receiver column.
                var isSendRole = column.Caption == "发送执行者" ? true : false;
                // This call passes isPerformer as true, so the cell shows the item that the
                // connector end's target points to through its type property, not the target
                // itself.
                if (GetExchangeRolePerformerData(data, isSendRole, true, out var childrenDataItem))
                {
                    DisplayModel dis = new DisplayModel()
                    {
                        Icon = childrenDataItem.SchemaId,
                        Text = childrenDataItem.GetCaptionOfNode(),
                        DataId = childrenDataItem.Id
                    };
                    dispsList.Add(dis);
                }
                SetCellEditor(cell, dispsList);
                break;
            default:
                cell = base.CreateSysCellBy(data, column);
                break;
        }
        return cell;
    }

    /// <summary>
    /// Creates a read-only multi-element editor, instantiates it, attaches it to the cell, and then
    /// fills it with the display models, one entry per referenced element.
    /// </summary>
    private void SetCellEditor(SysCell cell, List<DisplayModel> displayModels) {
        TableMultiElementReadonlyEditor editor = new TableMultiElementReadonlyEditor(true);
        editor.InstantiatedEditor();
        cell.Editor = editor;
        editor.InitDefaultValue(displayModels);
    }

    /// <summary>
    /// 获取交换对象和消息的实现元素
    /// </summary>
    /// <param name="dataItem"></param>
    /// <returns></returns>
    private bool GetRealizeData(DataItem dataItem, out List<DataItem> dataItems)
    {
        // The list is created before the schema check, so callers always get a list; the result is
        // true only when at least one element was resolved.
        dataItems = new List<DataItem>();
        if (SchemaExtends.TryGetActualSchemaProperty(SingleApp.Instance().CurrentWork, dataItem.Id, out var items))
        {
            // Find returns null for a property this row's schema lacks, and
            // GetValueBySchemaProperty turns a null property into an empty string.
            var ActAndCom = items.Find(o => o.Name == "realizingActivityEdge");   //实现的行为和活动连接线
            var Com = items.Find(o => o.Name == "realizingConnector");           //实现的连线对象
            var Mes = items.Find(o => o.Name == "realizingMessage");               //实现的消息

            string actAnd_Com_Id = GetValueBySchemaProperty(ActAndCom, dataItem);
            string com_Id = GetValueBySchemaProperty(Com, dataItem);
            string mes_Id = GetValueBySchemaProperty(Mes, dataItem);

            // Display order is activity edges, then connectors, then messages; an id listed under
            // more than one property appears more than once.
            dataItems.AddRange(GetDataItemByIds(actAnd_Com_Id));
            dataItems.AddRange(GetDataItemByIds(com_Id));
            dataItems.AddRange(GetDataItemByIds(mes_Id));
        }
        return dataItems.Count > 0;
    }

    /// <summary>
    /// 根据schema属性获取数据中的属性值
    /// </summary>
    /// <param name="property"></param>
    /// <param name="dataItem"></param>
    private string GetValueBySchemaProperty(SchemaPropertyItem property, DataItem dataItem)
    {
        string value = string.Empty;
        if (property != null)
        {
            // Properties with the IdentifierGuid_2 purpose get their value from the
            // IDataPropertyAccess service. If that service is unavailable, the empty string is
            // kept.
            if (property.Control.SpecPurpose == (int)eDataPropertySpecialPurpose.IdentifierGuid_2)
            {
                if (DataAccess.DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var service))
                {
                    value = service.GetRealValueOfProperty(dataItem, property);
                }
            }
            else
            {
                // Other properties read the stored value with the matching schema id; this gives
                // null, not empty, when the row has no such value.
                value = dataItem.DataProperties.Find(o => o.SchemaId == property.Id)?.Value;
            }
        }
        return value;
    }

    /// <summary>
    /// 根据分号分隔的id获取数据
    /// </summary>
    /// <param name="dataIds"></param>
    private List<DataItem> GetDataItemByIds(string dataIds)
    {
        List<DataItem> dataItems = new List<DataItem>();
        if (!string.IsNullOrEmpty(dataIds))
        {
            // Each ';'-separated id is looked up on its own, and ids that do not resolve are
            // skipped. For "a;b;c" where only b is missing, the list holds two items.
            foreach (var dataId in dataIds.ToListBySplit(';'))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataId, out var item))
                {
                    dataItems.Add(item);
                }
            }
        }
        return dataItems;
    }

    /// <summary>
    /// 获取交换对象和消息的父节点
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="isSendRole">是否获取发送角色 true:发送角色 false:接收角色</param>
    /// <returns></returns>
    private bool GetExchangeRolePerformerData(DataItem dataItem, bool isSendRole, bool isPerformer, out DataItem roleDataItem)
    {
        // When no performer is found, roleDataItem stays null and the method returns false.
        roleDataItem = null;
        //连接线中realizingConnector的实现的化记录
        if (TryGetRealizingConnectorDataProperty(dataItem, out var connectorData))
        {
            //取连接线的连接端
            if (connectorData != null && TryGetConnectorRoles(connectorData, out var Roles))
            {
                DataItem connectEndData = null;
                if (isSendRole)
                {
                    // The connector end is the ConnectorEnd child whose role value equals the
                    // connector's SourceId (sender) or TargetId (receiver).
                    if (TryGetConnectEndById(Roles, connectorData.SourceId, out var connectendData))
                    { connectEndData = connectendData; }
                }
                else
                {
                    if (TryGetConnectEndById(Roles, connectorData.TargetId, out var connectendData))
                    { connectEndData = connectendData; }
                }
                //connectEndData可能是terminator也有可能是stakeholder
                if (GetDataPropertyBySchema(connectEndData, "partWithPort", out var terminatorData))   //role指向terminator
                {
                    // 是否获取演员
                    if (isPerformer)
                    {
                        // Path for an end that has partWithPort: that property's target is the
                        // performer's owner, and GetPerformerData follows its type property.
                        roleDataItem = GetPerformerData(terminatorData);
                    }
                    else
                    {
                        // 不获取演员
                        roleDataItem = terminatorData;
                    }
                }
                else  //role 同级节点指向stakeholder
                {
                    // Path for an end without partWithPort: the end's own role property is
                    // followed instead, with the same isPerformer choice.
                    if (GetDataPropertyBySchema(connectEndData, "role", out var stakeholderData))//存的是stakeholder，这里查找的是stakeholder
                    {
                        if (isPerformer)
                        {
                            roleDataItem = GetPerformerData(stakeholderData);
                        }
                        else
                        {
                            roleDataItem = stakeholderData;
                        }
                    }
                }
            }
        }
        else if (isPerformer)
        {
            // Fallback used only when the row has no realizing connector id: the row's own
            // SourceId or TargetId is looked up directly. The variable holds a data id despite its
            // name.
            var schemaId = isSendRole ? dataItem.SourceId : dataItem.TargetId;
            if (DataExtends.TryGetDataItem(
                SingleApp.Instance().CurrentWork, schemaId,
                out var roleData))
            {
                roleDataItem = roleData;
            }
        }
        // True only when one of the paths above produced an item.
        return roleDataItem != null;
    }

    /// <summary>
    /// 获取connector通过sysmetaid
    /// </summary>
    /// data数据连接线
    private bool TryGetRealizingConnectorDataProperty(DataItem dataItem, out DataItem connectorData)
    {
        // Result becomes true as soon as a non-empty connector id string is found, independent of
        // whether that id resolves; the caller uses this to skip the SourceId/TargetId fallback.
        bool result = false;
        connectorData = null;
        //获取连接线上属性实现的连接线
        if (SchemaExtends.TryGetActualSchemaProperty(SingleApp.Instance().CurrentWork, dataItem.Id, out var items))
        {
            var dataProperty = items.Find(o => o.Name == "realizingConnector");
            if (dataProperty != null)
            {
                string connectorDataIdStr = string.Empty;
                // Same two-way read as GetValueBySchemaProperty: IdentifierGuid_2 values come from
                // the data property service, others from the stored property value.
                if (dataProperty.Control.SpecPurpose == (int)eDataPropertySpecialPurpose.IdentifierGuid_2)
                {
                    if (DataAccess.DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var service))
                    {
                        connectorDataIdStr = service.GetRealValueOfProperty(dataItem, dataProperty);
                    }
                }
                else
                {
                    connectorDataIdStr = dataItem.DataProperties.Find(o => o.SchemaId == dataProperty.Id)?.Value;
                }

                if (!string.IsNullOrEmpty(connectorDataIdStr))
                {
                    result = true;
                    // Only the first ';'-separated id is used; any further connectors are ignored.
                    var connectorDataIds = connectorDataIdStr.ToListBySplit(';');
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, connectorDataIds[0], out var dataItems))
                    {
                        connectorData = dataItems;
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// 根据属性名称和support schema 拿到dataitem 数据
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="propertyName"></param>
    /// <param name="data"></param>
    private bool GetDataPropertyBySchema(DataItem dataItem, string propertyName, out DataItem data)
    {
        data = null;
        string guidValue = string.Empty;
        // A null dataItem skips the property read but still reaches the lookup below with
        // guidValue left as set here.
        if (dataItem != null && SchemaExtends.TryGetActualSchemaProperty(SingleApp.Instance().CurrentWork, dataItem.Id, out var items))
        {
            //获取符合特定要求的schema
            var schema = items.Find(o => o.Name == propertyName);
            if (schema != null)
            {
                // The stored property is fetched before the branch but is used only when the
                // property is not an IdentifierGuid_2 property.
                var dataProperty = dataItem.DataProperties.Find(o => o.SchemaId == schema.Id);

                if (schema.Control.SpecPurpose == (int)eDataPropertySpecialPurpose.IdentifierGuid_2)
                {
                    if (DataAccess.DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var service))
                    {
                        guidValue = service.GetRealValueOfProperty(dataItem, schema);
                    }
                }
                else
                {
                    guidValue = dataProperty?.Value;
                }
            }
        }
        //根据schema包含的唯一guid 查找对应数据
        if (DataExtends.TryGetDataItem(
            SingleApp.Instance().CurrentWork,
            guidValue,
            out var dataItems))
        {
            data = dataItems;
        }
        return data != null;
    }

    /// <summary>
    /// 获取对话端的所有连接端
    /// </summary>
    /// <param name="connectorData"></param>
    private bool TryGetConnectorRoles(DataItem connectorData, out List<DataItem> Roles)
    {
        Roles = new List<DataItem>();
        if (DataAccess.DataAccessService.GetProxy().GetService<IDataItemAccess>(out var service))
        {
            // Connector ends are the connector's children of the general ConnectorEnd schema;
            // Roles stays empty when the data item service is unavailable.
            Roles = service.GetChildDataItemsByGeneralSchemaId(connectorData.Id, "ConnectorEnd".ToSchemaId());
        }
        return Roles.Count > 0;
    }

    /// <summary>
    /// 通过RoleId 获取Connector连接端Role
    /// </summary>
    /// <param name="ChildRoles">子Role</param>
    /// <param name="dataId"></param>
    private bool TryGetConnectEndById(List<DataItem> ChildRoles, string dataId, out DataItem ConnectEndData)
    {
        ConnectEndData = null;
        foreach (var item in ChildRoles)
        {
            // The first child whose role value equals the given id wins; children without a role
            // property are passed over.
            if (item.TryGetDataProperty("role", out var roleProperty) && roleProperty.Value.Equals(dataId))
            {
                ConnectEndData = item;
                break;
            }
        }
        return ConnectEndData != null;
    }

    /// <summary>
    /// 获取connector中连接端的 actor
    /// </summary>
    /// <param name="RoleData">存储的role</param>
    private DataItem GetPerformerData(DataItem RoleData)
    {
        DataItem performerData = null;
        if (RoleData != null)
        {
            // The performer is the data item named by the role item's type property; a missing
            // property or an id that does not resolve gives null.
            if (RoleData.TryGetDataProperty("type", out var typeProperty))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, typeProperty.Value, out var itemData))
                {
                    performerData = itemData;
                }
            }
        }
        return performerData;
    }
}
