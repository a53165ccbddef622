/*
 * Swaps the row and column settings of the matrix, handles the matrix's click, double-click and
 * pointer events, formats names for export, and dispatches popup-menu item clicks. Row and column
 * settings live as named data properties on MainData; ChangeAxes swaps each row/column pair there,
 * then rebuilds the toolbar buttons and reloads the data. A double-click on a data cell either
 * opens a relation-type menu or creates or deletes a relation in one step, depending on how many
 * relation types apply and how many relations the cell already holds. Pointer presses choose, by
 * hit region and current selection, between showing properties and opening one of several popup
 * menus. Menu handlers read their payload from the clicked MenuItem's Tag.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.UI.Views;
using MelveRel.Controls.Matrix.Common;
using MelveRel.Controls.Matrix.Models;
using DataRelation = MelveRel.Controls.Matrix.Models.DataRelation;
using MelveRel.Controls.Matrix.Views;
using MelveRel.Modelib.Common;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DynamicData;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.PubControl.ViewModels;
using PropertyTabType = GARVELIO.MelveRel.CommonClass.PropertyTabType;
using DataTable = System.Data.DataTable;

namespace GARVELIO.MelveRel.UI.ViewModels;

public partial class MatrixViewModel : BaseChildViewModel, ITableMatrixOperate
{
    #region 方法 =============================================================
    /// <summary>
    /// Swaps each row/column setting pair on MainData, then rebuilds the toolbar state and reloads
    /// the data source. Each pair reads the column value into a temporary, and writes only if the
    /// row property exists. So a missing row property leaves both sides unchanged. A missing column
    /// property writes an empty string into the row side, e.g. rowScope "A" with no columnScope
    /// gives columnScope "A" and rowScope "".
    /// </summary>
    private void ChangeAxes()
    {
        // Despite its name, this holds the former column element type, which becomes the new row
        // element type. colEleType likewise holds the former column scope.
        string rowElementType = "";
        string colEleType = "";
        string order1 = "", order2 = "";
        string removeItem1 = string.Empty;
        string ownerMode1 = string.Empty;
        string collTree1 = string.Empty;
        if (dataPropertyAccess != null)
        {
            var colEleTypeObj = dataPropertyAccess.GetDataPropertyBy(MainData, "columnElementType");
            if (colEleTypeObj != null)
            {
                rowElementType = colEleTypeObj.Value;
            }
            var rowEleTypeObj = dataPropertyAccess.GetDataPropertyBy(MainData, "rowElementType");
            if (rowEleTypeObj != null)
            {
                MainData.TrySetDataPropertyValue("columnElementType", rowEleTypeObj.Value);
                MainData.TrySetDataPropertyValue("rowElementType", rowElementType);
            }
            var colScope_ = dataPropertyAccess.GetDataPropertyBy(MainData, "columnScope");
            if (colScope_ != null)
            {
                colEleType = colScope_.Value;
            }
            var rowScope_ = dataPropertyAccess.GetDataPropertyBy(MainData, "rowScope");
            if (rowScope_ != null)
            {
                MainData.TrySetDataPropertyValue("columnScope", rowScope_.Value);
                MainData.TrySetDataPropertyValue("rowScope", colEleType);
            }
            // Index 2 is the two-way direction (see the int overload of
            // DerictionSelectedIndexChanged), which stays the same after a swap. Otherwise the
            // first entry of directions that differs from the current selection is stored.
            if (SelectDirectionIndex != 2)
            {
                var select = SelectDirection;
                MainData.TrySetDataPropertyValue("direction", directions.FirstOrDefault(o => o != select));
            }
            var colOwner = dataPropertyAccess.GetDataPropertyBy(MainData, "columnOwnerDisplayMode");
            if (colOwner != null)
            {
                ownerMode1 = colOwner.Value;
            }
            var rowOwner = dataPropertyAccess.GetDataPropertyBy(MainData, "rowOwnerDisplayMode");
            if (rowOwner != null)
            {
                MainData.TrySetDataPropertyValue("columnOwnerDisplayMode", rowOwner.Value);
                MainData.TrySetDataPropertyValue("rowOwnerDisplayMode", ownerMode1);
            }
            var colSort = dataPropertyAccess.GetDataPropertyBy(MainData, "columnSortingMode");
            if (colSort != null)
            {
                order1 = colSort.Value;
            }
            var rowSort = dataPropertyAccess.GetDataPropertyBy(MainData, "rowSortingMode");
            if (rowSort != null)
            {
                MainData.TrySetDataPropertyValue("columnSortingMode", rowSort.Value);
                MainData.TrySetDataPropertyValue("rowSortingMode", order1);
            }
            var colRemoveItem = dataPropertyAccess.GetDataPropertyBy(MainData, "removeColumnElement");
            if (colRemoveItem != null)
            {
                removeItem1 = colRemoveItem.Value;
            }
            var rowRemoveItem = dataPropertyAccess.GetDataPropertyBy(MainData, "removeRowElement");
            if (rowRemoveItem != null)
            {
                MainData.TrySetDataPropertyValue("removeColumnElement", rowRemoveItem.Value);
                MainData.TrySetDataPropertyValue("removeRowElement", removeItem1);
            }
            var colCustomOrder = dataPropertyAccess.GetDataPropertyBy(MainData, "columnCustomOrder");
            if (colCustomOrder != null)
            {
                order2 = colCustomOrder.Value;
            }
            var rowCustomOrder = dataPropertyAccess.GetDataPropertyBy(MainData, "rowCustomOrder");
            if (rowCustomOrder != null)
            {
                MainData.TrySetDataPropertyValue("columnCustomOrder", rowCustomOrder.Value);
                MainData.TrySetDataPropertyValue("rowCustomOrder", order2);
            }
            var colCollTree = dataPropertyAccess.GetDataPropertyBy(MainData, "columnCollapsedNodes");
            if (colCollTree != null)
            {
                collTree1 = colCollTree.Value;
            }
            var rowCollTree = dataPropertyAccess.GetDataPropertyBy(MainData, "rowCollapsedNodes");
            if (rowCollTree != null)
            {
                MainData.TrySetDataPropertyValue("columnCollapsedNodes", rowCollTree.Value);
                MainData.TrySetDataPropertyValue("rowCollapsedNodes", collTree1);
            }
        }
        // These calls sit outside the null check, so the buttons, record data and data source are
        // refreshed even when dataPropertyAccess is null and nothing was swapped.
        SetBtnRowRangeData();
        SetBtnColRangeData();
        SetBtnRowElemenTypeData();
        SetBtnColElementTypeData();
        SetBtnDirectData();
        SetRecordData();
        LoadDataSource();
    }
    /// <summary>
    /// Turns a semicolon-separated id list into captions, each followed by ';'. Relation items use
    /// their relation caption. Ids not found in the current work are skipped, e.g. "a;b" with only
    /// a known gives "CaptionA;". ids must not be null, since Split is called on it.
    /// </summary>
    private string GetRangeText(string ids)
    {
        string names = string.Empty;
        var strs = ids.Split(';');
        if (strs == null) return names;

        for (int m = 0, n = strs.Length; m < n; m++)
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(strs[m], out var item))
            {
                var name = item.GetCaptionOfNode();
                if (item.GetDataType() == EnumDataType.Relation)
                {
                    name = item.GetRelationNodeCaption();
                }
                names += name + ";";
            }
        }
        return names;
    }
    private DataTable GetDataTable()
    {
        DataTable dtFlag = null;

        return dtFlag;
    }

    /// <summary>
    /// async void: an exception here cannot reach a caller, so everything is wrapped in the try and
    /// only logged to the console.
    /// </summary>
    private async void Export()
    {
        try
        {
            var fileDialog = new SaveFileDialog
            {
                Title = "导出表格数据",
                Filters = new List<FileDialogFilter>() { new FileDialogFilter() { Name = "Excel 文件", Extensions = { "xlsx" } } },
                DefaultExtension = ("xlsx")
            };
            // The suggested file name is the matrix item's Value plus the .xlsx extension.
            fileDialog.InitialFileName = MainData.Value + ".xlsx";
            var fielName = await fileDialog.ShowAsync((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
            // A cancelled dialog returns null, so a null, empty or blank path ends the export
            // here.
            if (string.IsNullOrWhiteSpace(fielName))
            {
                return;
            }
            DataTable data = GetDataTable();
            if (data == null)
            {
                data = new DataTable();
                var ver = MelveRelMatrix.VerTree.AllNodes;
                var hor = MelveRelMatrix.HorTree.AllNodes;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("矩阵导出Excel异常:" + ex.Message);
        }
    }

    /// <summary>
    /// Applies only to items of one fixed schema id that have a package owner in the current work.
    /// If the named scope property is missing or has an empty value, it is refreshed with the
    /// owner's id. A non-empty existing scope is left untouched.
    /// </summary>
    private void SetScope(DataItem dataItem, string scopeName)
    {
        if (dataItem.SchemaId == "8398650c-e9cf-4fe7-914e-d18f935b5e7e" && SingleApp.Instance().CurrentWork.TryGetPackageOwner(dataItem.Id, out var owner))
        {
            if (dataItem.TryGetDataProperty(scopeName, out var dataProperty))
            {
                if (string.IsNullOrEmpty(dataProperty.Value))
                {
                    RefreshProperty(scopeName, owner.Id, "");

                }
            }
            else
            {
                RefreshProperty(scopeName, owner.Id, "");
            }
        }
    }
    /// <summary>
    /// Collects the keys of the row and column element-type dictionaries, with column keys already
    /// present from the rows skipped. Each key is then mapped to the id of its customization item
    /// when one exists; otherwise the key itself is kept. E.g. row keys {T1}, column keys {T1, T2},
    /// where only T2 has a customization item C, give [T1, C.Id].
    /// </summary>
    private List<string> GetCustomIdsByElementType()
    {
        List<string> customIds = new List<string>();
        List<string> types = new List<string>();
        if (_rowElementTypeDic != null)
        {
            types = _rowElementTypeDic.Select(o => o.Key).ToList();
        }
        if (_colElementTypeDic != null)
        {
            var list = _colElementTypeDic.Select(o => o.Key).ToList();
            types.AddRange(list.Where(o => !types.Contains(o)));
        }

        types.ForEach(o =>
        {
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(o, out var c))
            {
                customIds.Add(c.Id);
            }
            else
            {
                customIds.Add(o);

            }
        });

        return customIds;
    }

    private void SetBarItemEnabled(bool isEditState = true)
    {

    }

    /// <summary>
    /// The header and the settings panel are shown as opposites. The persisted suppressCriteriaArea
    /// value is the inverse flag as bool.ToString text, so isVisible true stores "False".
    /// </summary>
    private void SetHeadVisible(bool isVisible)
    {
        IsVisibleHead = isVisible;
        IsShowSet = !isVisible;
        RefreshProperty("suppressCriteriaArea", (!isVisible).ToString());
    }

    /// <summary>
    /// Writes the direction property only when a matrix control exists and _isTriggerDirection is
    /// set. With the flag cleared, the selection changes without being persisted.
    /// </summary>
    private void DerictionSelectedIndexChanged(string deriction)
    {
        if (MelveRelMatrix != null && _isTriggerDirection)
        {
            RefreshProperty("direction", deriction);
        }
    }

    /// <summary>
    /// Same guard as the direction handler, using _isTriggerShowType, for the showElement property.
    /// </summary>
    private void ShowTypeSelectedIndexChanged(string showType)
    {
        if (MelveRelMatrix != null && _isTriggerShowType)
        {
            RefreshProperty("showElement", showType);
        }
    }


    /// <summary>
    /// Maps the selector index to the matrix arrow direction: 0 row to column, 1 column to row, 2
    /// both ways. Any other index is ignored.
    /// </summary>
    private void DerictionSelectedIndexChanged(int derictionIndex)
    {
        if (MelveRelMatrix != null)
        {
            switch (derictionIndex)
            {
                case 0:
                    MelveRelMatrix.ChangeArrowDirection(DirectioinType.row_to_col);
                    break;
                case 1:
                    MelveRelMatrix.ChangeArrowDirection(DirectioinType.col_to_row);
                    break;
                case 2:
                    MelveRelMatrix.ChangeArrowDirection(DirectioinType.Double);
                    break;
            }
        }
    }
    /// <summary>
    /// Formats an element's qualified name as "Name[Path]", using the last "::" as the split, e.g.
    /// "Pkg::Sub::Block" becomes "Block[Pkg::Sub]". Names under "SysML Profile::" lose that prefix
    /// and take the node caption as the name, so "SysML Profile::Blocks::X" gives
    /// "&lt;caption&gt;[Blocks]". Ids that resolve to no item but are basic data types come back
    /// unchanged. Any other case returns the qualified name as looked up.
    /// </summary>
    private string MelveRelMatrix_GetExportFullName(string id)
    {
        string qualifiedName = DataExtends.QualifiedName(SingleApp.Instance().CurrentWork, id);
        bool isSysml = false;
        if (!string.IsNullOrEmpty(qualifiedName) && SingleApp.Instance().CurrentWork.TryGetDataItem(id, out var dataItem))
        {

            if (qualifiedName.StartsWith("SysML Profile::"))
            {
                qualifiedName = qualifiedName.Remove(0, "SysML Profile::".Length);
                isSysml = true;
            }
            int lastIndex = qualifiedName.LastIndexOf("::");
            // A name without "::" (lastIndex −1) is kept as is, apart from the SysML prefix
            // removal.
            if (lastIndex >= 0 && qualifiedName.Length > 2)
            {
                if (isSysml)
                {
                    qualifiedName = dataItem.GetCaptionOfNode() + "[" + qualifiedName.Substring(0, lastIndex) + "]";
                }
                else
                {
                    qualifiedName = qualifiedName.Substring(lastIndex + 2) + "[" + qualifiedName.Substring(0, lastIndex) + "]";
                }
            }
        }
        else if (PropertyConst.TypeOfBasicDataType.Contains(id))
        {
            qualifiedName = id;
        }
        return qualifiedName;
    }

    private string MelveRelMatrix_GetDataCellToolTip(HitTarget arg)
    {
        string result = string.Empty.Trim();
        return result;
    }

    private void MelveRelMatrix_ClickedMatrix(HitTarget hitTarget)
    {
    }


    /// <summary>
    /// Only data-cell hits do anything. A hit on a row or column header alone passes the first
    /// check but matches no later branch.
    /// </summary>
    private void MelveRelMatrix_DoubleClickedMatrix(HitTarget hitTarget)
    {
        if (hitTarget.DataCell == null && hitTarget.ColNode == null && hitTarget.RowNode == null)
        {
            return;
        }
        if (hitTarget.DataCell != null)
        {
            var rowNode = hitTarget.DataCell.RowNode;
            var colNode = hitTarget.DataCell.ColNode;
            if (rowNode == null || colNode == null)
            {
                return;
            }
            // Virtual nodes are not model elements, so relations are never created or deleted on
            // them.
            if (rowNode.IsVirtualNode || colNode.IsVirtualNode)
            {
                return;
            }

            if (_relationLineItems == null || _relationLineItems.Count == 0)
            {
                return;
            }
            var buttonItems = GetBarButtonItem(rowNode, colNode);
            if (buttonItems == null)
            {
                return;
            }
            // Only one-way relation line types are kept. The single menu choice below is looked up
            // among these, so a two-way-only type yields a null line.
            var relationItems = _relationLineItems.Where(o => o.DirectionType == (int)DirectionType.col_to_row || o.DirectionType == (int)DirectionType.row_to_col).ToList();
            var datarelations = MelveRelMatrix.GetSelectedCellsRelations();
            // direction 0 keeps relations from row to column, 1 keeps those from column to row,
            // and any other value (two-way) keeps all selected-cell relations unfiltered.
            if (direction == 0)
            {
                datarelations = datarelations.Where(o => o.SrcID == rowNode.ID && o.TrgID == colNode.ID).ToArray();
            }
            else if (direction == 1)
            {
                datarelations = datarelations.Where(o => o.SrcID == colNode.ID && o.TrgID == rowNode.ID).ToArray();
            }
            DataRelation[] relations = new DataRelation[] { };
            if (datarelations != null && datarelations.Length > 0)
            {
                // Only relations whose Tag is set are considered, since the Tag is compared with
                // the line's schema below.
                relations = datarelations.Where(o => o.Tag != null).ToArray();
            }
            // With more than one applicable relation type, the user picks from a menu placed at
            // the pointer instead of acting directly.
            if (buttonItems.Item1.Count + buttonItems.Item2.Count > 1)
            {
                var menu = ShowRelationPopupMenu(buttonItems, "0");
                menu.PlacementTarget = MelveRelMatrix;
                menu.Placement = PlacementMode.Pointer;
                menu.Open(MelveRelMatrix);
                return;
            }
            else if (buttonItems.Item1.Count + buttonItems.Item2.Count == 1)
            {

                // Exactly one relation type applies. The menu item's Tag carries the line item's
                // id, which selects the line to create.
                var item = buttonItems.Item1.Concat(buttonItems.Item2).FirstOrDefault();
                var line = relationItems.Find(o => o.Id == item.Tag as string);
                //没有关系  创建
                if (relations != null && relations.Length == 0)
                {
                    var rowItem = rowNode.Tag as DataItem;
                    var colItem = colNode.Tag as DataItem;
                    //行到列  
                    if (direction == 0)
                    {
                        OnCreateRelation(line, rowItem.Id, colItem.Id);
                    }
                    //列到行
                    else if (direction == 1)
                    {
                        OnCreateRelation(line, colItem.Id, rowItem.Id);
                    }
                    else if (direction == 2)
                    {
                        OnCreateRelation(line, rowItem.Id, colItem.Id);
                    }
                }
                //有关系但是选中了相同的  删除
                else if (relations != null && relations.Length == 1)
                {

                    // If the one existing relation is of the chosen type and still in the New tree
                    // state, a double-click removes it, so it toggles. Same-type relations in
                    // another state are left alone.
                    if (relations[0].Tag != null && line != null && relations[0].Tag.ToString().IsGeneralizationFrom(line.SchemaId))
                    {
                        if (ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(relations[0].ID) == DataItemState.New)
                        {
                            OnDeleteRelation(relations[0]);
                        }
                    }
                    else
                    {
                        // The existing relation is of another type, so the chosen type is created
                        // alongside it, using the same direction rules as the empty-cell case.
                        var rowItem = rowNode.Tag as DataItem;
                        var colItem = colNode.Tag as DataItem;
                        //行到列  
                        if (direction == 0)
                        {
                            OnCreateRelation(line, rowItem.Id, colItem.Id);
                        }
                        //列到行
                        else if (direction == 1)
                        {
                            OnCreateRelation(line, colItem.Id, rowItem.Id);
                        }
                        else if (direction == 2)
                        {
                            OnCreateRelation(line, rowItem.Id, colItem.Id);
                        }
                    }
                }
                else
                {
                    // Two or more existing relations are ambiguous, so the menu is shown instead
                    // of acting.
                    var menu = ShowRelationPopupMenu(buttonItems, "0");
                    menu.PlacementTarget = MelveRelMatrix;
                    menu.Placement = PlacementMode.Pointer;
                    menu.Open(MelveRelMatrix);
                }
            }
        }
    }


    /// <summary>
    /// Ignored entirely when the matrix is not editable. Only the first selected row node and first
    /// selected column node are used to decide what was pressed.
    /// </summary>
    private void MelveRelMatrix_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (!isEditable)
        {
            return;
        }
        MatrixTreeNode rowNode = null;
        MatrixTreeNode colNode = null;
        var rowNodes = MelveRelMatrix.GetSelectedRowNodes();
        var colNodes = MelveRelMatrix.GetSelectedColumnNodes();
        if (rowNodes?.Count > 0)
        {
            rowNode = rowNodes[0];
        }
        if (colNodes?.Count > 0)
        {
            colNode = colNodes[0];
        }
        var p = e.GetPosition(MelveRelMatrix);
        // Inside the matrix region: an empty spot shows the matrix's own properties (left) or the
        // general menu (right). A cell with real row and column nodes offers the relation menu on
        // right-click only.
        if (MelveRelMatrix.HitIsMatrixRegion(p))//点击的区域是图谱区域
        {
            if (MelveRelMatrix.HitIsNull(MelveRelMatrix.MatrixRegion, p))
            {
                if (e.GetCurrentPoint(null).Properties.PointerUpdateKind == PointerUpdateKind.LeftButtonPressed)
                {
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(MainData);
                }
                else if (e.GetCurrentPoint(null).Properties.PointerUpdateKind == PointerUpdateKind.RightButtonPressed)
                {
                    var menu = ShowPopupMenu();
                    menu.PlacementTarget = MelveRelMatrix;
                    menu.Placement = PlacementMode.Pointer;
                    menu.Open(MelveRelMatrix);
                }
            }
            else if (rowNode != null && !rowNode.IsVirtualNode && colNode != null && !colNode.IsVirtualNode)
            {
                if (e.GetCurrentPoint(null).Properties.PointerUpdateKind == PointerUpdateKind.RightButtonPressed)
                {
                    var menu = ShowRelationPopupMenu(GetBarButtonItem(rowNode, colNode), "0");
                    menu.PlacementTarget = MelveRelMatrix;
                    menu.Placement = PlacementMode.Pointer;
                    menu.Open(MelveRelMatrix);
                }
            }
        }
        else if (rowNode == null && colNode == null)
        {
            if (e.GetCurrentPoint(null).Properties.PointerUpdateKind == PointerUpdateKind.LeftButtonPressed)
            {
                GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(MainData);
            }
            else if (e.GetCurrentPoint(null).Properties.PointerUpdateKind == PointerUpdateKind.RightButtonPressed)
            {
                var menu = ShowPopupMenu();
                menu.PlacementTarget = MelveRelMatrix;
                menu.Placement = PlacementMode.Pointer;
                menu.Open(MelveRelMatrix);
            }
        }
        else if (rowNode == null && colNode != null)
        {
            if (e.GetCurrentPoint(null).Properties.PointerUpdateKind == PointerUpdateKind.RightButtonPressed)
            {
                var menu = ShowHeaderPopupMenu();
                menu.PlacementTarget = MelveRelMatrix;
                menu.Placement = PlacementMode.Pointer;
                menu.Open(MelveRelMatrix);
            }
            else if (e.GetCurrentPoint(null).Properties.PointerUpdateKind == PointerUpdateKind.LeftButtonPressed)
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(colNode.ID, out var dataItem))
                {
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(dataItem);
                }
            }
        }
        else if (rowNode != null && colNode == null)
        {
            if (e.GetCurrentPoint(null).Properties.PointerUpdateKind == PointerUpdateKind.RightButtonPressed)
            {
                var menu = ShowHeaderPopupMenu();
                menu.PlacementTarget = MelveRelMatrix;
                menu.Placement = PlacementMode.Pointer;
                menu.Open(MelveRelMatrix);
            }
            else if (e.GetCurrentPoint(null).Properties.PointerUpdateKind == PointerUpdateKind.LeftButtonPressed)
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(rowNode.ID, out var dataItem))
                {
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(dataItem);
                }
            }
        }
    }
    private void MelveRelMatrix_MouseReleased(object arg1, PointerReleasedEventArgs arg2)
    {
        var rowNodes = MelveRelMatrix.GetSelectedRowNodes();

        var colNodes = MelveRelMatrix.GetSelectedColumnNodes();
    }
    /// <summary>
    /// The menu item's Tag must hold a List&lt;DataRelation&gt;. Any other Tag, or a non-MenuItem
    /// sender, is ignored.
    /// </summary>
    private void DeleteAll_Click(object? sender, RoutedEventArgs e)
    {
        var item = sender as MenuItem;
        if (item != null)
        {
            var relations = item.Tag as List<DataRelation>;
            if (relations != null)
            {
                OnDeleteAllRelation(relations);
            }
        }
    }

    /// <summary>
    /// The Tag holds a data item id. The property form opens on the detailed-information tab only
    /// if the id resolves, but the tree is positioned on the node in every case with a string Tag.
    /// </summary>
    private void PropertyBar_Click(object sender, RoutedEventArgs e)
    {
        var item = sender as MenuItem;
        if (item != null)
        {
            var dataId = item.Tag as string;
            if (dataId != null)
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out var dataItem))
                {
                    GlobalInterfaceController.Instance().MainViewOperate.OpenPropertyForm(dataItem, PropertyTabType.DetailedInformation);
                }

                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(dataId, "Central");
            }

        }
    }

    /// <summary>
    /// Same Tag convention as PropertyBar_Click, but only positions the product tree on the node,
    /// without opening a form.
    /// </summary>
    private void FixTreePositionBar_Click(object sender, RoutedEventArgs e)
    {
        var item = sender as MenuItem;
        if (item != null)
        {
            var dataId = item.Tag as string;
            if (dataId != null)
            {
                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(dataId, "Central");
            }

        }
    }
    #endregion
}
