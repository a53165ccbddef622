/*
 * Reacts to three canvas events: double-clicks, selection changes and the question of whether an
 * element may be edited in place. A double-click resolves the element's data item and opens the
 * first target that matches. That target can be a diagram, a behavior's owned diagram, a related
 * diagram, a hyperlink or the property form. A selection change fills the property and style
 * panels, decides whether the sidebar shows, and opens the right-click context menu when the click
 * was not a left click. The handlers share the current canvas, the `mapContextMenu` field,
 * `IsShowSidebar` and the tab back/forward service, whose `OpenTabType` is switched to Operate
 * while a double-click opens something.
 */
using TextType = MelveRel.DiagramMap.Core.Common.TextMetaType;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Controls.Matrix;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using ReactiveUI;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using MelveRel.DiagramMap.Svg;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command;
using MelveRel.DiagramMap.GarleRen.Element;
using MelveRel.DiagramMap.GarleRen.Element.Activity;
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.GarleRen.Element.StateMachine;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.GarleRen.Element.Sequence;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.ORM;
using Window = Avalonia.Controls.Window;
using Point = Avalonia.Point;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Text;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Svg;
using Avalonia.Threading;
using GARVELIO.MelveRel.Word;
using Path = Avalonia.Controls.Shapes.Path;
using Avalonia.Controls.Shapes;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
    { 
        /// <summary>
        /// Does nothing unless the element carries a data item. The checks below run in a fixed
        /// order and the first one that handles the item returns, so an item that is both a
        /// Behavior and has a hyperlink property is treated as a Behavior.
        /// </summary>
        private void Canvas_DoubleClickedElement(IElement obj)
        {
            if (obj.TryGetDataItem(out var dataItem))
            {
                // Switched to Operate before any branch opens a view; the diagram, owned-diagram
                // and hyperlink branches set it back to Normal before returning.
                TabBackForwardService.Instance().OpenTabType = OpenTabType.Operate;
                // 如果是图形
                if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Diagram")))
                {
                    // The current canvas diagram is paired with the target diagram in the
                    // back/forward history before the target is opened.
                    TabBackForwardService.Instance().AddDiagramId(CurrentCanvas.DiagramID, dataItem.Id);
                    GlobalInterfaceController.Instance().MainViewOperate.OpenForm(dataItem, true);
                    TabBackForwardService.Instance().OpenTabType = OpenTabType.Normal;
                    return;
                }
                // 如果是Behavior
                if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Behavior")))
                {
                    // A Behavior opens the first owned child whose data type is Diagram. For
                    // example, a behavior owning two diagrams opens whichever comes first in the
                    // returned children. Without children, or without a diagram among them, it
                    // falls through to the property form below.
                    if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id,
                            out var children))
                    {
                        var firstChild = children.FirstOrDefault(o => o.GetDataType() == EnumDataType.Diagram);
                        if (firstChild != null)
                        {
                            TabBackForwardService.Instance().AddDiagramId(CurrentCanvas.DiagramID, firstChild.Id);
                            GlobalInterfaceController.Instance().MainViewOperate.OpenForm(firstChild, true);
                            TabBackForwardService.Instance().OpenTabType = OpenTabType.Normal;
                            return;
                        }
                    }

                    // Reached when the Behavior owns no diagram child, so the user still gets the
                    // behavior's UML properties.
                    GlobalInterfaceController.Instance()
                        .MainViewOperate.OpenPropertyForm(dataItem, PropertyTabType.UmlProperties);
                    return;
                }
                // Mapset UICanvas 上的模型元素，双击关联图
                if (OpenDiagramByDoubleClick(dataItem, CustomizationExtend.ToSchemaId("CallBehaviorAction", SchemaOrigin.UML), "behavior")) { return; }
                // A true result from `OpenDiagramByDoubleClick` ends the handler.
                // CallBehaviorAction is followed through its "behavior" property and
                // InteractionUse through "refersTo".
                if (OpenDiagramByDoubleClick(dataItem, CustomizationExtend.ToSchemaId("InteractionUse", SchemaOrigin.UML), "refersTo")) { return; }
                // 如果是超链接
                if (dataItem.TryGetDataProperty("Active Hyperlink", out DataProperty dp))
                {
                    // The hyperlink value is first treated as a data item id in the current work.
                    // When that item has a "value" property, the item it names is looked up, and
                    // it is recorded in history only if its type is one of the diagram kinds
                    // listed in the switch.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(dp.Value,out DataItem data))
                    {
                        if (data.TryGetDataProperty("value", out DataProperty refProperty))
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(refProperty.Value, out DataItem refData))
                            {
                                switch (refData.GetDataType())
                                {
                                    case EnumDataType.ComAtteDgm:
                                    case EnumDataType.Diagram:
                                    case EnumDataType.StaticDgm:
                                    case EnumDataType.StructDgm:
                                    case EnumDataType.TextDgm:
                                        TabBackForwardService.Instance()
                                            .AddDiagramId(CurrentCanvas.DiagramID, refData.Id);
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // Without a "value" property, the linked item itself is recorded only
                            // when it is a plain Diagram.
                            if (data.GetDataType() == EnumDataType.Diagram)
                            {
                                TabBackForwardService.Instance().AddDiagramId(CurrentCanvas.DiagramID, data.Id);
                            }
                        }
                    }
                    else
                    {
                        if (dp.Value.StartsWith("model://"))
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dp.Value.Replace("model://", ""),
                                    out var data1) && data1.GetDataType() == EnumDataType.Diagram)
                            {
                                TabBackForwardService.Instance().AddDiagramId(CurrentCanvas.DiagramID, data1.Id);
                            }
                        }
                    }


                    // The link is opened from the raw property value whatever the history steps
                    // found, so targets that are not diagrams still open but add no history entry.
                    HyperlinkService.TryOpenHyperlinkBy(dp.Value);
                    TabBackForwardService.Instance().OpenTabType = OpenTabType.Normal;
                    return;
                }

                // 如果是BehavioredClassifier
                if (OpenDiagramByDoubleClick(dataItem, CustomizationExtend.ToSchemaId("BehavioredClassifier", SchemaOrigin.UML), "classifierBehavior")) { return; }

                // 这里这样逻辑先这样处理，目前应该只有behavior和diagram会采用打开表格的方式，后面如果还有再按这个方式进行增加
                GlobalInterfaceController.Instance()
                    .MainViewOperate.OpenPropertyForm(dataItem, PropertyTabType.UmlProperties);
            }
        }

        /// <summary>
        /// Splits on the selection count: exactly one element, several elements, or none.
        /// Afterwards, when `isLeftClick` is false, it builds and opens a context menu. It always
        /// ends by refreshing the button states.
        /// </summary>
        private void Canvas_SelectedElement(IElement[] elements, bool? isLeftClick)
        {
            // Hidden first; the branches below set it back to true only when their conditions
            // hold, so any other selection leaves the sidebar hidden.
            IsShowSidebar = false;
            IElement firstElement = elements.Length > 0 ? elements[0] : null;
            if (elements != null && elements.Length == 1)
            {
                if (firstElement != null)
                {
                    // The sidebar content is built for the element before its visibility is
                    // decided further down.
                    CreateSidebar(firstElement);
                    if ((firstElement is BaseMetaClass shape) && firstElement.TryGetDataItem(out var dataItem))
                    {
                        // The right mark follows `IsAllowDisplayRightMark` for the element's data
                        // item; a Port for which `IsGenearnalPort` returns true also loses its
                        // left mark.
                        shape.VisibleRightMainMark = IsAllowDisplayRightMark(dataItem);
                        if (firstElement is Port port)
                        {
                            if (port.IsGenearnalPort())
                            {
                                shape.VisibleLeftMainMark = false;
                            }
                        }
                    }

                    // Elements with an empty TypeID take this branch. With a BusinessID they show
                    // the bound item; without one they show their own data item or their parent's.
                    if (firstElement.TypeID == "")
                    {
                        // 当前选中的是转义图元
                        var isShow = true;
                        // A text element with a BusinessID shows the item that id names in the
                        // current work. If that lookup fails, it uses the element's own data item
                        // under the same rule: a Diagram opens in a form, anything else goes to
                        // the property panel.
                        if (!string.IsNullOrEmpty(firstElement.BusinessID))
                        {
                            // 绑定的模型元素
                            if (firstElement is ITextMeta textMeta)
                            {
                                // 转义图元
                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(firstElement.BusinessID,out var bindDataItem))
                                {
                                    // The sidebar is turned on only while the right-mark context
                                    // menu is closed.
                                    if (!rightMarkContextMenu.IsOpen)
                                    {
                                        IsShowSidebar = true;
                                    }
                                    if (bindDataItem.GetDataType() == EnumDataType.Diagram)
                                    {
                                        // 如果绑定的模型元素是图形，则打开表格
                                        GlobalInterfaceController.Instance().MainViewOperate
                                            .OpenForm(bindDataItem,true);
                                    }
                                    else
                                    {
                                        // 更新属性窗体
                                        GlobalInterfaceController.Instance().PropertyOperate
                                            ?.ShowProperty(bindDataItem);
                                    }
                                }
                                else
                                {
                                    if (firstElement.TryGetDataItem(out var dataItemTemp))
                                    {
                                        if (dataItemTemp.GetDataType() == EnumDataType.Diagram)
                                        {
                                            // 如果绑定的模型元素是图形，则打开表格
                                            GlobalInterfaceController.Instance().MainViewOperate
                                                .OpenForm(dataItemTemp, true);
                                        }
                                        else
                                        {
                                            // 更新属性窗体
                                            GlobalInterfaceController.Instance().PropertyOperate
                                                ?.ShowProperty(dataItemTemp); 
                                        }
                                      
                                    }
                                }
                            }
                        }
                        else
                        {
                            // 获取到元素绑定的数据
                            var dataitem = GetRealDataItemOfMapElement(firstElement);
                            // Without a BusinessID, the element's real data item is shown when
                            // there is one. Otherwise a text on a shape, or the main text on a
                            // line, defers to its parent.
                            if (dataitem != null)
                            {
                                GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(dataitem);
                            }
                            else
                            {
                                if (firstElement is ITextMeta textMeta)
                                {
                                    // For example, a line label that is not the main text fails
                                    // this test. It shows no data, and only its own style is shown
                                    // below.
                                    if (((textMeta.Parent is ILine && textMeta.IsMainText)||textMeta.Parent is IShape))
                                    {
                                        var parentElement = this.GetRealDataItemOfMapElement(textMeta.Parent);
                                        if (parentElement != null)
                                        {
                                            GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(parentElement);
                                            GlobalInterfaceController.Instance().PropertyOperate.ShowStyleProperty(CurrentCanvas, textMeta.Parent,false);
                                            ResetBtnEnable(CurrentCanvas.Selections,false);
                                            // Cleared because the parent's style is already in the
                                            // style panel; the call below would replace it with
                                            // the text's own style.
                                            isShow = false;
                                        }
                                    }
                                }
                            }
                        }
                        if(isShow)
                        {
                            GlobalInterfaceController.Instance().PropertyOperate.ShowStyleProperty(CurrentCanvas, firstElement,false);
                        } 
                    }
                    // 产品要求：执行规范暂时隐藏
                    else if (firstElement.TypeID == "2415" && !EnableExecutionSpecification)
                    {
                        //当前是选中的执行规范 转为选中生命周期线
                        var removeLastTime = false;
                        // While execution specifications are disabled, selecting an Activation
                        // shows its lifeline's style and data instead of its own.
                        var executionSpecification = firstElement as Activation;
                        if (executionSpecification != null)
                        {
                            var lifelineShape = executionSpecification.Lifeline;
                            if (lifelineShape != null)
                            {
                                GlobalInterfaceController.Instance().PropertyOperate
                                    .ShowStyleProperty(CurrentCanvas, lifelineShape,false);
                                            
                                var dataitem2 = this.GetRealDataItemOfMapElement(lifelineShape);
                                if (dataitem2 != null)
                                {
                                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(dataitem2);
                                    removeLastTime = true;
                                }
                            }
                        }

                        //没有生命周期线和图元的属性
                        if (!removeLastTime)
                        {
                            // Reached when there is no Activation, no lifeline or no lifeline data
                            // item. The property panel is emptied and the activation's own style
                            // is shown; since this call comes last, it replaces any lifeline style
                            // set above.
                            GlobalInterfaceController.Instance().PropertyOperate
                                .ShowProperty(null);
                            GlobalInterfaceController.Instance().PropertyOperate
                                .ShowStyleProperty(CurrentCanvas,firstElement,false);
                        }
                    }
                    else
                    {
                        // 都更新属性窗体
                        GlobalInterfaceController.Instance().PropertyOperate.ShowStyleProperty(CurrentCanvas, firstElement,false);
                        // The general case: style always comes from the element itself, and data
                        // from its real data item.
                        var dataitem = this.GetRealDataItemOfMapElement(firstElement);
                        if (dataitem != null)
                        {
                            // Besides the right-mark menu, any open dialog also keeps the sidebar
                            // hidden.
                            if (!rightMarkContextMenu.IsOpen && !HasOpenDialogs())
                            {
                                IsShowSidebar = true;
                            }
                        
                            GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(dataitem);
                        }
                        else
                        {
                            // With no data item, the sidebar can still appear as long as it has
                            // items of its own.
                            if (SidebarItems.Count>0)
                            {
                                if (!rightMarkContextMenu.IsOpen && !HasOpenDialogs())
                                {
                                    IsShowSidebar = true;
                                }
                            }
                            else
                            {
                                IsShowSidebar = false;
                            }
                            GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(null);
                        }
                    }
                }
                else
                {
                    // A single null entry is treated like an empty selection. The mapset model is
                    // shown, and the style panel's third argument comes from `!IsEnabled`.
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(CurrentMapsetModel);
                    GlobalInterfaceController.Instance().PropertyOperate.ShowStyleProperty(CurrentCanvas, CurrentMapsetModel, !IsEnabled);
                }
              
            }
            else if (elements != null && elements.Length > 0 )
            {
                // 多选的外形
                if (firstElement != null)
                {
                    // With several elements, the property panel shows only the first element's
                    // data item, which may be null. The style panel receives the whole array.
                    var dataitem = this.GetRealDataItemOfMapElement(firstElement);
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(dataitem);
                }
                GlobalInterfaceController.Instance().PropertyOperate.ShowStyleProperty(CurrentCanvas, elements, !IsEnabled);
                
            }
            else
            {
                GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(CurrentMapsetModel);
                GlobalInterfaceController.Instance().PropertyOperate.ShowStyleProperty(CurrentCanvas, CurrentMapsetModel, !IsEnabled);
            }

            // Only an explicit false opens a menu; null and true both skip it.
            if (isLeftClick == false)
            {
                if (mapContextMenu != null && mapContextMenu.IsOpen)
                {
                    // Any menu still open from a previous click is closed before a new one
                    // replaces the field.
                    mapContextMenu.Close();
                }

                // 画布内无选中元素
                if (firstElement == null)
                {
                    mapContextMenu = CreateMenuForCancans();
                }
                // 多选
                else if (elements.Length > 1)
                {
                    // Main text attached to a shape is counted out of a multi-selection. For
                    // example, a shape plus its own label is two elements but leaves one, so it
                    // gets the single-element menu. If the filter leaves nothing, the whole
                    // selection gets the multi-element menu.
                    var elements1 = elements.Where(o => o is not ShapeAttachText { IsMainText: true }).ToArray();
                    if (elements1.Length > 1)
                    {
                        // The multi-element menu receives the full array, attached main texts
                        // included.
                        mapContextMenu = CreateMenuForMultiElements(elements);     
                    }
                    else if(elements1.Length==1)
                    {
                        mapContextMenu = CreateMenuForSingleElement(elements1[0]); 
                    }
                    else
                    {
                        mapContextMenu = CreateMenuForMultiElements(elements);
                    }
                    
                }
                // 单选
                else
                {
                    mapContextMenu = CreateMenuForSingleElement(firstElement);
                }
                if (mapContextMenu != null)
                {
                    // Anchored to the current canvas and placed at the pointer position.
                    mapContextMenu.PlacementTarget = CurrentCanvas;
                    mapContextMenu.Placement = PlacementMode.Pointer;
                    mapContextMenu.Open(CurrentCanvas);
                }
            }
            
            // Uses the canvas's own `Selections` rather than the `elements` argument, and runs for
            // every selection case.
            ResetBtnEnable(CurrentCanvas.Selections, false);

        }

        /// <summary>
        /// Returns whether the element may be edited in place. Fixed TypeIDs are checked first,
        /// then the data item's schema, then the text type of elements with no data item. Anything
        /// not matched returns true.
        /// </summary>
        private bool Canvas_GetEditType(IElement arg)
        {
            // 强制设为不可编辑的类型
            switch (arg.TypeID)
            {
                // These five TypeIDs return false before any data lookup.
                case "10620":
                case "10621":
                case "10626":
                case "10627":
                case "10628":
                    return false;
            }

            // The order matters: an item whose schema derives from both a type in the first group
            // and OpaqueBehavior returns false, because the first group is tested first.
            if (arg.TryGetDataItem(out var dataItem))
            {
                // 特殊模型元素，设为非聚焦就显示文本
                if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Comment"))
                    || dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("StateInvariant"))
                    || dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Constraint"))
                    || dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InteractionOperand"))
                    || dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Transition")))
                {
                    return false;
                }
                if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueBehavior")))
                {
                    return true;
                }
                if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Inactive")))
                {
                    return false;
                }
                if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CallBehaviorAction")))
                {
                    return false;
                }
            }
            else if (arg is ITextMeta tm)
            {
                // Only reached for text elements without a data item; these three text types have
                // fixed answers and all others fall through to true.
                switch (tm.TextType)
                {
                    case TextType.UmlTerShaLab: { return false; }
                    case TextType.TerShaLab: { return true; }
                    case TextType.Annotation: { return false; }
                }
            }
            // Default for elements and schemas that matched none of the checks above.
            return true;
        }
    }
}
