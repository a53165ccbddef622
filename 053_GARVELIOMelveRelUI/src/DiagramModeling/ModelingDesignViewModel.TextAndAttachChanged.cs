/*
 * Handles two canvas events of a diagram editor: text edited on an element, and a shape being
 * attached to or detached from a container element. Canvas_TextChanged writes the new text into
 * the model item behind the element. It picks the target property from the item's schema
 * generalization, then refreshes the product tree node or the property panel.
 * Canvas_AttachIDChanged moves the shape's item to a new owner in CurrentWork: the container's
 * item, the current mapset owner, or an owner computed on detach. It then updates the tree
 * location. Both methods share CurrentWork, CurrentCanvas, CurrentMapsetModel and the tree service
 * proxy singleton.
 */
using TextType = MelveRel.DiagramMap.Core.Common.TextMetaType;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.Modelib.Common;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Security.Cryptography;
using System.Collections.Concurrent;
using System.Reactive.Subjects;
using Avalonia.Layout;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.ShortcutService;
using GARVELIO.MelveRel.ORM;
using DataProperty = MelveRel.AppFrame.Interface.DataProperty;
using Diagram = MelveRel.DiagramMap.Core.Views.Diagram;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
    {
        /// <summary>
        /// Writes an element's edited text back into the model. For elements bound to a data item,
        /// an if/else chain on schema decides the property, and the first matching base wins. For
        /// example, an item generalizing from both Comment and ElementGroup reaches the criterion
        /// write, because the ElementGroup test is nested inside Comment. Unbound text elements are
        /// handled in the outer else branch.
        /// </summary>
        private void Canvas_TextChanged(IElement obj)
        {
            // While isCreating is set, text changes are ignored, so text assigned during element
            // creation is not written back as a user edit.
            if (isCreating)
            {
                return;
            }
            if (obj.TryGetDataItem(out var item))
            {
                // Comment is tested first, so a Comment-derived item never reaches any later
                // branch, whatever other bases it has.
                if (item.SchemaId.IsGeneralizationFrom("Comment".ToSchemaId()))
                {
                    if (item.SchemaId.IsGeneralizationFrom("ElementGroup".ToSchemaId()))
                    {
                        // ElementGroup-derived comments keep their text in criterion and get no
                        // tree refresh; every other comment stores it in body and has its tree
                        // name refreshed.
                        SetPropertyCommand(item, "criterion", obj.Text);
                    }
                    else
                    {
                        SetPropertyCommand(item, "body", obj.Text);
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new[] { item });
                    }
                }
                else if (item.SchemaId.IsGeneralizationFrom("StateInvariant".ToSchemaId()))
                {
                    // StateInvariant, Constraint and InteractionOperand items go through
                    // TrySetValue instead of SetPropertyCommand, and none of these three branches
                    // touches the product tree.
                    TrySetValue(item, "invariant", obj.Text);
                }
                else if (item.SchemaId.IsGeneralizationFrom("Constraint".ToSchemaId()) && !item.SchemaId.IsGeneralizationFrom("LegendItem".ToSchemaId()))
                {
                    // LegendItem is excluded so that a legend item which also generalizes from
                    // Constraint falls through to the LegendItem branch below and has its Value
                    // set instead.
                    TrySetValue(item, "specification", obj.Text);
                }
                else if (item.SchemaId.IsGeneralizationFrom("InteractionOperand".ToSchemaId()))
                {
                    TrySetValue(item, "guard", obj.Text);
                }
                else if (item.SchemaId.IsGeneralizationFrom("Component".ToSchemaId()))
                {
                    SetPropertyCommand(item,"title",obj.Text);
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new[] { item });
                }
                else if (item.SchemaId.IsGeneralizationFrom("Inactive".ToSchemaId()))
                {
                    SetPropertyCommand(item,"text",obj.Text);
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new[] { item });
                }
                else if(item.SchemaId.IsGeneralizationFrom("CallBehaviorAction".ToSchemaId()))
                {
                    // Comparing against the displayed caption makes an unchanged text a no-op; a
                    // changed text passes through SpecialNamingProcess before it is stored in
                    // Value and the tree node is updated.
                    if (item.GetCaptionOfMapElement() != obj.Text)
                    {
                        item.Value = SpecialNamingProcess(item,obj.Text);
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(item);
                    }
                }
                else if (item.SchemaId.IsGeneralizationFrom("LegendItem".ToSchemaId()))
                {
                    // Value is compared directly with the text, so retyping the same text does not
                    // trigger a tree update.
                    if (item.Value != obj.Text)
                    {
                        item.Value = obj.Text;
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(item);
                    }
                }
            }
            else
            {
                // Elements without a data item are handled only when they are text metas; any
                // other element is ignored.
                if (obj is ITextMeta metaText)
                {
                    if (metaText.TextType == TextType.Label)
                    {
                        // The label's Name must parse as GUIDs, and only the first one is used to
                        // find the data item whose specification receives the text.
                        if (metaText.Name.IsGuids(out var guids) &&
                            CurrentWork.TryGetDataItem(guids[0], out var dataItem))
                        {
                            // Trim strips braces only at the ends, so "{x > 0}" is stored as "x >
                            // 0" while inner braces are kept.
                            CommonMethodClass.TrySetValueSpecificationValue(dataItem, "specification", obj.Text.Trim('{', '}'),
                                out var outData);
                            // The tree node is modified only when the text element is also a
                            // shape; otherwise only the value specification changes.
                            if (obj is IShape )
                            {
                                ProductTreeServiceProxyer.Instance().ModifyTreeNode(outData);
                            }
                        }
                    }
                    else if (metaText.TextType == TextType.Constraint && metaText.AttachElem.TryGetDataItem(out var element)&& metaText.AttachElem.TryGetElementItem(out var ele) && element.SchemaId.IsGeneralizationFrom("OpaqueAction".ToSchemaId()))
                    {
                        // The action's body text is its Constraint text (012 OpaqueAction.CreateTextElement).
                        // In the name-display mode the attached text is the action's name. In any
                        // other mode, including when the mark is missing, it is written into the
                        // body property.
                        if (ele.Mark.TryGetValue("NameDisplayMode", out var value) && value == "显示名称")
                        {
                            element.Value = metaText.Text;
                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(element);
                        }
                        else
                        {
                            // In the body path the text is stored as a data property, and the
                            // property panel row for body is refreshed so an open panel shows it;
                            // the product tree is not touched here.
                            element.TrySetDataPropertyValue("body", metaText.Text);
                            element.TryGetDataProperty("body",out var dataProperty);
                            GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(dataProperty.SchemaId,element);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// A non-empty NewAttachId means the shape was dropped into a container; an empty one means
        /// it left the container identified by oldAttachaId. In both cases the container's item is
        /// found as the source of a relation that targets the attach id.
        /// </summary>
        private void Canvas_AttachIDChanged(IShape arg1, string oldAttachaId, string NewAttachId)
        {
            // On a canvas whose permission type is Commandable, attach changes never alter
            // ownership.
            if (CurrentCanvas.PermissionType == PermissionType.Commandable)
            {
                return;
            }
            if (arg1.TryGetDataItem(out  var attachedItem))
            {
                // If the shape's item has a tree node whose state is not Default, ownership
                // handling is skipped entirely.
                if (ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(attachedItem.Id) != DataItemState.Default)
                {
                    return;
                }
            }
            if (!string.IsNullOrEmpty(NewAttachId))
            {
                // Only the first relation targeting the attach id is used; its SourceId gives
                // dataItem (the container's item), while di is the item of the moved shape.
                if (CurrentWork.TryGetDataRelationByTarget(NewAttachId, out var data) &&
                    arg1.TryGetDataItem(out var di) && CurrentWork.TryGetDataItem(data[0].SourceId, out var dataItem))
                {
                    if (dataItem.SchemaId.IsGeneralizationFrom("ActivityPartition".ToSchemaId()) ||
                        dataItem.SchemaId.IsGeneralizationFrom("InterruptibleActivityRegion".ToSchemaId()))
                    {
                        // Items in partitions and interruptible regions are owned by the mapset
                        // owner rather than the container, and are re-owned only when they are not
                        // already.
                        if (di.OwnerId != CurrentMapsetModel.OwnerId)
                        {
                            CurrentWork.SetDataItemOwnership(di.Id,CurrentMapsetModel.OwnerId);
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(new[] { di });
                        }
                        return;
                    }
                    else if (dataItem.SchemaId.IsGeneralizationFrom("Property".ToSchemaId()))
                    {
                        // dragResult stays true unless the property's type resolves to a Class. In
                        // that case di is moved under that class, and the part move below is
                        // skipped.
                        var dragResult = true;
                        if (dataItem.TryGetDataPropertyValue("type", out var valueType) && CurrentWork.TryGetDataItem(valueType, out var tdataItem) && tdataItem.SchemaId.IsGeneralizationFrom("Class".ToSchemaId()))
                        {
                            CurrentWork.SetDataItemOwnership(di.Id,tdataItem.Id);
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(new[] { di });
                            dragResult = false;
                        }
                        // The part move applies to any item dropped on a PartProperty. For
                        // ReferenceProperty, ConstraintProperty and objectiveFunction targets, it
                        // applies only when di has the same kind. The branch returns in every
                        // case.
                        if (dataItem.SchemaId.IsGeneralizationFrom("PartProperty".ToSchemaId())
                            || (dataItem.SchemaId.IsGeneralizationFrom("ReferenceProperty".ToSchemaId()) && di.SchemaId.IsGeneralizationFrom("ReferenceProperty".ToSchemaId()))
                            || (dataItem.SchemaId.IsGeneralizationFrom("ConstraintProperty".ToSchemaId()) && di.SchemaId.IsGeneralizationFrom("ConstraintProperty".ToSchemaId()))
                            ||(dataItem.SchemaId.IsGeneralizationFrom("objectiveFunction".ToSchemaId()) && di.SchemaId.IsGeneralizationFrom("objectiveFunction".ToSchemaId()))
                            )
                        {
                            if (dragResult)
                            {
                                MovePartToPartChangeData(di,dataItem);
                            }
                        }
                        return;
                    }
                    else if (dataItem.SchemaId.IsGeneralizationFrom("Node".ToSchemaId()))
                    {
                        // Only Artifacts and Interfaces dropped on a Node are re-owned, to the
                        // mapset owner; other items on a Node fall out of the chain with no
                        // ownership change.
                        if (di.SchemaId.IsGeneralizationFrom("Artifact".ToSchemaId()) ||
                            di.SchemaId.IsGeneralizationFrom("Interface".ToSchemaId()))
                        {
                            if (di.OwnerId == CurrentMapsetModel.OwnerId)
                            {
                                return;
                            }
                            CurrentWork.SetDataItemOwnership(di.Id,CurrentMapsetModel.OwnerId);
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(new[] { di });
                            return;
                        }
                    }
                    else if (di.SchemaId.IsGeneralizationFrom("UseCase".ToSchemaId()))
                    {
                        // A UseCase dropped on a Class links the two both ways; a UseCase on
                        // anything else changes nothing.
                        if (dataItem.SchemaId.IsGeneralizationFrom("Class".ToSchemaId()))
                        {
                            (arg1 as BaseMetaClass)?.SetAllowDagOutFromStruct(true);
                            // The use case's subject property is set to the class id, and that
                            // property row is refreshed.
                            if (CurrentWork.TryGetDataProperty(di, "subject", out var valueProperty))
                            {
                                di.TrySetDataPropertyValueBy(valueProperty.SchemaId,dataItem.Id);
                    
                                GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(valueProperty.SchemaId,null);
                            }
                            var subject = di.Id;
                            if (dataItem.TryGetDataProperty("useCase", out var usecaseDataProperty))
                            {
                                // useCase is a semicolon-separated id list; TrimEnd avoids a
                                // doubled separator, so "a;b;" plus id c becomes "a;b;c". Without
                                // the property the list starts as just the use case id.
                                subject = usecaseDataProperty.Value.TrimEnd(';') + ";" + di.Id;
                            }

                            dataItem.TrySetDataPropertyValue("useCase", subject);
                            // After linking, the use case is re-owned to the mapset owner unless
                            // it already has that owner.
                            if (di.OwnerId == CurrentMapsetModel.OwnerId)
                            {
                                return;
                            }

                            CurrentWork.SetDataItemOwnership(di.Id,CurrentMapsetModel.OwnerId);
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(new[] { di });
                            return;
                        }
                    }
                    else
                    {
                        // A State dropped on another item is placed in a Region. When the
                        // container element exists and its TypeID is neither "2400" nor "2500", a
                        // new Region is created under the container's item and the shape is
                        // reattached to the region's first element.
                        if (di.SchemaId.IsGeneralizationFrom("State".ToSchemaId()))
                        {
                            var element =  CurrentCanvas.GetElement(NewAttachId);
                            if (element != null)
                            {
                                if (element.TypeID is not ("2400")and not ("2500"))
                                {
                                    if (DataCreationService
                                            .GetService<INonRelationalDataCreation>("Region".ToSchemaId())
                                            .CreateNew(dataItem.Id).TryGetAllElementItems(out var child))
                                    {
                                        arg1.SetAttachID(child[0].Id, arg1.GetScenePos(), true);
                                        // The container is marked composite (isSimple false,
                                        // isComposite true) and its tree image refreshed; this
                                        // path returns before any ownership change.
                                        dataItem.TrySetDataPropertyValue("isSimple", false.ToString());
                                        dataItem.TrySetDataPropertyValue("isComposite", true.ToString());
                                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeImage(dataItem);
                            
                                        return;
                                    }
                                }
                                
                            }
                            // The fallback also runs when the element is missing, the TypeID
                            // matches, or region creation yields no elements. Related relations
                            // are moved first, then the item becomes owned by the container's
                            // item.
                            MoveRelatedRelationLocation(di,dataItem.Id);
                            CurrentWork.SetDataItemOwnership(di.Id, dataItem.Id);
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(new[] { di });
                            return;
                        }else if (di.SchemaId.IsGeneralizationFrom("Pseudostate".ToSchemaId()))
                        {
                            var pseudostateType = di.GetPseudostateType();
                            // Entry and exit points skip region creation and are always owned
                            // directly by the container's item.
                            if (pseudostateType != "EntryPoint" && pseudostateType != "ExitPoint")
                            {
                                var element =  CurrentCanvas.GetElement(NewAttachId);
                                if (element != null)
                                {
                                    if (element.TypeID is not ("2400") and not ("2500"))
                                    {
                                        if (DataCreationService
                                            .GetService<INonRelationalDataCreation>("Region".ToSchemaId())
                                            .CreateNew(dataItem.Id).TryGetAllElementItems(out var child))
                                        {
                                            arg1.SetAttachID(child[0].Id, arg1.GetScenePos(), true);
                                            dataItem.TrySetDataPropertyValue("isSimple", false.ToString());
                                            dataItem.TrySetDataPropertyValue("isComposite", true.ToString());
                                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeImage(dataItem);
                            
                                            return;
                                        }
                                    }
                                   
                                }
                            }
                            MoveRelatedRelationLocation(di,dataItem.Id);
                            CurrentWork.SetDataItemOwnership(di.Id, dataItem.Id);
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(new[] { di });
                            return;
                        }else if (di.SchemaId.IsGeneralizationFrom("Diagram".ToSchemaId()))
                        {
                            // Diagrams are never re-owned by attaching them to a container.
                            return;
                        }
                        // Any other item on any other container becomes owned by the container's
                        // item, with its related relations moved first.
                        MoveRelatedRelationLocation(di,dataItem.Id);
                        CurrentWork.SetDataItemOwnership(di.Id, dataItem.Id);
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(new[] { di });
                    }
                }
            }
            else
            {
               // On detach, the former container's item is looked up the same way through
               // oldAttachaId. TryChangeOwnerByAttach decides the new owner, and when it returns
               // false nothing changes.
               if (CurrentWork.TryGetDataRelationByTarget(oldAttachaId, out var data) && arg1.TryGetDataItem(out var di) && CurrentWork.TryGetDataItem(data[0].SourceId, out var dataItem))
               {
                   if (di.SchemaId.IsGeneralizationFrom("Diagram".ToSchemaId()))
                   {
                       return;
                   }

                   if (TryChangeOwnerByAttach(di,dataItem,out var newOwnerId))
                   {
                       // Relations are moved before ownership is set, in the same order as the
                       // attach paths, then the tree location is refreshed.
                       MoveRelatedRelationLocation(di,newOwnerId);
                       CurrentWork.SetDataItemOwnership(di.Id, newOwnerId);
                       ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(new[] { di });
                   }
               }
            }
        }
    }
}
