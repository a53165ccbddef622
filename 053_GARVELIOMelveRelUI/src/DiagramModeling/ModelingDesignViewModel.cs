/*
 * Handles the events of one diagram canvas and keeps the shared work model, the command services
 * and the toolbar in step with it. Canvas_CreatingElementTypeChanged fills CurrentCreatingInfo
 * while a tool is active. Canvas_CreatedElement turns the placed shapes into data. It then clears
 * the toolbar selection unless the canvas is in continuous creation. Modify, delete and
 * config-change handlers write back to SingleApp.Instance().CurrentWork or record commands. The
 * create, modify and delete handlers skip all work while WholeCommandService reports IsDoing.
 * IDataItemModifyAction must be called to hook this canvas to SingleApp's static data-item refresh
 * events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Windows.Input;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Controls.Matrix;
using MelveRel.Controls.TreeMap.Models;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.Modelib.Common;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DynamicData.Kernel;
using ReactiveUI;
using Serilog;
using Ursa.Controls;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataInteraction;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Doors;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.ShortcutService;
using GARVELIO.MelveRel.UI.Models;
using GARVELIO.MelveRel.UI.Views;
using DocumentFormat.OpenXml;
using System.IO.Compression;

using GARVELIO.MelveRel.UI.MenuGenerator;
namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    /// <summary>
    /// 图模
    /// </summary>
    public partial class ModelingDesignViewModel : global::MelveRel.AppFrame.UI.ViewModels.BaseChildViewModel, IDiagramOperate
    {
        #region Private Fields

        // 当前侧边栏状态
        private SidebarItem currentSidebarItem;

        // 右击
        private ContextMenu mapContextMenu;

        // Popup
        private Popup _currentPopup;
        InsertType InsertMapType = InsertType.Default;
        // 最后一次右击的位置
        PixelPoint MousePosition = new PixelPoint();
        SpecialDiagramMenuView menuView = new SpecialDiagramMenuView();

        private DiagramObject DiagramObject;

        /// <summary>
        /// Keeping the delegate instances in fields means the exact objects added to SingleApp's
        /// static events are still at hand, since an event handler can only be removed with -=
        /// using the same delegate instance.
        /// </summary>
        private Action<DataItem, ElementItem[], DataRelation[], BusinessModel> _RefreshRemoveDataItemAction;
        private Action<DataItem> _RefreshDataItemAction;

        private bool isCreatingByCommand;
        private string tempDragSchemaId;
        private bool isContinueCreate;
        /// <summary>
        /// Holds the customization, extra stereotypes and toolbar button of the tool being used to
        /// create. Canvas_CreatingElementTypeChanged fills it and ResetInfo clears it.
        /// ActivatedDefaultItem and Canvas_GetElementImageFile read it.
        /// </summary>
        private CreatingInfo CurrentCreatingInfo = new CreatingInfo();

        private DragOperate dragOperate;

        private bool isCreating = false;
        private bool isOpposite = false;

        /// <summary>
        /// Set to a clone of the looked-up button when the element type is not a known
        /// customization and is not "ESC". Set back to null when creation is cancelled with ESC.
        /// </summary>
        private ToolBarButton barButton;

        private bool isLineEndPointChanged = false;

        private bool isMouseOper = false;

        private string creatDescription = "";



        /// <summary>
        /// 正在打开
        /// </summary>
        private bool IsOpening = false;

        private double _DiagramGridWidth;
        private double _DiagramGridHeight;
        private ObservableCollection<SidebarItem> _SidebarItems;
        private bool isShowSidebar;
        private bool isVisibleLifeHeader;
        public bool IsSideBarCreateElement;
        private bool backEnable;
        private bool forwardEnable;
        private bool rotate;
        private bool alignLeft;
        private bool alignHorMid;
        private bool alignRight;
        private bool alignTop;
        private bool alignVerMid;
        private bool alignBottom;
        private bool horEquidstance;
        private bool verEquidstance;
        private bool equalWidth;
        private bool equalHeight;
        private bool equalSize;
        private bool fold;
        private bool unfold;
        private bool blackBox;
        private bool picDisplay;
        private bool defaultSize;
        private bool straightLine;
        private bool curveLine;
        private bool rightAngleLine;
        private bool copy;
        private bool paste;
        private bool deleteModel;
        private bool removeView;
        private bool selectSame;
        private bool find;
        private bool fontSize;
        private bool fontBold;
        private bool fontUnderline;
        private bool fontItalics;
        private bool fontBoldChecked;
        private bool fontUnderlineChecked;
        private bool fontItalicsChecked;
        private bool mouseHandSelected;
        private bool mouseExpandSelected;
        private bool mouseCompactSelected;
        private bool messageMoveVisible;
        private bool messageBarNestedVisible;
        private bool executionSpecificationVisible;
        private bool behaviorCreateVisible;
        private bool messageMoveSelected;
        private bool messageBarNestedSelected;
        private bool behaviorCreateSelected;
        private bool autoWireIsEnable;
        private bool _isManualSelection;
        #endregion


        #region Dialogs
        /// <summary>
        /// Counts visible windows of the desktop lifetime other than the main window. For example,
        /// a main window plus one visible dialog and one hidden window gives a count of 1 and
        /// returns true. Without a classic desktop lifetime, for instance when Application.Current
        /// is null, the method returns false.
        /// </summary>
        public bool HasOpenDialogs()
        {
            // 获取当前的 ClassicDesktopStyleApplicationLifetime
            if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktopLifetime)
            {
                // 找到主窗口
                var mainWindow = desktopLifetime.MainWindow;

                // 获取除主窗口外的其他会话窗口数量
                int dialogCount = desktopLifetime.Windows
                    .Where(w => w != mainWindow && w.IsVisible) // 排除主窗口，且为可见窗口
                    .Count();

                return dialogCount > 0; // 如果大于 0，表示有打开的弹出窗口
            }
            return false; // 无法获取生命周期时，默认返回 false
        }
        #endregion

        #region 方法

        /// <summary>
        /// 重置按钮状态，按钮状态按照规则自动变更，外界不能设置
        /// </summary>
        private void ActivatedDefaultItem(ToolBarButton button = null)
        {
            // In continuous creation the mouse operation and Tag are left untouched. The button
            // argument only falls back to the stored creation button.
            if (CurrentCanvas.ContinueCreating)
            {
                if (button == null)
                {
                    button = CurrentCreatingInfo.ToolBarButton;
                }
            }
            else
            {
                // Outside continuous creation the canvas goes back to selection mode and its Tag
                // is cleared, ending any pending tool.
                CurrentCanvas.MouseOper = MouseOper.Selected;
                CurrentCanvas.Tag = null;
            }
        }


        /// <summary>
        /// Each call assigns new delegates and adds them to SingleApp's static events. A second
        /// call would leave both pairs subscribed, so every refresh would run twice; call it once
        /// per view model.
        /// </summary>
        private void IDataItemModifyAction()
        {
            // Runs when a data item changes. It looks up relations whose source is that item and
            // refreshes each target element found on this canvas. Targets that are not on this
            // canvas give null from GetElement and are skipped.
            _RefreshDataItemAction = (data) =>
            {
                //修改需求.属性,页面名称等时需要更新模型上的呈现
                if (SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(data.Id, out List<DataRelation> relations))
                {
                    foreach (var rel in relations)
                    {
                        var ele = CurrentCanvas.GetElement(rel.TargetId);
                        if (ele != null)
                        {
                            if (ele is ITextMeta textMeta)
                            {
                                // A text meta shows data for another element, so the refresh goes
                                // to the element it is attached to. It passes a property item
                                // built from the data's id, value and attach-text caption.
                                var attachedElement = CurrentCanvas.GetElement(textMeta.AttachID);
                                if (attachedElement != null)
                                {
                                    // 获取 MapElement 对应的 ElementItem
                                    attachedElement.TryGetElementItem(out var elementItem);
                                    attachedElement.RefreshMapElement(MapRefreshFirstType.Attach, data.SchemaId.ToMapRefreshSecondType(), new PropertyItem[] { new PropertyItem(data.Id, data.Value, data.GetCaptionOfAttachText("", elementItem)) });
                                }
                            }
                            else
                            {
                                // Any other related element only needs its caption redrawn from
                                // its current data.
                                ele.RefreshCaptionOfMapElement();
                            }
                        }
                    }
                }
            };


            // Only the relations argument is used. Each relation target present on this canvas is
            // collected, and all are removed in one RemoveElement call. For example, three
            // relations with two targets on the canvas remove two elements; none on the canvas
            // means no call.
            _RefreshRemoveDataItemAction = (data, eles, rels, pkg) =>
            {
                // When isEventTrigger is false, removal notifications are ignored and the shapes
                // stay on the canvas.
                if (!isEventTrigger)
                {
                    return;
                }
                var tipEles = new List<IElement>();
                foreach (var rel in rels)
                {
                    var ele = CurrentCanvas.GetElement(rel.TargetId);
                    if (ele != null)
                    {
                        tipEles.Add(ele);
                    }
                }
                if (tipEles.Count > 0)
                {
                    //需求关联模型移除时,同步移除模型
                    CurrentCanvas.RemoveElement(tipEles.ToArray());
                }
            };
            SingleApp.RefreshModifyDataItemAction += _RefreshDataItemAction;
            SingleApp.RefreshRemoveDataItemAction += _RefreshRemoveDataItemAction;
        }

        /// <summary>
        /// 绘图区的按键按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Canvas_KeyDown(object sender, KeyEventArgs e)
        {
            // Any key pressed on the canvas hides the sidebar.
            IsShowSidebar = false;
        }

        /// <summary>
        /// 画布对象发生了变化,记录本次交互数据
        /// </summary>
        private void Canvas_DiagramParamChanged()
        {
            // The old config is captured before MapSetInfo is overwritten, so the command below
            // can carry both states.
            string oldConfig = CurrentMapsetModel.MapSetInfo;
            // 更新保存标记
            CurrentMapsetModel.MapSetInfo = CurrentCanvas.ExportDiagramConfig();
            // MapSetInfo is updated on every change, but a command is recorded only when the
            // command service is triggering, the diagram is not being opened and isUpdateSaveMark
            // is set.
            if (!BusinessCommandService.Instance().IsTriggerCommand)
            {
                return;
            }
            if (IsOpening)
            {
                return;
            }
            if (!isUpdateSaveMark)
            {
                return;
            }
            // The begin/end pair wraps the single modify command in one transaction set.
            WholeCommandService.Instance().BeginTransactionCommandSet("画布修改");
            ModifyMapSetInfoCommand cmd = new ModifyMapSetInfoCommand(CurrentMapsetModel, oldConfig, CurrentMapsetModel.MapSetInfo, "");
            BusinessCommandService.Instance().ExecuteCommand(cmd);

            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        /// <summary>
        /// 建模面积大小变化后重置模型缩放比率
        /// </summary>
        /// <param name="obj"></param>
        private void Canvas_ZoomChanged(double obj)
        {
            // Passes the canvas zoom value to the bottom menu so its scaling display matches the
            // canvas.
            GlobalInterfaceController.Instance().BottomMenuOperate.ResetScaling(obj);
        }

        /// <summary>
        /// 画布中的工具栏按钮被使用后要记录状态
        /// </summary>
        /// <param name="obj"></param>
        private void Canvas_CreatingElementTypeChanged(string obj)
        {
            //执行到这里说明当前还是在创建过程中,区别于拖拽建模和工具栏按钮点击建模
            if (TryGetCustomizationByElement(obj,
                out CustomizationItem customizationItem,
                out string[] additionalStereotypes,
                out ToolBarButton toolBarButton))
            {
                CurrentCreatingInfo.Customization = customizationItem;
                CurrentCreatingInfo.AdditionalStereotypes = additionalStereotypes;
                CurrentCreatingInfo.ToolBarButton = toolBarButton;
            }
            else
            {
                //存在一种情形,当鼠标通过右键拖动按钮创建模型时,此时中止按钮的创建行为,会以"ESC"进入此分支
                if (obj == "ESC")
                {
                    // Continuous creation is switched off first, so the ActivatedDefaultItem call
                    // below takes its non-continuous branch. That branch returns the canvas to
                    // selection mode.
                    CurrentCanvas.ContinueCreating = false;
                    barButton = null;
                    CurrentCreatingInfo.ResetInfo();
                    ActivatedDefaultItem(toolBarButton);
                    this.MouseButtonSelected = true;
                    // 对按钮选中状态做出重置，方便多次使用
                    foreach (var groupExt in ToolBarGroups)
                    {
                        foreach (var buttonExt in groupExt.ToolBarButtonExts)
                        {
                            buttonExt.IsSelected = false;
                        }
                    }
                    this.MouseButtonSelected = true;
                    return;
                }
                // For an unrecognised type that is not ESC, the button from the failed lookup is
                // cloned into barButton. The creation info and canvas Tag are then cleared.
                barButton = toolBarButton.Clone();
                CurrentCreatingInfo.ResetInfo();
                CurrentCanvas.Tag = null;
            }
        }

        private string Canvas_GetElementImageFile(string arg)
        {
            // A preview image path is returned only when the creation info is valid and its button
            // has an SVG icon. Otherwise the result is an empty string.
            if (CurrentCreatingInfo.IsValid() && !string.IsNullOrEmpty(CurrentCreatingInfo.ToolBarButton.SVGIcon))
            {
                return ProductImageService.Instance().GetSvgPathBy(CurrentCreatingInfo.ToolBarButton.SVGIcon);
            }
            return string.Empty;
        }

        /// <summary>
        /// 点击GoTo符跳转到相关@描述的元素
        /// </summary>
        /// <param name="element"></param>
        /// <param name="position"></param>
        private void Canvas_ClickedGotoMark(IElement element, Point position)
        {
            // Only elements backed by a data item get a Goto menu. Its items come from the menu
            // generator for MenuType.Goto and it opens at the pointer.
            if (element.TryGetDataItem(out DataItem dataItem))
            {
                ContextMenu contextMenu = new ContextMenu();
                //调用生成右键菜单方法，传入对应菜单类型
                foreach (var item in MenuGenerator.MenuGenerator.Instance().GetMenuItemsBy(MenuType.Goto, dataItem))
                {
                    contextMenu.Items.Add(item);
                }
                contextMenu.PlacementTarget = CurrentCanvas;
                contextMenu.Placement = PlacementMode.Pointer;
                contextMenu.Open(CurrentCanvas);
            }
        }

        /// <summary>
        /// 控制元素左侧控制符的展示
        /// </summary>
        /// <param name="element"></param>
        /// <param name="position"></param>
        private void Canvas_ClickClassLeftMark(IElement element, Point position)
        {
            // Close is called before the type check, so leftMarkContextMenu must already hold a
            // menu on every entry. Each click then builds a fresh compartment menu.
            leftMarkContextMenu.Close();
            if (element is BaseMetaClass tempItem)
            {
                // The element's current display type ids decide which compartments the new menu
                // lists.
                int[] displayTypeIds = tempItem.GetDisplayTypeID();
                leftMarkContextMenu = CreateCompartmentList(element, displayTypeIds);
                leftMarkContextMenu.PlacementTarget = CurrentCanvas;
                leftMarkContextMenu.Placement = PlacementMode.Pointer;
                // The offset of -120 moves the menu 120 units to the left of the pointer so it
                // opens beside the left mark.
                leftMarkContextMenu.HorizontalOffset = -120;
                leftMarkContextMenu.Open(CurrentCanvas);
            }
        }

        /// <summary>
        /// 控制Type符的右键展示
        /// </summary>
        /// <param name="element"></param>
        /// <param name="position"></param>
        private void Canvas_ClickedClassRightMark(IElement element, Point position)
        {
            IsShowSidebar = false;
            // The type menu is rebuilt on every click, so it reflects the element's state at that
            // moment.
            rightMarkContextMenu = CreateTypeMenu(element);
            //弹出右键菜单
            rightMarkContextMenu.PlacementTarget = CurrentCanvas;
            rightMarkContextMenu.Placement = PlacementMode.Pointer;
            rightMarkContextMenu.Open(CurrentCanvas);
        }

        private void Canvas_AddCompartmentDefaultValue(IElement element, object compartment)
        {
            //处理compartment时的默认赋值情形
            if (compartment is Compartment com)
            {
                // Looks up the compartment type by its TypeID to get the schema that new entries
                // must generalize from.
                CompartmentType type = CompartmentTypeDefinition.Instance().GetCompartmentType(com.TypeID);

                var createSchema = new List<CustomizationItem>();
                if (element.TryGetDataItem(out DataItem item)
                    && DataAccessService.GetProxy().GetService(out ICustomizationAccess access))
                {
                    // Asks for the schemas that can be created under the element's schema for the
                    // compartment's schema. Only results that generalize from that schema are
                    // kept.
                    var tempCustomizationPaths = access.GetCreateElementsByGeneralized(ConvertToSchemaId(item), new string[] { type.SchemaId });
                    foreach (var itemPath in tempCustomizationPaths)
                    {
                        if (itemPath.Id.IsGeneralizationFrom(type.SchemaId))
                        {
                            createSchema.Add(itemPath);
                        }
                    }
                }
                // Exactly one candidate is created at once under the element's data item. Zero or
                // several candidates go to a menu; with zero the menu opens empty.
                if (createSchema.Count == 1)
                {
                    DataCreationService.GetService<INonRelationalDataCreation>(createSchema[0].Id).CreateNew(item.Id);
                }
                else
                {
                    ContextMenu contextMenu = new ContextMenu();
                    foreach (var createSchemaChild in createSchema)
                    {
                        var menuItem = new MenuItem()
                        {
                            Header = createSchemaChild.Caption,
                            Icon = ImageProvider.Instance().GetImageBySchemaId(createSchemaChild.Id),
                            Command = ReactiveCommand.Create(() =>
                            {
                                DataCreationService.GetService<INonRelationalDataCreation>(createSchemaChild.Id).CreateNew(item.Id);
                            })
                        };
                        contextMenu.Items.Add(menuItem);
                    }

                    contextMenu.PlacementTarget = CurrentCanvas;
                    contextMenu.Placement = PlacementMode.Left;
                    contextMenu.Open(CurrentCanvas);
                }
            }
        }


        /// <summary>
        /// 鼠标操作通知
        /// </summary>
        /// <param name="obj"></param>
        private void Canvas_NotifyMouseOperToBusiness(MouseNotifyType obj)
        {
            // Every mouse notification hides the sidebar, whatever its type.
            IsShowSidebar = false;
        }

        /// <summary>
        /// 放置了新元素
        /// </summary>
        /// <param name="obj"></param>
        private void Canvas_CreatedElement(ElementArgs obj)
        {
            // While a whole command is running, the canvas events it causes are ignored, so no
            // data is created a second time.
            if (WholeCommandService.Instance().IsDoing)
            {
                return;
            }
            if (obj.IsCopyPaste)
            {
                AsynCopyMapElements(obj);
            }
            else
            {
                // For a non-paste creation the shapes are turned into data. The returned map-set
                // data is null when nothing was created, and then compartment and tag setup is
                // skipped.
                DataItem mapSetData = AsynCreateMapElements(obj.Elements, this.CurrentMapsetModel, this.CurrentCanvas);
                if(mapSetData!=null)
                {
                    //重新编辑内部分隔项的数据
                    foreach (var item in obj.Elements)
                    {
                        // Only class-like elements have compartments whose data must be rebuilt
                        // after creation.
                        if (item is BaseMetaClass)
                        {
                            SetCompartments(item);
                        }
                    }
                    {
                        //新生成的模型展示标签设置
                        if (IsNeedDisplayDefaultTags(mapSetData) && mapSetData.GetTaggedValueStyle() == TaggedValueStyle.Property)
                        {
                             if(DataAccessService.GetProxy().GetService(out IDataPropertyAccess access))
                            {
                                var tempTaggedValue = access.GetValidDataPropertyOfTags(mapSetData);
                                obj.Elements[0].RefreshTaggedValueInHeader(OperType.Added, tempTaggedValue.ToArray());
                            }
                        }
                    }
                }
            }
            // Creation state is reset after every placement, including pastes. The toolbar is
            // cleared only when continuous creation is off.
            ActivatedDefaultItem();
            isCreating = false;
            tempValueInCreating = string.Empty;

            if (!CurrentCanvas.ContinueCreating)
            {
                // 对按钮选中状态做出重置，方便多次使用
                foreach (var groupExt in ToolBarGroups)
                {
                    foreach (var buttonExt in groupExt.ToolBarButtonExts)
                    {
                        buttonExt.IsSelected = false;
                    }
                }
                this.MouseButtonSelected = true;
            }
        }

        private void Canvas_ModifiedElement(ElementArgs obj)
        {
            if (WholeCommandService.Instance().IsDoing)
            {
                return;
            }
            //模型修改命令触发
            foreach (IElement element in obj.Elements)
            {
                // Elements with no matching element item in the work are skipped.
                if (SingleApp.Instance().CurrentWork.TryGetElementItem(element.ID, out ElementItem elementItem))
                {
                    // A clone is taken before the fields are overwritten, so the refresh action
                    // receives both the updated item and its previous state.
                    var clone = elementItem.Clone();
                    elementItem.Name = element.Name;
                    elementItem.Caption = element.Text;
                    // Non-shape elements get a null AttachId.
                    elementItem.AttachId = (element as IShape)?.AttachID;
                    elementItem.ElementInfo = element.GetMark(false);
                    SingleApp.RefreshModifyElementAction?.Invoke(CurrentMapsetModel, elementItem, clone);
                }
            }
            // Both timestamps use the 24-hour yyyy/MM/dd HH:mm:ss pattern. DateTime.Now is read
            // twice, so the two values can differ if a second passes between the calls.
            CurrentCanvas.SetTableFieldValue("ModifyDate", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
            this.CurrentMapsetModel.TrySetDataPropertyValue("Modification date", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
        }

        /// <summary>
        /// 删除模型元素事件
        /// </summary>
        /// <param name="obj"></param>
        private void Canvas_DeletedElement(ElementArgs obj)
        {
            if (WholeCommandService.Instance().IsDoing)
            {
                return;
            }
            foreach (IElement e in obj.Elements)
            {
                // The special removal step runs before the element item is removed from the work,
                // while that item can still be found.
                SpecialProcessByRemoveElement(e);
                SingleApp.Instance().CurrentWork.TryRemoveElementItem(e.ID, out _, false);
            }
        }

        /// <summary>
        /// 模型正在放置
        /// </summary>
        /// <param name="paramArg"></param>
        private void Canvas_CreatingElement(CreateParamArg paramArg)
        {
            // All placement logic is handled by CreatingElement.
            CreatingElement(paramArg);
        }

        /// <summary>
        /// 模型正在被删除
        /// </summary>
        /// <param name="obj"></param>
        private void Canvas_DeletingElement(ElementArgs obj)
        {
        }

        /// <summary>
        /// 模型元素更名判断合法性
        /// </summary>
        /// <param name="element"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        private bool Canvas_NameChanging(IElement element, string newName)
        {
            // Returning false rejects the rename. Elements backed by data are checked for lock
            // state and duplicate names.
            if (element.TryGetDataItem(out DataItem dataItem))
            {
                if (ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(dataItem.Id) == DataItemState.Locked)
                {
                    // A locked node rejects the rename. The element is refreshed with a name
                    // property item holding "0".
                    element.RefreshMapElement(MapRefreshFirstType.Name, default(MapRefreshSecondType), new PropertyItem[] { new PropertyItem(string.Empty, string.Empty, "0") });
                    return false;
                }
                // The duplicate-name check runs only for schemas that do not allow equal names.
                // MessageBox.ShowAsync is not awaited, so false is returned while the message is
                // still showing.
                if (!NameCheckService.Instance().IsAllowWithSameName(dataItem.SchemaId)
                    && NameCheckService.Instance().IsExistSameName(dataItem, newName))
                {
                    MessageBox.ShowAsync("已存在同名的模型数据,请重新命名", "提示", MessageBoxIcon.Information, MessageBoxButton.OK);
                    return false;
                }
            }
            else if (element is ITextMeta textItem)
            {
                //需求ID重复性检查
                if (textItem.AttachElem.TryGetDataItem(out DataItem ownDataItem))
                {
                    // Find returns null when the text's BusinessID matches no property of the
                    // owning data, and then no ID check is made.
                    DataProperty dataProperty = ownDataItem.DataProperties.Find(o => o.Id == textItem.BusinessID);
                    if (dataProperty != null && SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, dataProperty.SchemaId, out SchemaPropertyItem schemaProperty))
                    {
                        // Only a property whose schema name is "id" is checked for uniqueness
                        // through the numbering service. Other text edits are accepted.
                        if (schemaProperty.Name == "id" && ElementNumberingService.Instance().IsExistSameID(newName, ownDataItem))
                        {
                            MessageBox.ShowAsync("存在重复的需求ID，请重新输入", "提示", MessageBoxIcon.Information, MessageBoxButton.OK);
                            return false;
                        }
                    }
                }
            }

            return true;
        } 

      
        #endregion
    }
}
