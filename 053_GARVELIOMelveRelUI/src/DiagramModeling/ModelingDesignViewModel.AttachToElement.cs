/*
 * Handles dropping a model element onto a diagram element. AttachToElementProcess checks the
 * schema of the dragged item and of the target's data, then does one of several things: writes a
 * reference property on the target, creates new owned or relational data, applies a stereotype,
 * opens a menu, or places a new shape at the drop point. Schema names are resolved through
 * ToSchemaId or ToStereotypeId and tested with IsGeneralizationFrom, so derived schemas match too.
 * After a model change, most branches update the diagram text or compartments, then the product
 * tree, then the property panel. Branches are tried in a fixed sequence, and most return at the
 * first match.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.GarleRen.Element.Activity;
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.Modelib.Common;
using Avalonia;
using Avalonia.Controls;
using MagicOnion;
using Avalonia.Input;
using ReactiveUI;
using System.Windows.Input;
using Avalonia.Controls.Templates;
using System.Reactive;
using System.Reactive.Linq;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using System.Collections.Concurrent;
using DocumentFormat.OpenXml.Wordprocessing;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataInteraction;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Doors;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.ORM;
using GARVELIO.MelveRel.Word;

using GARVELIO.MelveRel.Property.PropertyValueTrigger;
namespace GARVELIO.MelveRel.UI.DiagramModeling;

public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
{
    /// <summary>
    /// dataItem is the dragged element and targetEle is the element under the drop. pt is the drop
    /// position in diagram coordinates; it defaults to (0,0) when omitted, and that value then
    /// feeds the swimlane header test and hit testing. Swimlane targets are checked first, so for
    /// them none of the dragged-schema branches run. Otherwise the Frame branch is tried, then the
    /// generic branch, which dragged elements deriving from Inactive, Vertical, GroupBox or Panel
    /// never enter.
    /// </summary>
    private void AttachToElementProcess(DataItem dataItem, IElement targetEle, Avalonia.Point pt = default)
    {
        // Receives the keyword from TryGetKeyword in the stereotype loop below; it is written
        // again on every lookup and copied into value2 before use.
        string val = null;
        // When the target's data derives from AbstractRequirement, a Satisfy relation is created
        // first. The dragged id is passed as both the first and second argument and the
        // requirement id as the third. No return follows, so the swimlane and schema checks below
        // still run for the same drop.
        if (targetEle.TryGetDataItem(out DataItem targetData) && targetData.SchemaId.IsGeneralizationFrom(ToSchemaId("AbstractRequirement")))
        {
            DataCreationService.GetService<IRelationalDataCreation>(ToSchemaId("Satisfy")).CreateNew(dataItem.Id, dataItem.Id, targetData.Id);
        }
        // For swimlane targets, a drop inside the header band binds the lane to the dragged
        // element, while a drop anywhere else in the lane places a new shape for it.
        if ((targetEle is VerticalSwimlane || targetEle is HorizontalSwimlane))
        {
            VerticalSwimlane vswimlane = targetEle as VerticalSwimlane;
            // && binds tighter than ||, so this reads as (vertical lane and header hit) or
            // (horizontal lane and header hit). The as-casts give null for the other lane type, so
            // only the matching side can succeed.
            if (vswimlane != null && vswimlane.GetHeaderRect().Contains(pt) || (targetEle as HorizontalSwimlane) is HorizontalSwimlane hswimlane && hswimlane.GetHeaderRect().Contains(pt))
            {
                if (targetEle.TryGetDataItem(out DataItem targetProductData))
                {
                    // Writing represents links the lane's data to the dragged element. The lane's
                    // stereotype rows are rebuilt below only when reading its display stereotypes
                    // fails.
                    targetProductData.TrySetDataPropertyValue("represents", dataItem.Id);
                    //处理刷新构造型的情况
                    if (!targetProductData.TryGetDisplayStereotypes(out List<PropertyItem> productItems))
                    {
                        //重新刷新构造型
                        if (dataItem.TryGetDataProperty("Applied Stereotype", out DataProperty appliedPropory))
                        {
                            List<PropertyItem> appliedList = new List<PropertyItem>();
                            // Applied Stereotype is a ';'-separated id list; for example "s1;s2"
                            // yields two ids. Each id that resolves to a data item in the current
                            // work becomes at most one PropertyItem, and ids with no matching item
                            // are skipped without error.
                            var dispStereoList = appliedPropory.Value.ToListBySplit(';');
                            // Reassigned on every resolved id, so a failed keyword lookup falls
                            // back to that stereotype's own Value rather than keeping a previous
                            // label.
                            string value2 = string.Empty;
                            foreach (var id in dispStereoList)
                            {
                                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out DataItem stereoData))
                                {
                                    // A customization keyword for the stereotype, when one exists,
                                    // takes precedence over the stereotype's Value.
                                    if (CustomizationExtend.TryGetKeyword(SingleApp.Instance().CurrentWork, stereoData, out val))
                                    {
                                        value2 = val;
                                    }
                                    else
                                    {
                                        value2 = stereoData.Value;
                                    }
                                    // Empty labels are dropped, so a stereotype with neither a
                                    // keyword nor a Value contributes nothing.
                                    if (!string.IsNullOrEmpty(value2))
                                        appliedList.Add(new PropertyItem("", "", value2));
                                }
                            }
                            // With at least one label, the name row is replaced by all labels and
                            // the stereotype/compartment row receives the dragged schema id. With
                            // none (for example when every id failed to resolve), both rows are
                            // cleared the same way as in the missing-property case below.
                            if (appliedList.Count > 0)
                            {
                                targetEle.RefreshMapElement(MapRefreshFirstType.Replace, MapRefreshSecondType.Name, appliedList.ToArray());
                                targetEle.RefreshMapElement(MapRefreshFirstType.StereotypeAndCompartment, MapRefreshSecondType.Name, new PropertyItem("", "", dataItem.SchemaId));
                            }
                            else
                            {
                                targetEle.RefreshMapElement(MapRefreshFirstType.Replace, MapRefreshSecondType.Name, new PropertyItem("", "", "", OperType.Delete));
                                targetEle.RefreshMapElement(MapRefreshFirstType.StereotypeAndCompartment, MapRefreshSecondType.Name, new PropertyItem("", "", ""));
                            }
                        }
                        else
                        {
                            targetEle.RefreshMapElement(MapRefreshFirstType.Replace, MapRefreshSecondType.Name, new PropertyItem("", "", "", OperType.Delete));
                            targetEle.RefreshMapElement(MapRefreshFirstType.StereotypeAndCompartment, MapRefreshSecondType.Name, new PropertyItem("", "", ""));
                        }
                    }
                    // Runs whether or not the stereotype rows were rebuilt, so within this branch
                    // the represents change always reaches the product tree.
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(targetProductData);
                }

            }
            else
            {
                // Outside the header, the first shape returned by hit testing at pt becomes the
                // parent of the new shape. An empty hit list leaves the parent null.
                IShape targetShape = null;
                var shapeList = CurrentCanvas.GetHitTestAllShapeElement(pt);
                if (shapeList.Count > 0)
                {
                    var temp = shapeList[0];
                    if (temp != null)
                    {
                        targetShape = temp;
                    }
                }
                // Shape creation is bracketed by BeginCommandSet and EndCommandSet so the commands
                // it issues are grouped together. The point handed over is pt converted from
                // diagram to scene coordinates.
                CurrentCanvas.BeginCommandSet();
                CreateShapeElementByDragNode(dataItem, CurrentCanvas.GetScenePtByDiagramPt(new Avalonia.Point(pt.X, pt.Y)), CurrentCanvas, targetShape);
                CurrentCanvas.EndCommandSet();
            }
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Frame")))
        {
            // A dragged Frame has an effect only when dropped on a SimulationConfig. It is stored
            // in the target's UI property, and the element's local reference row is replaced with
            // the display text that the tagged-value lookup gives for the new value.
            if (targetEle.TryGetDataItem(out DataItem targetItem2) && targetItem2.SchemaId.IsGeneralizationFrom(ToSchemaId("SimulationConfig")))
            {
                targetItem2.TrySetDataPropertyValue("UI", dataItem.Id);
                // The diagram refresh needs three lookups to succeed in turn: the property is
                // present, its schema property is found by schema id, and the tagged value
                // resolves. If any of them fails, the diagram row stays as it was, but the
                // property panel is still shown.
                if (targetItem2.TryGetDataProperty("UI", out DataProperty data2) && SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, data2.SchemaId, out SchemaPropertyItem schemaProper2) && ExtendMethodService.TryGetTaggedValue(data2.Value, schemaProper2, out string value2))
                    targetEle.RefreshMapElement(MapRefreshFirstType.Replace, MapRefreshSecondType.LocalReferto, new PropertyItem(data2.Id, data2.Value, value2));
                GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(targetItem2);
            }
        }
        else if (!dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Inactive")) && !dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Vertical")) && !dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("GroupBox")) && !dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Panel")))
        {
            //dataItem是attach的起始元素，然后targetEle是要attach到的目标元素

            if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("ValueType")))
            {
                // A target without model data ends the method, since both ValueType rules below
                // act on the target's data.
                if (!targetEle.TryGetDataItem(out DataItem targetItem3))
                    return;
                if (targetItem3.SchemaId.IsGeneralizationFrom(ToSchemaId("ValueProperty")) || targetItem3.SchemaId.IsGeneralizationFrom(ToSchemaId("ConstraintParameter")) || targetItem3.SchemaId.IsGeneralizationFrom(ToSchemaId("FlowPort")))
                {
                    // The old type is read before it is overwritten, so the trigger below receives
                    // both the new id and the previous value. Reading it after the set would pass
                    // the new value twice. When the property did not exist, the old value passed
                    // is null.
                    targetItem3.TryGetDataProperty("type", out DataProperty dataProperty5);
                    targetItem3.TrySetDataPropertyValue("type", dataItem.Id);
                    // The caption is rebuilt as "name : type"; for example, a property named speed
                    // typed by Real shows "speed : Real".
                    CurrentCanvas.TriggerTextChanged(targetEle, $"{targetItem3.Value} : {dataItem.Value}");

                    // The schema property is looked up by the plain name "type". The tree update
                    // and the value-change trigger run only when it is found, while the property
                    // panel refresh below happens either way.
                    if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, "type", out SchemaPropertyItem schemaProperty3))
                    {
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(targetItem3);
                        PropertyTriggerServiceProxyer.Instance().RefreshDataByPropertyValueChanged(targetItem3, schemaProperty3, dataItem.Id, dataProperty5?.Value);
                    }
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(targetItem3);

                    return;
                }
                // On a Block, a value type does not retype the Block. Instead a new owned property
                // typed by it is created: a ValueProperty normally, or a plain Property when the
                // Block is a ConstraintBlock.
                if (targetItem3.SchemaId.IsGeneralizationFrom(ToSchemaId("Block")))
                {
                    string ct = ToSchemaId("ValueProperty");
                    if (targetItem3.SchemaId.IsGeneralizationFrom(ToSchemaId("ConstraintBlock"), true))
                        ct = ToSchemaId("Property");
                    var parData = DataCreationService.GetService<INonRelationalDataCreation>(ct).CreateNew(targetItem3.Id);
                    parData.TrySetDataPropertyValue("type", dataItem.Id);
                    // The new item's tree label is refreshed after its type is set, and then the
                    // owning Block's tree node is updated as well.
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new[] { parData });
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(targetItem3);

                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(targetItem3);
                    return;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Signal")))
            {
                if (!targetEle.TryGetDataItem(out DataItem targetItem4))
                    return;
                if (targetItem4.SchemaId.IsGeneralizationFrom(ToSchemaId("Message")))
                {
                    // If the message sort is anything other than asynchSignal, MessageChange is
                    // called with the new sort first and the old one second, before the signature
                    // is set. A message without a messageSort property skips this switch.
                    if (targetItem4.TryGetDataProperty("messageSort", out DataProperty prop1) && prop1.Value != "asynchSignal")
                    {
                        this.MessageChange(targetItem4, "asynchSignal", prop1.Value);
                    }
                    // The signature points at the signal, and ChangeSignatureOrRefersTo is given
                    // the same id for the follow-up changes.
                    targetItem4.TrySetDataPropertyValue("signature", dataItem.Id);
                    ChangeSignatureOrRefersTo(targetItem4, dataItem.Id);
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(targetItem4);
                    return;
                }
                if (targetItem4.SchemaId.IsGeneralizationFrom(ToSchemaId("Transition")))
                {
                    // Transitions and AcceptEventActions (handled below) share one handler, each
                    // given SignalEvent as the event schema and "signal" as the property to set.
                    DragDropDataOnTransition(targetItem4, dataItem, ToSchemaId("SignalEvent"), "signal");
                    return;
                }
                if (targetItem4.SchemaId.IsGeneralizationFrom(ToSchemaId("Button")))
                {
                    DragDropSignalOnButton(dataItem, targetItem4);
                    return;
                }
                if (targetItem4.SchemaId.IsGeneralizationFrom(ToSchemaId("Class")))
                {
                    // On a Class, a new Reception owned by the class is created with
                    // LogicalMark.Add. When creation returns null, nothing else happens. Otherwise
                    // the Namespace compartment is made visible before the signal reference is
                    // stored and the element item is modified.
                    var creatData = DataCreationService.GetService<INonRelationalDataCreation>(ToSchemaId("Reception")).CreateNew(targetItem4.Id, "", LogicalMark.Add);
                    if (creatData != null)
                    {
                        targetEle.SetCompartmentVisibility(MapRefreshSecondType.Namespace, true);
                        creatData.TrySetDataPropertyValue("signal", dataItem.Id);
                        creatData.ModifyElementItem();
                        GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(targetItem4);
                    }
                    return;
                }
                if (targetItem4.SchemaId.IsGeneralizationFrom(ToSchemaId("SendSignalAction")))
                {
                    UpdateActionByChangeProperty(targetItem4, dataItem.Id, targetEle, "signal");
                    return;
                }
                if (targetItem4.SchemaId.IsGeneralizationFrom(ToSchemaId("AcceptEventAction")))
                {
                    DragDropDataOnTransition(targetItem4, dataItem, ToSchemaId("SignalEvent"), "signal");
                    return;
                }
                // Pins and FlowPorts are retyped in place, and then the diagram caption and the
                // tree label are both refreshed. Only Pins then pass the new type on through
                // RefreshEqualRefDataTypeByTarget.
                if (targetItem4.SchemaId.IsGeneralizationFrom(ToSchemaId("Pin")) || targetItem4.SchemaId.IsGeneralizationFrom(ToSchemaId("FlowPort")))
                {
                    targetItem4.TrySetDataPropertyValue("type", dataItem.Id);
                    ExtendMethodService.RefreshCaptionOfMapElement(targetItem4);
                    //refresh tree caption 
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new[] { targetItem4 });
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(targetItem4);
                    if (targetItem4.SchemaId.IsGeneralizationFrom(ToSchemaId("Pin")))
                        RefreshEqualRefDataTypeByTarget(targetItem4, dataItem.Id);
                    return;
                }
                if (targetItem4.SchemaId.IsGeneralizationFrom(ToSchemaId("ObjectFlow")))
                {
                    DragDropDataOnObjectFlow(targetItem4, dataItem);
                    return;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Operation")))
            {
                if (!targetEle.TryGetDataItem(out DataItem targetItem5))
                    return;
                // On a transition, an operation becomes a CallEvent trigger set through the
                // "operation" property, mirroring the SignalEvent case for signals.
                if (targetItem5.SchemaId.IsGeneralizationFrom(ToSchemaId("Transition")))
                {
                    DragDropDataOnTransition(targetItem5, dataItem, ToSchemaId("CallEvent"), "operation");
                    return;
                }
                if (targetItem5.SchemaId.IsGeneralizationFrom(ToSchemaId("Button")))
                {
                    // On a Button, the operation is recorded in the OperationCall stereotype's
                    // element value, and the button text becomes the operation's name.
                    DragDropDataOnUI(targetItem5, ToStereotypeId("OperationCall"), "element", dataItem.Id);
                    CurrentCanvas.TriggerTextChanged(targetEle, dataItem.Value);
                    return;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Behavior")))
            {
                if (!targetEle.TryGetDataItem(out DataItem targetItem6))
                    return;
                if (targetItem6.SchemaId.IsGeneralizationFrom(ToSchemaId("Button")))
                {
                    // On a Button, a behavior is recorded through the BehaviorCall stereotype in
                    // the same way as operations, and the button text shows the behavior's name.
                    DragDropDataOnUI(targetItem6, ToStereotypeId("BehaviorCall"), "element", dataItem.Id);
                    CurrentCanvas.TriggerTextChanged(targetEle, dataItem.Value);
                    return;
                }
                if (targetItem6.SchemaId.IsGeneralizationFrom(ToSchemaId("CallBehaviorAction")))
                {
                    // Follows the same order as the ValueType case. The old behavior is captured,
                    // the new one is set, and the caption becomes "name : behavior". The tree and
                    // value-change updates then run only if the "behavior" schema property is
                    // found.
                    targetItem6.TryGetDataProperty("behavior", out DataProperty dataProperty3);
                    targetItem6.TrySetDataPropertyValue("behavior", dataItem.Id);
                    CurrentCanvas.TriggerTextChanged(targetEle, $"{targetItem6.Value} : {dataItem.Value}");

                    if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, "behavior", out SchemaPropertyItem schemaProperty2))
                    {
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(targetItem6);
                        PropertyTriggerServiceProxyer.Instance().RefreshDataByPropertyValueChanged(targetItem6, schemaProperty2, dataItem.Id, dataProperty3?.Value);
                    }
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(targetItem6);
                    return;
                }
                // Both sides are checked, so only Interactions attach to an InteractionUse. Any
                // other behavior dropped on an InteractionUse goes on to the State check, and
                // unless the target is also a State, nothing happens.
                if (targetItem6.SchemaId.IsGeneralizationFrom(ToSchemaId("InteractionUse")) && dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Interaction")))
                {
                    targetItem6.TrySetDataPropertyValue("refersTo", dataItem.Id);
                    CurrentCanvas.TriggerTextChanged(targetEle, dataItem.Value ?? "");
                    targetItem6.RefreshMapElement(MapRefreshFirstType.StereotypeAndCompartment, MapRefreshSecondType.Name, new PropertyItem("", "", "1"));
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(targetItem6);
                }
                else if (targetItem6.SchemaId.IsGeneralizationFrom(ToSchemaId("State")))
                {
                    // No model change happens here on a State. A context menu offers entry,
                    // doActivity and exit, and CreateStateBehavior applies the chosen role only
                    // when a menu command runs after this method has returned.
                    var menu = new ContextMenu();
                    menu.Items.Add(new MenuItem { Header = "入口", Command = ReactiveUI.ReactiveCommand.Create(() => CreateStateBehavior(targetItem6, dataItem, "entry")) });
                    menu.Items.Add(new MenuItem { Header = "运行活动", Command = ReactiveUI.ReactiveCommand.Create(() => CreateStateBehavior(targetItem6, dataItem, "doActivity")) });
                    menu.Items.Add(new MenuItem { Header = "出口", Command = ReactiveUI.ReactiveCommand.Create(() => CreateStateBehavior(targetItem6, dataItem, "exit")) });
                    // The menu is anchored to the canvas and positioned at the pointer; pt is not
                    // used for placement.
                    menu.PlacementTarget = CurrentCanvas;
                    menu.Placement = PlacementMode.Pointer;
                    menu.Open(CurrentCanvas);
                    return;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Property")))
            {
                if (!targetEle.TryGetDataItem(out DataItem targetItem7))
                    return;
                // Display widgets are bound to the property through the ExecutionEvent
                // stereotype's element value, and their text switches to the property name.
                if (targetItem7.SchemaId.IsGeneralizationFrom(ToSchemaId("Text")) || targetItem7.SchemaId.IsGeneralizationFrom(ToSchemaId("TextArea")) || targetItem7.SchemaId.IsGeneralizationFrom(ToSchemaId("Label")) || targetItem7.SchemaId.IsGeneralizationFrom(ToSchemaId("ProgressBar")) || targetItem7.SchemaId.IsGeneralizationFrom(ToSchemaId("Slider")))
                {
                    DragDropDataOnUI(targetItem7, ToStereotypeId("ExecutionEvent"), "element", dataItem.Id);
                    CurrentCanvas.TriggerTextChanged(targetEle, dataItem.Value);
                    return;
                }
                if (targetItem7.SchemaId.IsGeneralizationFrom(ToSchemaId("TimeSeriesChart")) || targetItem7.SchemaId.IsGeneralizationFrom(ToSchemaId("Histogram")))
                {
                    // Charts accumulate properties: the new id is appended to any existing value
                    // with ';', so a chart holding "p1" becomes "p1;p2" after p2 is dropped.
                    // Without an existing value property, the id alone is written, and the diagram
                    // refresh is skipped because histogramData stays null.
                    var valres = dataItem.Id;
                    if (targetItem7.TryGetDataProperty("value", out DataProperty histogramData))
                    {
                        valres = $"{histogramData.Value};{valres}";
                    }
                    targetItem7.TrySetDataPropertyValue("value", valres);
                    if (histogramData != null && SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, histogramData.SchemaId, out SchemaPropertyItem schemaProper) && ExtendMethodService.TryGetTaggedValue(valres, schemaProper, out string value2))
                        targetEle.RefreshMapElement(MapRefreshFirstType.Replace, MapRefreshSecondType.LocalReferto, new PropertyItem(histogramData.Id, valres, value2));
                    return;
                }
                if (targetItem7.SchemaId.IsGeneralizationFrom(ToSchemaId("Panel")))
                {
                    // A Panel receives the property twice: its id as the NestedUIConfig feature,
                    // and its name as the Text stereotype's text.
                    DragDropDataOnUI(targetItem7, ToStereotypeId("NestedUIConfig"), "feature", dataItem.Id);
                    DragDropDataOnUI(targetItem7, ToStereotypeId("Text"), "text", dataItem.Value);
                    return;
                }
                if (targetItem7.SchemaId.IsGeneralizationFrom(ToSchemaId("GroupBox")))
                {
                    // A GroupBox stores the id the same way but shows the name through its own
                    // title property and a caption update.
                    DragDropDataOnUI(targetItem7, ToStereotypeId("NestedUIConfig"), "feature", dataItem.Id);
                    targetItem7.TrySetDataPropertyValue("title", dataItem.Value);
                    CurrentCanvas.TriggerTextChanged(targetEle, dataItem.Value);
                    return;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Stereotype")) && !(targetEle.TryGetDataItem(out DataItem customTarget) && customTarget.SchemaId.IsGeneralizationFrom(ToSchemaId("Customization"))))
            {
                // flag records whether the stereotype was added to the target's Applied Stereotype
                // list. It stays false when the target has no data, when the stereotype is not
                // applicable to the target's schema, when it is already applied, or when the
                // property is missing; in those cases a new shape is created for the stereotype
                // instead. Customization targets are excluded by the branch condition and reach
                // the later Customization rule only if the dragged schema also derives from
                // Classifier.
                bool flag = false;
                if (targetEle.TryGetDataItem(out DataItem targetItem8))
                {
                    if (DataExtends.TryGetApplicableStereotypesBy(SingleApp.Instance().CurrentWork, targetItem8.SchemaId, out List<DataItem> dataItems) && dataItems.Exists(o => o.Id == dataItem.Id))
                    {
                        if (!DataExtends.IsApplyStereotypes(SingleApp.Instance().CurrentWork, targetItem8, new string[] { dataItem.Id }))
                        {
                            if (DataExtends.TryGetDataProperty(SingleApp.Instance().CurrentWork, targetItem8, "Applied Stereotype", out var applyPro, false))
                            {
                                // The list is ';'-separated: an empty value gives just the new id,
                                // while "a;b" becomes "a;b;c" for id c. The value is written by
                                // the property's schema id, and PropertyValueChanged then receives
                                // both the new and the old value.
                                string oldValue = applyPro.Value;
                                string newValue = string.Empty;
                                if (string.IsNullOrEmpty(oldValue))
                                {
                                    newValue = dataItem.Id;

                                }
                                else
                                {
                                    var list = oldValue.ToListBySplit(";").ToList();
                                    list.Add(dataItem.Id);
                                    newValue = string.Join(";", list);
                                }
                                targetItem8.TrySetDataPropertyValueBy(applyPro.SchemaId, newValue);
                                PropertyRefreshService.Instance().PropertyValueChanged(targetItem8, applyPro, newValue, oldValue);
                                flag = true;
                            }
                        }
                    }
                }
                // The fallback uses the first hit-tested shape at pt as the parent of the new
                // shape, or null when nothing was hit.
                if (!flag)
                {
                    IShape targetShape = null;
                    var shapeList = CurrentCanvas.GetHitTestAllShapeElement(pt);
                    if (shapeList.Count > 0)
                    {
                        var temp = shapeList[0];
                        if (temp != null)
                        {
                            targetShape = temp;

                        }
                    }
                    CreateShapeElementByDragNode(dataItem, CurrentCanvas.GetScenePtByDiagramPt(new Avalonia.Point(pt.X, pt.Y)), CurrentCanvas, targetShape);
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Classifier")))
            {
                if (!targetEle.TryGetDataItem(out DataItem targetItem9))
                    return;
                // ActiveImage and ObjectNode targets are retyped and captioned "name : type". The
                // Pin step afterwards applies only to targets whose schema also derives from Pin.
                if (targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("ActiveImage")) || targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("ObjectNode")))
                {
                    targetItem9.TrySetDataPropertyValue("type", dataItem.Id);
                    CurrentCanvas.TriggerTextChanged(targetEle, $"{targetItem9.Value} : {dataItem.Value}");

                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(targetItem9);
                    if (targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("Pin")))
                        RefreshEqualRefDataTypeByTarget(targetItem9, dataItem.Id);
                    return;
                }
                if (targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("InstanceSpecification")))
                {
                    // An InstanceSpecification takes the classifier as its classifier value, with
                    // the caption shown as "name : classifier".
                    targetItem9.TrySetDataPropertyValue("classifier", dataItem.Id);
                    CurrentCanvas.TriggerTextChanged(targetEle, $"{targetItem9.Value} : {dataItem.Value}");

                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(targetItem9);
                    return;
                }
                if (targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("Frame")))
                {
                    // A Frame records the classifier in represents and shows the classifier's name
                    // alone.
                    targetItem9.TrySetDataPropertyValue("represents", dataItem.Id);
                    CurrentCanvas.TriggerTextChanged(targetEle, dataItem.Value);

                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(targetItem9);
                    return;
                }
                if (targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("Panel")) || targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("GroupBox")))
                {
                    // Inside a Panel or GroupBox, a UI classifier is nested through
                    // NestedUIConfig's config value. Any other classifier is bound through the UI
                    // stereotype's represents value and also renames the container.
                    if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("UI")))
                    {
                        DragDropDataOnUI(targetItem9, ToStereotypeId("NestedUIConfig"), "config", dataItem.Id);
                    }
                    else
                    {
                        DragDropDataOnUI(targetItem9, ToStereotypeId("UI"), "represents", dataItem.Id);
                        CurrentCanvas.TriggerTextChanged(targetEle, dataItem.Value);
                    }
                    return;
                }
                if (targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("UI")))
                {
                    targetItem9.TrySetDataPropertyValue("represents", dataItem.Id);
                    // The property is read back after the set so the refresh uses the stored
                    // property's id and value. The diagram row is replaced only if the schema
                    // property and tagged value both resolve.
                    targetItem9.TryGetDataProperty("represents", out DataProperty reData);
                    if (reData != null && SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, reData.SchemaId, out SchemaPropertyItem schemaProper) && ExtendMethodService.TryGetTaggedValue(reData.Value, schemaProper, out string value2))
                        targetEle.RefreshMapElement(MapRefreshFirstType.Replace, MapRefreshSecondType.LocalReferto, new PropertyItem(reData.Id, reData.Value, value2));
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(targetItem9);

                    return;
                }
                if (targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("SimulationConfig")))
                {
                    // Same set, read-back and conditional refresh as for UI targets, applied to
                    // executionTarget.
                    targetItem9.TrySetDataPropertyValue("executionTarget", dataItem.Id);

                    targetItem9.TryGetDataProperty("executionTarget", out DataProperty data1);
                    if (data1 != null && SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, data1.SchemaId, out SchemaPropertyItem schemaProper) && ExtendMethodService.TryGetTaggedValue(data1.Value, schemaProper, out string value2))
                        targetEle.RefreshMapElement(MapRefreshFirstType.Replace, MapRefreshSecondType.LocalReferto, new PropertyItem(data1.Id, data1.Value, value2));
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(targetItem9);

                    return;
                }
                if (targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("ParticipantProperty")) || targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("ClassifierBehaviorProperty")) || targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("BoundReference")) || targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("ConstraintProperty")))
                {
                    // The two checks are not exclusive: a dragged schema matching both
                    // ConstraintBlock and Class runs both setters and both caption updates.
                    // SetDataInfoByConstraintBlock gets false here, unlike the call for part-like
                    // properties below.
                    if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("ConstraintBlock"), true))
                    {
                        SetDataInfoByConstraintBlock(targetItem9, dataItem, false);
                        CurrentCanvas.TriggerTextChanged(targetEle, targetItem9.GetCaptionOfNode());
                    }
                    if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Class")))
                    {
                        SetDataInfoByClass(targetItem9, dataItem);
                        CurrentCanvas.TriggerTextChanged(targetEle, targetItem9.GetCaptionOfNode());
                    }
                    return;
                }
                if (targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("PartProperty")) || targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("ReferenceProperty")) || targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("FlowProperty")))
                {
                    // For part, reference and flow properties, the Block check comes first, so a
                    // schema matching both is handled as a Block. Other classifiers leave this
                    // branch and the method ends with no change.
                    if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Block"), true))
                    {
                        SetDataInfoByClass(targetItem9, dataItem);
                        CurrentCanvas.TriggerTextChanged(targetEle, targetItem9.GetCaptionOfNode());
                        return;
                    }
                    if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("ConstraintBlock"), true))
                    {
                        SetDataInfoByConstraintBlock(targetItem9, dataItem);
                        CurrentCanvas.TriggerTextChanged(targetEle, targetItem9.GetCaptionOfNode());
                        return;
                    }
                }
                else if (targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("Block"), true))
                {
                    // On a Block, a dragged Block becomes a new PartProperty and a ConstraintBlock
                    // becomes a new Property, both created by CreatePropertyDataByAttachData. A
                    // schema matching both Block and ConstraintBlock takes the PartProperty path
                    // because it is checked first.
                    if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Block")))
                    {
                        var ct = ToSchemaId("PartProperty");

                        CreatePropertyDataByAttachData(dataItem, targetItem9, ct);

                        return;
                    }
                    if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("ConstraintBlock")))
                    {
                        var ct = ToSchemaId("Property");

                        CreatePropertyDataByAttachData(dataItem, targetItem9, ct);

                        return;
                    }
                    // FullPort and FlowPort schemas do not create anything; they set the target's
                    // own type and caption.
                    if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("FullPort")) || dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("FlowPort")))
                    {
                        targetItem9.TrySetDataPropertyValue("type", dataItem.Id);
                        CurrentCanvas.TriggerTextChanged(targetEle, $"{targetItem9.Value} : {dataItem.Value}");

                        GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(targetItem9);
                        return;
                    }
                }
                else if (targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("ConstraintBlock"), true))
                {
                    if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Block")) || dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("ConstraintBlock")))
                    {
                        // On a ConstraintBlock, both Blocks and ConstraintBlocks become a new
                        // ConstraintProperty owned by the target.
                        var ct = ToSchemaId("ConstraintProperty");
                        CreatePropertyDataByAttachData(dataItem, targetItem9, ct);
                        return;
                    }
                }
                else if (targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("InterfaceBlock"), true))
                {
                    if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("InterfaceBlock"), true))
                    {
                        // An InterfaceBlock dropped on an InterfaceBlock creates a new ProxyPort
                        // owned by the target and typed by the dragged block. Its tree label is
                        // refreshed, and the target's Ownerreference compartment is made visible
                        // before the new port is shown in the property panel.
                        var proxyItem = DataCreationService.GetService<INonRelationalDataCreation>(ToSchemaId("ProxyPort")).CreateNew(targetItem9.Id);
                        proxyItem.TrySetDataPropertyValue("type", dataItem.Id);
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new[] { proxyItem });
                        targetEle.SetCompartmentVisibility(MapRefreshSecondType.Ownerreference, true);

                        GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(proxyItem);
                        // The item carries the new port's id, value and caption with OperType.Add.
                        // It is pushed into the Ownerreference compartment only when the target
                        // element is a shape.
                        PropertyItem item = new PropertyItem(proxyItem.Id, proxyItem.Value, proxyItem.GetCaptionOfNode(), OperType.Add) { TypeID = "10084" };
                        if (targetEle is IShape refreShape)
                            refreShape.RefreshMapElement(MapRefreshFirstType.Ownerreference, MapRefreshSecondType.Add, item);

                        return;
                    }
                    else if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("ProxyPort")))
                    {
                        // A dragged ProxyPort retypes the InterfaceBlock itself instead of
                        // creating a port.
                        targetItem9.TrySetDataPropertyValue("type", dataItem.Id);
                        CurrentCanvas.TriggerTextChanged(targetEle, $"{targetItem9.Value} : {dataItem.Value}");

                        GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(targetItem9);
                        return;
                    }
                }
                else if (targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("Pin")) || targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("Port")))
                {
                    // Pins and Ports are retyped in place, with the diagram caption and the tree
                    // label refreshed afterwards. Only Pins then pass the type on through
                    // RefreshEqualRefDataTypeByTarget.
                    targetItem9.TrySetDataPropertyValue("type", dataItem.Id);
                    ExtendMethodService.RefreshCaptionOfMapElement(targetItem9);
                    //refresh tree caption 
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new[] { targetItem9 });
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(targetItem9);
                    if (targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("Pin")))
                        RefreshEqualRefDataTypeByTarget(targetItem9, dataItem.Id);
                    return;
                }
                else if (targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("ObjectFlow")))
                {
                    // Object flows use the same handler as the Signal case.
                    DragDropDataOnObjectFlow(targetItem9, dataItem);
                    return;
                }
                else if (targetItem9.SchemaId.IsGeneralizationFrom(ToSchemaId("Customization")) && dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Stereotype")))
                {
                    // A Customization records the stereotype as its CustomizationTarget, then
                    // refreshes the local reference row through the same read-back and
                    // tagged-value chain used above.
                    targetItem9.TrySetDataPropertyValue("CustomizationTarget", dataItem.Id);

                    targetItem9.TryGetDataProperty("CustomizationTarget", out DataProperty data1);
                    if (data1 != null && SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, data1.SchemaId, out SchemaPropertyItem schemaProper) && ExtendMethodService.TryGetTaggedValue(data1.Value, schemaProper, out string value2))
                        targetEle.RefreshMapElement(MapRefreshFirstType.Replace, MapRefreshSecondType.LocalReferto, new PropertyItem(data1.Id, data1.Value, value2));
                    return;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("EnumerationLiteral")))
            {
                if (!targetEle.TryGetDataItem(out DataItem targetItem10))
                    return;
                if (targetItem10.SchemaId.IsGeneralizationFrom(ToSchemaId("RadioButton")))
                {
                    // A RadioButton is bound to the literal through the ExecutionEvent
                    // stereotype's element value and shows the literal's name.
                    DragDropDataOnUI(targetItem10, ToStereotypeId("ExecutionEvent"), "element", dataItem.Id);
                    CurrentCanvas.TriggerTextChanged(targetEle, dataItem.Value);
                    return;
                }
                if (targetItem10.SchemaId.IsGeneralizationFrom(ToSchemaId("ActiveImage")))
                {
                    // Only the activeElement value is written; no caption, tree or property panel
                    // refresh follows.
                    targetItem10.TrySetDataPropertyValue("activeElement", dataItem.Id);
                    return;
                }
                if (targetItem10.SchemaId.IsGeneralizationFrom(ToSchemaId("GroupBox")) || targetItem10.SchemaId.IsGeneralizationFrom(ToSchemaId("Panel")))
                {
                    // In a GroupBox or Panel, the literal gets a new shape at pt whose parent is
                    // the first hit shape. FirstOrDefault yields null when nothing was hit,
                    // matching the other placement code.
                    List<IShape> shapes = new List<IShape>();
                    var shapeList = CurrentCanvas.GetHitTestAllShapeElement(pt);
                    if (shapeList.Count > 0)
                    {
                        var temp = shapeList[0];
                        if (temp != null)
                        {
                            shapes.Add(temp);
                        }
                    }
                    CurrentCanvas.BeginCommandSet();
                    CreateShapeElementByDragNode(dataItem, CurrentCanvas.GetScenePtByDiagramPt(new Avalonia.Point(pt.X, pt.Y)), CurrentCanvas, shapes.FirstOrDefault());
                    CurrentCanvas.EndCommandSet();

                    return;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("State")))
            {
                if (!targetEle.TryGetDataItem(out DataItem targetItem11))
                    return;
                if (targetItem11.SchemaId.IsGeneralizationFrom(ToSchemaId("ActiveImage")))
                {
                    // A State dropped on an ActiveImage is stored as its activeElement, with no
                    // further refresh.
                    targetItem11.TrySetDataPropertyValue("activeElement", dataItem.Id);
                    return;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(ToSchemaId("Diagram")))
            {
                // A dragged diagram becomes a hyperlink on any target that has data. A target
                // without data gets a new shape only when its TypeID equals the one value checked
                // below; otherwise the drop is ignored.
                if (targetEle.TryGetDataItem(out DataItem target))
                {
                    AddHyperLink(dataItem, target);
                }
                else
                {
                    if (targetEle.TypeID == "10628")
                    {
                        IShape targetShape = null;
                        var shapeList = CurrentCanvas.GetHitTestAllShapeElement(pt);
                        if (shapeList.Count > 0)
                        {
                            var temp = shapeList[0];
                            if (temp != null)
                            {
                                targetShape = temp;
                            }
                        }
                        // Placement here is not wrapped in BeginCommandSet and EndCommandSet, and
                        // the parent is the first hit shape at pt or null.
                        CreateShapeElementByDragNode(dataItem, CurrentCanvas.GetScenePtByDiagramPt(new Avalonia.Point(pt.X, pt.Y)), CurrentCanvas, targetShape);
                    }
                }
            }
        }
    }
}
