/*
 * Builds the table of exchanges between roles, with one column set chosen by the current schema
 * id. InitData fixes the columns. The send and receive role and performer columns have no schema
 * property behind them, so CreateSysCellBy fills them itself. For these it calls
 * GetExchangeRolePerformerData, which follows the exchange's realizing connector to its connector
 * ends and then to the role or performer item. The lookup helpers return a bool and pass their
 * result out, and each resolves ids through SingleApp.Instance().CurrentWork.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;
using Core = MelveRel.AppFrame.Core;

namespace GARVELIO.MelveRel.Property.TableViewModels;

/// <summary>
/// 角色连接
/// </summary>
public class RolebaseConnectivityTableViewModel : BaseTableViewModel
{
    public RolebaseConnectivityTableViewModel()
    {
    }

    protected override void InitData()
    {
        // Ids is passed to every GetSchemaProperty call below, so all column ids come from the
        // same custom id set.
        var Ids = GetCustomIds();
        var curmodeid = MainData.SchemaId;
        // Each group of schema ids gets the same eight column layout with its own captions. The
        // first group binds the trigger columns to producingActivity and consumingActivity, and
        // the other groups bind them to producingFunction and consumingFunction. An id not listed
        // here falls to default and leaves fixedCols unchanged.
        switch (curmodeid)
        {
            case "ad058222-ef1f-4377-9bd2-0324117fa3cd":
            case "6a355bfb-5c3b-416c-a0e9-04e4fa771802":
            case "63acafd8-2202-4d2b-a628-69c715d324b2":
            case "bb472126-6148-ad5e-d545-19b5e5d77ab7":
                // The four role and performer columns get an empty id because they are not stored
                // properties; CreateSysCellBy builds their cells from their captions.
                fixedCols = new List<TableColumnEntity>()
                {
                    new("交换名称", GetSchemaProperty(Ids, "name")?.Id, ""),
                    new("运行交换主题", GetSchemaProperty(Ids, "conveyed")?.Id, ""),
                    new("发送角色", "", ""),
                    new("发送执行者", "", ""),
                    new("接收角色", "", ""),
                    new("接收执行者", "", ""),
                    new("引起的运行活动",GetSchemaProperty(Ids, "producingActivity")?.Id, ""),
                    new("使用的运行活动",GetSchemaProperty(Ids,"consumingActivity")?.Id,"")
                };
                break;
            case "50e42604-a73c-4e4d-a192-ee69452e42da":
            case "b7892a7d-a18c-35d8-6659-8af422c38585":
                fixedCols = new List<TableColumnEntity>()
                {
                    new("交换名称", GetSchemaProperty(Ids, "name")?.Id, ""),
                    new("服务交换主题", GetSchemaProperty(Ids, "conveyed")?.Id, ""),
                    new("发送角色", "", ""),
                    new("发送执行者", "", ""),
                    new("接收角色", "", ""),
                    new("接收执行者", "", ""),
                    new("引起的服务功能",GetSchemaProperty(Ids, "producingFunction")?.Id, ""),
                    new("使用的服务功能",GetSchemaProperty(Ids,"consumingFunction")?.Id,"")
                };
                break;
            case "46975c65-7f52-4efc-9ab9-99b065551240":
                fixedCols = new List<TableColumnEntity>()
                {
                    new("交换名称", GetSchemaProperty(Ids, "name")?.Id, ""),
                    new("人员交换主题", GetSchemaProperty(Ids, "conveyed")?.Id, ""),
                    new("发送角色", "", ""),
                    new("发送执行者", "", ""),
                    new("接收角色", "", ""),
                    new("接收执行者", "", ""),
                    new("引起的人员功能",GetSchemaProperty(Ids, "producingFunction")?.Id, ""),
                    new("使用的人员功能",GetSchemaProperty(Ids,"consumingFunction")?.Id,"")
                };
                break;
            case "4f2a7b91-8ca8-c46b-c24d-1b62aec6c237":
            case "5a897897-0691-4efc-bea7-92d9dde217db":
            case "289bd302-f71e-438e-bce3-992ed15aa937":
            case "ccdf1ec6-7561-46c9-ad9c-be0fca126e1d":
                fixedCols = new List<TableColumnEntity>()
                {
                    new("交换名称", GetSchemaProperty(Ids, "name")?.Id, ""),
                    new("资源交换主题", GetSchemaProperty(Ids, "conveyed")?.Id, ""),
                    new("发送角色", "", ""),
                    new("发送执行者", "", ""),
                    new("接收角色", "", ""),
                    new("接收执行者", "", ""),
                    new("引起的功能",GetSchemaProperty(Ids, "producingFunction")?.Id, ""),
                    new("使用的功能",GetSchemaProperty(Ids,"consumingFunction")?.Id,"")
                };
                break;
            case "4ab485eb-62b7-4132-afdb-e70d66660409":
                fixedCols = new List<TableColumnEntity>()
                {
                    new("交换名称", GetSchemaProperty(Ids, "name")?.Id, ""),
                    new("安防交换主题", GetSchemaProperty(Ids, "conveyed")?.Id, ""),
                    new("发送角色", "", ""),
                    new("发送执行者", "", ""),
                    new("接收角色", "", ""),
                    new("接收执行者", "", ""),
                    new("引起的功能",GetSchemaProperty(Ids, "producingFunction")?.Id, ""),
                    new("使用的功能",GetSchemaProperty(Ids,"consumingFunction")?.Id,"")
                };
                break;
            default:
                break;
        }

        // The hidden element id column is set for every schema, including one that matches no
        // case.
        CustomHideColumns = new List<TableColumnEntity>()
        {
            new ("元素ID",GetSchemaProperty(Ids, "id")?.Id, "")
        };
    }

    /// <summary>
    /// 根据建模规范 自定义处理表格展示内容
    /// </summary>
    public override SysColumn GetSpecialSysColumn(TableColumnEntity tableColumn)
    {
        // Key is set to the caption, so cells for these columns carry the caption as their
        // ColumnId.
        SysColumn sysColumn = new SysColumn()
        {
            Caption = tableColumn.Caption,
            Key = tableColumn.Caption
        };
        if (sysColumn.Caption == "发送角色" || sysColumn.Caption == "接收角色" || sysColumn.Caption == "发送执行者" || sysColumn.Caption == "接收执行者")
        {
            sysColumn = new SysColumn()
            {
                Caption = tableColumn.Caption,
                Key = tableColumn.Caption
            };
        }
        return sysColumn;
    }

    /// <summary>
    /// 根据建模规范 自定义处理表格展示内容
    /// </summary>
    public override SysCell CreateSysCellBy(DataItem data, SysColumn column)
    {
        var sysCell = new SysCell();
        sysCell.RowId = data.Id;
        sysCell.ColumnId = column.Key;
        sysCell.ColumnCaption = column.Caption;
        var list = new List<DisplayModel>();
        // Only the four role and performer captions are handled here; every other column uses the
        // base cell, and the cell built above is discarded.
        switch (column.Caption)
        {
            case "发送角色":
            case "接收角色":
                // True only for the send role caption. The receive role caption selects the target
                // end of the connector instead of the source end.
                bool IsSendRole = column.Caption == "发送角色" ? true : false;
                if (GetExchangeRolePerformerData(data, IsSendRole, false, out var roledata))
                {
                    DisplayModel displayModel = new()
                    {
                        Icon = roledata.SchemaId,
                        Text = roledata.GetCaptionOfNode(),
                        DataId = roledata.Id,
                    };
                    // At most one item is shown, because only one role is found per exchange end.
                    list.Add(displayModel);
                }
                // The editor is attached even when the list is empty, so a cell whose role was not
                // found still shows as an empty read-only field.
                SetCellEditor(sysCell, list);
                break;
            case "发送执行者":
            case "接收执行者":
                // Same send and receive split as for roles, but isPerformer is true, so the role
                // is resolved on through its "type" property.
                bool IsSendPerformer = column.Caption == "发送执行者" ? true : false;
                if (GetExchangeRolePerformerData(data, IsSendPerformer, true, out var performerdata))
                {
                    DisplayModel displayModel = new()
                    {
                        Icon = performerdata.SchemaId,
                        Text = performerdata.GetCaptionOfNode(),
                        DataId = performerdata.Id,
                    };
                    list.Add(displayModel);
                }
                SetCellEditor(sysCell, list);
                break;
            default:
                sysCell = base.CreateSysCellBy(data, column);
                break;
        }
        return sysCell;
    }

    private void SetCellEditor(SysCell cell, List<DisplayModel> displayModels)
    {
        // The editor is instantiated first, then assigned to the cell, and only then given the
        // display models.
        var editor = new TableMultiElementReadonlyEditor(true)
        {
        };
        editor.InstantiatedEditor();
        cell.Editor = editor;
        editor.InitDefaultValue(displayModels);
    }

    /// <summary>
    /// 根据dataItem获取实现连接件（接口）数据的dataitem
    /// </summary>
    private bool TryGetRealizingConnectorDataProperty(DataItem dataItem, out DataItem connectorData)
    {
        bool IsGetConnector = false;
        connectorData = null;
        // Fails at once if the item's actual schema properties cannot be found, leaving
        // connectorData null.
        if (Core.Extends.SchemaExtends.TryGetActualSchemaProperty(SingleApp.Instance().CurrentWork, dataItem.Id, out var schemapropertys))
        {
            var propertyItem = schemapropertys.Find(o => o.Name == "realizingConnector");
            if (propertyItem != null)
            {
                var dataprope = string.Empty;
                // When SpecPurpose is 2, the value comes from the IDataPropertyAccess service
                // instead of the stored property; if that service is not available, the value
                // stays empty and false is returned.
                if (propertyItem.Control.SpecPurpose == 2)
                {
                    if (DataAccess.DataAccessService.GetProxy().GetService<Interface.DataAccess.IDataPropertyAccess>(out var dataPropertyAccess))
                    {
                        dataprope = dataPropertyAccess.GetRealValueOfProperty(dataItem, propertyItem);
                    }
                }
                else
                {
                    dataprope = dataItem.DataProperties.Find(o => o.SchemaId == propertyItem?.Id)?.Value;
                }
                if (!string.IsNullOrEmpty(dataprope))
                {
                    // The value may hold several ids separated by ';'. Only the first one is used,
                    // so "a;b" looks up item "a".
                    var ProperList = dataprope.ToListBySplit(';');
                    if (Core.Extends.DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ProperList[0], out var connectordata))
                    {
                        IsGetConnector = true;
                        connectorData = connectordata;
                    }
                }
            }
        }
        return IsGetConnector;
    }

    /// <summary>
    /// 根据dataItem获取关联节点的dataitem
    /// </summary>
    private bool GetDataPropertyBySchema(DataItem dataItem, string propertyName, out DataItem data)
    {
        data = null;
        var dataprope = string.Empty;
        // Works like the realizing connector lookup, including the SpecPurpose 2 branch, but the
        // property is chosen by name and its value is not split.
        if (Core.Extends.SchemaExtends.TryGetActualSchemaProperty(SingleApp.Instance().CurrentWork, dataItem.Id, out var schemapropertys))
        {
            var schema = schemapropertys.Find(o => o.Name == propertyName);
            if (schema != null)
            {
                var dataProperty = dataItem.DataProperties.Find(o => o.SchemaId == schema?.Id);
                if (schema.Control.SpecPurpose == 2)
                {
                    if (DataAccess.DataAccessService.GetProxy().GetService<Interface.DataAccess.IDataPropertyAccess>(out var dataPropertyAccess))
                    {
                        dataprope = dataPropertyAccess.GetRealValueOfProperty(dataItem, schema);
                    }
                }
                else
                {
                    dataprope = dataProperty?.Value;
                }
            }
        }
        // The lookup runs even when no property was found, with an empty or null id. The result
        // depends only on whether TryGetDataItem produced an item.
        if (Core.Extends.DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataprope, out var connectordata))
        {
            data = connectordata;
        }
        return data != null;
    }

    /// <summary>
    /// 获取连接件的角色集合
    /// </summary>
    private bool TryGetConnectorRoles(DataItem connectorData, out List<DataItem> Roles)
    {
        // Roles is always a list, never null. It stays empty when the service is missing or
        // connectorData is null, and then false is returned.
        Roles = new List<DataItem>();
        if (DataAccess.DataAccessService.GetProxy().GetService<Interface.DataAccess.IDataItemAccess>(out var dataItemAccess) && connectorData != null)
        {
            // Only child items of the general ConnectorEnd schema count as roles of the connector.
            Roles = dataItemAccess.GetChildDataItemsByGeneralSchemaId(connectorData?.Id, Core.Extends.CustomizationExtend.ToSchemaId("ConnectorEnd"), false, false);
        }
        return Roles.Count > 0;
    }

    /// <summary>
    /// 根据角色id获取源数据
    /// </summary>
    private bool TryGetConnectEndById(List<DataItem> ChildRoles, string dataId, out DataItem ConnectEndData)
    {
        ConnectEndData = null;
        // Returns the first child whose "role" property equals dataId; any later matches are
        // ignored.
        foreach (var item in ChildRoles)
        {
            if (item.TryGetDataProperty("role", out var roleDataProp) && roleDataProp.Value.Equals(dataId))
            {
                ConnectEndData = item;
                break;
            }
        }
        return ConnectEndData != null;
    }

    /// <summary>
    /// 根据角色获取执行者
    /// </summary>
    private DataItem GetPerformerData(DataItem RoleData)
    {
        DataItem performerData = null;
        // The performer is whatever item the role's "type" property points to. Null is returned
        // when the role is null, has no "type", or the id does not resolve.
        if (RoleData != null && RoleData.TryGetDataProperty("type", out var dataProper))
        {
            if (Core.Extends.DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProper.Value, out var TypeData))
            {
                performerData = TypeData;
            }
        }
        return performerData;
    }

    /// <summary>
    /// 获取交换的角色或执行者
    /// </summary>
    private bool GetExchangeRolePerformerData(DataItem dataItem, bool isSendRole, bool isPerformer, out DataItem roleDataItem)
    {
        roleDataItem = null;
        // With a realizing connector, the path is exchange → connector → connector end matching
        // the connector's source or target → role → optional performer.
        if (TryGetRealizingConnectorDataProperty(dataItem, out var connectorData))
        {
            //1.先获取连接件
            if (TryGetConnectorRoles(connectorData, out var ChildRoles))
            {
                //2.获取正确角色
                DataItem ConnectEndData = null;
                // isSendRole picks the connector end whose role equals connectorData.SourceId;
                // otherwise the end matching TargetId is used.
                if (isSendRole)
                {
                    //2.1 根据连接件的角色朝向判断发送端或接收端
                    if (TryGetConnectEndById(ChildRoles, connectorData.SourceId, out var sourceEndData))
                    {
                        ConnectEndData = sourceEndData;
                    }
                }
                else
                {
                    if (TryGetConnectEndById(ChildRoles, connectorData.TargetId, out var targetEndData))
                    {
                        ConnectEndData = targetEndData;
                    }
                }
                //2.2 优先查找角色引用对象，存在则获取执行者并返回，不存在则找角色并返回（类似于角色系统图）
                if (ConnectEndData != null && GetDataPropertyBySchema(ConnectEndData, "partWithPort", out var RoleData))
                {
                    // For performer columns the found role is resolved through GetPerformerData,
                    // which can still give null and so make the method return false.
                    if (isPerformer)
                    {
                        roleDataItem = GetPerformerData(RoleData);
                    }
                    else
                    {
                        roleDataItem = RoleData;
                    }
                }
                else
                {
                    if (ConnectEndData != null && GetDataPropertyBySchema(ConnectEndData, "role", out var Roledata))
                    {
                        if (isPerformer)
                        {
                            roleDataItem = GetPerformerData(Roledata);
                        }
                        else
                        {
                            roleDataItem = Roledata;
                        }
                    }
                }
            }
        }
        else
        {
            // Without a realizing connector, only performer columns get a value: the exchange's
            // own SourceId or TargetId item is used directly. Role columns stay empty.
            if (isPerformer)
            {
                var sourceId = isSendRole ? dataItem.SourceId : dataItem.TargetId;
                if (Core.Extends.DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, sourceId, out var RoleData))
                {
                    roleDataItem = RoleData;
                }
            }
        }
        // False whenever any step above failed. This includes a connector that has no ConnectorEnd
        // children.
        return roleDataItem != null;
    }
}
