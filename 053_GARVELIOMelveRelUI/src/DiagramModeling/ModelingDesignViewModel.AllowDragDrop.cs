/*
 * Decides whether something dragged over the modeling canvas may be dropped, either onto an
 * element or onto no element, and on some accepting paths records in dragOperate what kind of drop
 * was approved. GetDragInfo first sorts the payload into a drag kind. Tree payloads must be
 * non-empty and must get a non-None result from GetDragDropEffects, while model-library entries
 * are judged by IsAllowCreateByModelib alone. A directory-tree drag onto an element then goes
 * through ordered schema rules that compare the first dragged node's data item with the target's
 * data item using IsGeneralizationFrom.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.PubControl;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using ReactiveUI;
using GARVELIO.MelveRel.UI.Models;
using GARVELIO.MelveRel.Extend;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.GarleRen;
using System.Linq.Expressions;
using MelveRel.DiagramMap.Svg;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Property;
using Avalonia.Controls.ApplicationLifetimes;
using MelveRel.AppFrame.Core;
using GARVELIO.MelveRel.Interface;
using System.Reactive;
using GARVELIO.MelveRel.Command;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Modelib.Common;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.DataInteraction;
using GARVELIO.MelveRel.UI.Views;
using GARVELIO.MelveRel.DataAccess;
using System.ComponentModel;
using System.Linq;
using System.IO.Compression;
using GARVELIO.MelveRel.Doors;
using Newtonsoft.Json;


namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    //文件路径：GARVELIO.MelveRel.UI/DiagramModeling/ModelingDesignViewModel.cs

    /// <summary>
    /// 表示“建模”设计器的视图模型。
    /// </summary>
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
    {
        #region 拖拽处理
        /// <summary>
        /// Returns true to allow the drop. arg1 is the element under the pointer, and a null arg1
        /// is handled as a drop with no target element. arg2 carries the drag payload. Some
        /// accepting returns leave dragOperate as it was and only the value is decided, so any code
        /// reading dragOperate sees the last value written by an earlier call on those paths.
        /// </summary>
        private bool Canvas_AllowDragDropData(IElement arg1, IDataObject arg2)
        {
            // A read-only canvas refuses every payload before the payload is even inspected.
            if (CurrentCanvas.PermissionType == global::MelveRel.DiagramMap.Core.Common.PermissionType.ReadOnly)
            {
                return false;
            }
            object? data;
            // GetDragInfo reports the drag kind and hands the payload back through data.
            var dragType = GetDragInfo(arg2, out data);
            // The as-cast gives null for payloads that are not node lists, such as a
            // ModelibEntity. Only the tree drag kinds rely on this value.
            var treeNodes = data as List<MTreeNodeEntity>;
            // For the three tree kinds an empty or missing list is refused here. This is what
            // makes treeNodes[0] below safe for directory-tree drags.
            if (dragType == DragNodeType.DirectoryStrucTree || dragType is DragNodeType.ModelTreeNode or DragNodeType.ModelTreeMultipleNode)
            {
                if (treeNodes == null || !treeNodes.Any())
                {
                    return false;
                }
            }

            if (dragType == DragNodeType.DirectoryStrucTree)
            {
                // GetDragDropEffects judges the whole node list. A None result means no drop is
                // possible anywhere on the canvas, so the target is never examined.
                if (GetDragDropEffects(treeNodes) == DragDropEffects.None)
                {
                    return false;
                }
            }
            if (dragType is DragNodeType.ModelTreeNode or DragNodeType.ModelTreeMultipleNode)
            {
                var models = data as List<MTreeNodeEntity>;
                if (models != null && (GetDragDropEffects(models) == DragDropEffects.None))
                {
                    return false;
                }
            }
            else if (dragType == DragNodeType.Modelib)
            {
                // Model-library drags are settled in this branch and never reach the target
                // checks. A payload that is not a ModelibEntity is refused.
                if (data is ModelibEntity models1)
                {
                    if (IsAllowCreateByModelib(models1))
                    {
                        return true;
                    }

                    return false;
                }

                return false;
            }
            // Reached by the tree kinds after their effect checks, and by any other drag kind.
            // Dropping with no target element is always accepted as a display operation. For
            // example, a ModelTreeNode drag with non-None effects released over no element returns
            // true with dragOperate set to DiaplayElement.
            if (arg1 == null)
            {
                this.dragOperate = DragOperate.DiaplayElement;
                return true;
            }
            //添加关联、泛化时判断是否允许创建
            if (dragType == DragNodeType.DirectoryStrucTree)
            {
                // Only the first dragged node decides the schema rules below, even when several
                // nodes are being dragged.
                var sourceDataId = treeNodes[0].DataId;

                // The schema rules need both a source id and a data item behind the target
                // element. If either is missing, control goes to the else branch, which handles
                // one specific element type.
                if (!string.IsNullOrEmpty(sourceDataId) && ExtendMethodService.TryGetDataItem(arg1, out var data1))
                {
                    // The target's tree-node state is checked before any schema rule. Any state
                    // other than Normal refuses the drop, so a locked target accepts nothing.
                    var treeService = ProductTreeServiceProxyer.Instance();
                    var treeNodeState = treeService.GetTreeNodeStateBy(data1.Id);
                    if (treeNodeState != DataItemState.Normal)
                    {
                        // 节点锁定不能模型化
                        return false;
                    }
                    // An AbstractRequirement target accepts any source. This check runs before the
                    // source id is resolved, so the source does not even need to exist in the
                    // current work.
                    if (data1.SchemaId.IsGeneralizationFrom("AbstractRequirement".ToSchemaId(SchemaOrigin.melverel)))
                    {
                        return true;
                    }

                    // If the source id cannot be resolved in the current work, every rule below is
                    // skipped and the method returns false at the end.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(sourceDataId, out var sourceData))
                    {
                        // An ActivityPartition target accepts any resolved source without changing
                        // dragOperate.
                        if (data1.SchemaId.IsGeneralizationFrom("ActivityPartition".ToSchemaId(SchemaOrigin.melverel)))
                        {
                            return true;
                        }

                        // A Diagram source is accepted on any unlocked target that has a data
                        // item.
                        if (sourceData.SchemaId.IsGeneralizationFrom("Diagram".ToSchemaId(SchemaOrigin.melverel)))
                        {
                            return true;
                        }

                        // The else-if chain is ordered, and a source takes only the first branch
                        // it matches. An Operation source takes the Behavior branch, which also
                        // accepts it on a Transition.
                        if (sourceData.SchemaId.IsGeneralizationFrom("ValueType".ToSchemaId(SchemaOrigin.melverel)))
                        {
                            // A ValueType source may type a ValueProperty or a
                            // ConstraintParameter, or be dropped onto a Block.
                            if (data1.SchemaId.IsGeneralizationFrom("ValueProperty".ToSchemaId(SchemaOrigin.melverel)) ||
                                data1.SchemaId.IsGeneralizationFrom("ConstraintParameter".ToSchemaId(SchemaOrigin.melverel)) ||
                                data1.SchemaId.IsGeneralizationFrom("Block".ToSchemaId(SchemaOrigin.melverel)))
                            {
                                return true;
                            }
                        }
                        else if (sourceData.SchemaId.IsGeneralizationFrom("Signal".ToSchemaId(SchemaOrigin.melverel)))
                        {
                            // Some of these checks pass true as a second argument to
                            // IsGeneralizationFrom and others do not. That means the same schema
                            // name can be matched under different rules, so keep the flag when
                            // editing the list.
                            if (data1.SchemaId.IsGeneralizationFrom("Message".ToSchemaId(SchemaOrigin.melverel)) ||
                                 data1.SchemaId.IsGeneralizationFrom("Transition".ToSchemaId(SchemaOrigin.melverel)) ||
                                 data1.SchemaId.IsGeneralizationFrom("Button".ToSchemaId(SchemaOrigin.melverel)) ||
                                  data1.SchemaId.IsGeneralizationFrom("Block".ToSchemaId(SchemaOrigin.melverel), true) ||
                                 data1.SchemaId.IsGeneralizationFrom("InterfaceBlock".ToSchemaId(SchemaOrigin.melverel)) ||
                                 data1.SchemaId.IsGeneralizationFrom("Class".ToSchemaId(SchemaOrigin.melverel), true) ||
                                   data1.SchemaId.IsGeneralizationFrom("SendSignalAction".ToSchemaId(SchemaOrigin.melverel)) ||
                                 data1.SchemaId.IsGeneralizationFrom("AcceptEventAction".ToSchemaId(SchemaOrigin.melverel)) ||
                                 data1.SchemaId.IsGeneralizationFrom("Pin".ToSchemaId(SchemaOrigin.melverel)) ||
                                data1.SchemaId.IsGeneralizationFrom("ObjectFlow".ToSchemaId(SchemaOrigin.melverel)))
                            {
                                return true;
                            }

                            // Association and Connector targets also accept a Signal, but only
                            // this pair marks the drop as CreateOnLine. The first list is tested
                            // first, so adding either schema to it would drop that marking.
                            if (data1.SchemaId.IsGeneralizationFrom("Association".ToSchemaId(SchemaOrigin.melverel)) ||
                                       data1.SchemaId.IsGeneralizationFrom("Connector".ToSchemaId(SchemaOrigin.melverel)))
                            {
                                this.dragOperate = DragOperate.CreateOnLine;
                                return true;
                            }
                        }
                        else if (sourceData.SchemaId.IsGeneralizationFrom("Behavior".ToSchemaId(SchemaOrigin.melverel)) ||
                                      sourceData.SchemaId.IsGeneralizationFrom("Operation".ToSchemaId(SchemaOrigin.melverel)))
                        {
                            // The Transition case applies only when the source is an Operation. A
                            // Behavior source is refused on a Transition unless the target also
                            // matches one of the other three schemas.
                            if (data1.SchemaId.IsGeneralizationFrom("Button".ToSchemaId(SchemaOrigin.melverel)) ||
                                                     data1.SchemaId.IsGeneralizationFrom("State".ToSchemaId(SchemaOrigin.melverel)) ||
                                                      data1.SchemaId.IsGeneralizationFrom("CallBehaviorAction".ToSchemaId(SchemaOrigin.melverel)) ||
                                                      (sourceData.SchemaId.IsGeneralizationFrom("Operation".ToSchemaId(SchemaOrigin.melverel)) &&
                                                      data1.SchemaId.IsGeneralizationFrom("Transition".ToSchemaId(SchemaOrigin.melverel))))
                            {
                                return true;
                            }

                            if (data1.SchemaId.IsGeneralizationFrom("ActivityPartition".ToSchemaId(SchemaOrigin.melverel)))
                            {
                                this.dragOperate = DragOperate.DiaplayElement;
                                return true;
                            }
                        }
                        else if (sourceData.SchemaId.IsGeneralizationFrom("Stereotype".ToSchemaId(SchemaOrigin.melverel)))
                        {
                            // A Stereotype is accepted only if the current work lists it among the
                            // stereotypes applicable to the target's schema and it is not already
                            // applied to the target. Dropping the same stereotype a second time is
                            // therefore refused.
                            if (SingleApp.Instance().CurrentWork.TryGetApplicableStereotypesBy(data1.SchemaId, out var stereotypes)
                                && stereotypes.Exists(o => o.Id == sourceData.Id) && !SingleApp.Instance().CurrentWork.
                                IsApplyStereotypes(data1, sourceData.Id))
                            {
                                return true;

                            }
                        }
                        else if (sourceData.SchemaId.IsGeneralizationFrom("Classifier".ToSchemaId(SchemaOrigin.melverel)))
                        {
                            // The target groups in the Classifier branch are tested in order, and
                            // the first group that matches decides the result. A target that
                            // matches no later condition in its group falls through to the final
                            // false rather than trying the next group.
                            if (data1.SchemaId.IsGeneralizationFrom("Association".ToSchemaId(SchemaOrigin.melverel)) ||
                                data1.SchemaId.IsGeneralizationFrom("Connector".ToSchemaId(SchemaOrigin.melverel)))
                            {
                                this.dragOperate = DragOperate.CreateOnLine;
                                return true;
                            }
                            else if (data1.SchemaId.IsGeneralizationFrom("Frame".ToSchemaId(SchemaOrigin.melverel)) ||
                                                 data1.SchemaId.IsGeneralizationFrom("Panel".ToSchemaId(SchemaOrigin.melverel)) ||
                                                 data1.SchemaId.IsGeneralizationFrom("GroupBox".ToSchemaId(SchemaOrigin.melverel)) ||
                                                  data1.SchemaId.IsGeneralizationFrom("UI".ToSchemaId(SchemaOrigin.melverel)) ||
                                                   data1.SchemaId.IsGeneralizationFrom("ActiveImage".ToSchemaId(SchemaOrigin.melverel)) ||
                                                    data1.SchemaId.IsGeneralizationFrom("SimulationConfig".ToSchemaId(SchemaOrigin.melverel)))
                            {
                                return true;
                            }
                            else if (data1.SchemaId.IsGeneralizationFrom("ActivityPartition".ToSchemaId(SchemaOrigin.melverel)) ||
                                                  data1.SchemaId.IsGeneralizationFrom("Pin".ToSchemaId(SchemaOrigin.melverel)) ||
                                                   data1.SchemaId.IsGeneralizationFrom("ObjectFlow".ToSchemaId(SchemaOrigin.melverel)) ||
                                                    data1.SchemaId.IsGeneralizationFrom("Port".ToSchemaId(SchemaOrigin.melverel)))
                            {
                                return true;
                            }
                            else if (data1.SchemaId.IsGeneralizationFrom("ParticipantProperty".ToSchemaId(SchemaOrigin.melverel))
                                                 || data1.SchemaId.IsGeneralizationFrom("ClassifierBehaviorProperty".ToSchemaId(SchemaOrigin.melverel))
                                                  || data1.SchemaId.IsGeneralizationFrom("BoundReference".ToSchemaId(SchemaOrigin.melverel)))
                            {
                                if (sourceData.SchemaId.IsGeneralizationFrom("Class".ToSchemaId(SchemaOrigin.melverel)))
                                {
                                    return true;
                                }
                            }
                            else if (data1.SchemaId.IsGeneralizationFrom("PartProperty".ToSchemaId(SchemaOrigin.melverel)) ||
                                   data1.SchemaId.IsGeneralizationFrom("ReferenceProperty".ToSchemaId(SchemaOrigin.melverel)) ||
                                  data1.SchemaId.IsGeneralizationFrom("FlowProperty".ToSchemaId(SchemaOrigin.melverel)) ||
                                  data1.SchemaId.IsGeneralizationFrom("ParticipantProperty".ToSchemaId(SchemaOrigin.melverel)) ||
                                   data1.SchemaId.IsGeneralizationFrom("ClassifierBehaviorProperty".ToSchemaId(SchemaOrigin.melverel)) ||
                                    data1.SchemaId.IsGeneralizationFrom("BoundReference".ToSchemaId(SchemaOrigin.melverel)) ||
                                     data1.SchemaId.IsGeneralizationFrom("ConstraintProperty".ToSchemaId(SchemaOrigin.melverel)))
                            {
                                if (sourceData.SchemaId.IsGeneralizationFrom("Block".ToSchemaId(SchemaOrigin.melverel)))
                                {
                                    return true;
                                }
                            }
                            else if (data1.SchemaId.IsGeneralizationFrom("Block".ToSchemaId(SchemaOrigin.melverel), true) ||
                               data1.SchemaId.IsGeneralizationFrom("ConstraintBlock".ToSchemaId(SchemaOrigin.melverel), true))
                            {
                                if (sourceData.SchemaId.IsGeneralizationFrom("Block".ToSchemaId(SchemaOrigin.melverel), true) ||
                                    sourceData.SchemaId.IsGeneralizationFrom("ConstraintBlock".ToSchemaId(SchemaOrigin.melverel), true))
                                {
                                    return true;
                                }
                            }
                            else if (data1.SchemaId.IsGeneralizationFrom("InterfaceBlock".ToSchemaId(SchemaOrigin.melverel), true))
                            {
                                if (sourceData.SchemaId.IsGeneralizationFrom("InterfaceBlock".ToSchemaId(SchemaOrigin.melverel), true))
                                {
                                    return true;
                                }
                            }
                        }
                        else if (sourceData.SchemaId.IsGeneralizationFrom("Operation".ToSchemaId(SchemaOrigin.melverel)))
                        {
                            if (data1.SchemaId.IsGeneralizationFrom("Transition".ToSchemaId(SchemaOrigin.melverel)))
                            {
                                return true;
                            }
                        }
                        else if (sourceData.SchemaId.IsGeneralizationFrom("Property".ToSchemaId(SchemaOrigin.melverel)))
                        {
                            // A Property source can be bound to display and input widgets: text
                            // fields, labels, progress bars, sliders, containers and charts.
                            if (data1.SchemaId.IsGeneralizationFrom("Text".ToSchemaId(SchemaOrigin.melverel)) ||
                                  data1.SchemaId.IsGeneralizationFrom("TextArea".ToSchemaId(SchemaOrigin.melverel)) ||
                                   data1.SchemaId.IsGeneralizationFrom("Label".ToSchemaId(SchemaOrigin.melverel)) ||
                                    data1.SchemaId.IsGeneralizationFrom("ProgressBar".ToSchemaId(SchemaOrigin.melverel)) ||
                                     data1.SchemaId.IsGeneralizationFrom("Slider".ToSchemaId(SchemaOrigin.melverel)) ||
                                    data1.SchemaId.IsGeneralizationFrom("Panel".ToSchemaId(SchemaOrigin.melverel)) ||
                                    data1.SchemaId.IsGeneralizationFrom("GroupBox".ToSchemaId(SchemaOrigin.melverel)) ||
                                      data1.SchemaId.IsGeneralizationFrom("TimeSeriesChart".ToSchemaId(SchemaOrigin.melverel)) ||
                                      data1.SchemaId.IsGeneralizationFrom("Histogram".ToSchemaId(SchemaOrigin.melverel)))
                            {
                                return true;
                            }

                        }
                        else if (sourceData.SchemaId.IsGeneralizationFrom("EnumerationLiteral".ToSchemaId(SchemaOrigin.melverel)))
                        {
                            // EnumerationLiteral sources are limited to radio buttons, active
                            // images and containers.
                            if (data1.SchemaId.IsGeneralizationFrom("RadioButton".ToSchemaId(SchemaOrigin.melverel)) ||
                                   data1.SchemaId.IsGeneralizationFrom("ActiveImage".ToSchemaId(SchemaOrigin.melverel)) ||
                                   data1.SchemaId.IsGeneralizationFrom("GroupBox".ToSchemaId(SchemaOrigin.melverel)) ||
                                   data1.SchemaId.IsGeneralizationFrom("Panel".ToSchemaId(SchemaOrigin.melverel)))
                            {
                                return true;
                            }
                        }
                        else if (sourceData.SchemaId.IsGeneralizationFrom("State".ToSchemaId(SchemaOrigin.melverel)))
                        {
                            // A State source can only be shown through an ActiveImage.
                            if (data1.SchemaId.IsGeneralizationFrom("ActiveImage".ToSchemaId(SchemaOrigin.melverel)))
                            {
                                return true;
                            }
                        }
                        // Any resolved source and target pair that no rule above accepts is
                        // refused here.
                        return false;
                    }
                }
                else
                {
                    // With no usable source id or no target data item, only an element whose
                    // TypeID equals "10628" can accept the drop, and only when the source resolves
                    // to a Diagram.
                    if (arg1.TypeID == "10628" && SingleApp.Instance().CurrentWork.TryGetDataItem(sourceDataId, out var diagramData))
                    {
                        if (diagramData.SchemaId.IsGeneralizationFrom("Diagram".ToSchemaId(SchemaOrigin.melverel)))
                        {
                            return true;
                        }
                    }
                }
                // Every other directory-tree drop onto an element is refused.
                return false;
            }
            // Drops onto an element by drag kinds other than the directory tree and the model
            // library skip the schema rules entirely. They are accepted as a display operation
            // once their effect checks have passed.
            this.dragOperate = DragOperate.DiaplayElement;
            return true;
        }
        #endregion
    }
}
