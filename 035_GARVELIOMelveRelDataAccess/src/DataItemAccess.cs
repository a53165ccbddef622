/*
 * Answers model queries against SingleApp.Instance().CurrentWork: children of an owner filtered by
 * schema or stereotype, items linked through data relations, constraints, inherited members,
 * diagrams and the owner an element is mounted under. The class holds no fields and reads
 * CurrentWork again on every call, so each result reflects the model at the moment of the call.
 * List-returning methods start from an empty list and return it unchanged when the first lookup
 * fails, so they never return null; single-item methods return null instead.
 * GetInternalTransitionsBy builds on GetChildDataBySchemaId, and GetMountedOwnerId resolves
 * IDataItemAccess through DataAccessService to reuse GetAssociatedDataItemByTarget.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.DataAccess;

/// <summary>
/// Every member is implemented explicitly, so these methods can only be reached through an
/// IDataItemAccess reference, which is why GetInternalTransitionsBy casts this before calling a
/// sibling.
/// </summary>
public class DataItemAccess : IDataItemAccess
{
    /// <summary>
    /// Collects the direct children of the owner that are tagged values, either element-typed or
    /// string-typed, keeping child order.
    /// </summary>
    List<DataItem> IDataItemAccess.GetHyperlinks(string dataItemId)
    {
        var lst = new List<DataItem>();
        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItemId, out var relitems))
        {
            foreach (var item in relitems)
            {
                // Uses generalization rather than equality, so schemas specialised from either
                // tagged-value schema also count.
                if (item.SchemaId.IsGeneralizationFrom("ElementTaggedValue".ToSchemaId()) || item.SchemaId.IsGeneralizationFrom("StringTaggedValue".ToSchemaId()))
                {
                    // Keeps only the first item with a given Id, so an item listed twice by the
                    // owner lookup appears once in the result.
                    if (!lst.Exists((o) => o.Id == item.Id))
                    {
                        lst.Add(item);
                    }
                }
            }
        }

        return lst;
    }

    /// <summary>
    /// Matches the schema id by exact string equality, so specialised schemas are not returned;
    /// GetChildDataItemsByGeneralSchemaId is the generalization-aware variant.
    /// </summary>
    List<DataItem> IDataItemAccess.GetChildDataBySchemaId(string dataItemId, string schemaId)
    {
        var ls = new List<DataItem>();
        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItemId, out var relitems))
        {
            // Replaces the empty list with a new filtered list; when nothing matches, that list is
            // empty rather than null.
            ls = relitems.Where((o) => o.SchemaId == schemaId).ToList();
        }

        return ls;
    }

    /// <summary>
    /// Same as GetChildDataBySchemaId but accepts any child whose schema generalizes from schemaId;
    /// isSpecific and isFirstMetaClass are passed unchanged to IsGeneralizationFrom.
    /// </summary>
    List<DataItem> IDataItemAccess.GetChildDataItemsByGeneralSchemaId(string dataItemId, string schemaId, bool isSpecific, bool isFirstMetaClass)
    {
        var ls = new List<DataItem>();
        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItemId, out var relitems))
        {
            ls = relitems.Where((o) => o.SchemaId.IsGeneralizationFrom(schemaId, isSpecific, isFirstMetaClass)).ToList();
        }

        return ls;
    }

    /// <summary>
    /// Differs from GetChildDataItemsByGeneralSchemaId only in its source list, which comes from
    /// TryGetAllDataItemsByOwner instead of the direct-child lookup.
    /// </summary>
    List<DataItem> IDataItemAccess.GetAllDataItemsByGeneralSchemaId(string dataItemId, string schemaId, bool isSpecific, bool isFirstMetaClass)
    {
        var ls = new List<DataItem>();
        if (SingleApp.Instance().CurrentWork.TryGetAllDataItemsByOwner(dataItemId, out var relitems))
        {
            ls = relitems.Where((o) =>
            o.SchemaId.IsGeneralizationFrom(schemaId, isSpecific, isFirstMetaClass)).ToList();
        }

        return ls;
    }

    /// <summary>
    /// Returns the owner's items whose "Applied Stereotype" property contains any of the given
    /// strings; with no strings passed, Any is false and the result is empty.
    /// </summary>
    List<DataItem> IDataItemAccess.GetAllDataItemByAppliedStereotype(string dataItemId, params string[] stereotype)
    {
        var ls = new List<DataItem>();
        if (SingleApp.Instance().CurrentWork.TryGetAllDataItemsByOwner(dataItemId, out var relitems))
        {
            foreach (var item in relitems)
            {
                // Items without the property, or with an empty value, are skipped before the
                // substring test, so prop.Value is never null inside the lambda.
                if (SingleApp.Instance().CurrentWork.TryGetDataProperty(item, "Applied Stereotype", out var prop, false) && !string.IsNullOrEmpty(prop.Value))
                {
                    // Matching is by substring, so a stereotype of "Block" also matches a stored
                    // value such as "FlowBlock".
                    if (stereotype.Any((o) => prop.Value.Contains(o)))
                    {
                        ls.Add(item);
                    }
                }
            }
        }

        return ls;
    }

    /// <summary>
    /// Follows relations leaving dataItemId and returns their target items; relations whose target
    /// cannot be resolved are dropped.
    /// </summary>
    List<DataItem> IDataItemAccess.GetAssociatedDataItemBySource(string dataItemId, string dataRelationType, string refMark)
    {
        var ls = new List<DataItem>();
        if (SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(dataItemId, out var rels))
        {
            foreach (var relation in rels)
            {
                if (string.IsNullOrEmpty(dataRelationType) || relation.RelationType == dataRelationType)
                {
                    // The combined test means: with no relation type, every relation passes and
                    // refMark is ignored; with a type, the relation must match it and, if refMark
                    // is set, relation.Value must equal refMark. Example: type "a", refMark ""
                    // keeps every "a" relation; type "a", refMark "x" keeps only "a" relations
                    // whose Value is "x".
                    if (string.IsNullOrEmpty(dataRelationType) || (relation.RelationType == dataRelationType && string.IsNullOrEmpty(refMark)) || (relation.RelationType == dataRelationType && relation.Value == refMark))
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(relation.TargetId, out var data))
                        {
                            ls.Add(data);
                        }
                    }
                }
            }
        }

        return ls;
    }

    /// <summary>
    /// Mirror of GetAssociatedDataItemBySource for incoming relations: returns the source items of
    /// relations targeting dataItemId, with an empty type meaning any type; there is no refMark
    /// filter here.
    /// </summary>
    List<DataItem> IDataItemAccess.GetAssociatedDataItemByTarget(string dataItemId, string dataRelationType)
    {
        var ls = new List<DataItem>();
        if (SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(dataItemId, out var rels))
        {
            foreach (var relation in rels)
            {
                if (string.IsNullOrEmpty(dataRelationType) || relation.RelationType == dataRelationType)
                {
                    // Resolves the relation's SourceId, the item on the far side of the incoming
                    // relation.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(relation.SourceId, out var data))
                    {
                        ls.Add(data);
                    }
                }
            }
        }

        return ls;
    }

    /// <summary>
    /// Scans all constraint items in the work, not only those near the item, and returns the ones
    /// whose constrainedElement property names dataItemId.
    /// </summary>
    List<DataItem> IDataItemAccess.GetContraintsBy(string dataItemId)
    {
        var ls = new List<DataItem>();
        // The trailing true is passed through to TryGetDataItemsBySchemas unchanged.
        if (SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(new string[] { "Constraint".ToSchemaId() }, out var constraints, true))
        {
            foreach (var dataItem in constraints)
            {
                // The match is a substring test on the stored property value, so the id can sit
                // anywhere inside a value that lists several elements.
                if (SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, "constrainedElement", out var ConstrainedElement, false)
                    && !string.IsNullOrEmpty(ConstrainedElement.Value)
                    && ConstrainedElement.Value.Contains(dataItemId))
                {
                    ls.Add(dataItem);
                }
            }
        }

        return ls;
    }

    /// <summary>
    /// Only for items whose schema generalizes from Property; returns the source of the first
    /// createRef or equalRef relation targeting it whose source resolves, otherwise null.
    /// </summary>
    DataItem IDataItemAccess.GetRealDeletedDataItemBy(DataItem target)
    {
        DataItem srcdata = null;
        if (target.SchemaId.IsGeneralizationFrom("Property".ToSchemaId()) &&
            SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(target.Id, out var rels))
        {
            foreach (var rel in rels)
            {
                // Relations of other types are ignored, and the loop stops at the first resolvable
                // source, so relation order decides which item wins.
                if (rel.RelationType == "createRef" || rel.RelationType == "equalRef")
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(rel.SourceId, out var item))
                    {
                        srcdata = item;
                        break;
                    }
                }
            }
        }

        return srcdata;
    }

    /// <summary>
    /// Finds the createRef relation that targets the slot and carries a non-empty Value, reports
    /// that Value as classifier, and returns the sibling items under the slot's owner whose own
    /// createRef relation carries the same Value. If no such relation exists, classifier stays
    /// empty and the list is empty.
    /// </summary>
    List<DataItem> IDataItemAccess.GetSlotsInSameClassiferBySlot(DataItem slot, out string classifier)
    {
        var lst = new List<DataItem>();
        classifier = string.Empty;
        // 获取角色的instance属性.
        if (SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(slot.Id, out var rels))
        {
            // Value holds the id of the instance the slot was created from; an empty Value is not
            // treated as a reference.
            var instance = rels.ToList().Find((o) => o.TargetId == slot.Id && o.RelationType == "createRef" && !string.IsNullOrEmpty(o.Value));
            if (instance != null)
            {
                classifier = instance.Value;

                // 获取协作下所有的角色.
                if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(slot.OwnerId, out var childItems))
                {
                    foreach (var item in childItems)
                    {
                        // 判断不是自己本身.
                        if (item.Id == slot.Id)
                        {
                            continue;
                        }

                        // 是否有引用相同的instance.
                        if (SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(item.Id, out var prtRels))
                        {
                            // Siblings are compared by the same createRef Value; a sibling with no
                            // incoming relations is skipped.
                            var prtInst = prtRels.ToList().Find((o) => o.TargetId == item.Id && o.RelationType == "createRef" && o.Value == instance.Value);
                            if (prtInst != null)
                            {
                                lst.Add(item);
                            }
                        }
                    }
                }
            }
        }

        return lst;
    }

    /// <summary>
    /// Returns the internal transitions of a state: transitions in any of the state's regions that
    /// start and end at the state and whose "kind" property is "internal". Items that are not
    /// states give an empty list.
    /// </summary>
    List<DataItem> IDataItemAccess.GetInternalTransitionsBy(DataItem state)
    {
        var lst = new List<DataItem>();

        if (state.SchemaId.IsGeneralizationFrom("State".ToSchemaId()))
        {
            // Regions and transitions are found by exact schema id, so specialised region or
            // transition schemas are not searched.
            var lsts = ((IDataItemAccess)this).GetChildDataBySchemaId(state.Id, "Region".ToSchemaId());
            if (lsts != null && lsts.Count > 0)
            {
                foreach (var rgn in lsts)
                {
                    var tmp = ((IDataItemAccess)this).GetChildDataBySchemaId(rgn.Id, "Transition".ToSchemaId());
                    if (tmp != null && tmp.Count > 0)
                    {
                        foreach (var data in tmp)
                        {
                            // The checks short-circuit: the service lookup and the "kind" read run
                            // only for self-loops on this state, and the kind test is skipped if
                            // IDataPropertyAccess cannot be obtained.
                            if (data.SourceId == data.TargetId
                                && data.SourceId == state.Id
                                && DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess)
                                && dataPropertyAccess.GetDataPropertyBy(data, "kind").Value == "internal")
                            {
                                lst.Add(data);
                            }
                        }
                    }
                }
            }
        }

        return lst;
    }

    List<DataItem> IDataItemAccess.GetSlotsByInstanceSpe(DataItem dataItem)
    {
        return new List<DataItem>();
    }

    /// <summary>
    /// Scans the owner's direct children for literal specifications and keeps overwriting the
    /// result, so the last match in child order is returned, or null when there is none.
    /// </summary>
    DataItem IDataItemAccess.GetValueSpecificationBy(string dataItemId)
    {
        DataItem lst = null;

        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItemId, out var data))
        {
            foreach (var item in data)
            {
                if (item.SchemaId.IsGeneralizationFrom("LiteralSpecification".ToSchemaId()))
                {
                    lst = item;
                }
            }
        }

        return lst;
    }

    /// <summary>
    /// Returns the first child diagram whose base type is use case, sequence, state or activity, in
    /// the owner's child order (an interaction's behaviour diagram is its sequence diagram).
    /// </summary>
    DataItem IDataItemAccess.GetFirstBehaviorDiagram(string dataItemId)
    {
        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItemId, out var lst))
        {
            foreach (var item in lst)
            {
                // A child qualifies only when its category is Diagram and a custom diagram
                // definition exists for its schema, since BaseType is read from that definition.
                if (SingleApp.Instance().CurrentWork.GetDataItemCategory(item.SchemaId) == DataCategory.Diagram && SingleApp.Instance().CurrentWork.TryGetCustomDiagram(item.SchemaId, out var diagram))
                {
                    if (diagram.BaseType == UMLDiagramType.UseCaseDiagram || diagram.BaseType == UMLDiagramType.SequenceDiagram
                    || diagram.BaseType == UMLDiagramType.StateMachineDiagram || diagram.BaseType == UMLDiagramType.StateMachine
                    || diagram.BaseType == UMLDiagramType.ActivityDiagram || diagram.BaseType == UMLDiagramType.Activity)
                    {
                        return item;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Walks Generalization items outward from dataItemId, collecting the children of every general
    /// it reaches, then drops those whose ids appear in any redefinedProperty value found along the
    /// way or on the item's own children. Example: A specialises B and B specialises C, so children
    /// of B and C are returned, minus any that A, B or C redefine.
    /// </summary>
    List<DataItem> IDataItemAccess.GetInheritedDataItemsByGeneralization(string dataItemId)
    {
        var lst = new List<DataItem>();
        var existIds = new List<string>();
        var redefinitions = new List<string>();
        // The delegate is declared as null first so the lambda can call itself recursively.
        Action<string> findItems = null;
        findItems = (dataId) =>
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(dataId, out var retdatas))
            {
                foreach (var item in retdatas)
                {
                    // existIds records every general already visited, so a general reached twice
                    // is expanded once and cyclic generalizations terminate.
                    if (!existIds.Exists((o) => o == item.TargetId)
                        && item.SchemaId.IsGeneralizationFrom("Generalization".ToSchemaId()))
                    {
                        existIds.Add(item.TargetId);
                        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(item.TargetId, out var ogls))
                        {
                            lst.AddRange(ogls);

                            foreach (var data in ogls)
                            {
                                if (SingleApp.Instance().CurrentWork.TryGetDataProperty(data, "redefinedProperty", out var prop, false) && prop.Value != null)
                                {
                                    var datas = prop.Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                    if (datas.Length > 0)
                                    {
                                        redefinitions.AddRange(datas);
                                    }
                                }
                            }
                        }

                        // Recursion continues from the general, so the walk goes depth first up
                        // each inheritance chain.
                        findItems(item.TargetId);
                    }
                }
            }
        };

        findItems(dataItemId);

        // The item's own children can also redefine inherited members, so their redefinedProperty
        // values are gathered too.
        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItemId, out var items))
        {
            foreach (var item in items)
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataProperty(item, "redefinedProperty", out var prop, false) && prop.Value != null)
                {
                    var datas = prop.Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if (datas.Length > 0)
                    {
                        redefinitions.AddRange(datas);
                    }
                }
            }
        }

        // 去掉需要被重写的属性.
        lst.RemoveAll((o) => redefinitions.Contains(o.Id));
        return lst;
    }

    /// <summary>
    /// Picks the connector end whose "role" property equals the connector's SourceId, or its
    /// TargetId when isSource is false; returns null if the connector is missing or no end matches.
    /// </summary>
    DataItem IDataItemAccess.GetConnectorEnd(string dataItemId, bool isSource = true)
    {
        if (!SingleApp.Instance().CurrentWork.TryGetDataItem(dataItemId, out var conn))
        {
            return null;
        }

        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItemId, out var ends))
        {
            foreach (var end in ends)
            {
                // An end without a "role" property ends the search with null at once, even if a
                // later end would have matched.
                if (!SingleApp.Instance().CurrentWork.TryGetDataProperty(end, "role", out var prop, false))
                {
                    return null;
                }

                if (isSource && prop.Value == conn.SourceId)
                {
                    return end;
                }
                else if (!isSource && prop.Value == conn.TargetId)
                {
                    return end;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Gathers diagrams under the item: direct children with a custom diagram definition, diagrams
    /// directly under any child behaviour, and diagrams under the item referenced by the "behavior"
    /// property. Results are appended without an id check.
    /// </summary>
    List<DataItem> IDataItemAccess.TryGetOwnedDiagrams(DataItem dataItem)
    {
        var lst = new List<DataItem>();
        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var children))
        {
            foreach (var item in children)
            {
                // Only the existence of a custom diagram definition is tested; the definition
                // itself is discarded.
                if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(item.SchemaId, out _))
                {
                    lst.Add(item);
                }
                else if (item.SchemaId.IsGeneralizationFrom("Behavior".ToSchemaId()) && SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(item.Id, out var bhvs))
                {
                    foreach (var bhv in bhvs)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(bhv.SchemaId, out _))
                        {
                            lst.Add(bhv);
                        }
                    }
                }
            }
        }

        // The property value is used as an owner id for the child lookup, so it must hold the
        // referenced behaviour's id.
        if (SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, "behavior", out var behaviorRef, false))
        {
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(behaviorRef.Value, out var lst2))
            {
                foreach (var item in lst2)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(item.SchemaId, out _))
                    {
                        lst.Add(item);
                    }
                }
            }
        }

        return lst;
    }

    /// <summary>
    /// Returns the id of the element this relationship-like item should be shown under, chosen by
    /// its schema; the first matching branch wins, so the order of tests matters for schemas that
    /// generalize from several of these. Anything unmatched falls back to SourceId.
    /// </summary>
    string IDataItemAccess.GetMountedOwnerId(DataItem data)
    {
        // Component realizations hang under their target, while the three kinds below hang under
        // their source.
        if (data.SchemaId.IsGeneralizationFrom("ComponentRealization".ToSchemaId()))
        {
            return data.TargetId;
        }

        if (data.SchemaId.IsGeneralizationFrom("InterfaceRealization".ToSchemaId())
                || data.SchemaId.IsGeneralizationFrom("Deployment".ToSchemaId())
                || data.SchemaId.IsGeneralizationFrom("Substitution".ToSchemaId()))
        {
            return data.SourceId;
        }

        // For information flows, prefers the package of the first item that has an internalRef
        // relation to the flow, then the package of the flow's source; if neither yields a
        // package, control falls through to the final SourceId return.
        if (data.SchemaId.IsGeneralizationFrom("InformationFlow".ToSchemaId()))
        {
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
            {
                // Goes through the service proxy rather than this instance, so whatever
                // implementation the proxy supplies answers this lookup.
                var legSpe = dataItemAccess.GetAssociatedDataItemByTarget(data.Id, "internalRef");
                if (legSpe.Count > 0 && SingleApp.Instance().CurrentWork.TryGetPackageOwner(legSpe[0].SourceId, out var ownerBm))
                {
                    return ownerBm.Id;
                }
            }

            if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(data.SourceId, out var ownerBm2))
            {
                return ownerBm2.Id;
            }
        }
        else if (data.SchemaId.IsGeneralizationFrom("Dependency".ToSchemaId()) || data.SchemaId.IsGeneralizationFrom("InstanceSpecification".ToSchemaId()))
        {
            if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(data.SourceId, out var ownerPkg))
            {
                return ownerPkg.Id;
            }

            return data.OwnerId;
        }
        else if (data.SchemaId.IsGeneralizationFrom("AssociationClass".ToSchemaId()) || data.SchemaId.IsGeneralizationFrom("Association".ToSchemaId()))
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.SourceId, out var ownerCls))
            {
                return ownerCls.OwnerId;
            }

            return data.OwnerId;
        }
        else if (data.SchemaId.IsGeneralizationFrom("Connector".ToSchemaId()))
        {
            return data.OwnerId;
        }
        else if (data.SchemaId.IsGeneralizationFrom("ControlFlow".ToSchemaId())
            || data.SchemaId.IsGeneralizationFrom("ObjectFlow".ToSchemaId()))
        {
            // Starts at the flow's source, or at the flow itself if the source cannot be resolved,
            // and climbs owners until an Activity or ActivityGroup is reached.
            var source = data;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.SourceId, out var source2))
            {
                source = source2;
            }

            // If an owner lookup fails first, the loop stops and the id of the last item reached
            // is returned, even though it is not an activity.
            while (!source.SchemaId.IsGeneralizationFrom("Activity".ToSchemaId())
                && !source.SchemaId.IsGeneralizationFrom("ActivityGroup".ToSchemaId()))
            {
                if (!SingleApp.Instance().CurrentWork.TryGetDataItem(source.OwnerId, out var source3))
                {
                    break;
                }

                source = source3;
            }

            return source.Id;
        }
        else if (data.SchemaId.IsGeneralizationFrom("ExceptionHandler".ToSchemaId()))
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.SourceId, out var source) && source.SchemaId.IsGeneralizationFrom("Pin".ToSchemaId()))
            {
                return source.OwnerId;
            }
            else
            {
                return data.SourceId;
            }
        }
        else if (data.SchemaId.IsGeneralizationFrom("Transition".ToSchemaId()))
        {
            // A transition belongs to the region owning its source; if that owner is not a region,
            // the region owning its target is tried, and otherwise the source id is returned.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.SourceId, out var source))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(source.OwnerId, out var owner)
                    && owner.SchemaId.IsGeneralizationFrom("Region".ToSchemaId()))
                {
                    return owner.Id;
                }
            }

            if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.TargetId, out var target))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(target.OwnerId, out var owner)
                    && owner.SchemaId.IsGeneralizationFrom("Region".ToSchemaId()))
                {
                    return owner.Id;
                }
            }

            return data.SourceId;
        }

        // Reached by any schema not handled above and by information flows whose package lookups
        // failed.
        return data.SourceId;
    }

    /// <summary>
    /// Returns the sources of relations that target dataId, keeping those that have the named
    /// property, whose property SchemaId equals the relation's Value, and whose schema passes
    /// IsGeneralizationFroms against filterSchema.
    /// </summary>
    List<DataItem> IDataItemAccess.TryGetDatasReferencedByProperty(string propertyName, string dataId, params string[] filterSchema)
    {
        List<DataItem> lst = new List<DataItem>();
        if (SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(dataId, out var relations))
        {
            foreach (var relation in relations)
            {
                // Comparing prop.SchemaId with relation.Value ties the relation to that particular
                // property, so a source linked to dataId through another property is not returned.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(relation.SourceId, out var source)
                    && SingleApp.Instance().CurrentWork.TryGetDataProperty(source, propertyName, out var prop, false)
                    && prop.SchemaId == relation.Value
                    && source.SchemaId.IsGeneralizationFroms(filterSchema.ToList()))
                {
                    lst.Add(source);
                }
            }
        }

        return lst;
    }
}
