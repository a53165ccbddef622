/*
 * Sets up one diagram-editing tab and copies or resolves the data behind its elements. InitData
 * must run first: it loads the tab's map set model and diagram definition and builds the toolbar.
 * ShowDiagram then prepares the canvas, loads the element templates and opens the diagram, which
 * needs both InitData's results and an assigned CurrentCanvas. Later, OnActivated makes this tab
 * the target of the shared menus and property panel, and OnClosing and OnClosed undo that wiring.
 * The diagram ID that InitDrawingArea gives the canvas is the same map set id that back/forward
 * history uses.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Controls;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using Avalonia.Controls;
using MagicOnion;
using ReactiveUI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reactive;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UI.Models;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    /// <summary>
    /// 建模界面的逻辑
    /// </summary>
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
    {
        private ContextMenu rightMarkContextMenu = new ContextMenu();
        private ContextMenu leftMarkContextMenu = new ContextMenu();
        private List<ToolBarButtonExt> tempButtons = new List<ToolBarButtonExt>();
        private string tempValueInCreating = string.Empty;
        private List<IElement> continueCreatingMaps = new List<IElement>();
        //是否支持箭头线与图元相交时拖拽图元进入要素
        private bool EnableExecutionSpecification = true;

        //创建图元的时候记录下，批量创单的时候删除用到
        private List<DataItem> createDataItems = new List<DataItem>();
        /// <summary>
        /// 当前撤销的Command
        /// </summary>
        private List<ICommand> commands = new List<ICommand>();

        private bool isEventTrigger = true;

        /// <summary>
        /// Backs IsEnabled and is read directly by the IsShowSidebar setter, so while it is false
        /// the sidebar flag cannot be turned on.
        /// </summary>
        private bool isEnabled = true;
        private bool isUpdateSaveMark = true;
        private List<string> structrueDataIds = new List<string>();
        private bool layout = true;
        private double fontSizeValue = 12d;
        private bool mouseButtonSelected = true;
        #region 属性 
        #region
        /// <summary>
        /// Copies every item owned by oldOwnerId so that it is owned by newOwnerId, going down the
        /// owner tree. dic collects old id to new id for everything copied. allDataItem receives
        /// each copy, parent first, for the caller to store. The recursion only ends if the owner chain has no cycle.
        /// </summary>
        private void CreateSubDataItem(SerializableModelibView modelibView, string oldOwnerId, string newOwnerId, string packageId, List<DataItem> allDataItem, Dictionary<string, string> dic)
        {
            // Only direct children of oldOwnerId match here; deeper levels are reached through the
            // recursive call in the else branch.
            foreach (SerializableDataItem item in modelibView.DataItems.FindAll(t => t.OwnerId == oldOwnerId))
            {
                // A diagram item is copied as a whole map set together with its element items.
                // Its children are carried inside ElementModels, so this branch does not recurse.
                if (item.GetDataType() == EnumDataType.Diagram)
                {
                    // Two conversions: the serialized item becomes a DataItem, and that DataItem
                    // becomes a map set so the diagram's elements can be attached and copied with
                    // it.
                    DataItem dataItemSource = item.Transform();
                    MapSetModel mapsetModel = dataItemSource.Transform();
                    // Only element items whose owner is this diagram are gathered, keyed by their
                    // own id.
                    modelibView.ElementItems.FindAll(t => t.OwnerId == item.Id).ForEach(r => mapsetModel.ElementModels.Add(r.Id, r.Transform()));
                    var newMap = new Dictionary<string, string>();
                    // CopyNew fills newMap with old-to-new ids for the copied diagram and its
                    // elements, and Replace then rewrites references inside the copy through that
                    // map, so copied links point at copied elements.
                    MapSetModel newMapsetModel = mapsetModel.CopyNew(newOwnerId, ref newMap, "");
                    newMapsetModel.Replace(newMap);
                    dic.Merge(newMap);
                    allDataItem.Add(newMapsetModel);
                    // Set after the merge, so the diagram's own entry always ends up pointing at
                    // the new map set id.
                    dic[item.Id] = newMapsetModel.Id;
                }
                else
                {
                    // Other items are copied before their children, so each child takes its
                    // owner's new id.
                    DataItem newDataItem = item.Transform().CopyNew(newOwnerId);
                    allDataItem.Add(newDataItem);
                    dic[item.Id] = newDataItem.Id;
                    CreateSubDataItem(modelibView, item.Id, newDataItem.Id, packageId, allDataItem, dic);
                }
            }
        }
        /// <summary>
        /// Returns the data items for both ends of a line element as (source, target); if the
        /// element is not an ILine, both slots are null, and either slot can be null on its own
        /// when an end resolves to no data.
        /// </summary>
        private Tuple<DataItem, DataItem> GetSourceAndTargetOfMessage(IElement element, DataItem dataItem)
        {
            DataItem sourceDataitem = null;
            DataItem targetDataItem = null;
            var lineE = element as ILine;
            if (lineE != null)
            {
                var source = lineE.GetSourceElement();
                var target = lineE.GetTargetElement();
                sourceDataitem = GetEndDataOfMessage(source, dataItem);
                targetDataItem = GetEndDataOfMessage(target, dataItem);
            }
            return new Tuple<DataItem, DataItem>(sourceDataitem, targetDataItem);
        }
        /// <summary>
        /// Resolves the data behind one end of a message. A lifeline gives its own item. An
        /// activation gives its lifeline's item, so a message on an activation bar counts as
        /// attached to that lifeline. The canvas itself, matched by ID "Canvas", gives the owner of
        /// the message's data item. Any other element gives its own item. The result is null when
        /// nothing resolves.
        /// </summary>
        private DataItem GetEndDataOfMessage(IElement element, DataItem dataItem)
        {
            if (element is Lifeline lifeline)
            {
                if (lifeline.TryGetDataItem(out var data))
                    return data;
            }
            else if (element is Activation activation)
            {
                var lifeline1 = activation.Lifeline;
                if (lifeline1 != null && lifeline1.TryGetDataItem(out var data))
                    return data;
            }
            else if (element.ID == "Canvas")
            {
                // An end on the bare canvas has no data item of its own, so the message's owner
                // stands in for that end.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.OwnerId, out var data))
                {
                    return data;
                }
            }
            else
            {
                if (element.TryGetDataItem(out var data))
                    return data;
            }
            return null;
        }
        /// <summary>
        /// 图形放大比例
        /// </summary>
        public double DiagramGridWidth
        {
            get { return _DiagramGridWidth; }
            // RaiseAndSetIfChanged notifies bindings only when the new value differs from the
            // stored one.
            set { this.RaiseAndSetIfChanged(ref _DiagramGridWidth, value); }
        }
        
        
        public double DiagramGridHeight
        {
            get { return _DiagramGridHeight; }
            set { this.RaiseAndSetIfChanged(ref _DiagramGridHeight, value); }
        }
        /// <summary>
        /// Set to the inverse of the read-only flag by InitData and SwitchReadonlyStatus;
        /// ShowDiagram passes its inverse back into InitDrawingArea.
        /// </summary>
        public bool IsEnabled
        {
            get { return isEnabled; }
            set { this.RaiseAndSetIfChanged(ref isEnabled, value); }
        }
        /// <summary>
        /// 图形控件，用于操作图形数据
        /// </summary>
        public Diagram CurrentCanvas { get; set; }
        /// <summary>
        /// 图元头
        /// </summary>
        public LifeHeader CurrentLifeHeader { get; set; }
        /// <summary>
        /// 建模视图模型，用于保存图形数据
        /// </summary>
        public MapSetModel CurrentMapsetModel { get; private set; }
        /// <summary>
        /// 当前放大比例
        /// </summary>
        public double? CanvasScaling => CurrentCanvas?.ZoomLevel;
        
        /// <summary>
        /// 工具栏配置
        /// </summary>
        public ObservableCollection<ToolBarGroupExt> ToolBarGroups { get; set; }
        public ObservableCollection<SidebarItem> SidebarItems
        {
            get { return _SidebarItems; }
            set { this.RaiseAndSetIfChanged(ref _SidebarItems, value); }
        }
        public ReactiveCommand<SidebarItem, Unit> ClickSidebarItemCommand { get; set; }
        #endregion

        public bool IsShowSidebar
        {
            get { return isShowSidebar; }
            set 
            {
                // When the view is disabled, any assignment stores false directly and raises no
                // change notification. For example, with IsEnabled false, setting true leaves the
                // field false and bindings unaware of the attempt.
                if(!isEnabled)
                {
                    isShowSidebar = false;
                    return;
                }
                this.RaiseAndSetIfChanged(ref isShowSidebar, value); 
            }
        }

        public bool IsVisibleLifeHeader
        {
            get {  return isVisibleLifeHeader; }
            set {  this.RaiseAndSetIfChanged(ref isVisibleLifeHeader, value); }  
        }


        public ModelingDesignViewModel()
        {
            // The collection is created before the command so the sidebar binding never sees null;
            // clicks on sidebar items are routed to ToolTipItemEvent.
            SidebarItems = new ObservableCollection<SidebarItem>();
            ClickSidebarItemCommand = ReactiveCommand.Create<SidebarItem, Unit>(ToolTipItemEvent);
            InitToolbarCommands();
        }

        /// <summary>
        /// 第一次显示页面
        /// </summary>
        public void ShowDiagram()
        {
            // Any hidden, already-open copy of this same diagram ID is closed first, so only this
            // instance stays live.
            HideOpenDiagramService.Instance().CloseHideDiagram(ID);
            // The opening flags on the service and on this view model stay true for the whole load
            // below and are cleared only after the animation is registered.
            HideOpenDiagramService.Instance().IsOpening = true;
            IsOpening = true;
            // Runs before the template and open steps, because it assigns the canvas its diagram
            // ID, permissions and saved diagram configuration.
            InitDrawingArea(!IsEnabled);
            if (DiagramObject.BaseType == UMLDiagramType.SequenceDiagram)
            {
                IsVisibleLifeHeader = true;
                // The life header is attached before OpenDiagram, so sequence elements are laid
                // out with it already present.
                CurrentCanvas.LifeHeader = CurrentLifeHeader;
            }
            // Needs a non-null CurrentCanvas: InitDiagramTemplate writes templates to it without a
            // null check.
            InitDiagramTemplate(DiagramObject, CurrentCanvas);
            OpenDiagram();
            SimulationDiagramService.Instance.CreateAnimation(CurrentMapsetModel, CurrentCanvas);
            HideOpenDiagramService.Instance().IsOpening = false;
            IsOpening = false;
        }


        #endregion
        #region 接口实现
        /// <summary>
        /// 刷新
        /// </summary>
        public override void OnActivated()//这个方法相当于从隐藏页面打开 
        {
            base.OnActivated();
            // Clears the table/matrix target and registers this tab as the diagram target, so
            // global commands act on this diagram.
            GlobalInterfaceController.Instance().TableMatrixOperate = null;
            GlobalInterfaceController.Instance().DiagramOperate = this;
            GlobalInterfaceController.Instance().BottomMenuOperate.ResetBtnEnable(ButtonType.Help, true, true);
            // A missing canvas is reported as scale 0.
            GlobalInterfaceController.Instance().BottomMenuOperate.ResetScaling(CanvasScaling.HasValue ? CanvasScaling.Value : 0);
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("BtnExportPic", true);
            GlobalInterfaceController.Instance().MainViewOperate.LoadThumbnail(CurrentCanvas);
            // With a selection, the panel shows its data only if a data item resolves; a selection
            // without one leaves the panel as it was. With no selection, the panel shows the
            // diagram's map set itself.
            if (CurrentCanvas?.Selection != null)
            {
                if (CurrentCanvas.Selection.TryGetDataItem(out var dataITem))
                {
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(dataITem);
                    GlobalInterfaceController.Instance().PropertyOperate.ShowStyleProperty(CurrentCanvas, CurrentCanvas.Selection, !IsEnabled);
                }
            }
            else
            {
                GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(CurrentMapsetModel);
                GlobalInterfaceController.Instance().PropertyOperate.ShowStyleProperty(CurrentCanvas, CurrentMapsetModel, !IsEnabled);
            }
            InitBackForwardEnable();//刷新可点击，可使用按键
        }
        //这个方法相当于从p盘打开 
        public override void InitData(DataItem dataItem, bool readOnly)
        {
            // ID, Caption and IsEnabled are set before the lookups, so they hold even when a
            // lookup fails below.
            IsEnabled = !readOnly;
            ID = dataItem.Id;
            Caption = dataItem.Value;
            // If the map set or its diagram schema cannot be found, the method returns early
            // without building the toolbar. DiagramObject is then left unset, and ShowDiagram
            // would fail on it.
            if (SingleApp.Instance().CurrentWork.TryGetMapSet(dataItem.Id, out var mapsetModel))
                CurrentMapsetModel = mapsetModel;
            else
                return;
            if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(CurrentMapsetModel.SchemaId, out var metaDiagram))
                DiagramObject = (metaDiagram as DiagramObject);
            else
                return;
            // Reached only when both lookups succeeded, so the icon and toolbar come from the
            // resolved diagram definition.
            Image = ProductImageService.Instance().GetImageByUrl(DiagramObject.Icon);
            InitToolBar();
        }

        //先执行OnClosing方法，ture后释放订阅事件，再执行OnClosed方法
        public override bool OnClosing()
        {
            // 如果正在解析
            if(!SimulationDiagramService.Instance.IsAllowClose(CurrentMapsetModel.Id))
                return false;
            // Closing is vetoed while the simulation service does not allow this map set to close;
            // otherwise the base class decides.
            return base.OnClosing();
        }
        //先执行OnClosing方法，ture后释放订阅事件，再执行OnClosed方法
        public override void OnClosed()
        {
            // Uses CurrentMapsetModel.Id here and after base.OnClosed, so it relies on InitData
            // having found the map set.
            SimulationDiagramService.Instance.RemoveAnimation(CurrentMapsetModel);
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("BtnExportPic", false);
            //这里主要是动态生成模型的界面会刷新公共桌面上的按键，当为动态生成模型图关闭的时候应该设为能修改的按键，所见即所得
            var IsCanChangeSize = GlobalInterfaceController.Instance().MainViewOperate.GetBottomIsCanChangeSize();
            var IsCanPresentation = GlobalInterfaceController.Instance().MainViewOperate.GetBottomIsCanPresentation();
            GlobalInterfaceController.Instance().BottomMenuOperate.ResetBtnEnable(ButtonType.Help, IsCanChangeSize, IsCanPresentation);

            // The canvas is disposed only when the global CanDispose switch allows it.
            if (StaticParameter.CanDispose)
                CurrentCanvas?.Dispose();
            SingleApp.RefreshModifyDataItemAction -= _RefreshDataItemAction;
            SingleApp.RefreshRemoveDataItemAction -= _RefreshRemoveDataItemAction;
            GlobalInterfaceController.Instance().MainViewOperate.LoadThumbnail(null);
            base.OnClosed();
            //将元素从gotoback列表里删除在做
            TabBackForwardService.Instance().RemoveDiagramId(CurrentMapsetModel.Id);
            GlobalInterfaceController.Instance().DiagramOperate?.ResetBackForwardEnable();
            GlobalInterfaceController.Instance().TableMatrixOperate?.ResetBackForwardEnable();
        }
        /// <summary>
        /// 切换只读和编辑状态
        /// </summary>
        public override void SwitchReadonlyStatus(bool readOnly)
        {
            // Without a canvas nothing changes, not even IsEnabled.
            if (CurrentCanvas != null)
            {
                CurrentCanvas.PermissionType = readOnly ? PermissionType.ReadOnly : PermissionType.Normal;
                IsEnabled = !readOnly;//启用
            }
        }
        #endregion
        /// <summary>
        /// History is keyed by CurrentCanvas.DiagramID, which InitDrawingArea sets to the map set
        /// id.
        /// </summary>
        private void InitBackForwardEnable()
        {
            if (CurrentCanvas != null)
            {
                BackEnable = TabBackForwardService.Instance().CanGoBack( CurrentCanvas.DiagramID);
                ForwardEnable = TabBackForwardService.Instance().CanGoForward(CurrentCanvas.DiagramID);
            }
        }
        #region 辅助方法
        /// <summary>
        /// 初始化WorkingDrawDesign控件
        /// </summary>
        private void InitDrawingArea(bool readOnly)
        {
            if (CurrentCanvas != null)
            {
                // Ties the canvas to the map set id that back/forward history and closing use.
                CurrentCanvas.DiagramID = CurrentMapsetModel.Id;
                CurrentCanvas.SupportRedoUndo = false;
                // 这里必须加这个设置，否则一进入动态创建模型界面边框样式就会成为新建的默认样式
                CurrentCanvas.ImportDiagramConfig(CurrentMapsetModel.MapSetInfo);
                if (readOnly)
                {
                    CurrentCanvas.PermissionType = PermissionType.ReadOnly;
                }
                //这个是默认设置，首先默认是false,就第三步方法会自动定义为true
                if (DiagramObject.BaseType == UMLDiagramType.SequenceDiagram && !CurrentMapsetModel.Mark.ContainsKey("enableExecutionSpecification"))
                {
                    //当创建或者是打开没有显示标识的时候，默认为false
                    CurrentMapsetModel.Mark["enableExecutionSpecification"] = false.ToString();
                }
                // Applies the permission a second time through the shared switch, which also
                // updates IsEnabled.
                SwitchReadonlyStatus(readOnly);
            }
            SelectionButtonVisible();
            //绑定模型树的数据属性更新事件
            IDataItemModifyAction();
            //放大或缩小事件
            InitionCanvasEvent(CurrentCanvas);
            // A 500×500 display size is treated as unset and replaced from the canvas size. Width
            // over 1000 becomes 1000; otherwise it becomes width minus 80. So width 1200 gives
            // 1000, width 900 gives 820, and width exactly 1000 gives 920. Height works the same
            // way with a cap of 800, so height 700 gives 620.
            if (CurrentCanvas != null && CurrentCanvas.DisplayHeight == 500 && CurrentCanvas.DisplayWidth == 500)
            {
                CurrentCanvas.DisplayWidth = (int)(CurrentCanvas.Width > 1000 ? 1000 : CurrentCanvas.Width - 80);
                CurrentCanvas.DisplayHeight = (int)(CurrentCanvas.Height > 800 ? 800 : CurrentCanvas.Height - 80);
            }
            SetDiagramFrameInfo();
        }
        /// <summary>
        /// 初始化工具栏
        /// </summary>
        private void InitToolBar()
        {
            List<ToolBarGroupExt> toolBarGroupExts = new List<ToolBarGroupExt>();
            // Local groups are wrapped as they are. A group with FromDiagram borrows the group of
            // the same Id from that other diagram but keeps its own IsExpanded. If the other
            // diagram is missing, is not a DiagramObject, or lacks that Id, the group is dropped.
            foreach (var toolBarGroup in DiagramObject.ToolBarConfiguration.ToolBarGroups)
            {
                if (string.IsNullOrEmpty(toolBarGroup.FromDiagram))
                {
                    toolBarGroupExts.Add(new ToolBarGroupExt(toolBarGroup));
                }
                else
                {
                    //通过 FromDiagram 来获取 DiagramObject ，再通过 toolBarGroup.Id 获取对应的工具栏组，使用 FindAll 的话条件太过宽泛了可能会获取到多个工具栏组
                    if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(toolBarGroup.FromDiagram, out var metaDiagram))
                    {
                        if (metaDiagram is DiagramObject target)
                        {
                            var farherToolGroup = target.ToolBarConfiguration.ToolBarGroups.Find(o => o.Id == toolBarGroup.Id);
                            if (farherToolGroup != null)
                            {
                                var newExt = new ToolBarGroupExt(farherToolGroup);
                                newExt.IsExpanded = toolBarGroup.IsExpanded;
                                toolBarGroupExts.Add(newExt);
                            }
                        }
                    }
                }
            }
            // The whole collection is replaced in one assignment instead of being filled item by
            // item.
            ToolBarGroups = new ObservableCollection<ToolBarGroupExt>(toolBarGroupExts);
        }

        /// <summary>
        /// 初始化图元模板
        /// </summary>
        private void InitDiagramTemplate(DiagramObject DiagramObject, Diagram Canvas)
        {
            // tempButtons is rebuilt from scratch, collecting every button walked below, including
            // repeats across passes.
            tempButtons.Clear();
            var dic = new Dictionary<string, string>();
            Action<ToolBarGroupExt, DiagramObject> FindTemplate = null;
            // Maps each button's MapType to a template string. A button using the default style
            // takes the project-wide symbol style for that type. Any other button takes the
            // template from the diagram passed in, which for a borrowed group is its source
            // diagram, not the current one. A type with no template found is left out.
            FindTemplate = (group, diagram) =>
            {
                foreach (var button in group.ToolBarButtonExts)
                {
                    tempButtons.Add(button);
                    if (button.Btn.UseDefaultMapStyle)
                    {
                        var template = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(o => o.MapTemplate.MapType == button.Btn.MapType);
                        if (template != null)
                        {
                            // When several buttons share a MapType, the last one written wins, so
                            // the cache pass further down can override earlier entries.
                            dic[button.Btn.MapType] = template.MapTemplate.Template;
                        }
                    }
                    else
                    {
                        var mapTemplate = diagram.MapTemplateConfiguration.MapTemplates.Find(o => o.MapType == button.Btn.MapType);
                        if (mapTemplate != null)
                        {
                            dic[button.Btn.MapType] = mapTemplate.Template;
                        }
                    }
                }
            };
            foreach (var toolBarGroup in DiagramObject.ToolBarConfiguration.ToolBarGroups)
            {
                if (string.IsNullOrEmpty(toolBarGroup.FromDiagram))
                {
                    FindTemplate(new ToolBarGroupExt(toolBarGroup), DiagramObject);
                }
                else
                {
                    //通过 FromDiagram 来获取 DiagramObject ，再通过 toolBarGroup.Id 获取对应的工具栏组，使用 FindAll 的话条件太过宽泛了可能会获取到多个工具栏组
                    if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(toolBarGroup.FromDiagram, out var metaDiagram))
                    {
                        if (metaDiagram is DiagramObject target)
                        {
                            var farherToolGroup = target.ToolBarConfiguration.ToolBarGroups.Find(o => o.Id == toolBarGroup.Id);
                            if (farherToolGroup != null)
                            {
                                FindTemplate(new ToolBarGroupExt(farherToolGroup), target);
                            }
                        }
                    }
                }
            }

            //cache的testdiagram的模板无法查找，无法根据fromdiagram查找自己定义的testdiagram 的sidebar模板,所以稍微修改一下
            var tem = GetCacheSideBarItem(DiagramObject);
            if (tem != null)
            {
                foreach (var sidBarItem in tem.DiagramObjects)
                {
                    if (IsFindCacheDigram(sidBarItem))
                    {
                        foreach (var group in sidBarItem.ToolBarConfiguration.ToolBarGroups)
                        {
                            // In this pass, groups named "通用" or "字典" and borrowed groups are
                            // skipped.
                            if (group.Name != "通用" && group.Name != "字典" && string.IsNullOrEmpty(group.FromDiagram))
                            {
                                FindTemplate(new ToolBarGroupExt(group), sidBarItem);
                            }
                        }
                    }
                }
            }
            // The collected map replaces the canvas's element templates in one call, after every
            // pass has finished.
            Canvas.SetElementTemplate(dic);
        }

        /// <summary>
        /// 初始化模型头的属性
        /// </summary>
        private void InitDiagramHeaderProperty(MapSetModel mapsetModel)
        {
            // Fills in missing header display flags for the diagram's schema; flags already
            // present keep their values, and nothing happens if the schema is not found. Flags are
            // stored as the string "True".
            if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(mapsetModel.SchemaId, out var diagram))
            {
                // This check comes first, so SysML categories, the two named captions and the
                // named diagram get the fullest set of flags: name, type, abbreviated type,
                // context type and context name.
                if (diagram.Category.StartsWith("SysML") || diagram.Caption == "需求图" || diagram.Caption == "视图视点图" || diagram.Name== "User Interface Modeling Diagram")
                {
                    if (!mapsetModel.Mark.ContainsKey("ShowDiagramName"))
                        mapsetModel.Mark["ShowDiagramName"] = true.ToString();

                    if (!mapsetModel.Mark.ContainsKey("ShowDiagramType"))
                        mapsetModel.Mark["ShowDiagramType"] = true.ToString();

                    if (!mapsetModel.Mark.ContainsKey("ShowAbbreviatedType"))
                        mapsetModel.Mark["ShowAbbreviatedType"] = true.ToString();

                    if (!mapsetModel.Mark.ContainsKey("ShowContextType"))
                        mapsetModel.Mark["ShowContextType"] = true.ToString();

                    if (!mapsetModel.Mark.ContainsKey("ShowContextName"))
                        mapsetModel.Mark["ShowContextName"] = true.ToString();

                    if (!mapsetModel.Mark.ContainsKey("TextColor"))
                        mapsetModel.Mark["TextColor"] = "Black"; //这个字符串"Black"被作为颜色使用，客户端设置时反射会根据"Black"自动转换颜色
                }
                else if (diagram.Category.StartsWith("UML"))
                {
                    if (!mapsetModel.Mark.ContainsKey("ShowDiagramName"))
                        mapsetModel.Mark["ShowDiagramName"] = true.ToString();

                    if (!mapsetModel.Mark.ContainsKey("ShowContextKind"))
                        mapsetModel.Mark["ShowContextKind"] = true.ToString();

                    if (!mapsetModel.Mark.ContainsKey("ShowContextName"))
                        mapsetModel.Mark["ShowContextName"] = true.ToString();

                    if (!mapsetModel.Mark.ContainsKey("TextColor"))
                        mapsetModel.Mark["TextColor"] = "Black"; //这个字符串"Black"被作为颜色使用，客户端设置时反射会根据"Black"自动转换颜色
                }
                else
                {
                    // All other diagrams get only the name and type flags. Every branch defaults
                    // the text color to "Black".
                    if (!mapsetModel.Mark.ContainsKey("ShowDiagramName"))
                        mapsetModel.Mark["ShowDiagramName"] = true.ToString();

                    if (!mapsetModel.Mark.ContainsKey("ShowDiagramType"))
                        mapsetModel.Mark["ShowDiagramType"] = true.ToString();
                    
                    if (!mapsetModel.Mark.ContainsKey("TextColor"))
                        mapsetModel.Mark["TextColor"] = "Black"; //这个字符串"Black"被作为颜色使用，客户端设置时反射会根据"Black"自动转换颜色
                }
            }
        }
        #endregion
    }
}
