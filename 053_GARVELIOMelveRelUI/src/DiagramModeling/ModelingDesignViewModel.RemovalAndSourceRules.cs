/*
 * Handles the model and canvas side effects when a diagram element is removed. Also answers the
 * rule checks used while drawing: whether a compartment right mark may be shown, and whether a
 * line of a given schema may start or end at a data item. Removal picks a branch by which schema
 * the element's data item generalizes from, which decides whether its product tree node is
 * deleted. For association lines it refreshes annotated endpoints, and it then runs cleanups keyed
 * on the element's TypeID. The connection checks first test the current work's generic end
 * constraints and pass only a matching schema on to the special-case rules.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Controls.Matrix;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.DiagramMap.Svg.Common;
using MelveRel.Modelib.Common;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using DynamicData;
using DynamicData.Binding;
using MagicOnion.Client;
using ReactiveUI;
using Serilog;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Markup;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.ShortcutService;

using MelveRel.DiagramMap.Core.Common;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.Core;
using GARVELIO.MelveRel.Interface.DataAccess;
namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
    {
        #region 元素删除前处理
        /// <summary>
        /// Runs before an element leaves the canvas. The schema branches are tried in order and are
        /// exclusive, so a schema matching the first list never reaches the later ones. The TypeID
        /// cleanups at the end run for every element that has a data item.
        /// </summary>
        private void SpecialProcessByRemoveElement(IElement ele)
        {
            // Elements without a data item skip all model work and go to the else branch, which
            // only covers text nodes inside a 10560 parent shape.
            if (ele.TryGetDataItem(out DataItem dataItem)) {
                if (dataItem.SchemaId.IsGeneralizationFrom("Message".ToSchemaId())
                    || dataItem.SchemaId.IsGeneralizationFrom("Vertex".ToSchemaId())
                    || dataItem.SchemaId.IsGeneralizationFrom("Transition".ToSchemaId())
                    || dataItem.SchemaId.IsGeneralizationFrom("Region".ToSchemaId())
                    || dataItem.SchemaId.IsGeneralizationFrom("ActivityEdge".ToSchemaId())
                    || dataItem.SchemaId.IsGeneralizationFrom("ActivityGroup".ToSchemaId())
                    || dataItem.SchemaId.IsGeneralizationFrom("Variable".ToSchemaId())
                    || dataItem.SchemaId.IsGeneralizationFrom("ExceptionHandler".ToSchemaId())
                    || dataItem.SchemaId.IsGeneralizationFrom("Clause".ToSchemaId())
                    || dataItem.SchemaId.IsGeneralizationFrom("DurationConstraint".ToSchemaId())
                    || dataItem.SchemaId.IsGeneralizationFrom("TimeConstraint".ToSchemaId()))
                {
                    // The tree node is deleted only when the main element items number at most
                    // one, meaning the view being removed is the last one. With two diagram views
                    // the model node stays, and a failed lookup deletes nothing.
                    if(dataItem.TryGetMainElementItems(out ElementItem[] dataItems) && dataItems.Length <= 1)
                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(dataItem, TreeOperate.FromGraph);

                }
                else if (dataItem.SchemaId.IsGeneralizationFrom("ActivityNode".ToSchemaId()) || dataItem.SchemaId.IsGeneralizationFrom("Lifeline".ToSchemaId()))
                {
                    // Here all element items are counted, not only main ones, and the count must
                    // be exactly one. Zero, several, or a failed lookup keep the tree node.
                    if (dataItem.TryGetAllElementItems(out ElementItem[] dataItems) && dataItems.Length == 1)
                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(dataItem, TreeOperate.FromGraph);              
                }
                else if (dataItem.SchemaId.IsGeneralizationFrom("InteractionFragment".ToSchemaId())
                    && !dataItem.SchemaId.IsGeneralizationFrom("Interaction".ToSchemaId()))
                {
                    // Interaction fragments, except whole Interactions, are removed from the tree
                    // no matter how many views still show them.
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(dataItem, TreeOperate.FromGraph);
                }
                //关系删除
                else if (dataItem.SchemaId.IsGeneralizationFrom("Association".ToSchemaId()))
                {
                    // The early return also skips the legend and TypeID cleanup that follows the
                    // branch chain.
                    if (dataItem.SchemaId.IsGeneralizationFrom("Extension".ToSchemaId()))
                    {/*其他图操作时相应的修改模型节点*/
                        return;
                    }
                    //标注关系，删除标注节点
                    if (ele is ILine line)
                    {
                        var sourceEle = line.GetSourceElement();
                        var targetEle = line.GetTargetElement();
                        // Both line ends must carry data items, otherwise no endpoint is
                        // refreshed.
                        if (sourceEle.TryGetDataItem(out DataItem sourceData) && targetEle.TryGetDataItem(out DataItem targetData))
                        {
                            //标注元素
                            if (SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(dataItem.Id, out List<DataRelation> dataRelations))
                            {
                                foreach (var dataRelation in dataRelations)
                                {
                                    // Only createRef relations whose target data item can be found
                                    // are treated as annotations. The annotation's owner id
                                    // decides which end of the line displays it.
                                    if (dataRelation.RelationType == "createRef" && SingleApp.Instance().CurrentWork.TryGetDataItem(dataRelation.TargetId, out DataItem attachData))
                                    {
                                        // The owner is checked against the source first, so an
                                        // annotation owned by the source is never also applied to
                                        // the target. Neither end is refreshed when the owner
                                        // matches neither.
                                        if (attachData.OwnerId == sourceData.Id)
                                        {
                                            //反向单元文本关系以起始元素为端点创建，删除标注时刷新起始节点
                                            sourceEle.TryGetElementItem(out ElementItem sourceItem);
                                            // The refresh uses OperType.None and a caption rebuilt
                                            // from the source's element item, with an empty first
                                            // argument.
                                            sourceEle.RefreshMapElement(
                                                MapRefreshFirstType.Custom_DataProperty_None,
                                                attachData.SchemaId.ToMapRefreshSecondType(),
                                                new PropertyItem(attachData.Id, attachData.Value, attachData.GetCaptionOfAttachText("", sourceItem), OperType.None));
                                        }
                                        else if (attachData.OwnerId == targetData.Id)
                                        {
                                            //反向单元文本关系以目标元素为端点创建，删除标注时刷新目标节点
                                            targetEle.TryGetElementItem(out ElementItem targetItem);
                                            // Same refresh as the source case, but the caption is
                                            // computed against the target's element item.
                                            targetEle.RefreshMapElement(
                                                MapRefreshFirstType.Custom_DataProperty_None,
                                                attachData.SchemaId.ToMapRefreshSecondType(),
                                                new PropertyItem(attachData.Id, attachData.Value, attachData.GetCaptionOfAttachText("", targetItem), OperType.None));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // 10692 elements drop their legend entry in the current mapset.
                if (ele.TypeID == "10692") {
                    LegendService.Instance().RemoveLegend(dataItem, CurrentMapsetModel, ele);
                } else if (ele.TypeID == "10067" && dataItem.TryGetAllElementItems(out ElementItem[] itemItems)) {
                    // For 10067, every other canvas element that shows the same data item is
                    // removed as well. The element being deleted is skipped by id.
                    foreach (var itemItem in itemItems) {
                        if (itemItem.Id == ele.ID)
                            continue;
                        var equEle = CurrentCanvas.GetElement(itemItem.Id);
                        // Items not present on the current canvas are ignored.
                        if (equEle != null) {                           
                            CurrentCanvas.RemoveElement(equEle);
                        }
                    }
                }
            }
            else
            {
                // A text meta whose parent shape has TypeID 10560 removes that parent shape too.
                if (ele is ITextMeta textMeta && textMeta.Parent is IShape shape && textMeta.Parent.TypeID == "10560")
                {
                    //行为描述文本节点删除时 同步删除描述区
                    CurrentCanvas.RemoveElement(shape);
                }
            }
        }
        #endregion

        #region 元素模型操作
        /// <summary>
        /// Returns true when the customization access reports at least one creatable element across
        /// the compartment schemas defined for the item's schema. Returns false when that service
        /// cannot be obtained.
        /// </summary>
        private bool IsAllowDisplayRightMark(DataItem dataItem)
        {
            // The compartment schema ids are collected in iteration order and passed as one array.
            List<CompartmentType> types = CompartmentTypeDefinition.Instance().GetIteratorBy(dataItem.SchemaId);
            List<string> strs = new List<string>();
            foreach (CompartmentType compartmentType in types)
            {
                strs.Add(compartmentType.SchemaId);
            }
            if (DataAccessService.GetProxy().GetService(out ICustomizationAccess access)) {
                return access.GetCreateElemnetsInCompartment(dataItem.SchemaId, strs.ToArray()).Count > 0;
            }
            return false;
        }

        /// <summary>
        /// Gets allowed source schemas for the line type. The first entry the source schema
        /// generalizes from hands the decision to the special rules. Missing constraints or no
        /// match returns false. Example: constraints [A, B] with a source derived from B go on to
        /// the special checks.
        /// </summary>
        private bool IsAllowConnLineOfSource(string lineSchemaId, DataItem sourceData, ConnectingLineEventArgs args) 
        {
            var sourceSchemaId = sourceData.SchemaId;
            if (SingleApp.Instance().CurrentWork.TryGetConnectionConstraintsOfSourceEnd(lineSchemaId, out string[] sourceSchemaIds))
            {
                foreach (var id in sourceSchemaIds)
                {
                    if (sourceSchemaId.IsGeneralizationFrom(id))
                    {
                        return SpecialProcessIsAllowConnLineOfSource(lineSchemaId, sourceData, args);
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Mirror of the source check for the line's target end, delegating to
        /// SpecialProcessIsAllowConnLineOfTarget on the first match.
        /// </summary>
        private bool IsAllowConnLineOfTarget(string lineSchemaId, DataItem targetData, ConnectingLineEventArgs args) 
        {
            var targetSchemaId = targetData.SchemaId;
            if (SingleApp.Instance().CurrentWork.TryGetConnectionConstraintsOfTargetEnd(lineSchemaId, out string[] targetSchemaIds))
            {
                foreach (var id in targetSchemaIds)
                {
                    if (targetSchemaId.IsGeneralizationFrom(id))
                    {
                        return SpecialProcessIsAllowConnLineOfTarget(lineSchemaId, targetData, args);
                    }
                }
            }
            return false;
        }

        #region 连线元素特殊处理
        /// <summary>
        /// Returns false only for the listed forbidden combinations, and anything else is allowed.
        /// The line schema is tested family by family in this order, so a line derived from several
        /// families gets only the first family's rules.
        /// </summary>
        private bool SpecialProcessIsAllowConnLineOfSource(string lineSchemaId, DataItem sourceData, ConnectingLineEventArgs args)
        {
            //伪状态开始可以定义多个迁移指向状态，但是每个状态只能定义一个迁移线
            if (lineSchemaId.IsGeneralizationFrom("Transition".ToSchemaId())) {
                if (sourceData.SchemaId.IsGeneralizationFrom("Pseudostate".ToSchemaId())) {
                    var type = sourceData.GetPseudostateType();
                    // Initial and Join pseudostates accept a new transition only while none is
                    // already sourced from them. Terminate never starts one, and other pseudostate
                    // kinds are unrestricted.
                    if (type == "Initial" || type == "Join") {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(sourceData.Id, out List<DataItem> dataItems)) {
                            if (dataItems.FirstOrDefault(o => o.SchemaId.IsGeneralizationFrom("Transition".ToSchemaId())) != null) {
                                return false;
                            }
                        }
                    } else if (type == "Terminate") {
                        return false;
                    }
                }
                else if(sourceData.SchemaId.IsGeneralizationFrom("FinalState".ToSchemaId())) {
                    // Final states can never be the source of a transition.
                    return false;
                }
            }
            else if (lineSchemaId.IsGeneralizationFrom("ObjectFlow".ToSchemaId()) || lineSchemaId.IsGeneralizationFrom("ControlFlow".ToSchemaId()))
            {
                //ControlFlow,ObjectFlow:如果定义合并节点的出边,则不能再定义ControlFlow与ObjectFlow
                if (sourceData.SchemaId.IsGeneralizationFrom("JoinNode".ToSchemaId()) || sourceData.SchemaId.IsGeneralizationFrom("MergeNode".ToSchemaId()))
                {
                    // From a join or merge node, any existing outgoing ObjectFlow or ControlFlow
                    // blocks a new line of either kind, so at most one outgoing flow exists.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(sourceData.Id, out List<DataItem> dataItems))
                    {
                        if (dataItems.FirstOrDefault(o => o.SchemaId.IsGeneralizationFrom("ObjectFlow".ToSchemaId())) != null) {
                            return false;
                        }
                        if (dataItems.FirstOrDefault(o => o.SchemaId.IsGeneralizationFrom("ControlFlow".ToSchemaId())) != null) {
                            return false;
                        }
                    }
                }
                else if (sourceData.SchemaId.IsGeneralizationFrom("ActivityParameterNode".ToSchemaId()) && lineSchemaId.IsGeneralizationFrom("ObjectFlow".ToSchemaId()))
                {
                    // A parameter node whose referenced parameter has direction out or return
                    // cannot start an object flow. If the property, parameter or direction is
                    // missing, this test is skipped.
                    if(sourceData.TryGetDataProperty("parameter", out DataProperty dataProperty) &&
                        SingleApp.Instance().CurrentWork.TryGetDataItem(dataProperty.Value, out DataItem dataItem1) &&
                        dataItem1.TryGetDataProperty("direction", out DataProperty dataProperty1))
                    {
                        if (dataProperty1.Value == "out" || dataProperty1.Value == "return")
                        {
                            return false;
                        }
                    }
                    // This lookup is by target: a parameter node that already receives an
                    // ObjectFlow cannot also send one.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(sourceData.Id, out List<DataItem> dataItems)) {
                        if (dataItems.FirstOrDefault(o => o.SchemaId.IsGeneralizationFrom("ObjectFlow".ToSchemaId())) != null) {
                            return false;
                        }
                    }
                }
                //如果定义输入引脚,则输入引脚必须作为对象流的目标
                else if(sourceData.SchemaId.IsGeneralizationFrom("InputPin".ToSchemaId()) && lineSchemaId.IsGeneralizationFrom("ObjectFlow".ToSchemaId())){
                    // Input pins never start an object flow, while control flows from them fall
                    // through to true.
                    return false;
                }
            }
            else if (lineSchemaId.IsGeneralizationFrom("Message".ToSchemaId()))
            {
                //消息.先前内容必须为交互概览图元素
                if (sourceData.SchemaId.IsGeneralizationFrom("InteractionUse".ToSchemaId()) && args.Line.TypeID != "10610")
                {
                    // A message from an InteractionUse is blocked unless the line being drawn has
                    // TypeID 10610.
                    return false;
                }
            }
            /*在时序图中锁定Lifeline的represents属性,否则绘制不成功*/
            else if (lineSchemaId.IsGeneralizationFrom("Connector".ToSchemaId()))
            {
                //链接左端必须是生命线且represents属性的值不能为null
                if (sourceData.SchemaId.IsGeneralizationFrom("Lifeline".ToSchemaId())
                    && !sourceData.TryGetDataProperty("represents", out DataProperty dataProperty)) {
                    // A lifeline lacking a represents property cannot start a connector. Only the
                    // property's presence is checked, not its value.
                    return false;
                }
            }
            //关联
            else if (lineSchemaId.IsGeneralizationFrom("Association".ToSchemaId()) && sourceData.SchemaId.IsGeneralizationFrom("Association".ToSchemaId()))
            {
                // An association element cannot itself be the source of another association line.
                return false; 
            }
            // Reached for every combination the rules above do not reject, including line families
            // not covered here.
            return true;

        }
        #endregion
        #endregion
    }
}
