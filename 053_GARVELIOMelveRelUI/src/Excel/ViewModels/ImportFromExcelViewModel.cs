/*
 * Imports the rows of one Excel sheet as new model elements. Choosing a file loads every sheet
 * into a DataSet, and the chosen sheet's columns become the target tree of the mapping view. The
 * chosen element properties become its source tree, and connections between the two trees are
 * drawn by hand or by AutoConnect's name matching. The element type must be picked before
 * properties, target scope or stereotypes. On OK, each row becomes an instance of that type under
 * the chosen owner, gets the chosen stereotypes and the mapped cell values, and is stored and
 * added to the product tree.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reactive;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Controls.TreeMap.Models;
using MelveRel.Controls.TreeMap.ViewModels;
using MelveRel.DiagramMap.GarleRen;
using MelveRel.Modelib.Common;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using ReactiveUI;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataInteraction;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using Avalonia.Media.Imaging;
using System.Collections.ObjectModel;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.UI.Excel.ViewModels;

public class ImportFromExcelViewModel : SysWindow
{
    /// <summary>
    /// Workbook loaded by SelectPath, one DataTable per sheet keyed by sheet name; null until a
    /// file loads successfully, and kept unchanged when a later load fails.
    /// </summary>
    private DataSet? dataSet;
    /// <summary>
    /// Property nodes picked in the property dialog; they form the source tree, and each node's
    /// DataId decides which property a mapped cell is written to.
    /// </summary>
    private List<MTreeNodeEntity> propertiesToMapNodes = new List<MTreeNodeEntity>();
    /// <summary>
    /// Element type picked by SelectElementType; its Id is the key for the schema used to create
    /// rows, for the possible owners, and for the stereotype and property dialogs.
    /// </summary>
    private MTreeNodeEntity? _rowElementTypeNode = null;
    /// <summary>
    /// Ids of the picked stereotypes, used to widen the property choice and to preselect the
    /// stereotype dialog; the import itself works from the Stereotype text instead.
    /// </summary>
    private List<string> stereotypeIds = new List<string>();
    /// <summary>
    /// Id of the data item that will own the imported elements, set by SetDefaultTargetOwner or
    /// SelectTargetScope; OK refuses to run while it is empty.
    /// </summary>
    private string? _ownerId;

    public ImportFromExcelViewModel()
    {
        SelectPathCommand = ReactiveUI.ReactiveCommand.Create(SelectPath);
        btnElementTypeCommand = ReactiveCommand.Create(SelectElementType);
        btnPropertiesToMapCommand = ReactiveCommand.Create(SelectPropertiesToMap);
        btnTargetScopeCommand = ReactiveCommand.Create(SelectTargetScope);
        btnStereotypesCommand = ReactiveCommand.Create(SelectStereotypes);
        OKCommand = ReactiveCommand.Create(OnOkClick);
        CancelCommand = ReactiveCommand.Create(OnCancelClick);
        AutoConnectCommand = ReactiveCommand.Create(AutoConnectClick);
        // Both trees start empty, so no mapping can be drawn until a sheet and properties are
        // chosen.
        MapViewModel.SourceNodes.Clear();
        MapViewModel.TargetNodes.Clear();
    }

    /// <summary>
    /// Pairs each property under the first source root with every column under the first target
    /// root whose Name equals it exactly and case-sensitively, e.g. property "name" maps to column
    /// "name" but not to "Name". Existing mappings are kept, and a repeated click adds the same
    /// pairs again.
    /// </summary>
    private void AutoConnectClick()
    {
        if (MapViewModel.SourceNodes.Count > 0 && MapViewModel.TargetNodes.Count > 0)
        {
            foreach (var childSourceNode in MapViewModel.SourceNodes[0].Children)
            {
                foreach (var childTargetNode in MapViewModel.TargetNodes[0].Children)
                {
                    if (childSourceNode.Name == childTargetNode.Name)
                    {
                        MapViewModel.Mappings.Add(new MappingConnection(childSourceNode, childTargetNode));
                    }
                }
            }
        }
    }

    private void OnCancelClick()
    {
        CloseWindow(false);
    }

    private void OnOkClick()
    {
        // Checks run in order: owner, then at least one mapping, then a non-empty sheet; each
        // failure shows a message and leaves the window open.
        if (string.IsNullOrEmpty(_ownerId))
        {
            SysMessageBox.Show("请选择目标范围");
            return;
        }
        var newIds = new List<string>();
        var dataItems = new List<DataItem>();
        var mappings = MapViewModel.Mappings;
        if (mappings is { Count: > 0 })
        {
            var dataTable = dataSet.Tables[SelectSheet!];
            if (dataTable.Rows.Count <= 0)
            {
                SysMessageBox.Show("表格中没有要导入的数据");
                return ;
            }
            var schemaId = string.Empty;
            // If the type's schema is not found, schemaId stays empty and is still passed to
            // CreateInstance for every row.
            if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(this._rowElementTypeNode.Id, out var data))
            {
                schemaId = data.Name.ToSchemaId();
            }

            // When the owner's package is not found, no row is imported, yet the window still
            // closes with true.
            if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(_ownerId, out var customizationItem))
            {
                ProgressService.Instance().Show("正在导入Excel数据……");

                // 行遍历（主循环）
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    // A row whose instance cannot be created is skipped entirely and is neither
                    // stored nor added to the tree.
                    var item = SingleApp.Instance().CurrentWork.CreateInstance(schemaId, _ownerId);
                    if (item != null)
                    {
                        if (!string.IsNullOrEmpty(this.Stereotype))
                        {
                            // Stereotype holds names joined with ';' by SelectStereotypes; each
                            // name is turned back into an id and attached to this row's item.
                            var stereotypes = this.Stereotype.Split(';').ToList();
                            foreach (var st in stereotypes)
                            {
                                SingleApp.Instance().CurrentWork.TryAttachExtraStereotypes(item, st.ToStereotypeId());
                            }
                        }

                        // 列遍历（嵌套循环）
                        foreach (DataColumn col in dataTable.Columns)
                        {
                            // Takes the first mapping whose target node name equals this column's
                            // name; columns without a mapping leave the item untouched.
                            var mappingConnection = mappings.ToList().Find(a => a.TargetNode.Name == col.ColumnName.ToString());
                            if (mappingConnection != null)
                            {
                                var sourceNode = mappingConnection.SourceNode.Data;
                                if (sourceNode != null)
                                {
                                    var element = sourceNode as MTreeNodeEntity;
                                    if (element != null)
                                    {
                                        // A DataId that resolves to a schema property is written
                                        // by property name, with "name" going to the item's Value
                                        // (the text shown as TargetRange for owners); otherwise
                                        // the DataId itself is used as the key.
                                        if (SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(element.DataId, out var pro))
                                        {
                                            if (pro?.Name == "name")
                                            {
                                                // An empty cell holds DBNull, whose ToString gives
                                                // an empty string, so blank cells write empty text
                                                // rather than being skipped.
                                                item.Value = dataRow[col].ToString();
                                            }
                                            else
                                            {
                                                item.TrySetDataPropertyValue(pro?.Name ,dataRow[col].ToString());
                                            }
                                        }
                                        else
                                        {
                                            item.TrySetDataPropertyValueBy(element.DataId, dataRow[col].ToString());
                                        }

                                        if (!newIds.Contains(element.DataId))
                                        {
                                            newIds.Add(element.DataId);
                                        }
                                    }
                                }
                            }
                        }

                        // Each item is stored under the owner's package id as soon as its row is
                        // done, while the tree update waits for the batch.
                        DataStorageService.Instance().AddNewData(item, customizationItem.Id);
                        dataItems.Add(item);
                    }
                }

                // All created items reach the product tree in one call after the row loop.
                ProductTreeServiceProxyer.Instance().AddTreeNodes(dataItems, TreeOperate.AddNew);
                // What the sheet brought marks the project changed.
                if (dataItems.Count > 0) GlobalInterfaceController.Instance().MainViewOperate?.SetProjectStatus(ProjectStatus.Changed);

                // The progress display opened before the loop is closed only on this path.
                ProgressService.Instance().Close();
            }
        }
        else
        {
            SysMessageBox.Show("请建立映射关系");
            return;
        }

        this.CloseWindow(true);
    }

    public TitleViewModel TitleViewModel { get; set; } = new TitleViewModel()
    {
        Title = "指定新的导入选项",
        Description = "此工具允许您在将内容从Excel文件导入模型之前进行指定设置。选择Excel文件并指定元素映射选项。",
        Image = new Bitmap("Images/Assets/弹窗从Excel导入.png")
    };
    
    private string? excelPath;
    public string? ExcelPath 
    {
        get => excelPath;
        // RaiseAndSetIfChanged notifies the view only when the new text differs.
        set => this.RaiseAndSetIfChanged(ref excelPath, value);
    }

    private string? propertiesToMap;
    public string? PropertiesToMap 
    {
        get => propertiesToMap;
        // Display text only: the chosen property names joined with ';'.
        set => this.RaiseAndSetIfChanged(ref propertiesToMap, value);
    }

    private string? elementType;
    public string? ElementType 
    {
        get => elementType;
        // Display name of the chosen type; the import uses _rowElementTypeNode instead.
        set => this.RaiseAndSetIfChanged(ref elementType, value);
    }

    private string? targetRange;
    public string? TargetRange 
    {
        get => targetRange; 
        // Display value of the owner item; _ownerId holds the id actually used.
        set => this.RaiseAndSetIfChanged(ref targetRange, value);
    }

    private string? stereotype;
    public string? Stereotype 
    {
        get => stereotype;
        // Semicolon-joined stereotype names, split again in OnOkClick, so a name containing ';'
        // would split into two.
        set => this.RaiseAndSetIfChanged(ref stereotype, value);
    }

    private TreeMapViewModel treeMapViewModel = new();
    public TreeMapViewModel MapViewModel { 
        get => treeMapViewModel; 
        set => this.RaiseAndSetIfChanged(ref treeMapViewModel, value);
    }

    private ObservableCollection<string?> excelSheets = new();
    /// <summary>
    /// Sheet names in DataSet table order; SelectPath clears and refills this same collection
    /// rather than replacing it.
    /// </summary>
    public ObservableCollection<string?> ExcelSheets { 
        get => excelSheets;
        set => this.RaiseAndSetIfChanged(ref excelSheets, value);
    }

    private string? _selectSheet;
    /// <summary>
    /// Used as the table key in OnOkClick and GenerateTargetTreeNode; setting it does not rebuild
    /// the target tree by itself.
    /// </summary>
    public string? SelectSheet { 
        get => _selectSheet;
        set => this.RaiseAndSetIfChanged(ref _selectSheet, value);
    }

    /// <summary>
    /// Pre-fills the owner and its display text; a null item leaves the previous owner in place.
    /// </summary>
    public void SetDefaultTargetOwner(DataItem? data)
    {
        if (data != null)
        {
            _ownerId = data.Id;
            TargetRange = data.Value;
        }
    }
 
    #region 命令

    /// <summary>
    /// 选择Excel
    /// </summary>
    public ReactiveCommand<Unit, Unit> SelectPathCommand { set; get; }

    /// <summary>
    /// An empty or null path from the file dialog changes nothing. A new path clears the mappings
    /// and the sheet list before loading, and the first sheet is selected only if loading succeeds.
    /// </summary>
    private async void SelectPath()
    {
        var fileOperateService = CommonServiceProvider.GetService<IFileOperateService>();
        ExcelPath = await fileOperateService.OpenFileAsync("请选择Excel文件",
            "Excel文件(*.xls)|*.xls;Excel文件(*.xlsx)|*.xlsx");
        if (!string.IsNullOrEmpty(ExcelPath))
        {
            MapViewModel.Mappings.Clear();
            excelSheets.Clear();
            if (ExcelHelpService.Instance().TryGetDataTableFromExcel(ExcelPath, out var tableFromExcel))
            {
                dataSet = tableFromExcel;
                foreach (var tableFromExcelTable in dataSet.Tables)
                {
                    var dt = (DataTable)tableFromExcelTable;
                    excelSheets.Add(dt.TableName);
                }

                if (excelSheets.Count > 0)
                {
                    SelectSheet = excelSheets[0];
                }
            }
            else
            {
                await SysMessageBox.Show("Excel格式有误或文件被占用，请修改后重新导入");
            }
        }
    }

    /// <summary>
    /// The name argument is not read; the tree is built from SelectSheet, and old mappings are
    /// dropped because they reference the replaced column nodes.
    /// </summary>
    public async void OnSelectedSheetChanged(string? name)
    {
        MapViewModel.Mappings.Clear();
        MapViewModel.TargetNodes = GenerateTargetTreeNode();
        MapViewModel.ExpandTreeNode(false);
    }

    /// <summary>
    /// Builds one "Excel列" root with a child per column carrying its DataColumn. The child names
    /// are what OnOkClick compares with column names, and the result is an empty collection while
    /// no sheet is selected.
    /// </summary>
    private ObservableCollection<TreeNode> GenerateTargetTreeNode()
    {
        var treeNodes = new ObservableCollection<TreeNode>();

        if (!string.IsNullOrEmpty(SelectSheet))
        {
            var dataTable = dataSet?.Tables?[SelectSheet];
            var rootNode = new TreeNode("Excel列");
            rootNode.Data = "root";
            treeNodes.Add(rootNode);
            foreach (DataColumn dataColumn in dataTable!.Columns)
            {
                var childNode = new TreeNode(dataColumn.ColumnName);
                childNode.Data = dataColumn;
                rootNode.Children.Add(childNode);
            }
        }

        return treeNodes;
    }
    
    
    /// <summary>
    /// Builds one "元素属性" root with a child per chosen property; each child's Data is the
    /// MTreeNodeEntity that OnOkClick casts back to read DataId.
    /// </summary>
    private ObservableCollection<TreeNode>? GenerateSourceTreeNode()
    {
        var treeNodes = new ObservableCollection<TreeNode>();
        
        var rootNode = new TreeNode("元素属性");
        rootNode.Data = "root";
        treeNodes.Add(rootNode);
        foreach (var element in propertiesToMapNodes)
        {
            var childNode = new TreeNode(element.Name);
            childNode.Data = element;
            rootNode.Children.Add(childNode);
        }

        return treeNodes;
    }

    /// <summary>
    /// 映射属性
    /// </summary>
    public ReactiveCommand<Unit, Unit> btnPropertiesToMapCommand { set; get; }
    
    private async void SelectPropertiesToMap()
    {
        if (_rowElementTypeNode == null)
        {
            SysMessageBox.Show("请选择元素类型");
            return;
        }
        // 创建视图模型实例
        var viewModel = new PropertySelectionViewModel();
        // Offers properties from the element type's schema plus every chosen stereotype, with the
        // current picks preselected.
        var list = new List<string>();
        if (!string.IsNullOrEmpty(_rowElementTypeNode.Id))
        {
            list.Add(_rowElementTypeNode.Id);
        }

        list.AddRange(stereotypeIds);
        viewModel.CurrentSchemas = list;
        viewModel.SelectedItems = propertiesToMapNodes.Select(a=>a.DataId).ToList();
        viewModel.UcCheckTreeViewModel.InitData(propertiesToMapNodes);
        var window = new PropertySelectionView(viewModel)
        {
            Title = "选择属性"
        };
        var result = await window.ShowDialog<List<string>>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
            ?.MainWindow);

        // A null dialog result means cancel and keeps the previous properties, tree and mappings.
        if (result != null)
        {
            propertiesToMapNodes = viewModel.UcCheckTreeViewModel.GetSelectModelDatas();
            PropertiesToMap = string.Join(";", propertiesToMapNodes.Select(a => a.Name));
            // Rebuilding the property tree replaces its nodes, so mappings already made point at
            // old nodes and are dropped first.
            MapViewModel.Mappings.Clear();
            MapViewModel.SourceNodes = GenerateSourceTreeNode();
            MapViewModel.ExpandTreeNode(true);
        }
    }

    /// <summary>
    /// 元素类型
    /// </summary>
    public ReactiveCommand<Unit, Unit> btnElementTypeCommand { get; }

    /// <summary>
    /// Picking a new type replaces only the type; chosen properties, stereotypes, owner and
    /// mappings are kept.
    /// </summary>
    private async void SelectElementType()
    {
        var window = new ElementTypeSingleSelectionView(new ElementTypeSingleSelectionViewModel())
        {
            Title = "选择元素类型"
        };
        var result = await window.ShowDialog<MTreeNodeEntity?>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
            ?.MainWindow);
        if (result != null)
        {
            ElementType = result.Name;
            _rowElementTypeNode = result;
        }
    }

    /// <summary>
    /// 目的地
    /// </summary>
    public ReactiveCommand<Unit, Unit> btnTargetScopeCommand { get; }

    private async void SelectTargetScope()
    {
        try
        {
            var viewModel = new SingleSelectionViewModel();
            if (_rowElementTypeNode == null)
            {
                SysMessageBox.Show("请选择元素类型");
                return;
            }

            List<string>? ownerIds;
            // The possible owner schemas come from the type's customization item and limit which
            // project nodes the dialog offers; if either lookup fails, no dialog opens.
            if (_rowElementTypeNode != null &&
                SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(_rowElementTypeNode!.Id, out var customizationItem)
                && SingleApp.Instance().CurrentWork.TryGetPossibleOwners(customizationItem!.Id, out ownerIds))
            {
                viewModel.FilterSchemaIds = ownerIds;

                var window = new ProjectTreeSingleSelectionView(viewModel)
                {
                    Title = "选择挂载节点"
                };

                var result = await window.ShowDialog<string?>(
                    (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
                    ?.MainWindow);

                // The dialog returns the owner's data item id; TargetRange is refreshed only when
                // that item can be found.
                if (result != null)
                {
                    this._ownerId = result;
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(this._ownerId, out var data))
                    {
                        TargetRange = data.Value;
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Failures are written to the console only, so the dialog state stays as before.
            Console.WriteLine("SelectDiagramStereotype()异常:" + e.Message);
        }
    }

    /// <summary>
    /// 选择构型元素
    /// </summary>
    public ReactiveCommand<Unit, Unit> btnStereotypesCommand { get; }

    private async void SelectStereotypes()
    {
        try
        {
            if (_rowElementTypeNode == null)
            {
                SysMessageBox.Show("请选择元素类型");
                return;
            }

            var viewModel = new StereotypeMultiSelectionViewModel()
            {
                SchemaId = _rowElementTypeNode.Id,
                SelectedDataIds = stereotypeIds,
            };

            var window = new StereotypesMultiSelectionView(viewModel);
            // The result maps stereotype ids to names; the keys feed stereotypeIds and the values
            // feed Stereotype.
            var result = await window.ShowDialog<Dictionary<string, string>?>(
                (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
                ?.MainWindow);

            if (result != null)
            {
                Stereotype = string.Join(";", result.Values);
                stereotypeIds = result.Keys.ToList();
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("SelectDiagramStereotype()异常:" + e.Message);
        }
    }

    /// <summary>
    /// OK & Cancel
    /// </summary>
    public ReactiveCommand<Unit, Unit> OKCommand { get; }

    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    public ReactiveCommand<Unit, Unit> AutoConnectCommand { get; }

    #endregion
}
