/*
 * Backs a table-matrix tab. It reads the criteria stored as properties on one DataItem and turns
 * each into toolbar text plus a matching private value: an id string, a schema-name dictionary, or
 * a list of legend or call-expression objects. InitData must run first, because it stores that
 * DataItem and fetches the property-access service. Load then hooks the MatrixControl's pointer
 * and click events and calls SetScope for both axes, FillConditionData and SetButtonEnable.
 * OnActivated and OnClosed register and unregister the view model with the global controller,
 * except in presentation mode, which instead hides the toolbar and header during Load.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Controls.Matrix.Common;
using MelveRel.Controls.Matrix.Models;
using MelveRel.Controls.Matrix.Views;
using MelveRel.DiagramMap.Core.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using MagicOnion;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Text;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.PubControl;

namespace GARVELIO.MelveRel.UI.ViewModels;

/// <summary>
/// 表格矩阵
/// </summary>
public partial class MatrixViewModel : BaseChildViewModel, ITableMatrixOperate
{
    /// <summary>
    /// The matrix's own DataItem, set by InitData; Load and OnClosed dereference it directly, so
    /// they need InitData to have run first.
    /// </summary>
    private DataItem MainData = null;
    private ContextMenu contextMenu;

    /// <summary>
    /// Fetched from the data-access proxy in InitData and null until then.
    /// </summary>
    private IDataPropertyAccess dataPropertyAccess;

    /// <summary>
    /// 展示附加信息
    /// </summary>
    public string PresentationAddInfo { private get; set; }

    /// <summary>
    /// Row element type names joined with a trailing ';', written by SetBtnRowElemenTypeData; the
    /// schema ids behind the names are kept in _rowElementTypeDic, not in this text.
    /// </summary>
    public string RowElementType
    {
        get => _rowElementType;
        set => this.RaiseAndSetIfChanged(ref _rowElementType, value);
    }

    public string ColElementType
    {
        get => _colElementType;
        set => this.RaiseAndSetIfChanged(ref _colElementType, value);
    }

    /// <summary>
    /// Captions of the row scope; the ids behind them sit in _rowRangeValue, which can hold more
    /// ids than this text shows captions (see GetRangeData).
    /// </summary>
    public string RowRange
    {
        get => _rowRange;
        set => this.RaiseAndSetIfChanged(ref _rowRange, value);
    }

    public string ColRange
    {
        get => _colRange;
        set => this.RaiseAndSetIfChanged(ref _colRange, value);
    }

    /// <summary>
    /// Dependency-criteria captions joined by ';' with no trailing separator; the objects behind
    /// them are kept in _relationDataValue.
    /// </summary>
    public string RelationData
    {
        get => _relationData;
        set => this.RaiseAndSetIfChanged(ref _relationData, value);
    }

    /// <summary>
    /// Holds the same three labels as the private directions list further down.
    /// </summary>
    public ObservableCollection<string> DirectionSource
    {
        get;
        set;
    } = new ObservableCollection<string> { "Row to column", "Column to row", "Both" };

    /// <summary>
    /// This setter and SelectDirectionIndex both call DerictionSelectedIndexChanged, with the text
    /// here and with the index there, and they do so on every set, even an unchanged one, because
    /// RaiseAndSetIfChanged only guards the change notification.
    /// </summary>
    public string SelectDirection
    {
        get => _selectDirection;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectDirection, value);

            DerictionSelectedIndexChanged(value);
        }
    }

    public int SelectDirectionIndex
    {
        get => _selectDirectionIndex;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectDirectionIndex, value);
            // The matrix counts a cell's relations in the chosen direction.
            DerictionSelectedIndexChanged(value);
        }
    }

    public ObservableCollection<string> ShowTypeSource
    {
        get;
        set;
    } = new ObservableCollection<string> { "All", "With relations", "Winthout relations", "Columns without relations", "Row without relations" };

    /// <summary>
    /// As with SelectDirection, the handler runs on every set; SelectShowTypeIndex below only
    /// stores the value and notifies.
    /// </summary>
    public string SelectShowType
    {
        get => _selectShowType;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectShowType, value);
            ShowTypeSelectedIndexChanged(value);
        }
    }

    public int SelectShowTypeIndex
    {
        get => _selectShowTypeIndex;
        set => this.RaiseAndSetIfChanged(ref _selectShowTypeIndex, value);
    }

    /// <summary>
    /// 是否显示工具栏
    /// </summary>
    public bool IsVisibleToolBar
    {
        get => _isVisibleToolBar;
        set => this.RaiseAndSetIfChanged(ref _isVisibleToolBar, value);
    }

    /// <summary>
    /// 是否显示表头
    /// </summary>
    public bool IsVisibleHead
    {
        get => _isVisibleHead;
        set => this.RaiseAndSetIfChanged(ref _isVisibleHead, value);
    }

    /// <summary>
    /// 是否显示类型
    /// </summary>
    public bool IsVisibleType
    {
        get => _isVisibleType;
        set => this.RaiseAndSetIfChanged(ref _isVisibleType, value);
    }

    /// <summary>
    /// 是否显示范围
    /// </summary>
    public bool IsVisibleRange
    {
        get => _isVisibleRange;
        set => this.RaiseAndSetIfChanged(ref _isVisibleRange, value);
    }

    /// <summary>
    /// 是否显示依赖条件
    /// </summary>
    public bool IsVisibleDependencyCriteria
    {
        get => _isVisibleDependencyCriteria;
        set => this.RaiseAndSetIfChanged(ref _isVisibleDependencyCriteria, value);
    }


    /// <summary>
    /// 设置指标是否可见
    /// </summary>
    public bool IsShowSet
    {
        get => _isShowSet;
        set => this.RaiseAndSetIfChanged(ref _isShowSet, value);
    }

    public ReactiveCommand<Unit, Unit> RelationDataCommand { get; set; }

    public ReactiveCommand<Unit, Unit> RowElementTypeCommand { get; set; }

    public ReactiveCommand<Unit, Unit> ColElementTypeCommand { get; set; }

    public ReactiveCommand<Unit, Unit> RowRangeCommand { get; set; }

    public ReactiveCommand<Unit, Unit> ColRangeCommand { get; set; }

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; set; }

    public ReactiveCommand<Unit, Unit> DoBackCommand { get; set; }
    public ReactiveCommand<Unit, Unit> DoForwardCommand { get; set; }
    public ReactiveCommand<Unit, Unit> FixTreePositionCommand { get; set; }

    public ReactiveCommand<Unit, Unit> DeleteTreeNodeCommand { get; set; }

    public ReactiveCommand<Unit, Unit> RemoveTreeNodeCommand { get; set; }

    public ReactiveCommand<Unit, Unit> ChangeAxesCommand { get; set; }

    private ReactiveCommand<Unit, Unit> ExportCommand { get; set; }

    public ReactiveCommand<Unit, Unit> HideSetCommand { get; set; }
    public ReactiveCommand<Unit, Unit> ShowSetCommand { get; set; }
    private List<MatrixTreeNode> rowTreeList;

    private List<MatrixTreeNode> colTreeList;
    private List<MTreeNodeEntity> treeList;
    private bool backEnable;
    private bool forwardEnable;
    /// <summary>
    /// Refreshed from TabBackForwardService by InitBackForwardEnable each time the tab is
    /// activated.
    /// </summary>
    public bool BackEnable
    {
        get => backEnable;
        set => this.RaiseAndSetIfChanged(ref backEnable, value);
    }
    public bool ForwardEnable
    {
        get => forwardEnable;
        set => this.RaiseAndSetIfChanged(ref forwardEnable, value);
    }
    /// <summary>
    /// Must be assigned from outside before Load, which subscribes to its events and throws a
    /// NullReferenceException if it is still null.
    /// </summary>
    public MatrixControl MelveRelMatrix;
    private string _rowElementTypeValue = "";
    private string _rowElementType = "";
    private string _colElementTypeValue = "";
    private string _colElementType = "";
    private string _rowRangeValue = "";
    private string _rowRange = "";
    private string _colRangeValue = "";
    private string _colRange = "";
    /// <summary>
    /// Holds either a List&lt;RelationLineItem&gt; or a List&lt;callExpressionSpecification&gt;,
    /// depending on the criteria format, so any reader has to check which type it got.
    /// </summary>
    private object _relationDataValue;
    private string _relationData = "";

    private string _selectDirection = "";
    /// <summary>
    /// -1 is the start value, before any direction has been chosen; _selectShowTypeIndex starts the
    /// same way.
    /// </summary>
    private int _selectDirectionIndex = -1;

    private string _selectShowType = "";
    private int _selectShowTypeIndex = -1;

    private bool _isTriggerDirection = false;
    private bool _isTriggerShowType = false;

    private bool isEditable = false;

    /// <summary>
    /// Node ids per axis that SetRecordData reads from ';'-separated properties: collapsed nodes go
    /// in the collegeItems lists, removed nodes in the removeItems lists.
    /// </summary>
    private List<string> collegeItemsCol = new List<string>();
    private List<string> collegeItemsRow = new List<string>();
    private List<string> removeItemsCol = new List<string>();
    private List<string> removeItemsRow = new List<string>();
    private bool isRowTypeIncludeSubtypes = false, isColumnTypeIncludeSubtypes = false;
    /// <summary>
    /// Custom node order per axis, deserialized from JSON in SetRecordData; a null result is
    /// replaced with an empty dictionary, so these stay non-null.
    /// </summary>
    private Dictionary<string, List<string>> orderCol = new Dictionary<string, List<string>>();
    private Dictionary<string, List<string>> orderRow = new Dictionary<string, List<string>>();
    private List<string> directions = new List<string> { "Row to column", "Column to row", "Both" };
    /// <summary>
    /// Maps schema id to schema name for the element types that still resolve; the dictionary is
    /// rebuilt whole on each SetBtn…ElementTypeData call and is empty when the property is missing
    /// or blank.
    /// </summary>
    private Dictionary<string, string> _rowElementTypeDic;
    private Dictionary<string, string> _colElementTypeDic;
    private int direction = 0;//0:数据类型表格 1:关系矩阵表格

    /// <summary>
    /// 只读状态
    /// </summary>
    private bool isReadOnly = false;

    private bool _isVisibleToolBar = true;
    private bool _isVisibleHead;
    public bool IsPresentationVisibleHead = true;
    private bool _isVisibleType;
    private bool _isVisibleRange;
    private bool _isVisibleDependencyCriteria;
    private bool _isShowSet;
    private List<RelationLineItem> _legendItems = new List<RelationLineItem>();
    private List<RelationLineItem> _relationLineItems = new List<RelationLineItem>();
    private const string PopupType_Create = "1";
    private const string PopupType_Delete = "2";
    private const string PopupType_All = "0";

    /// <summary>
    /// The commands MatrixView's toolbar and its criteria "..." buttons bind, each running its handler.
    /// </summary>
    public MatrixViewModel()
    {
        RowElementTypeCommand = ReactiveCommand.Create(SelectRowElementType);
        ColElementTypeCommand = ReactiveCommand.Create(SelectColElementType);
        RowRangeCommand = ReactiveCommand.Create(SelectRowRange);
        ColRangeCommand = ReactiveCommand.Create(SelectColRange);
        RelationDataCommand = ReactiveCommand.Create(DependencyCriteriaJudgment);
        RefreshCommand = ReactiveCommand.Create(LoadDataSource);
        DoBackCommand = ReactiveCommand.Create(btnDoBack_ItemClick);
        DoForwardCommand = ReactiveCommand.Create(btnDoForward_ItemClick);
        FixTreePositionCommand = ReactiveCommand.Create(OnFixTreePosition);
        DeleteTreeNodeCommand = ReactiveCommand.Create(OnDeleteTreeNodeCommand);
        RemoveTreeNodeCommand = ReactiveCommand.Create(OnRemoveTreeNodeCommand);
        ChangeAxesCommand = ReactiveCommand.Create(OnChangeAxesCommand);
        HideSetCommand = ReactiveCommand.Create(OnHideScCommand);
        ShowSetCommand = ReactiveCommand.Create(OnShowScCommand);
    }

    public void Load()
    {
        // Each Load call adds another subscription without removing the earlier one, so calling
        // Load twice makes each handler run twice per event.
        MelveRelMatrix.PointerPressed += MelveRelMatrix_PointerPressed;
        MelveRelMatrix.DoubleClickedMatrix += MelveRelMatrix_DoubleClickedMatrix;
        MelveRelMatrix.ClickedMatrix += MelveRelMatrix_ClickedMatrix;

        IsVisibleType = true;

        // The icon comes from the custom diagram registered for the matrix's SchemaId; with no
        // match, Image keeps its previous value.
        if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(MainData.SchemaId, out MetaDiagram meta))
        {
            Image = ProductImageService.Instance().GetImageByUrl(meta.Icon);
        }

        //解决多表格问题
        SetScope(MainData, "columnScope");
        SetScope(MainData, "rowScope");



        FillConditionData();


        SetButtonEnable();

        // IsPresentation is read through the interface; in presentation mode the header and
        // toolbar are hidden only after the rest of Load has run.
        if (((ITableMatrixOperate)this).IsPresentation)
        {
            IsVisibleHead = false;
            IsVisibleToolBar = false;
        }
    }


    public override void OnActivated()
    {
        base.OnActivated();
        // Only a non-presentation matrix takes over the global slots: it clears the thumbnail and
        // DiagramOperate, registers itself as TableMatrixOperate, sets the bottom and menu
        // buttons, and pushes its DataItem to the property panel.
        if (!((ITableMatrixOperate)this).IsPresentation)
        {
            GlobalInterfaceController.Instance().MainViewOperate.LoadThumbnail(null);
            GlobalInterfaceController.Instance().DiagramOperate = null;
            GlobalInterfaceController.Instance().TableMatrixOperate = this;
            GlobalInterfaceController.Instance().BottomMenuOperate.ResetBtnEnable(ButtonType.BtnPolymerization, false, true);
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("BtnExportPic", true, true);
            GlobalInterfaceController.Instance().PropertyOperate?.ShowProperty(MainData);
        }
        // Back/forward state is refreshed on every activation, in presentation mode as well.
        InitBackForwardEnable();
    }

    public override void OnClosed()
    {
        if (!((ITableMatrixOperate)this).IsPresentation)
        {
            // Undoes what OnActivated set: the polymerization button goes back to what the main
            // view reports for size change and presentation, and picture export is switched off.
            GlobalInterfaceController.Instance().TableMatrixOperate = null;
            bool isChangeSize = GlobalInterfaceController.Instance().MainViewOperate.GetBottomIsCanChangeSize();
            bool isPresentation = GlobalInterfaceController.Instance().MainViewOperate.GetBottomIsCanPresentation();
            GlobalInterfaceController.Instance().BottomMenuOperate.ResetBtnEnable(ButtonType.BtnPolymerization, isChangeSize, isPresentation);
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("BtnExportPic", false, true);
        }
        // History for this tab's id is dropped first, then whichever diagram or matrix is still
        // registered recalculates its back/forward buttons; on the non-presentation path
        // TableMatrixOperate was set to null just above, so that call is skipped there.
        TabBackForwardService.Instance().RemoveDiagramId(MainData.Id);
        GlobalInterfaceController.Instance().DiagramOperate?.ResetBackForwardEnable();
        GlobalInterfaceController.Instance().TableMatrixOperate?.ResetBackForwardEnable();
    }

    public override void InitData(DataItem dataItem, bool isReadonly)
    {
        DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out dataPropertyAccess);
        // isEditable and IsReadOnly start as opposites here; SwitchReadonlyStatus later changes
        // only isEditable and re-applies button states, leaving IsReadOnly as InitData set it.
        isEditable = !isReadonly;
        IsReadOnly = isReadonly;
        MainData = dataItem;
        // PresentationAddInfo only appears if it is set before InitData runs. Example: Value
        // "Matrix A" with info "(2)" gives the caption "Matrix A  (2)", with two spaces between.
        Caption = string.IsNullOrEmpty(PresentationAddInfo) ? dataItem.Value : dataItem.Value + "  " + PresentationAddInfo;
        ID = dataItem.Id;
    }

    public override void SwitchReadonlyStatus(bool readOnly)
    {
        isEditable = !readOnly;
        SetButtonEnable();
    }

    /// <summary>
    /// 初始化状态下设置按钮状态
    /// </summary>
    private void InitBackForwardEnable()
    {
        // Covers activation before InitData, when there is no id to look up.
        if (MainData == null)
        {
            return;
        }
        BackEnable = TabBackForwardService.Instance().CanGoBack(MainData.Id);
        ForwardEnable = TabBackForwardService.Instance().CanGoForward(MainData.Id);
    }

    private void SetRecordData()
    {
        // Each list is cleared before it is read, so a re-read replaces rather than appends; a
        // missing or empty property leaves the list empty.
        removeItemsCol.Clear();
        if (ExtendMethodService.TryGetDataProperty(MainData, "removeColumnElement", out DataProperty dt) && !string.IsNullOrEmpty(dt.Value))
        {
            var tmpStrList = dt.Value.ToListBySplit(';');
            removeItemsCol.AddRange(tmpStrList);
        }

        removeItemsRow.Clear();
        if (ExtendMethodService.TryGetDataProperty(MainData, "removeRowElement", out dt) && !string.IsNullOrEmpty(dt.Value))
        {
            var tmpStrList = dt.Value.ToListBySplit(';');
            removeItemsRow.AddRange(tmpStrList);
        }

        #region 自定义排序无法记忆上次的操作
        // Both orders share one try block. If reading the column order throws, for example at
        // ToString on a null value or on malformed JSON, the error is only logged and the row
        // order is not read in this call.
        try
        {
            orderCol.Clear();
            if (ExtendMethodService.TryGetDataProperty(MainData, "columnCustomOrder", out dt))
            {
                // An empty string deserializes to null, which the check below turns into an empty
                // dictionary.
                orderCol = JsonConvert.DeserializeObject(dt.Value.ToString(), typeof(Dictionary<string, List<string>>)) as Dictionary<string, List<string>>;
                if (orderCol == null)
                {
                    orderCol = new Dictionary<string, List<string>>();
                }
            }

            orderRow.Clear();
            if (ExtendMethodService.TryGetDataProperty(MainData, "rowCustomOrder", out dt))
            {
                orderRow = JsonConvert.DeserializeObject(dt.Value.ToString(), typeof(Dictionary<string, List<string>>)) as Dictionary<string, List<string>>;
                if (orderRow == null)
                {
                    orderRow = new Dictionary<string, List<string>>();
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("SetRecordData异常:" + e.Message);
        }
        #endregion

        // Collapsed nodes per axis use the same ';' format as the removed lists above.
        collegeItemsCol.Clear();
        if (ExtendMethodService.TryGetDataProperty(MainData, "columnCollapsedNodes", out dt) && !string.IsNullOrEmpty(dt.Value))
        {
            var tmpStrList = dt.Value.ToListBySplit(';');
            collegeItemsCol.AddRange(tmpStrList);
        }

        collegeItemsRow.Clear();
        if (ExtendMethodService.TryGetDataProperty(MainData, "rowCollapsedNodes", out dt) && !string.IsNullOrEmpty(dt.Value))
        {
            var tmpStrList = dt.Value.ToListBySplit(';');
            collegeItemsRow.AddRange(tmpStrList);
        }
    }

    private void SetBtnRowRangeData()
    {
        // A missing or blank rowScope clears both the text and the ids, so a previous scope does
        // not survive a re-read.
        if (ExtendMethodService.TryGetDataProperty(MainData, "rowScope", out DataProperty dataProperty) && !string.IsNullOrEmpty(dataProperty.Value))
        {
            GetRangeData(dataProperty.Value.ToString(), out string rangeIds, out string displayText);
            RowRange = displayText;
            _rowRangeValue = rangeIds;
        }
        else
        {
            RowRange = "";
            _rowRangeValue = "";
        }
    }

    /// <summary>
    /// Turns a ';'-separated id list into the ids that resolve to data items, plus their display
    /// captions. An id is skipped when the rangeIds text built so far already contains it as a
    /// substring, or when no data item is found. Every resolved id goes into rangeIds, but a
    /// caption is added only when the item's owner is not also in the input list. Example: "A;B;Z",
    /// where B is owned by A and Z is unknown, gives rangeIds "A;B;" and displayText "CaptionA;".
    /// </summary>
    private void GetRangeData(string range, out string rangeIds, out string displayText)
    {
        rangeIds = "";
        displayText = "";
        if (!string.IsNullOrEmpty(range))
        {
            var tmpStrList = range.ToListBySplit(';');
            StringBuilder sb = new StringBuilder();
            foreach (var tmpStr in tmpStrList)
            {
                if (!rangeIds.Contains(tmpStr) && SingleApp.Instance().CurrentWork.TryGetDataItem(tmpStr, out DataItem dataItem) && dataItem != null)
                {
                    // Items of this one schema are shown by the current project's name instead of
                    // their own caption, and the owner check below is not applied to them.
                    if (dataItem.SchemaId == "SYDEVIK-20150326-QUALERA30-PROJECT")
                    {
                        string projectName = SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectName;
                        sb.Append(projectName);
                        sb.Append(";");
                    }
                    else
                    {
                        string caption = dataItem.GetCaptionOfNode();
                        // Relation items use their relation caption in place of the node caption.
                        if (dataItem.GetDataType() == EnumDataType.Relation)
                        {
                            caption = dataItem.GetRelationNodeCaption();
                        }
                        if (!tmpStrList.Contains(dataItem.OwnerId))
                        {
                            sb.Append(caption);
                            sb.Append(";");
                        }
                    }
                    rangeIds += tmpStr + ";";
                }
            }
            displayText = sb.ToString();
        }
    }

    private void SetBtnColRangeData()
    {
        // Mirrors SetBtnRowRangeData, reading columnScope into ColRange and _colRangeValue.
        if (ExtendMethodService.TryGetDataProperty(MainData, "columnScope", out DataProperty dataProperty) && !string.IsNullOrEmpty(dataProperty.Value))
        {
            GetRangeData(dataProperty.Value.ToString(), out string rangeIds, out string displayText);
            ColRange = displayText;
            _colRangeValue = rangeIds;
        }
        else
        {
            ColRange = "";
            _colRangeValue = "";
        }
    }

    private void SetBtnRowElemenTypeData()
    {
        if (ExtendMethodService.TryGetDataProperty(MainData, "rowElementType", out DataProperty dataProperty) && !string.IsNullOrEmpty(dataProperty.Value))
        {
            // Ids are de-duplicated through the dictionary, and ids no longer found among the
            // schema datas are dropped from both the text and the dictionary. Example:
            // "s1;s2;s1;x", with s1 named Block, s2 named Port and x unknown, gives "Block;Port;"
            // and {s1: Block, s2: Port}.
            var tmpStrList = dataProperty.Value.ToListBySplit(';');

            //去掉后续删除的
            Dictionary<string, string> rowElementTypeDic = new Dictionary<string, string>();
            var sb = new StringBuilder();
            foreach (var tmpStr in tmpStrList)
            {
                if (!rowElementTypeDic.ContainsKey(tmpStr))
                {
                    var schemaDataItem = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == tmpStr);
                    if (schemaDataItem is not null)
                    {
                        rowElementTypeDic.Add(tmpStr, schemaDataItem.Name);
                        sb.Append(schemaDataItem.Name);
                        sb.Append(";");
                    }
                }
            }
            RowElementType = sb.ToString();
            _rowElementTypeDic = rowElementTypeDic;
        }
        else
        {
            RowElementType = "";
            _rowElementTypeDic = new Dictionary<string, string>();
        }
    }

    private void SetBtnColElementTypeData()
    {
        if (ExtendMethodService.TryGetDataProperty(MainData, "columnElementType", out DataProperty dataProperty) && !string.IsNullOrEmpty(dataProperty.Value))
        {
            // Same de-duplication and dropping of unresolved ids as the row version, writing
            // ColElementType and _colElementTypeDic.
            var tmpStrList = dataProperty.Value.ToListBySplit(';');

            //去掉后续删除的
            Dictionary<string, string> columnElementTypeDic = new Dictionary<string, string>();
            var sb = new StringBuilder();
            foreach (var tmpStr in tmpStrList)
            {
                if (!columnElementTypeDic.ContainsKey(tmpStr))
                {
                    var schemaDataItem = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == tmpStr);
                    if (schemaDataItem is not null)
                    {
                        columnElementTypeDic.Add(tmpStr, schemaDataItem.Name);
                        sb.Append(schemaDataItem.Name);
                        sb.Append(";");
                    }
                }
            }
            ColElementType = sb.ToString();
            _colElementTypeDic = columnElementTypeDic;
        }
        else
        {
            ColElementType = "";
            _colElementTypeDic = new Dictionary<string, string>();
        }
    }

    private void SetBtnRelationData()
    {

        // dependencyCriteria is tried in three ways, in this order: first a plain id list, then a
        // JSON list of legend items with ids, then a JSON list of call expressions.
        if (ExtendMethodService.TryGetDataProperty(MainData, "dependencyCriteria", out DataProperty dataProperty) && !string.IsNullOrEmpty(dataProperty.Value))
        {
            var strTexts = new List<string>();
            List<RelationLineItem> legendItems = new List<RelationLineItem>();
            List<callExpressionSpecification> callExpressions = new List<callExpressionSpecification>();
            //1，目前是类型id关系类型:关系类型id(新)
            //2，关系类型type:关系类型id（老）
            //3,关系id:关系类型type:关系类型id(为了兼容表格报错)
            if (GeneralExtensionClass.IsGuids(dataProperty.Value, out var strIds))
            {
                //兼容老版本的
                foreach (var strId in strIds)//2
                {
                    // Each id is tried first as an official schema data item, which becomes a
                    // legend entry of class 关系 whose caption and SchemaId come from a matching
                    // customization item when there is one. Otherwise it is tried as a schema
                    // property, which becomes class 属性. Ids that match neither are dropped.
                    if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(strId, out SchemaDataItem schemaDataItem, SchemaOrigin.Official))
                    {
                        string schemaId = "";
                        var Caption = schemaDataItem.NameAs;

                        if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(strId, out CustomizationItem customizationItem))
                        {
                            schemaId = customizationItem.Id;
                            Caption = customizationItem.Caption;
                        }
                        var legendItem = new RelationLineItem
                        {
                            Id = schemaDataItem.Id,
                            SchemaId = schemaId,
                            Caption = Caption,
                            IsApply = true,
                            Direction = "源到目标",
                            LineWidth = 1,
                            ClassicName = "关系"
                        };
                        legendItems.Add(legendItem);
                    }
                    else
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(strId, out SchemaPropertyItem schemaPropertyItem))
                        {
                            var legendItem = new RelationLineItem //这么修改的原因 就是为了让图例跟属性或者关系标识联动
                            {
                                Id = schemaPropertyItem.Id,//兼容移动了里面的节点，导致更新的问题
                                SchemaId = schemaPropertyItem.Id,
                                Caption = schemaPropertyItem.NameAs,
                                Direction = "源到目标",
                                LineWidth = 1,
                                ClassicName = "属性"
                            };
                            legendItems.Add(legendItem);
                        }
                    }
                }

                // Captions come out in legend order, one per resolved id.
                strTexts = legendItems.Select(o => o.Caption).ToList();
            }
            else
            {
                //1
                legendItems = JsonConvert.DeserializeObject(dataProperty.Value, typeof(List<RelationLineItem>)) as List<RelationLineItem>;
                // The value counts as legend items only if at least one entry has a non-empty Id;
                // a list with no Id, or an empty or null list, falls through to the
                // call-expression reading.
                if (legendItems?.Count > 0 && legendItems.FindAll(o => !string.IsNullOrEmpty(o.Id)).Count > 0)
                {
                    foreach (var tmpItem in legendItems)
                    {
                        // Only relation entries and condition entries get their caption refreshed
                        // from a customization item, and SchemaId is filled only where it is
                        // empty, so a stored SchemaId is kept.
                        if (tmpItem.ClassicName == "关系" || tmpItem.CriterItemExpType == CriteriaItemType.Condition)
                        {
                            string Caption = tmpItem.Caption;
                            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(tmpItem.Id, out CustomizationItem customizationItem))
                            {
                                Caption = customizationItem.Caption;   //用于解决自定义关系的中文名
                                if (string.IsNullOrEmpty(tmpItem.SchemaId))
                                {
                                    tmpItem.SchemaId = customizationItem.Id;
                                }
                            }
                            tmpItem.Caption = Caption;
                        }
                    }

                    strTexts = legendItems.Select(o => o.Caption).ToList();
                }
                else
                {
                    //3
                    try
                    {
                        // A failure here is only logged; strTexts then stays empty, so
                        // RelationData becomes "", and callExpressions keeps its empty starting
                        // list.
                        callExpressions = JsonConvert.DeserializeObject(dataProperty.Value,
                            typeof(List<callExpressionSpecification>)) as List<callExpressionSpecification>;
                        if (callExpressions?.Count > 0)
                        {
                            strTexts = CallExpressionSpecDataService.Instance().GetCallExpressionDataName(callExpressions, out List<string> dataItemIds);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("反序列化callExpressionSpecification异常:" + ex.Message);
                    }
                }
            }

            // Example: the captions Depends and Uses give "Depends;Uses", without the trailing ';'
            // the other toolbar texts carry.
            RelationData = string.Join(";", strTexts);

            // The same non-empty-Id test decides what _relationDataValue holds: the legend list if
            // it passes, otherwise the call-expression list, which is empty rather than null when
            // nothing was parsed.
            if (legendItems?.Count > 0 && legendItems.FindAll(o => !string.IsNullOrEmpty(o.Id)).Count > 0)
            {
                _relationDataValue = legendItems;
            }
            else//如果没有标签，一定是表达式，但是需要注意的是表达式将不在使用关系id，而是用的属性或者动态属性id
            {
                _relationDataValue = callExpressions == null ? new List<callExpressionSpecification>() : callExpressions;
            }
        }
        else
        {
            // With no criteria, the text is empty and the value is an empty call-expression list,
            // so _relationDataValue is non-null after each call that returns normally.
            RelationData = "";
            _relationDataValue = new List<callExpressionSpecification>();
        }
    }
}
