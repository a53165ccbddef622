/*
 * Keeps the modeling view model's toolbar state and applies the model edits that follow a drop
 * onto the diagram. A set of bindable flags enable or disable toolbar commands, a few also carry
 * the font size and the checked state of font buttons, and each flag raises a change notification
 * through ReactiveUI. The drop handlers work on items of the current work through DataExtends,
 * ExtendMethodService and the product tree service. They bind a signal to a button and create one
 * runtime value per signal child, set the type of object flow ends, rebuild an action's pins when
 * its referenced property changes, style inner structure shapes, and climb the owner chain to find
 * an enclosing Class or Classifier. Several handlers finish by showing the affected item's
 * properties or refreshing its caption and tree node name, so the panel and tree match the changed
 * data.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using DynamicData;
using ReactiveUI;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using Avalonia;
using GARVELIO.MelveRel.Word;
using System;
using System.Collections.Concurrent;
using Avalonia.Styling;
using Avalonia.Media;
using GARVELIO.MelveRel.ConfigurationCache;
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using Avalonia.Threading;
using MelveRel.DiagramMap.Svg;
using GARVELIO.MelveRel.DataCreation;
using SkiaSharp;
using DataExtends = MelveRel.AppFrame.Core.Extends.DataExtends;
using GARVELIO.MelveRel.Doors;

using GARVELIO.MelveRel.Property.PropertyValueTrigger;
namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel : BaseChildViewModel,IDiagramOperate
    {
        #region 属性
        /// <summary>
        /// 获取设置 进度条显示状态
        /// </summary>
        public bool LayoutVisible {
            // RaiseAndSetIfChanged stores the value and raises PropertyChanged only when it
            // differs from the stored one, so setting the same flag again triggers no binding
            // update; every property below follows this pattern.
            set => this.RaiseAndSetIfChanged(ref layout, value);
            get => layout;
        }
        /// <summary>
        /// 获取设置 控件旋转是否可用
        /// </summary>
        public bool RotateEnable
        {
            set => this.RaiseAndSetIfChanged(ref rotate, value);
            get => rotate;
        }
        /// <summary>
        /// 获取设置 返回是否可用
        /// </summary>
        public bool BackEnable
        {
            set => this.RaiseAndSetIfChanged(ref backEnable, value);
            get => backEnable;
        }
        /// <summary>
        /// 获取设置 前进是否可用
        /// </summary>
        public bool ForwardEnable
        {
            set => this.RaiseAndSetIfChanged(ref forwardEnable, value);
            get => forwardEnable;
        }
        /// <summary>
        /// 获取设置 左对齐是否可用
        /// </summary>
        public bool AlignLeftEnable
        {
            set => this.RaiseAndSetIfChanged(ref alignLeft, value);
            get => alignLeft;
        }
        /// <summary>
        /// 获取设置 横向居中对齐是否可用
        /// </summary>
        public bool AlignHorMidEnable
        {
            set => this.RaiseAndSetIfChanged(ref alignHorMid, value);
            get => alignHorMid;
        }
        /// <summary>
        /// 获取设置 右对齐是否可用
        /// </summary>
        public bool AlignRightEnable
        {
            set => this.RaiseAndSetIfChanged(ref alignRight, value);
            get => alignRight;
        }
        /// <summary>
        /// 获取设置 顶对齐是否可用
        /// </summary>
        public bool AlignTopEnable
        {
            set => this.RaiseAndSetIfChanged(ref alignTop, value);
            get => alignTop;
        }
        /// <summary>
        /// 获取设置 纵向居中对齐是否可用
        /// </summary>
        public bool AlignVerMidEnable
        {
            set => this.RaiseAndSetIfChanged(ref alignVerMid, value);
            get => alignVerMid;
        }
        /// <summary>
        /// 获取设置 底对齐是否可用
        /// </summary>
        public bool AlignBottomEnable
        {
            set => this.RaiseAndSetIfChanged(ref alignBottom, value);
            get => alignBottom;
        }
        /// <summary>
        /// 获取设置 横向等距是否可用
        /// </summary>
        public bool HorEquidstanceEnable
        {
            set => this.RaiseAndSetIfChanged(ref horEquidstance, value);
            get => horEquidstance;
        }
        /// <summary>
        /// 获取设置 纵向等距是否可用
        /// </summary>
        public bool VerEquidstanceEnable
        {
            set => this.RaiseAndSetIfChanged(ref verEquidstance, value);
            get => verEquidstance;
        }
        /// <summary>
        /// 获取设置 等宽是否可用
        /// </summary>
        public bool EqualWidthEnable
        {
            set => this.RaiseAndSetIfChanged(ref equalWidth, value);
            get => equalWidth;
        }
        /// <summary>
        /// 获取设置 等高是否可用
        /// </summary>
        public bool EqualHeightEnable
        {
            set => this.RaiseAndSetIfChanged(ref equalHeight, value);
            get => equalHeight;
        }
        /// <summary>
        /// 获取设置 等大小是否可用
        /// </summary>
        public bool EqualSizeEnable
        {
            set => this.RaiseAndSetIfChanged(ref equalSize, value);
            get => equalSize;
        }
        /// <summary>
        /// 获取设置 折叠内容是否可用
        /// </summary>
        public bool FoldEnable
        {
            set => this.RaiseAndSetIfChanged(ref fold, value);
            get => fold;
        }
        /// <summary>
        /// 获取设置 展开内容是否可用
        /// </summary>
        public bool UnfoldEnable
        {
            set => this.RaiseAndSetIfChanged(ref unfold, value);
            get => unfold;
        }
        /// <summary>
        /// 获取设置 黑盒结构是否可用
        /// </summary>
        public bool BlackBoxEnable
        {
            set => this.RaiseAndSetIfChanged(ref blackBox, value);
            get => blackBox;
        }
        /// <summary>
        /// 获取设置 图片的显示方式是否可用
        /// </summary>
        public bool PicDisplayEnable
        {
            set => this.RaiseAndSetIfChanged(ref picDisplay, value);
            get => picDisplay;
        }
        /// <summary>
        /// 获取设置 恢复默认大小是否可用
        /// </summary>
        public bool DefaultSizeEnable
        {
            set => this.RaiseAndSetIfChanged(ref defaultSize, value);
            get => defaultSize;
        }
        /// <summary>
        /// 获取设置 直线是否可用
        /// </summary>
        public bool StraightLineEnable
        {
            set => this.RaiseAndSetIfChanged(ref straightLine, value);
            get => straightLine;
        }
        /// <summary>
        /// 获取设置 曲线是否可用
        /// </summary>
        public bool CurveLineEnable
        {
            set => this.RaiseAndSetIfChanged(ref curveLine, value);
            get => curveLine;
        }
        /// <summary>
        /// 获取设置 直角线是否可用
        /// </summary>
        public bool RightAngleLineEnable
        {
            set => this.RaiseAndSetIfChanged(ref rightAngleLine, value);
            get => rightAngleLine;
        }
        /// <summary>
        /// 获取设置 复制是否可用
        /// </summary>
        public bool CopyEnable
        {
            set => this.RaiseAndSetIfChanged(ref copy, value);
            get => copy;
        }
        /// <summary>
        /// 获取设置 粘贴是否可用
        /// </summary>
        public bool PasteEnable
        {
            set => this.RaiseAndSetIfChanged(ref paste, value);
            get => paste;
        }
        /// <summary>
        /// 获取设置 删除模型是否可用
        /// </summary>
        public bool DeleteModelEnable
        {
            set => this.RaiseAndSetIfChanged(ref deleteModel, value);
            get => deleteModel;
        }
        /// <summary>
        /// 获取设置 移除视图是否可用
        /// </summary>
        public bool RemoveViewEnable
        {
            set => this.RaiseAndSetIfChanged(ref removeView, value);
            get => removeView;
        }
        /// <summary>
        /// 获取设置 选中所有相同是否可用
        /// </summary>
        public bool SelectSameEnable
        {
            set => this.RaiseAndSetIfChanged(ref selectSame, value);
            get => selectSame;
        }
        /// <summary>
        /// 获取设置 查找是否可用
        /// </summary>
        public bool FindEnable
        {
            set => this.RaiseAndSetIfChanged(ref find, value);
            get => find;
        }
        /// <summary>
        /// 获取设置 字体大小是否可用
        /// </summary>
        public bool FontSizeEnable
        {
            set => this.RaiseAndSetIfChanged(ref fontSize, value);
            get => fontSize;
        }
        /// <summary>
        /// 获取设置 字体大小
        /// </summary>
        public double FontSize
        {
            // Unlike the neighbouring flags this holds the font size value itself, while
            // FontSizeEnable only controls whether the size control can be used.
            set => this.RaiseAndSetIfChanged(ref fontSizeValue, value);
            get => fontSizeValue;
        }
        /// <summary>
        /// 获取设置 字体加粗是否可用
        /// </summary>
        public bool FontBoldEnable
        {
            set => this.RaiseAndSetIfChanged(ref fontBold, value);
            get => fontBold;
        }
        /// <summary>
        /// 获取设置 下划线是否可用
        /// </summary>
        public bool FontUnderlineEnable
        {
            set => this.RaiseAndSetIfChanged(ref fontUnderline, value);
            get => fontUnderline;
        }
        /// <summary>
        /// 获取设置 斜体是否可用
        /// </summary>
        public bool FontItalicsEnable
        {
            set => this.RaiseAndSetIfChanged(ref fontItalics, value);
            get => fontItalics;
        }
        /// <summary>
        /// 获取设置 字体加粗是否选中
        /// </summary>
        public bool FontBoldChecked
        {
            // The Checked properties hold the toggle state shown on a font button, separate from
            // the Enable properties that decide whether the button can be clicked at all.
            set => this.RaiseAndSetIfChanged(ref fontBoldChecked, value);
            get => fontBoldChecked;
        }
        /// <summary>
        /// 获取设置 下划线是否选中
        /// </summary>
        public bool FontUnderlineChecked
        {
            set => this.RaiseAndSetIfChanged(ref fontUnderlineChecked, value);
            get => fontUnderlineChecked;
        }
        #endregion

        #region 方法

        /// <summary>
        /// Binds a dropped signal to a button: the button takes the SignalInstance stereotype,
        /// points its element property at the signal, and receives one new RuntimeValue item for
        /// each child of the signal, with their ids stored in the button's values property.
        /// </summary>
        private void DragDropSignalOnButton(global::MelveRel.AppFrame.Interface.DataItem signal, global::MelveRel.AppFrame.Interface.DataItem button)
        {
            List<global::MelveRel.AppFrame.Interface.DataItem> data;
            // Any existing children of the button are passed to DeleteTreeNodes first, so the
            // runtime values built below are not added on top of those from an earlier drop; with
            // no children nothing is deleted.
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, button.Id, out data))
            {
                ProductTreeServiceProxyer.Instance().DeleteTreeNodes(data, TreeOperate.Control);
            }
            DataExtends.TryAttachExtraStereotypes(SingleApp.Instance().CurrentWork, button, new string[1] { CustomizationExtend.ToStereotypeId("SignalInstance", SchemaOrigin.Self) });
            // The element property holds the signal id and text takes the signal's value, and the
            // tree node name is refreshed so the tree shows the new text.
            ExtendMethodService.TrySetDataPropertyValue(button, "element", signal.Id);
            ExtendMethodService.TrySetDataPropertyValue(button, "text", signal.Value);
            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new global::MelveRel.AppFrame.Interface.DataItem[1] { button });
            BusinessModel owner;
            // The runtime values are added under the button's package owner, not under the button,
            // so this owner is looked up once before the loop.
            DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, button.Id, out owner);
            List<global::MelveRel.AppFrame.Interface.DataItem> data1;
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, signal.Id, out data1))
            {
                List<string> values = new List<string>();
                foreach (var item in data1)
                {
                    // Each RuntimeValue is created from the RuntimeValue schema with the button
                    // id, copies the signal child's value and records the child id in its element
                    // property.
                    var valueProp = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, 
                        CustomizationExtend.ToSchemaId("RuntimeValue",SchemaOrigin.Self), button.Id);
                    valueProp.Value = item.Value;
                    ExtendMethodService.TrySetDataPropertyValue(valueProp, "element", item.Id);
                    string defaultValue = string.Empty;
                    GARVELIO.MelveRel.CommonClass.ValueCategory valueCategory = default;
                    // The value property is set only when the child's defaultValue can be read as
                    // a display value; otherwise it stays unset.
                    if (ExtendMethodService.TryGetDisplayValueOfValueSpecification(item, "defaultValue", out defaultValue, out valueCategory))
                    {
                        ExtendMethodService.TrySetDataPropertyValue(valueProp, "value", defaultValue);
                    }
                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, owner.Id, valueProp);
                    ProductTreeServiceProxyer.Instance().AddTreeNode(valueProp, TreeOperate.Control);
                    values.Add(valueProp.Id);
                }
                // Ids are joined with ";", e.g. two runtime values with ids a and b give "a;b";
                // when the signal has no children the values property is not written.
                if (values.Count > 0)
                {
                    ExtendMethodService.TrySetDataPropertyValue(button, "values", string.Join(";", values));
                }
            }
            GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(signal);
        }

        /// <summary>
        /// Generic drop handler: attaches one stereotype to the target element, writes a single
        /// property value and then shows that element in the property panel.
        /// </summary>
        private void DragDropDataOnUI(global::MelveRel.AppFrame.Interface.DataItem text, string stereotype, string propertyName, string value)
        {
            DataExtends.TryAttachExtraStereotypes(SingleApp.Instance().CurrentWork, text, new string[1] { stereotype});
            ExtendMethodService.TrySetDataPropertyValue(text, propertyName, value);
            GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(text);
        }

        private void RefreshStereotype(global::MelveRel.AppFrame.Interface.DataItem dataItem, string id)
        {

        }

        /// <summary>
        /// Styles the shape of a Property item and adds constraints to the element for constraint
        /// or connector properties; items of other schemas are left untouched.
        /// </summary>
        private void DisplayInnerStructure(global::MelveRel.AppFrame.Interface.DataItem data, IElement element)
        {
            if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId("Property", SchemaOrigin.Self), false, true))
            {
                var shape = element as IShape;
                if (shape != null) {
                    // An isComposite value that parses as false gives a dashed border; a value
                    // that does not parse leaves the border unchanged. bool.TryParse ignores case,
                    // so "False" and "false" both count.
                    if(ExtendMethodService.TryGetDataProperty(data, "isComposite", out var isComposite))
                    {
                        if (bool.TryParse(isComposite.Value, out var visible) && !visible)
                        {
                            shape.BorderPattern.DashStyle = LineDashStyle.Dash;
                        }
                    }
                    // Aggregation is checked after isComposite and overrides it: with isComposite
                    // "false" and aggregation "composite" the border ends up solid, and any other
                    // aggregation value gives a dash.
                    if (ExtendMethodService.TryGetDataProperty(data, "aggregation", out var aggregation)) 
                    {
                        if (aggregation.Value == "composite")
                        {
                            shape.BorderPattern.DashStyle = LineDashStyle.Solid;
                        }
                        else
                        {
                            shape.BorderPattern.DashStyle = LineDashStyle.Dash;
                        }
                    }
                }
                // This block runs even when the element is not an IShape, since it only needs the
                // element to receive constraints.
                if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId("ConstraintProperty", SchemaOrigin.Self)) ||
                    CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId("ConnectorProperty", SchemaOrigin.Self)))
                {
                    // The type property must resolve to an item of the current work; the
                    // constraints listed for that type id are then added to the element with
                    // OperType.Add.
                    if (ExtendMethodService.TryGetDataProperty(data, "type", out var type) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, type.Value, out var dataItem))
                    {
                        if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var access)) {
                            var list = access.GetContraintsBy(dataItem.Id);
                            ExtendMethodService.RefreshConstraint(element, OperType.Add, list.ToArray());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a direction string to a number: "in" gives 1, "out" 2, "inout" 3. Matching is
        /// case-sensitive, so "In", null or any other value gives 0.
        /// </summary>
        private int ConvertToByDirection(string direct)
        {
            switch (direct)
            {
                case "in":
                    return 1;
                case "out":
                    return 2;
                case "inout":
                    return 3;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Writes propertyId into the action's property named propertyName, then aligns the
        /// action's pins with it. Every Pin child whose id is not the action's target value is
        /// treated as stale. An empty propertyId only detaches stale pins and clears the operation
        /// tag; otherwise stale pins are deleted and new ones are built from the property's
        /// children.
        /// </summary>
        protected void UpdateActionByChangeProperty(global::MelveRel.AppFrame.Interface.DataItem action, string propertyId, IElement element,string propertyName)
        {
            ExtendMethodService.TrySetDataPropertyValue(action, propertyName, propertyId);
            // Without an IDataItemAccess service the property value is still written above, but
            // pins, tags, caption and tree name are all left as they were.
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var access))
            {
                var pins = access.GetChildDataItemsByGeneralSchemaId(action.Id, CustomizationExtend.ToSchemaId("Pin", SchemaOrigin.Self), false, false);
                List<string> codes = new List<string>();
                // The target property's value is the only id kept, so a pin whose id equals it
                // survives; with no target property every pin counts as removed.
                if (ExtendMethodService.TryGetDataProperty(action, "target", out var target))
                {
                    codes.Add(target.Value);
                }
                var removed = pins.Where(o => !codes.Contains(o.Id)).ToList();
                // With an empty propertyId the stale pins stay in the tree; only their equalRef
                // and createRef relations where the pin is the target are removed.
                if (string.IsNullOrEmpty(propertyId))
                {
                    List<global::MelveRel.AppFrame.Interface.DataRelation> removedRelations = null;
                    foreach (var item in removed)
                    {
                        if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, item.Id, out var relations))
                        {
                            foreach(var rel in relations)
                            {
                                if(rel.RelationType == "equalRef" || rel.RelationType == "createRef")
                                {
                                    DataExtends.TryRemoveDataRelationById(SingleApp.Instance().CurrentWork, rel.Id, out removedRelations);
                                }
                            }
                        }
                    }
                    // For a CallOperationAction the tag on the map element is removed with
                    // OperType.Del, since no operation is referenced any more.
                    if(CustomizationExtend.IsGeneralizationFrom(action.SchemaId, CustomizationExtend.ToSchemaId("CallOperationAction", SchemaOrigin.Self)))
                    {
                        ExtendMethodService.RefreshMapElement(action, MapRefreshFirstType.Model | MapRefreshFirstType.Property, MapRefreshSecondType.Tag,
                            new PropertyItem("", "", "", OperType.Del));
                    }
                }
                else
                {
                    foreach (var item in removed)
                    {
                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(item, TreeOperate.Control);
                    }
                    // Pins are built from the referenced item's Parameter children, except for a
                    // SendSignalAction, which uses the signal's Property children.
                    var schemaId = CustomizationExtend.ToSchemaId("Parameter", SchemaOrigin.Self);
                    if (CustomizationExtend.IsGeneralizationFrom(action.SchemaId, CustomizationExtend.ToSchemaId("SendSignalAction", SchemaOrigin.Self)))
                    {
                        schemaId = CustomizationExtend.ToSchemaId("Property", SchemaOrigin.Self);
                    }
                    var list = access.GetChildDataItemsByGeneralSchemaId(propertyId, schemaId, false, false);
                    ConvertToPinsBy(element, list, action);
                    // The operation's caption is added as a tag only when the action is a
                    // CallOperationAction and propertyId resolves to an item of the current work.
                    if (CustomizationExtend.IsGeneralizationFrom(action.SchemaId, CustomizationExtend.ToSchemaId("CallOperationAction", SchemaOrigin.Self)) &&
                        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, propertyId, out var operation)) 
                    {
                        ExtendMethodService.RefreshMapElement(action, MapRefreshFirstType.Model | MapRefreshFirstType.Property, MapRefreshSecondType.Tag,
                            new PropertyItem("", "", ExtendMethodService.GetCaptionOfMapElement(operation), OperType.Add));
                    }
                }
                // The caption and tree node name are refreshed in both branches so the diagram and
                // tree show the action's new state.
                ExtendMethodService.RefreshCaptionOfMapElement(action);
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new global::MelveRel.AppFrame.Interface.DataItem[1] { action });
            }
        }

        /// <summary>
        /// Applies the dropped type to both ends of an object flow; source and target are resolved
        /// separately, so a missing end does not stop the other from being updated.
        /// </summary>
        private void DragDropDataOnObjectFlow(global::MelveRel.AppFrame.Interface.DataItem dataItem, global::MelveRel.AppFrame.Interface.DataItem dragDropData)
        {
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.SourceId, out var sourceData))
            {
                ObjectFlowEndSetType(sourceData, dragDropData);
            }
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.TargetId, out var targetData))
            {
                ObjectFlowEndSetType(targetData, dragDropData);
            }
        }

        /// <summary>
        /// Only Pin and ActivityParameterNode ends take the type; an end of any other schema is
        /// ignored.
        /// </summary>
        private void ObjectFlowEndSetType(global::MelveRel.AppFrame.Interface.DataItem dataItem, global::MelveRel.AppFrame.Interface.DataItem typeItem)
        {
            if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("Pin", SchemaOrigin.Self)))
            {
                // A pin gets its type property set directly, then its diagram caption and tree
                // name are refreshed to show the new type.
                ExtendMethodService.TrySetDataPropertyValue(dataItem, "type", typeItem.Id);
                ExtendMethodService.RefreshCaptionOfMapElement(dataItem);
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new global::MelveRel.AppFrame.Interface.DataItem[1] { dataItem });
            }
            else if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("ActivityParameterNode", SchemaOrigin.Self)))
            {
                if (DataExtends.TryGetDataProperty(SingleApp.Instance().CurrentWork, dataItem, "type", out var typeProperty))
                {
                    // The old value is read before the write so PropertyValueChanged receives both
                    // the old and the new type id; nothing happens when the node has no type
                    // property.
                    string oldValue = typeProperty.Value;
                    ExtendMethodService.TrySetDataPropertyValueBy(dataItem, typeProperty.SchemaId, typeItem.Id);
                    PropertyRefreshService.Instance().PropertyValueChanged(dataItem, typeProperty, typeItem.Id, oldValue);
                }
            }
        }

        /// <summary>
        /// Returns the id of the behavior found by FindBehavior; if none is found it falls back to
        /// the owner of the item's owner, and to an empty string when that owner cannot be resolved
        /// either.
        /// </summary>
        private string GetActiveOfOwnerId(global::MelveRel.AppFrame.Interface.DataItem data)
        {
            global::MelveRel.AppFrame.Interface.DataItem behavior = FindBehavior(data);
            string ownerActiveId = string.Empty;
            if (behavior != null)
            {
                ownerActiveId = behavior.Id;
            }
            else
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data.OwnerId, out var owner))
                {
                    ownerActiveId = owner.OwnerId;
                }
            }
            return ownerActiveId;
        }

        /// <summary>
        /// 查找某个项的active
        /// </summary>
        /// <param name="dataItem">data</param>
        /// <returns></returns>
        private global::MelveRel.AppFrame.Interface.DataItem FindBehavior(global::MelveRel.AppFrame.Interface.DataItem dataItem)
        {
            // Holds the first Classifier met while climbing, used as the result when the climb
            // does not end on a Class.
            global::MelveRel.AppFrame.Interface.DataItem owner2 = null;
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.OwnerId, out var owner))
            {
                // Climbs the owner chain until an item that generalizes Class is reached. If the
                // immediate owner already is one, the loop never runs and that owner is returned.
                while (!CustomizationExtend.IsGeneralizationFrom(owner.SchemaId, CustomizationExtend.ToSchemaId("Class", SchemaOrigin.Self), false, true))
                {
                    // A failed lookup ends the climb, which keeps the loop from running past the
                    // top of the chain.
                    if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, owner.OwnerId, out owner))
                    {
                        break;
                    };
                    // The Classifier check runs only after moving up, so the immediate owner is
                    // never recorded here. Example: owners A, then B (a Classifier), then C (a
                    // Class): A is skipped, B is recorded, the climb stops at C and C is returned.
                    if (CustomizationExtend.IsGeneralizationFrom(owner.SchemaId, CustomizationExtend.ToSchemaId("Classifier", SchemaOrigin.Self)) &&
                        owner2 == null)
                    {
                        owner2 = owner;
                    }
                }
                // The ancestor where the climb stopped is returned when it is non-null; the
                // recorded Classifier is used only when it is null.
                if (owner != null)
                {
                    return owner;
                }
                else if (owner2 != null)
                {
                    return owner2;
                }
            }
            // Null is returned when the item's immediate owner cannot be found.
            return null;
        }
        #endregion
    }
}
