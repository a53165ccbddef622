/*
 * Keeps model data and the resource tree in step after a shape's displayed name is edited on the
 * canvas. Canvas_NameChanged returns at once while isCreating is set, then branches on whether the
 * shape has a bound DataItem. Bound shapes are dispatched by schema (lifeline, behavior, accept
 * event action, stereotype, any other element) and write the new text into the item, a referenced
 * item or a property. Unbound text labels whose parent line has data update end names, transition
 * labels, opaque actions or line properties. Most branches then refresh the matching tree node or
 * property row, and FindGuardEnd supports the transition label parsing.
 */
using TextType = MelveRel.DiagramMap.Core.Common.TextMetaType;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Controls.DiagramComparer;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using DocumentFormat.OpenXml.Bibliography;
using MagicOnion;
using MagicOnion.Client;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http.Json;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataInteraction;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.Models;
using static System.Net.Mime.MediaTypeNames;
using GARVELIO.MelveRel.DataAccess;

using DataRelation = MelveRel.AppFrame.Interface.DataRelation;
namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    /// <summary>
    /// 画图页面的MVVM模式的ViewModel类。
    /// </summary>
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
    {
        /// <summary>
        /// 界面上个图形的名称发生变更后，处理图库资源树上节点的同步更新。
        /// </summary>
        /// <param name="obj">图形对象。</param>
        private void Canvas_NameChanged(IElement obj)
        {
            // While isCreating is set, this handler touches no model data and no tree node.
            if (isCreating)
                return;

            // Whether the shape has a bound DataItem picks the path: bound shapes rename their
            // model element by schema, and unbound ones are treated as text labels of a parent
            // line.
            DataItem diagramItem;
            if (obj.TryGetDataItem(out diagramItem))
            {
                // 若是生命线，则处理。
                if (diagramItem.SchemaId.IsGeneralizationFrom("Lifeline".ToSchemaId()))
                {
                    // For a lifeline with a "represents" property, the rename goes to the item
                    // that property points to, not to the lifeline. If that lookup fails or the
                    // name already matches, nothing else runs, because the else-if below applies
                    // only when the property is missing.
                    DataProperty representsProp;
                    if (diagramItem.TryGetDataProperty("represents", out representsProp))
                    {
                        DataItem classItem;
                        // Comparing with obj.Name skips the write and the tree refresh when the
                        // referenced item already carries the same text.
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(representsProp.Value, out classItem) && classItem.Value != obj.Name)
                        {
                            classItem.Value = obj.Name;
                            // 同步刷新资源树节点名称。
                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(classItem);
                            return;
                        }
                    }
                    else if (diagramItem.Value != obj.Name)
                    {
                        diagramItem.Value = obj.Name;
                        // 同步刷新资源树节点名称。
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(diagramItem);
                        return;
                    }
                }
                // 图形元素是活动图的动作或活动的所有者
                else if (diagramItem.SchemaId.IsGeneralizationFrom("FunctionBehavior".ToSchemaId()) || diagramItem.SchemaId.IsGeneralizationFrom("OpaqueBehavior".ToSchemaId()))
                {
                    // Behaviors are handled only when the shape is a text meta whose attached
                    // element has an ElementItem and a DataItem derived from State. Other behavior
                    // shapes fall through with no change.
                    var textItem = obj as ITextMeta;
                    if (textItem != null)
                    {
                        DataItem diagramOwner;
                        ElementItem elementItem;
                        if (textItem.AttachElem.TryGetDataItem(out diagramOwner) && textItem.AttachElem.TryGetElementItem(out elementItem) && diagramOwner.SchemaId.IsGeneralizationFrom("State".ToSchemaId()))
                        {

                            // In the "名称" display mode the text renames the behavior item and the
                            // handler returns. In any other mode, or with no such mark, the text
                            // is stored as the "body" property instead.
                            string opaqueBehaviorDisplayMode;
                            //当功能块的展示方式为name时，功能块要同步名称的变化
                            if (elementItem.Mark.TryGetValue("OpaqueBehaviorDisplayMode", out opaqueBehaviorDisplayMode) && opaqueBehaviorDisplayMode == "名称")
                            {
                                diagramItem.Value = textItem.Name;
                                // 同步刷新资源树节点名称。
                                ProductTreeServiceProxyer.Instance().ModifyTreeNode(diagramItem);
                                return;
                            }

                            // After body is written, the property row for it is refreshed and
                            // ModifyElementItem is called on the owning state rather than on the
                            // behavior item.
                            diagramItem.TrySetDataPropertyValue("body", textItem.Name);
                            DataProperty dataProperty;
                            // The next line reads dataProperty.SchemaId, so this path relies on
                            // "body" being present on the item once it has been set.
                            diagramItem.TryGetDataProperty("body", out dataProperty);
                            GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(dataProperty.SchemaId, diagramItem);
                            diagramOwner.ModifyElementItem();
                        }
                    }
                }
                // 图形元素是时间事件或表达式的所有者
                else if (diagramItem.SchemaId.IsGeneralizationFrom("AcceptEventAction".ToSchemaId()))
                {
                    // An accept event action counts as a time event only when its "trigger"
                    // property points to an item derived from TimeEvent. That event item becomes
                    // dataItem and receives the new text as its "when" expression.
                    bool istimeEvent = false;
                    DataItem dataItem = null;
                    DataProperty triggerProperty;
                    if (diagramItem.TryGetDataProperty("trigger", out triggerProperty) && SingleApp.Instance().CurrentWork.TryGetDataItem(triggerProperty.Value, out DataItem eventItem) &&
                        eventItem.SchemaId.IsGeneralizationFrom("TimeEvent".ToSchemaId()))
                    {
                        istimeEvent = true;
                        dataItem = eventItem;
                    }
                    if (istimeEvent)
                    {
                        DataProperty whenProperty;
                        // An existing "when" is updated through CommonMethodClass, which outputs
                        // the value-specification item that is then refreshed in the tree.
                        if (dataItem.TryGetDataProperty("when", out whenProperty))
                        {
                            DataItem valueSpecification;
                            CommonMethodClass.TrySetValueSpecificationValue(dataItem, "when", obj.Name, out valueSpecification);
                            // 同步刷新资源树节点名称。
                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(valueSpecification);
                        }
                        else
                        {
                            // Without "when", the chain TimeEvent to TimeExpression (through
                            // "when") to LiteralString (through "expr") is built, with "value" set
                            // to the text. Each new item is created with its parent's Id as
                            // argument.
                            var timeExpression = DataCreationService.GetService<INonRelationalDataCreation>("TimeExpression".ToSchemaId()).CreateNew(dataItem.Id, "");
                            dataItem.TrySetDataPropertyValue("when", timeExpression.Id);
                            DataItem when = CreateDataService.Instance().CreateData("LiteralString".ToSchemaId(), timeExpression.Id);
                            when.TrySetDataPropertyValue("value", obj.Name);
                            timeExpression.TrySetDataPropertyValue("expr", when.Id);
                            // 同步刷新资源树节点名称。
                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(when);
                        }
                        // 同步刷新资源树节点名称。
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(diagramItem);
                        return;
                    }
                    else
                    {
                        // An accept event action that is not a time event is renamed directly,
                        // like a plain element, and only when its value differs.
                        if (diagramItem.Value != obj.Name)
                        {
                            diagramItem.Value = obj.Name;
                            // 同步刷新资源树节点名称。
                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(diagramItem);
                            return;
                        }
                    }
                }
                // 图形元素是构造型的所有者。
                else if (diagramItem.SchemaId.IsGeneralizationFrom("Stereotype".ToSchemaId()))
                {
                    // The new name is first looked up among stereotypes in the auxiliary
                    // resources. A match rebinds this shape to that existing stereotype; with no
                    // match the stereotype item is simply renamed.
                    if (diagramItem.Value != obj.Name)
                    {
                        DataItem comingItem = null;

                        // The search stops at the first auxiliary resource holding an item derived
                        // from Stereotype whose Value equals the new name. Within one resource,
                        // the first match in collection order wins.
                        foreach (var auxiliaryResource in SingleApp.Instance().CurrentWork.ProjectMode.AuxiliaryResources)
                        {
                            // The list is rebuilt for each resource, so it only ever holds the
                            // data models of the resource being searched.
                            var businessModels = new List<DataItem>();
                            foreach (var businessModel in auxiliaryResource.Value.BusinessModels)
                            {
                                businessModels.AddRange(businessModel.DataModels.Values);
                            }

                            comingItem = businessModels.Where(o => o.SchemaId.IsGeneralizationFrom("Stereotype".ToSchemaId())).ToList().Where(o => o.Value == obj.Name).FirstOrDefault();

                            if (comingItem != null)
                                break;
                        }

                        if (comingItem != null)
                        {
                            List<DataItem> childItems;
                            // 存在类描述扩展则先移除。
                            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(diagramItem.Id, out childItems))
                            {
                                // Before rebinding, each attribute and operation child of the
                                // current stereotype is sent to the shape with OperType.Delete,
                                // clearing those compartments. Other child types are skipped.
                                foreach (var child in childItems)
                                {
                                    switch (child.SchemaId.ToMapRefreshSecondType())
                                    {
                                        // 类的属性。
                                        case MapRefreshSecondType.Attribute:
                                            // 同步刷新属性图形的内容。
                                            obj.RefreshMapElement(MapRefreshFirstType.Compartments, child.SchemaId.ToMapRefreshSecondType(), new PropertyItem(child.Id, child.SchemaId, child.Value, child.GetCaptionOfAttachText(), OperType.Delete));
                                            break;
                                        // 类的操作。
                                        case MapRefreshSecondType.Operation:
                                            // 同步刷新操作图形的内容。
                                            obj.RefreshMapElement(MapRefreshFirstType.Compartments, child.SchemaId.ToMapRefreshSecondType(), new PropertyItem(child.Id, child.SchemaId, child.Value, child.GetCaptionOfAttachText(), OperType.Delete));
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                            //将原来与该构造型关联的连线删除
                            List<DataRelation> relations;
                            // Each relation that targets the shape ID is removed by its Id, and
                            // then the old stereotype's tree node is deleted. When no relation
                            // targets the shape, the tree node stays.
                            if (SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(obj.ID, out relations))
                            {
                                List<DataRelation> removes = null;
                                foreach (var item in relations)
                                {
                                    SingleApp.Instance().CurrentWork.TryRemoveDataRelationById(item.Id, out removes);
                                }
                                ProductTreeServiceProxyer.Instance().DeleteTreeNode(diagramItem, TreeOperate.None);
                            }
                            //建立数据关系
                            BusinessModel owner;
                            // The new relation, from the matched stereotype to the shape, is added
                            // under the package that owns the current mapset. If no owner is
                            // found, no relation is made, though the display is still rebound
                            // below.
                            if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(CurrentMapsetModel.Id, out owner))
                            {
                                var r = new DataRelation
                                {
                                    SourceId = comingItem.Id,
                                    TargetId = obj.ID,
                                };
                                SingleApp.Instance().CurrentWork.AddNew(owner.Id, r);
                            }

                            // The shape's text is replaced with the matched stereotype's caption
                            // for this element item.
                            ElementItem classElement;
                            obj.TryGetElementItem(out classElement);
                            CurrentCanvas.TriggerTextChanged(obj, comingItem.GetCaptionOfMapElement(classElement), false);


                            // Default marks are reset on the element item before the new
                            // stereotype's children are shown.
                            SetElementDefaultMark(classElement);

                            // Children of the matched stereotype are added with OperType.Void, and
                            // their captions are built against classElement. This mirrors the
                            // delete pass above.
                            List<DataItem> childItems2;
                            // 存在属性和操作继续展示
                            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(comingItem.Id, out childItems2))
                            {
                                foreach (var child in childItems2)
                                {
                                    switch (child.SchemaId.ToMapRefreshSecondType())
                                    {
                                        // 类的属性。
                                        case MapRefreshSecondType.Attribute:
                                            // 同步刷新属性图形的内容。
                                            obj.RefreshMapElement(MapRefreshFirstType.Compartments, child.SchemaId.ToMapRefreshSecondType(), new PropertyItem(child.Id, child.SchemaId, child.Value, child.GetCaptionOfAttachText("", classElement), OperType.Void));
                                            break;
                                        // 类的操作。
                                        case MapRefreshSecondType.Operation:
                                            // 同步刷新操作图形的内容。
                                            obj.RefreshMapElement(MapRefreshFirstType.Compartments, child.SchemaId.ToMapRefreshSecondType(), new PropertyItem(child.Id, child.SchemaId, child.Value, child.GetCaptionOfAttachText("", classElement), OperType.Void));
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }

                            // 刷新构造型的扩展设置。
                            SetCompartments(obj);

                            // A final refresh with the Theme and Compartments flags redraws the
                            // shape after all the compartment edits.
                            obj.RefreshMapElement(MapRefreshFirstType.Theme | MapRefreshFirstType.Compartments, MapRefreshSecondType.Void, new PropertyItem() { OperType = OperType.Refresh });

                        }
                        else
                        {
                            // With no match, the stored value is whatever SpecialNamingProcess
                            // returns for this item and the typed text.
                            diagramItem.Value = SpecialNamingProcess(diagramItem, obj.Name);
                            // 同步刷新资源树节点名称。
                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(diagramItem);
                        }
                        // This return covers both paths, and when the name already matches, the
                        // stereotype branch does nothing at all.
                        return;
                    }
                }
                else if (diagramItem.Value != obj.Name)
                {
                    // Any other element type is renamed through SpecialNamingProcess, and only
                    // when its value differs from the typed text.
                    diagramItem.Value = SpecialNamingProcess(diagramItem, obj.Name);
                    // 同步刷新资源树节点名称。
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(diagramItem);
                    return;
                }
            }
            else
            {
                // Unbound shapes are handled only when they are text metas that are not of type
                // TtSm35ConnectionBetween and whose Parent has a DataItem, the line. Every other
                // unbound shape is ignored.
                var textItem = obj as ITextMeta;

                if (textItem != null && textItem.TextType != TextType.TtSm35ConnectionBetween && textItem.Parent.TryGetDataItem(out DataItem lineItem))
                {
                    // 两个端点的名称变更
                    if (textItem.StandardPointType == StandardPointType.SourceName)
                    {
                        IDataItemAccess proxy;
                        if (DataAccessService.GetProxy().GetService(out proxy))
                        {
                            // A source-end label renames the first item linked to the line through
                            // "createRef" and "lineStart". When several come back, only item[0] is
                            // used.
                            var item = proxy.GetAssociatedDataItemBySource(lineItem.Id, "createRef", "lineStart");
                            if (item.Count > 0)
                            {
                                if (item[0].Value != obj.Name)
                                {
                                    item[0].Value = obj.Name;
                                    // 同步刷新资源树节点名称。        
                                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(item[0]);
                                    return;
                                }
                            }
                        }
                    }
                    else if (textItem.StandardPointType == StandardPointType.TargetName)
                    {
                        IDataItemAccess proxy;
                        if (DataAccessService.GetProxy().GetService(out proxy))
                        {
                            // The target-end label follows the same steps as the source end, using
                            // "lineEnd" in place of "lineStart".
                            var item = proxy.GetAssociatedDataItemBySource(lineItem.Id, "createRef", "lineEnd");
                            if (item.Count > 0)
                            {
                                if (item[0].Value != obj.Name)
                                {
                                    item[0].Value = obj.Name;
                                    // 同步刷新资源树节点名称。      
                                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(item[0]);
                                    return;
                                }
                            }
                        }
                    }
                    else if (lineItem.SchemaId.IsGeneralizationFrom("Transition".ToSchemaId(), isSpecial: true))
                    {
                        // yueshou receives the text between the guard brackets and is written to
                        // "guard". action receives the text after the first "/".
                        var txt = obj.Name;
                        var yueshou = string.Empty;
                        var action = string.Empty;
                        var kaungkai = string.Empty;
                        // Transition label is parsed as "trigger [guard] / action". The guard runs
                        // from the first "[" before any "/" to its matching "]", so "ev[a>1]/go()" gives guard "a>1".
                        // With no matching "]" after the "[", the guard stays empty and nothing is removed
                        // from the text.
                        var guardIndex = txt.IndexOf("[");
                        var slashIndex = txt.IndexOf("/");
                        if (guardIndex >= 0 && (slashIndex < 0 || guardIndex < slashIndex))
                        {
                            // A nested guard is kept whole. For "ev[a[0]>1]/go()", guardIndex is 2
                            // and FindGuardEnd returns 9, so the length is 9-2-1=6 and the guard
                            // is "a[0]>1".
                            var index = FindGuardEnd(txt, guardIndex);
                            if (index > guardIndex)
                            {
                                var length = index - guardIndex - 1;
                                yueshou = txt.Substring(guardIndex + 1, length);
                            }
                        }
                        if (!string.IsNullOrEmpty(yueshou))
                        {
                            // This removes the guard together with its two brackets, so
                            // "ev[a>1]/go()" becomes "ev/go()". An empty "[]" is left in the text,
                            // since yueshou is then empty.
                            txt = txt.Remove(guardIndex, yueshou.Length + 2);
                        }

                        // The first "/" splits the remaining text, so "ev/go()" gives trigger text
                        // "ev" and action "go()". With no "/", the action stays empty and the
                        // effect below is set to an empty body.
                        var actionIndex = txt.IndexOf("/");
                        if (actionIndex >= 0)
                        {
                            kaungkai = txt.Substring(0, actionIndex);
                            action = txt.Substring(actionIndex + 1);
                        }
                        // The guard is written on every edit, including an empty string when no
                        // guard was parsed.
                        TrySetValue(lineItem, "guard", yueshou);
                        DataItem effect = null;
                        if (lineItem.TryGetDataProperty("effect", out DataProperty effectProp))
                        {
                            SingleApp.Instance().CurrentWork.TryGetDataItem(effectProp.Value, out effect);
                        }
                        // With no existing effect and an empty action, nothing is created. Since
                        // effect stays null, neither tree refresh nor the return below runs.
                        if (effect == null)
                        {
                            if (!string.IsNullOrEmpty(action))
                            {
                                // A new effect is an OpaqueBehavior created for the line with
                                // LogicalMark.Original. Its body is set to the action text and it
                                // is linked through "effect".
                                effect = DataCreationService.GetService<INonRelationalDataCreation>("OpaqueBehavior".ToSchemaId()).CreateNew(lineItem.Id, "", LogicalMark.Original);
                                effect.TrySetDataPropertyValue("body", action);
                                lineItem.TrySetDataPropertyValue("effect", effect.Id);
                            }
                        }
                        else
                        {
                            // An existing behavior effect takes the action text as its body, and
                            // any other kind of effect takes it as its Value.
                            if (effect.SchemaId.IsGeneralizationFrom("OpaqueBehavior".ToSchemaId()) || effect.SchemaId.IsGeneralizationFrom("FunctionBehavior".ToSchemaId()))
                            {
                                effect.TrySetDataPropertyValue("body", action);
                            }
                            else
                            {
                                effect.Value = action;
                            }
                        }
                        if (effect != null)
                        {
                            // 同步刷新资源树节点名称。
                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(effect);
                            // 同步刷新资源树节点名称。
                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(lineItem);
                            return;
                        }
                    }
                    else
                    {
                        // An OpaqueAction stores the text as "body" and redraws its template with
                        // the text as both LogicalName and Name. It then refreshes the tree node
                        // name rather than modifying the node.
                        if (lineItem.SchemaId.IsGeneralizationFrom("OpaqueAction".ToSchemaId(), isSpecial: true))
                        {
                            lineItem.TrySetDataPropertyValue("body", obj.Name);
                            lineItem.RefreshMapElement(MapRefreshFirstType.Theme | MapRefreshFirstType.Template | MapRefreshFirstType.TemplatePart, MapRefreshSecondType.Void, new PropertyItem()
                            {
                                LogicalName = obj.Name,
                                Name = obj.Name
                            });
                            // 同步刷新资源树节点名称。
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(lineItem);
                            return;
                        }
                        else
                        {
                            // The label's BusinessID selects the line property it shows. When that
                            // property has a known schema property, the text is stored through
                            // TrySetDataPropertyValueBy and also on property.Value, and then the
                            // label is redrawn.
                            var property = lineItem.DataProperties.Find(o => o.Id == textItem.BusinessID);
                            SchemaPropertyItem schemaPropertyItem;
                            // 属性值线连线两端标注名称。
                            if (property != null && SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(property.SchemaId, out schemaPropertyItem))
                            {
                                lineItem.TrySetDataPropertyValueBy(property.SchemaId, obj.Name);
                                property.Value = obj.Name;
                                lineItem.RefreshMapElement(MapRefreshFirstType.Laels, MapRefreshSecondType.ELementExtendAttribute, new PropertyItem(property.Id, obj.Name, property.GetTextOfTaggedValue()));
                                // 同步刷新资源树节点名称。
                                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(lineItem);
                            }
                            else
                            {
                                // Otherwise the text becomes the line's own Value. It is passed,
                                // with textItem.Text, to the property trigger service for the
                                // "name" schema property, when that schema property exists.
                                lineItem.Value = obj.Name;
                                SchemaPropertyItem schemaPropertyItem2;
                                // 同步到线的“名称”属性。
                                if (SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy("name", out schemaPropertyItem2))
                                {
                                    PropertyTriggerServiceProxyer.Instance().RefreshDataByPropertyValueChanged(lineItem, schemaPropertyItem2, obj.Name, textItem.Text);
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Scans from start, adding one for each "[" and subtracting one for each "]", and returns
        /// the index where the depth drops back to zero. The caller passes the index of a "[", so
        /// the first step sets the depth to 1.
        /// </summary>
        private static int FindGuardEnd(string txt, int start)
        {
            var depth = 0;
            for (var i = start; i < txt.Length; i++)
            {
                if (txt[i] == '[')
                    depth++;
                else if (txt[i] == ']' && --depth == 0)
                    return i;
            }
            // Unbalanced text such as "ev[a[0]" ends here with -1, which fails the caller's index
            // > guardIndex check and leaves the guard empty.
            return -1;
        }
    }
}
