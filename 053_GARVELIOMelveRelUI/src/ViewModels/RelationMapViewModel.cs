/*
 * Drives a relation-map view. It holds the selection criteria (context element, relation data,
 * element type and range) as bindable properties, and builds an options context menu whose toggles
 * write view properties back through RefreshProperty. It also registers itself with the global
 * interface controller while active. InitData must run first: it stores the data item, resolves
 * the custom diagram definition, makes sure the contextElement property is filled, and creates the
 * "multiple" relation line item. relationDiagram must be assigned before Load and OnActivated,
 * which hand it to RelationBusiness and read its zoom level. OnActivated and OnClosed swap toolbar
 * and back/forward state in and out, and skip global registration when the view is shown as a
 * presentation.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Collaboration.Model;
using MelveRel.Controls.Matrix;
using MelveRel.DiagramMap.GarleRen.Business;
using MelveRel.DiagramMap.GarleRen.Element.Relation;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media;
using MagicOnion;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.UI.Views;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.ShortcutService;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public partial class RelationMapViewModel : BaseChildViewModel, ITableMatrixOperate
    {
        #region 属性
        /// <summary>
        /// Diagram model behind the view. Load passes it to RelationBusiness, OnActivated reads its
        /// ZoomLevel when not in presentation mode, and OnClosed disposes it.
        /// </summary>
        public Diagram relationDiagram { get; set; }
        public double ScrollViewWidth { get; set; }
        public double ScrollViewHeight { get; set; }
        /// <summary>
        /// Outside code can only write this value. It is read once, in InitData, when Caption is
        /// built, so it must be set before InitData to appear in the title.
        /// </summary>
        public string PresentationAddInfo { private get; set; }  // 汇报文档参与者和软件版本信息
        /// <summary>
        /// Display text of the chosen context element. SetContextElement keeps it paired with
        /// _contextValue, which holds the element id. RaiseAndSetIfChanged notifies bindings only
        /// when the text actually changes.
        /// </summary>
        public string ContextData
        {
            get
            {
                return _context;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _context, value);
            }
        }
        public string RelationData
        {
            get
            {
                return _relationData;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _relationData, value);
            }
        }

        public string ElementType
        {
            get
            {
                return _eleType;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _eleType, value);
            }
        }
        public string Range
        {
            get
            {
                return _range;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _range, value);
            }
        }
        /// <summary>
        /// A plain auto-property with no change notification, unlike its neighbours, so bindings
        /// will not see updates made after the view is bound.
        /// </summary>
        public decimal? Depth { get; set; }
        public bool IsVisibleHead
        {
            get { return _isVisibleHead; }
            set
            {
                this.RaiseAndSetIfChanged(ref _isVisibleHead, value);
            }
        }
        public bool IsVisibleToolBar
        {
            get { return _isVisibleToolBar; }
            set
            {
                this.RaiseAndSetIfChanged(ref _isVisibleToolBar, value);
            }
        }
        public bool IsShowSet
        {
            get { return _isShowSet; }
            set
            {
                this.RaiseAndSetIfChanged(ref _isShowSet, value);
            }
        }
        public bool IsShowLegend
        {
            get { return _isShowLegend; }
            set
            {
                this.RaiseAndSetIfChanged(ref _isShowLegend, value);
            }
        }

        /// <summary>
        /// Besides notifying, the setter sizes the criteria column. True gives a 1* width so the
        /// column shares the free space, and false collapses it to 0. Column2Width is reassigned
        /// even when the value has not changed.
        /// </summary>
        public bool IsCriteriaVisible
        {
            get
            {
                return _IsCriteriaVisible;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _IsCriteriaVisible, value);
                Column2Width = value ? new GridLength(1, GridUnitType.Star) : new GridLength(0);

            }
        }
        /// <summary>
        /// Same pattern as IsCriteriaVisible, but for the element-type column (Column3Width).
        /// </summary>
        public bool IsElementTypeVisible
        {
            get
            {
                return _IsElementTypeVisible;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _IsElementTypeVisible, value);
                Column3Width = value ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
            }
        }
        public GridLength Column2Width
        {
            get
            {
                return _Column2Width;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _Column2Width, value);

            }
        }

        public GridLength Column3Width
        {
            get
            {
                return _Column3Width;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _Column3Width, value);
            }
        }

        /// <summary>
        /// Bound to the back button's enabled state and refreshed from TabBackForwardService by
        /// InitBackForwardEnable.
        /// </summary>
        public bool BackEnable
        {
            get
            {
                return backEnable;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref backEnable, value);

            }
        }

        public bool ForwardEnable
        {
            get
            {
                return forwardEnable;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref forwardEnable, value);
            }
        }


        public event Action<decimal> DepthChanged;

        /// <summary>
        /// The criteria commands are created with the isEnabled observable from the constructor, so
        /// they are disabled while IsReadOnly is true.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ContextCommand { get; set; }
        public ReactiveCommand<Unit, Unit> RelationDataCommand { get; set; }
        public ReactiveCommand<Unit, Unit> ElementTypeCommand { get; set; }
        public ReactiveCommand<Unit, Unit> RangeCommand { get; set; }

        public ReactiveCommand<Unit, Unit> RefreshCommand { get; set; }
        /// <summary>
        /// DoBack and DoForward are created without the read-only guard, so history navigation
        /// still works on a read-only view.
        /// </summary>
        public ReactiveCommand<Unit, Unit> DoBackCommand { get; set; }
        public ReactiveCommand<Unit, Unit> DoForwardCommand { get; set; }
        public ReactiveCommand<Unit, Unit> FindTreeNodeCommand { get; set; }
        public ReactiveCommand<Unit, Unit> DeleteFromModeCommand { get; set; }
        public ReactiveCommand<Unit, Unit> RemoveFromViewCommand { get; set; }
        public ReactiveCommand<Unit, Unit> HideSetCommand { get; set; }
        public ReactiveCommand<Unit, Unit> ShowSetCommand { get; set; }
        public ReactiveCommand<Unit, Unit> ShowLegendCommand { get; set; }
        #endregion

        #region 字段
        private Avalonia.Controls.ContextMenu CurrentContextMenu;
        private DataItem MainData;
        private bool isLoading;
        /// <summary>
        /// Id of the context element; ContextData holds its display name. SetContextElement sets
        /// both together, or clears both to empty strings.
        /// </summary>
        public string _contextValue;
        string _context;
        object _relationDataValue;
        string _relationData;
        string _eleTypeValue;
        string _eleType;
        string _rangeValue;
        string _range;
        decimal _depth;
        /// <summary>
        /// Option flags behind the checkable menu items. Each click flips a flag, syncs the check
        /// mark, and writes "True" or "False" (bool.ToString) to the matching view property.
        /// </summary>
        private bool _isCutElementNames;
        private bool _isShowLegend ;
        private bool _isShowElementNumbers ;
        private bool _isShowParameters ;
        private bool _isShowAppliedStereotypes ;
        /// <summary>
        /// Holds "Tree" or "Radial" once a layout item has been clicked. It starts as null, so the
        /// first click on either item always applies.
        /// </summary>
        private string _layout;
        private bool _isIncludeSubtypes = false;
        private Dictionary<string, string> ElementTypeDic = new Dictionary<string, string>();
        private Dictionary<string, string> RangeDic = new Dictionary<string, string>();
        private DiagramRelationMap _currentDiagram;
        private bool _IsCriteriaVisible, _IsElementTypeVisible;
        private GridLength _Column2Width, _Column3Width;

        /// <summary>
        /// Mirrors !readOnly, assigned in InitData.
        /// </summary>
        private bool isEditable = true;
        private List<string> _removeItems = new List<string>();
        private IDataPropertyAccess DataPropertyAccess;//方法和关系等对象属性
        private RelationBusiness _relationBusiness;
        private List<string> _expandedElements;
        private List<string> _suppressedElements;
        private List<string> _removedElements;

        #region 控件切换相关字段
        private bool _isVisibleHead = true;
        public bool IsPresentationVisibleHead = true;
        private bool _isVisibleToolBar = true;
        private bool _isShowSet = true;
        private bool backEnable = false;
        private bool forwardEnable = false;
        #endregion

        /// <summary>
        /// Fixed id given to the synthetic "multiple" line item built in InitData. It is constant,
        /// so every instance uses the same id for that item.
        /// </summary>
        private const string MultipleId = "77d02c47-fdaf-4327-a0ef-cfb9ddf7d74a";
        private RelationLineItem _multipleRelationLine;
        private List<RelationLinePattern> _relationLinePatterns;
        private List<RelationLinePattern> _actualRelationLinePatterns;
        #endregion

        #region 菜单项
        MenuItem menuCutElementNames;
        MenuItem menuShowAppliedStereotypes;
        MenuItem menuShowElementNumbers;
        MenuItem menuShowParameters;
        MenuItem menuLayout;
        MenuItem menuSpecification;
        MenuItem menuTree;
        MenuItem menuRadial;
        #endregion

        #region 构造函数

        /// <summary>
        /// Each menu item is created once per view model and reused every time GetoptionContextMenu
        /// builds a menu, so its check state survives between menus.
        /// </summary>
        public RelationMapViewModel()
        {
            // Emits the inverse of IsReadOnly, so commands built with it re-enable automatically
            // when the view leaves read-only mode.
            IObservable<bool> isEnabled = this.WhenAnyValue(x => x.IsReadOnly, (x) => !x);
            ContextCommand = ReactiveCommand.Create(SelectContext, isEnabled);
            RelationDataCommand = ReactiveCommand.Create(SelectRelation, isEnabled);
            ElementTypeCommand = ReactiveCommand.Create(SelectElementType, isEnabled);
            RangeCommand = ReactiveCommand.Create(SelectRange, isEnabled);
            RefreshCommand = ReactiveCommand.Create(RefreshDataSource, isEnabled);
            DoBackCommand = ReactiveCommand.Create(btnDoBack_ItemClick);
            DoForwardCommand = ReactiveCommand.Create(btnDoForward_ItemClick);
            FindTreeNodeCommand = ReactiveCommand.Create(LocateInView, isEnabled);
            DeleteFromModeCommand = ReactiveCommand.Create(DeleteFromModel, isEnabled);
            RemoveFromViewCommand = ReactiveCommand.Create(RemoveFromView, isEnabled);

            HideSetCommand = ReactiveCommand.Create(() =>
                SetHeadVisible(false), isEnabled);

            ShowSetCommand = ReactiveCommand.Create(() =>
              SetHeadVisible(true), isEnabled);

            ShowLegendCommand = ReactiveCommand.Create(() =>
              ShowLegend(), isEnabled);


            menuCutElementNames = new MenuItem();
            menuCutElementNames.Header = "剪切元素";
            menuCutElementNames.ToggleType = MenuItemToggleType.CheckBox;
            menuCutElementNames.IsChecked = false;
            // Flips the flag first and then mirrors it onto IsChecked, so the check mark and the
            // stored property always show the same value.
            menuCutElementNames.Click += (s, e) =>
            {
                _isCutElementNames = !_isCutElementNames;
                menuCutElementNames.IsChecked = _isCutElementNames;
                RefreshProperty("cutElementNames", _isCutElementNames.ToString()); //刷新视图属性值

            };

            menuShowAppliedStereotypes = new MenuItem();
            menuShowAppliedStereotypes.Header = "显示构造性";
            menuShowAppliedStereotypes.ToggleType = MenuItemToggleType.CheckBox;
            menuShowAppliedStereotypes.IsChecked = false;
            menuShowAppliedStereotypes.Click += (s, e) =>
            {
                _isShowAppliedStereotypes = !_isShowAppliedStereotypes;
                menuShowAppliedStereotypes.IsChecked = _isShowAppliedStereotypes;
                RefreshProperty("showAppliedStereotypes", _isShowAppliedStereotypes.ToString()); //刷新视图属性值
            };

            menuShowElementNumbers = new MenuItem();
            menuShowElementNumbers.Header = "显示元素序号";
            menuShowElementNumbers.ToggleType = MenuItemToggleType.CheckBox;
            menuShowElementNumbers.IsChecked = false;
            menuShowElementNumbers.Click += (s, e) =>
            {
                _isShowElementNumbers = !_isShowElementNumbers;
                menuShowElementNumbers.IsChecked = _isShowElementNumbers;
                RefreshProperty("showElementNumbers", _isShowElementNumbers.ToString()); //刷新视图属性值
            };

            menuShowParameters = new MenuItem();
            menuShowParameters.Header = "显示参数";
            menuShowParameters.ToggleType = MenuItemToggleType.CheckBox;
            menuShowParameters.IsChecked = false;
            menuShowParameters.Click += (s, e) =>
            {
                _isShowParameters = !_isShowParameters;
                menuShowParameters.IsChecked = _isShowParameters;
                RefreshProperty("showParameters", _isShowParameters.ToString()); //刷新视图属性值
            };

            // Parent item for the Tree and Radial choices, which are added to it below.
            menuLayout = new MenuItem();
            menuLayout.Header = "布局";
            menuShowParameters.ToggleType = MenuItemToggleType.CheckBox;
            menuShowParameters.IsChecked = false;

            menuTree = new MenuItem();
            menuRadial = new MenuItem();

            menuTree.Header = "树形";
            menuTree.ToggleType = MenuItemToggleType.CheckBox;
            menuTree.IsChecked = false;
            // Tree and Radial behave as a radio pair. Example: with _layout null, clicking Tree
            // stores "Tree", unchecks Radial and writes layout="Tree". Clicking Tree again does
            // nothing, because the guard skips an unchanged layout.
            menuTree.Click += (s, e) =>
            {
                if (_layout != "Tree")
                {
                    _layout = "Tree";
                    menuRadial.IsChecked = false;
                    menuTree.IsChecked = true;
                    RefreshProperty("layout", _layout); //刷新视图属性值
                }
            };
            menuRadial.Header = "辐射型";
            menuRadial.ToggleType = MenuItemToggleType.CheckBox;
            menuRadial.IsChecked = false;
            menuRadial.Click += (s, e) =>
            {
                if (_layout != "Radial")
                {
                    _layout = "Radial";
                    menuRadial.IsChecked = true;
                    menuTree.IsChecked = false;
                    RefreshProperty("layout", _layout); //刷新视图属性值
                }
            };
            menuLayout.Items.Add(menuTree);
            menuLayout.Items.Add(menuRadial);

            menuSpecification = new MenuItem();
            menuSpecification.Header = "属性";
            // Opens the property form for MainData, so it only does useful work after InitData has
            // stored the item.
            menuSpecification.Click += (s, e) =>
            {
                GlobalInterfaceController.Instance().MainViewOperate.OpenPropertyForm(MainData);
            };

            
        }

        #endregion


        /// <summary>
        /// Order matters here: MainData and IsReadOnly are set before any RefreshProperty call, and
        /// the caption and line item are built last.
        /// </summary>
        public override void InitData(DataItem dataItem, bool readOnly)
        {
            IsReadOnly = readOnly;
            MainData = dataItem;
            // _currentDiagram is assigned only when the lookup succeeds. The as-cast leaves it
            // null if the definition is not a DiagramRelationMap, and then no Image is set.
            if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(dataItem.SchemaId, out var table))
                _currentDiagram = table as DiagramRelationMap;
            if (_currentDiagram != null)
                Image = ProductImageService.Instance().GetImageByUrl(_currentDiagram.Icon);
            // If the property exists but is empty, it is filled with the owner id. If it already
            // holds a value, that value is kept.
            if (dataItem.TryGetDataProperty("contextElement", out DataProperty dp))
            {
                if (string.IsNullOrEmpty(dp.Value))
                    RefreshProperty("contextElement", dataItem.OwnerId);
            }
            else
            {
                // For this schema id the owner must first be found in the current work. If that
                // lookup fails, nothing is written. Otherwise both outcomes of the Activity
                // generalization test write the owner id.
                if (dataItem.SchemaId == "b3a1488d-297b-4994-84e9-2b717709a136")
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.OwnerId, out var oper))
                        if (oper.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Activity")))
                            RefreshProperty("contextElement", dataItem.OwnerId);
                        else
                            RefreshProperty("contextElement", dataItem.OwnerId);
                }
                else
                {
                    // Same handling for a second schema id, testing against Block instead of
                    // Activity.
                    if (dataItem.SchemaId == "c9bca98c-af13-437c-bebb-c83cecc3047c")
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.OwnerId, out var compo))
                            if (compo.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Block")))
                                RefreshProperty("contextElement", dataItem.OwnerId);
                            else
                                RefreshProperty("contextElement", dataItem.OwnerId);
                    }
                    else
                    {
                        // Any other schema writes the owner id directly, without looking up the
                        // owner.
                        RefreshProperty("contextElement", dataItem.OwnerId);
                    }
                }
            }
            // Fetches the property-access service through an out parameter straight into the
            // DataPropertyAccess field.
            DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out DataPropertyAccess);
            isEditable = !readOnly;
            // Example: Value "Map1" with PresentationAddInfo "Team" gives the caption "Map1
            // Team", with two spaces between the parts. An empty or null value gives just "Map1".
            Caption = string.IsNullOrEmpty(PresentationAddInfo) ? dataItem.Value : dataItem.Value + "  " + PresentationAddInfo; // 汇报文档参与者和软件版本信息
            ID = dataItem.Id;

            // Rebuilt on every InitData call with a fixed id, an empty schema id and direction,
            // black colour and width 2.
            _multipleRelationLine = new RelationLineItem
            {
                Id = MultipleId,
                SchemaId = "",
                Caption = "多重(multiple)",
                Direction = "",
                LineColor = Colors.Black,
                LineWidth = 2,
                ClassicName = "Multiple"
            };
        }

        /// <summary>
        /// Makes this view the global table/matrix target. The presentation check is read through
        /// the ITableMatrixOperate interface.
        /// </summary>
        public override void OnActivated()
        {
            base.OnActivated();
            if (!((ITableMatrixOperate)this).IsPresentation)
            {
                // Clears the diagram thumbnail and DiagramOperate, then registers this instance as
                // TableMatrixOperate so global toolbar actions are routed here.
                GlobalInterfaceController.Instance().MainViewOperate.LoadThumbnail(null);
                GlobalInterfaceController.Instance().DiagramOperate = null;
                GlobalInterfaceController.Instance().TableMatrixOperate = this;
                GlobalInterfaceController.Instance().BottomMenuOperate.ResetBtnEnable(ButtonType.All, false, true);//底部按钮恢复初始化
                GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("BtnExportPic", true);
                // Dereferences relationDiagram, so the diagram must be assigned before a
                // non-presentation activation.
                GlobalInterfaceController.Instance().BottomMenuOperate.ResetScaling(relationDiagram.ZoomLevel);
                GlobalInterfaceController.Instance().PropertyOperate?.ShowProperty(MainData);
            }
            // Runs in presentation mode too, so the back/forward buttons stay current either way.
            InitBackForwardEnable();
        }


        /// <summary>
        /// Undoes OnActivated's registration and restores the bottom buttons using the main view's
        /// current resize and presentation abilities.
        /// </summary>
        public override void OnClosed()
        {
            if (!((ITableMatrixOperate)this).IsPresentation)
            {
                GlobalInterfaceController.Instance().TableMatrixOperate = null;
                bool a = GlobalInterfaceController.Instance().MainViewOperate.GetBottomIsCanChangeSize();
                bool b = GlobalInterfaceController.Instance().MainViewOperate.GetBottomIsCanPresentation();
                GlobalInterfaceController.Instance().BottomMenuOperate.ResetBtnEnable(ButtonType.All, a, b);
                GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("BtnExportPic", false);
            }

            //清理内存资源


            relationDiagram?.Dispose();

            // Drops this view's history entry, then asks whichever diagram or table operator is
            // now registered to recompute its back/forward state. MainData.Id is dereferenced
            // here, so InitData must have run.
            TabBackForwardService.Instance().RemoveDiagramId(MainData.Id);
            GlobalInterfaceController.Instance().DiagramOperate?.ResetBackForwardEnable();
            GlobalInterfaceController.Instance().TableMatrixOperate?.ResetBackForwardEnable();
        }

        /// <summary>
        /// InitCanvasEvent runs before the business object is created. After the events are hooked
        /// up, FillConditionData and SetButtonEnable run. Each call creates a new RelationBusiness
        /// and subscribes to it.
        /// </summary>
        public void Load()
        {
            #region model和view初始化
            InitCanvasEvent();
            _relationBusiness = new RelationBusiness(relationDiagram);
            _relationBusiness.OpenOrCloseNodeEventHandle += RelationBusiness_OpenOrCloseNodeEventHandle;
            _relationBusiness.GetChildNRelationItems += _relationBusiness_GetChildNRelationItems;
            #endregion

            FillConditionData();
            SetButtonEnable(); //按钮使能状态
        }

        /// <summary>
        /// Leaves both flags unchanged when no data item is loaded yet, for example if the view is
        /// activated before InitData.
        /// </summary>
        private void InitBackForwardEnable()
        {
            if (MainData == null)
                return;
            BackEnable = TabBackForwardService.Instance().CanGoBack(MainData.Id);
            ForwardEnable = TabBackForwardService.Instance().CanGoForward(MainData.Id);
        }

        /// <summary>
        /// An Avalonia control can have only one logical parent, so the reused items must be
        /// detached from the previous menu first. Only menuCutElementNames' parent is checked, and
        /// clearing that menu's Items detaches all six items, since they are only ever added here
        /// together.
        /// </summary>
        public ContextMenu GetoptionContextMenu()
        {
            ContextMenu mnu = new ContextMenu();
            if (menuCutElementNames.Parent != null)
            {
                var m = menuCutElementNames.Parent as ContextMenu;
                if (m != null) m.Items.Clear();
            }

            mnu.Items.Add(menuCutElementNames);
            mnu.Items.Add(menuShowAppliedStereotypes);
            mnu.Items.Add(menuShowElementNumbers);
            mnu.Items.Add(menuShowParameters);
            mnu.Items.Add(menuLayout);
            mnu.Items.Add(menuSpecification);
            return mnu;
        }

        /// <summary>
        /// Resolves the contextElement property to a data item, taking its Value as the display
        /// name and its Id as _contextValue. A missing property, an empty value or an id not found
        /// in the current work all clear both fields to empty strings.
        /// </summary>
        private void SetContextElement()
        {
            if (MainData.TryGetDataProperty("contextElement", out DataProperty dp) && !string.IsNullOrEmpty(dp.Value) &&
                SingleApp.Instance().CurrentWork.TryGetDataItem(dp.Value, out var dataItem))
            {
                ContextData = dataItem.Value;
                _contextValue = dataItem.Id;
            }
            else
            {
                ContextData = "";
                _contextValue = "";
            }
        }
    }
}
