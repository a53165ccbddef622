/*
 * Builds a table with one row per SysML connector DataItem. Its columns show the two connector
 * ends: the parts, the ports, the port features, the item flows the connector conveys, and
 * properties of each connector end. InitData defines the fixed columns and the hideable subset.
 * CreateSysCellBy dispatches on each column caption to helpers that create an editor and first
 * point RowId and ColumnId at the connector. When the helper resolves an end element, it then
 * moves RowId and TagData onto that element. End A comes from SourceId or the first id of the
 * connector's "end" property, and end B from TargetId or the second id. A lookup in
 * SingleApp.Instance().CurrentWork that fails leaves the editor empty. Captions with no case fall
 * through to base.CreateSysCellBy.
 */
using MelveRel.AppFrame.Interface;
using Avalonia.Media.Imaging;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;

namespace GARVELIO.MelveRel.Property.TableViewModels;
/// <summary>
/// 目的：这个类的目的是处理“白盒ICD (SysML)”视图表格
/// 完成功能：表格静态动态列数据创建、设置表格单元格数据
/// </summary>
public class WhiteboxICDTableViewModel : BaseTableViewModel
{
    public WhiteboxICDTableViewModel()
        : base()
    {

    }
    /// <summary>
    /// Sets up the column layout. The first seven columns and the end columns pass an empty
    /// property id, so only their caption cases in CreateSysCellBy can fill them. The connector
    /// property columns carry the Id of the schema property that GetSchemaProperty finds, or null
    /// when nothing matches, because the ?. operator yields null.
    /// </summary>
    protected override void InitData()
    {
        // The same id list feeds every GetSchemaProperty lookup below, so both column lists
        // resolve property ids against one set.
        List<string> ids = GetCustomIds();
        fixedCols = new List<TableColumnEntity>
        {
            new TableColumnEntity("组成部分A","",""),
            new TableColumnEntity("端口A","",""),
            new TableColumnEntity("端口A属性","",""),
            new TableColumnEntity("传输对象流","",""),
            new TableColumnEntity("端口B","",""),
            new TableColumnEntity("端口B属性","",""),
            new TableColumnEntity("组成部分B","",""),

            new TableColumnEntity("连接器名称",this.GetSchemaProperty(ids,"name")?.Id,""),
            new TableColumnEntity("所属元素",this.GetSchemaProperty(ids,"owner")?.Id,""),
            new TableColumnEntity("应用构造型",this.GetSchemaProperty(ids,"Applied Stereotype")?.Id,""),
            new TableColumnEntity("合约",this.GetSchemaProperty(ids,"contract")?.Id,""),
            new TableColumnEntity("连接器种类",this.GetSchemaProperty(ids,"kind")?.Id,""),
            new TableColumnEntity("类型",this.GetSchemaProperty(ids,"type") ?.Id,""),
            new TableColumnEntity("连接器描述",this.GetSchemaProperty(ids,"To Do") ?.Id,""),
            new TableColumnEntity("文档",this.GetSchemaProperty(ids,"Documention")?.Id,""),
            new TableColumnEntity("元素ID","",""),
            new TableColumnEntity("应用构造型(连接器端A)","",""),
            new TableColumnEntity("连接角色(连接器端A)","",""),
            new TableColumnEntity("多重性(连接器端A)","",""),
            new TableColumnEntity("描述(连接器端A)","",""),
            new TableColumnEntity("元素ID(连接器端A)","",""),
            new TableColumnEntity("图像(连接器端A)","",""),
            new TableColumnEntity("应用构造型(连接器端B)","",""),
            new TableColumnEntity("连接角色(连接器端B)","",""),
            new TableColumnEntity("多重性(连接器端B)","",""),
            new TableColumnEntity("描述(连接器端B)","",""),
            new TableColumnEntity("元素ID(连接器端B)","",""),
            new TableColumnEntity("图像(连接器端B)","","")
        };
        // Repeats the fixedCols entries from 连接器名称 onward and adds 元素Type. The seven part, port
        // and flow columns are left out of this list.
        CustomHideColumns = new List<TableColumnEntity>()
        {
            new TableColumnEntity("连接器名称",this.GetSchemaProperty(ids,"name")?.Id,""),
            new TableColumnEntity("所属元素",this.GetSchemaProperty(ids,"owner")?.Id,""),
            new TableColumnEntity("应用构造型",this.GetSchemaProperty(ids,"Applied Stereotype")?.Id,""),
            new TableColumnEntity("合约",this.GetSchemaProperty(ids,"contract")?.Id,""),
            new TableColumnEntity("连接器种类",this.GetSchemaProperty(ids,"kind")?.Id,""),
            new TableColumnEntity("类型",this.GetSchemaProperty(ids,"type") ?.Id,""),
            new TableColumnEntity("连接器描述",this.GetSchemaProperty(ids,"To Do") ?.Id,""),
            new TableColumnEntity("文档",this.GetSchemaProperty(ids,"Documention")?.Id,""),
            new TableColumnEntity("元素ID","",""),
            new TableColumnEntity("应用构造型(连接器端A)","",""),
            new TableColumnEntity("连接角色(连接器端A)","",""),
            new TableColumnEntity("多重性(连接器端A)","",""),
            new TableColumnEntity("描述(连接器端A)","",""),
            new TableColumnEntity("元素ID(连接器端A)","",""),
            new TableColumnEntity("图像(连接器端A)","",""),
            new TableColumnEntity("应用构造型(连接器端B)","",""),
            new TableColumnEntity("连接角色(连接器端B)","",""),
            new TableColumnEntity("多重性(连接器端B)","",""),
            new TableColumnEntity("描述(连接器端B)","",""),
            new TableColumnEntity("元素ID(连接器端B)","",""),
            new TableColumnEntity("图像(连接器端B)","",""),
            new TableColumnEntity("元素Type",this.GetSchemaProperty(ids,"datatype")?.Id,"")
        };
    }

    /// <summary>
    /// Key is set equal to Caption. That makes column.Key, stored as each cell's ColumnId, the same
    /// text that CreateSysCellBy switches on.
    /// </summary>
    public override SysColumn GetSpecialSysColumn(TableColumnEntity tableColumn)
    {
        return new SysColumn()
        {
            Caption = tableColumn.Caption,
            Key = tableColumn.Caption
        };
    }

    /// <summary>
    /// Picks a cell builder by exact caption text. A caption must match the strings used in
    /// InitData character for character, or it falls to the base default.
    /// </summary>
    public override SysCell CreateSysCellBy(DataItem data, SysColumn column)
    {
        SysCell cell = new SysCell();
        switch (column.Caption)
        {
            case "组成部分A":
                GetConnectorEndData(cell, data, column, CellTitleCaption.PartA);
                break;
            case "组成部分A类型":
                GetConnectorEndData(cell, data, column, CellTitleCaption.PartAType);
                break;
            case "组成部分B":
                GetConnectorEndData(cell, data, column, CellTitleCaption.PartB);
                break;
            case "组成部分B类型":
                GetConnectorEndData(cell, data, column, CellTitleCaption.PartBType);
                break;
            case "端口A":
                GetConnectorEndData(cell, data, column, CellTitleCaption.PortA);
                break;
            case "端口B":
                GetConnectorEndData(cell, data, column, CellTitleCaption.PortB);
                break;
            case "端口A属性":
                GetPortFeaturesData(cell, data, column);
                break;
            case "端口B属性":
                GetPortFeaturesData(cell, data, column, false);
                break;
            // Shows the items conveyed by the connector's information flows. Each flow's
            // "conveyed" value is split on ';' and each id is resolved. For example, two flows
            // conveying "a;b" and "c", where b does not resolve, give "a;c". An item conveyed by
            // two flows appears twice.
            case "传输对象流":
                cell.RowId = data.Id;
                cell.ColumnId = column.Key;
                MultiElementReadonlyEditor editor = new MultiElementReadonlyEditor();
                editor.InstantiatedEditor();
                cell.Editor = editor;
                List<DataItem> datas = GetItemFlowDatasOfConnector(data);
                if (datas?.Count > 0)
                {
                    List<DataItem> connDatas = [];
                    foreach (DataItem item in datas)
                    {
                        if (item.TryGetDataProperty("conveyed", out DataProperty prop))
                        {
                            var strs = prop.Value.ToListBySplit(";");
                            if (strs != null)
                            {
                                foreach (var str in strs)
                                {
                                    // Ids that are not in the current work are skipped silently.
                                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(str, out DataItem dataItem))
                                    {
                                        connDatas.Add(dataItem);
                                    }
                                }
                            }
                        }
                    }
                    // When no conveyed item resolves, the editor gets no default value, so the
                    // cell shows empty.
                    if (connDatas.Count > 0)
                    {
                        editor.SetDefaultValue(string.Join(";", connDatas.Select(x => x.Id)));
                    }
                }
                break;
            case "应用构造型(连接器端A)":
                GetConnectorEndCellData(cell, data, column);
                break;
            case "应用构造型(连接器端B)":
                GetConnectorEndCellData(cell, data, column, false);
                break;
            case "连接角色(连接器端A)":
                GetConnectorRoleData(cell, data, column);
                break;
            case "连接角色(连接器端B)":
                GetConnectorRoleData(cell, data, column, false);
                break;
            case "多重性(连接器端A)":
                GetMultiPropertyCellData(cell, data, column);
                break;
            case "多重性(连接器端B)":
                GetMultiPropertyCellData(cell, data, column, false);
                break;
            case "描述(连接器端A)":
                GetToDoPropertyCellData(cell, data, column);
                break;
            case "描述(连接器端B)":
                GetToDoPropertyCellData(cell, data, column, false);
                break;
            // Shows the connector's own id, with the connector itself as TagData.
            case "元素ID":
                {
                    cell.RowId = data.Id;
                    cell.ColumnId = column.Key;
                    TableStringEditor tableEditor = new TableStringEditor();
                    tableEditor.InstantiatedEditor();
                    tableEditor.TagData = data;
                    cell.Editor = tableEditor;
                    tableEditor.SetDefaultValue(data.Id);
                }
                break;
            case "元素ID(连接器端A)":
                GetEndElementIdCellData(cell, data, column);
                break;
            case "元素ID(连接器端B)":
                GetEndElementIdCellData(cell, data, column, false);
                break;
            case "图像(连接器端A)":
                GetEndImageData(cell, data, column);
                break;
            case "图像(连接器端B)":
                GetEndImageData(cell, data, column, false);
                break;
            default:
                cell = base.CreateSysCellBy(data, column);
                break;
        }
        return cell;
    }
    /// <summary>
    /// Resolves one end-related element for the part, part-type and port columns, and shows it in a
    /// read-only single-element editor. If nothing resolves, the cell keeps the connector's RowId
    /// and the editor stays empty.
    /// </summary>
    private void GetConnectorEndData(SysCell cell, DataItem connData, SysColumn column, CellTitleCaption cellTitle)
    {
        DataItem partData = null;
        cell.RowId = connData.Id;
        cell.ColumnId = column.Key;
        SingleElementReadonlyEditor editor = new SingleElementReadonlyEditor();
        editor.InstantiatedEditor();
        editor.TagData = partData;
        cell.Editor = editor;
        switch (cellTitle)
        {
            case CellTitleCaption.PartA:
                // The part for end A depends on the source element. A source deriving from
                // Property is the part itself. A source deriving from Port leads to the part that
                // owns the port, found through GetConnectorEndPartWithPort. The two checks are
                // independent, so when a schema derives from both, the Port result is assigned
                // last and wins.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(connData.SourceId, out DataItem partAtem))
                {
                    if (partAtem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property")))
                    {
                        partData = partAtem;
                    }

                    if (partAtem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                    {
                        partData = GetConnectorEndPartWithPort(connData);
                    }
                }
                break;
            case CellTitleCaption.PartB:
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(connData.TargetId, out DataItem partBatem))
                {
                    if (partBatem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property")))
                    {
                        partData = partBatem;
                    }

                    if (partBatem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                    {
                        partData = GetConnectorEndPartWithPort(connData, false);
                    }
                }
                break;
            // The port column is filled only when the source element derives from Port. Otherwise
            // the cell stays empty.
            case CellTitleCaption.PortA:
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(connData.SourceId, out DataItem portAtem)
                    && portAtem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                {
                    partData = portAtem;
                }
                break;
            case CellTitleCaption.PortB:
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(connData.TargetId, out DataItem portBatem) &&
                     portBatem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                {
                    partData = portBatem;
                }
                break;
            // The type column first finds the part as above, but here the checks are exclusive: a
            // source deriving from Property is used as is, and the Port branch is not tried. The
            // part's "type" property value is then resolved as an item id, and that item is shown.
            case CellTitleCaption.PartAType:
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(connData.SourceId, out DataItem partAtm)) //  Part A
                {
                    DataItem endTm = null;
                    if (partAtm.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property")))
                    {
                        endTm = partAtm;
                    }
                    else if (partAtm.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                    {
                        endTm = GetConnectorEndPartWithPort(connData, true);
                    }
                    if (endTm != null && endTm.TryGetDataProperty("type", out DataProperty tm) &&
                        SingleApp.Instance().CurrentWork.TryGetDataItem(tm.Value, out DataItem text))
                    {
                        partData = text;
                    }
                }
                break;
            case CellTitleCaption.PartBType:
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(connData.TargetId, out DataItem partBm))
                {
                    DataItem endTm = null;
                    if (partBm.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property")))
                    {
                        endTm = partBm;
                    }
                    else if (partBm.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
                    {
                        endTm = GetConnectorEndPartWithPort(connData, false);
                    }
                    if (endTm != null && endTm.TryGetDataProperty("type", out DataProperty tm) &&
                         SingleApp.Instance().CurrentWork.TryGetDataItem(tm.Value, out DataItem text))
                    {
                        partData = text;
                    }
                }
                break;
        }

        // A resolved element takes over the row id and tag, so the cell refers to the part, port
        // or type rather than to the connector.
        if (partData != null)
        {
            cell.RowId = partData.Id;
            editor.SetDefaultValue(partData.Id);
            editor.TagData = partData;
        }
    }
    /// <summary>
    /// Finds the part that holds the port at one connector end. It first reads the connector's
    /// "end" list through IDataPropertyAccess and takes id 0 for end A or id 1 for end B. It then
    /// follows that end's "partWithPort" value. For example, "e1;e2" with isFirst false gives e2,
    /// and if e2.partWithPort is "p7", p7 is returned.
    /// </summary>
    private DataItem GetConnectorEndPartWithPort(DataItem connData, bool isFirst = true)
    {
        DataItem partData = null;
        if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var service))
        {
            string value = service.GetRealValueOfProperty(connData, "end");
            var ids = value.ToListBySplit(";");
            // With fewer than two ids, including an "end" value holding only one id, this path is
            // skipped and the owner fallback below is used.
            if (ids.Length >= 2)
            {
                string id = isFirst ? ids.First() : ids[1];
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem port) &&
                 port.TryGetDataProperty("partWithPort", out DataProperty prop) &&
                 SingleApp.Instance().CurrentWork.TryGetDataItem(prop.Value, out DataItem parText))
                {
                    partData = parText;
                }
            }
        }
        // Fallback when the service is missing, the "end" list is too short, or partWithPort does
        // not resolve. It returns the owner of the source or target element, which is the result
        // of that OwnerId lookup.
        if (partData == null)
        {
            string endId = isFirst ? connData.SourceId : connData.TargetId;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(endId, out DataItem portA))
            {
                SingleApp.Instance().CurrentWork.TryGetDataItem(portA.OwnerId, out partData);
            }
        }
        return partData;
    }
    /// <summary>
    /// Fills a port-feature column with a read-only multi-element editor. When features are found,
    /// RowId moves to the source or target element id and TagData becomes the feature list.
    /// Otherwise both still refer to the connector.
    /// </summary>
    private void GetPortFeaturesData(SysCell cell, DataItem connData, SysColumn column, bool isFirst = true)
    {
        cell.RowId = connData.Id;
        cell.ColumnId = column.Key;
        MultiElementReadonlyEditor editor = new MultiElementReadonlyEditor();
        editor.InstantiatedEditor();
        editor.TagData = connData;
        cell.Editor = editor;
        List<DataItem> datas = GetPortFeaturesDatas(connData, isFirst);
        if (datas?.Count > 0)
        {
            cell.RowId = isFirst ? connData.SourceId : connData.TargetId;
            editor.TagData = datas;
            editor.SetDefaultValue(string.Join(";", datas.Select(o => o.Id)));
        }
    }
    /// <summary>
    /// Collects features only when the chosen end element derives from Port and the property
    /// service is available. The port's own "feature" ids are added first, then the "feature" ids
    /// of the port's type, with no removal of duplicates. For example, a port with "f1" whose type
    /// has "f1;f2" yields [f1, f1, f2] when all of them resolve.
    /// </summary>
    private List<DataItem> GetPortFeaturesDatas(DataItem connData, bool isFirst = true)
    {
        List<DataItem> datas = [];
        string scrTgtId = isFirst ? connData.SourceId : connData.TargetId;
        if (SingleApp.Instance().CurrentWork.TryGetDataItem(scrTgtId, out DataItem endData)
            && endData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port"))
            && DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var service))
        {
            string value = service.GetRealValueOfProperty(endData, "feature");
            string[] bundles = value.ToListBySplit(";");
            if (bundles?.Length > 0)
            {
                foreach (string bundle in bundles)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(bundle, out DataItem data))
                    {
                        datas.Add(data);
                    }
                }
            }
            // The port's "type" value is resolved as an item, and that item's features are
            // appended after the port's own.
            if (endData.TryGetDataProperty("type", out DataProperty prop) &&
                SingleApp.Instance().CurrentWork.TryGetDataItem(prop.Value, out DataItem partType))
            {
                string partTypeVal = service.GetRealValueOfProperty(partType, "feature");
                string[] typeBundles = partTypeVal.ToListBySplit(";");
                if (typeBundles?.Length > 0)
                {
                    foreach (string bundle in typeBundles)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(bundle, out DataItem data))
                        {
                            datas.Add(data);
                        }
                    }
                }
            }
        }
        return datas;
    }
    /// <summary>
    /// Returns the targets of relations whose source is this connector, keeping only those whose
    /// schema derives from InformationFlow. The result is an empty list when the connector has no
    /// outgoing relations.
    /// </summary>
    private List<DataItem> GetItemFlowDatasOfConnector(DataItem connData)
    {
        List<DataItem> datas = [];
        if (SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(connData.Id, out List<DataRelation> srcRels))
        {
            foreach (DataRelation relation in srcRels)
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(relation.TargetId, out DataItem target) && target.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InformationFlow")))
                {
                    datas.Add(target);
                }
            }
        }
        return datas;
    }

    /// <summary>
    /// Shows the applied stereotypes of the connector end item taken from the "end" list, not of
    /// the source or target element. RowId stays the connector's id.
    /// </summary>
    private void GetConnectorEndCellData(SysCell cell, DataItem connData, SysColumn column, bool isFirst = true)
    {
        cell.RowId = connData.Id;
        cell.ColumnId = column.Key;
        MultiElementReadonlyEditor editor = new MultiElementReadonlyEditor();
        editor.InstantiatedEditor();
        cell.Editor = editor;
        DataItem end = GetConnectorEnd(connData, isFirst);
        List<DataItem> datas = GetEndDataApplyStereotypeDatas(end);
        if (datas?.Count > 0)
        {
            editor.SetDefaultValue(string.Join(";", datas.Select(x => x.Id)));
        }
    }
    /// <summary>
    /// Returns the connector end item at index 0 (end A) or index 1 (end B) of the connector's
    /// "end" property; ids after the second are ignored. It returns null when the service is
    /// unavailable, the list has fewer than two ids, or the lookup fails. Every end-property column
    /// below depends on this.
    /// </summary>
    private DataItem GetConnectorEnd(DataItem connData, bool isFirst = true)
    {
        DataItem? end = null;
        if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var service))
        {
            string value = service.GetRealValueOfProperty(connData, "end");
            var ids = value.ToListBySplit(";");
            if (ids.Length >= 2)
            {
                string id = isFirst ? ids.First() : ids[1];
                SingleApp.Instance().CurrentWork.TryGetDataItem(id, out end);
            }
        }
        return end;
    }

    /// <summary>
    /// A null end, or an end without an "Applied Stereotype" property, gives an empty list. Ids in
    /// that property that do not resolve are dropped.
    /// </summary>
    private List<DataItem> GetEndDataApplyStereotypeDatas(DataItem endData)
    {
        List<DataItem> datas = new List<DataItem>();
        if (endData != null && endData.TryGetDataProperty("Applied Stereotype", out DataProperty appAppSte))
        {
            var ids = appAppSte.Value.ToListBySplit(";");
            if (ids != null)
            {
                foreach (var id in ids)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem data))
                    {
                        datas.Add(data);
                    }
                }
            }
        }
        return datas;
    }
    /// <summary>
    /// The role column shows the element the connector attaches to, taken from SourceId or TargetId
    /// rather than from the "end" list. Row and tag stay on the connector.
    /// </summary>
    private void GetConnectorRoleData(SysCell cell, DataItem connData, SysColumn column, bool isFirst = true)
    {
        cell.RowId = connData.Id;
        cell.ColumnId = column.Key;
        SingleElementReadonlyEditor editor = new SingleElementReadonlyEditor();
        editor.InstantiatedEditor();
        editor.TagData = connData;
        cell.Editor = editor;
        string endId = isFirst ? connData.SourceId : connData.TargetId;
        if (SingleApp.Instance().CurrentWork.TryGetDataItem(endId, out DataItem data))
        {
            editor.SetDefaultValue(data.Id);
        }

    }
    /// <summary>
    /// Shows the end's "multiplicity" text in a string editor. When the property exists, RowId and
    /// TagData point at the end item instead of the connector.
    /// </summary>
    private void GetMultiPropertyCellData(SysCell cell, DataItem connData, SysColumn column, bool isFirst = true)
    {
        cell.RowId = connData.Id;
        cell.ColumnId = column.Key;
        TableStringEditor editor = new TableStringEditor();
        editor.InstantiatedEditor();
        editor.TagData = connData;
        cell.Editor = editor;
        DataItem end = GetConnectorEnd(connData, isFirst);
        if (end != null && end.TryGetDataProperty("multiplicity", out DataProperty prop))
        {
            cell.RowId = end.Id;
            editor.TagData = end;
            editor.SetDefaultValue(prop.Value);
        }
    }
    /// <summary>
    /// Same pattern as the multiplicity column, reading the end's "To Do" property for the
    /// description column.
    /// </summary>
    private void GetToDoPropertyCellData(SysCell cell, DataItem connData, SysColumn column, bool isFirst = true)
    {
        cell.RowId = connData.Id;
        cell.ColumnId = column.Key;
        TableStringEditor editor = new TableStringEditor();
        editor.InstantiatedEditor();
        editor.TagData = connData;
        cell.Editor = editor;
        DataItem end = GetConnectorEnd(connData, isFirst);
        if (end != null && end.TryGetDataProperty("To Do", out DataProperty prop))
        {
            cell.RowId = end.Id;
            editor.TagData = end;
            editor.SetDefaultValue(prop.Value);
        }
    }
    /// <summary>
    /// Shows the id of the connector end item from the "end" list. If no end resolves, the cell
    /// stays empty and refers to the connector.
    /// </summary>
    private void GetEndElementIdCellData(SysCell cell, DataItem connData, SysColumn column, bool isFirst = true)
    {
        cell.RowId = connData.Id;
        cell.ColumnId = column.Key;
        TableStringEditor editor = new TableStringEditor();
        editor.InstantiatedEditor();
        editor.TagData = connData;
        cell.Editor = editor;
        DataItem end = GetConnectorEnd(connData, isFirst);
        if (end != null)
        {
            cell.RowId = end.Id;
            editor.TagData = end;
            editor.SetDefaultValue(end.Id);
        }
    }
    /// <summary>
    /// Shows the icon that ImageProvider returns for the end item's schema id. A null end or a null
    /// image leaves the editor without a value.
    /// </summary>
    private void GetEndImageData(SysCell cell, DataItem connData, SysColumn column, bool isFirst = true)
    {
        cell.RowId = connData.Id;
        cell.ColumnId = column.Key;
        ImageEditor editor = new ImageEditor();
        editor.InstantiatedEditor();
        editor.TagData = connData;
        cell.Editor = editor;
        DataItem end = GetConnectorEnd(connData, isFirst);
        if (end != null)
        {
            Bitmap image = ImageProvider.Instance().GetImageBySchemaId(end.SchemaId);
            if (image != null)
            {
                editor.SetDefaultValue(image);
            }
        }
    }
}

/// <summary>
/// 连接器端列：组成部分、组成部分类型、端口（A 为源端，B 为目标端）
/// </summary>
public enum CellTitleCaption
{
    /// <summary>
    /// Values passed to GetConnectorEndData to choose which end element a cell resolves.
    /// </summary>
    PartA,
    /// <summary>
    /// Selects the item named by part A's "type" property, not part A itself.
    /// </summary>
    PartAType,
    PartB,
    PartBType,
    /// <summary>
    /// Filled only when the connector's source element derives from Port.
    /// </summary>
    PortA,
    PortB
}
