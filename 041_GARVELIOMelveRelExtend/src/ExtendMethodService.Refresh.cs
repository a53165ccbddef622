using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using GARVELIO.MelveRel.Language;

namespace GARVELIO.MelveRel.Extend
{
    public static partial class ExtendMethodService
    {
        #region 图元刷新

        /// <summary>
        /// The owner whose shape lists the item in one of its compartments (a property of a class,
        /// a literal of an enumeration, ...): the item's kind has a compartment and the owner's
        /// kind shows that compartment.
        /// </summary>
        public static bool TryGetAttachMapDataByUML(this DataItem dataItem, out DataItem mapData)
        {
            mapData = null;
            var secondType = dataItem.SchemaId.ToMapRefreshSecondType();
            if (secondType != MapRefreshSecondType.None
                && DataExtends.TryGetDataItem(currentService, dataItem.OwnerId, out DataItem owner)
                && CompartmentTypeDefinition.Instance().GetIteratorBy(owner.SchemaId).Exists(o => o.Type == (int)secondType))
            {
                mapData = owner;
            }
            return mapData != null;
        }

        /// <summary>
        /// The owner whose shape shows the item as a text of its own: an extension point in its
        /// use case, a deferred trigger in its state.
        /// </summary>
        private static bool TryGetAttachMapDataByBusinessRelation(DataItem dataItem, out DataItem sourceData)
        {
            sourceData = null;
            if (DataExtends.TryGetDataItem(currentService, dataItem.OwnerId, out DataItem owner))
            {
                if ((dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ExtensionPoint"), false, false)
                        && owner.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("UseCase"), false, false))
                    || (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Trigger"), false, false)
                        && owner.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("State"), false, false)))
                {
                    sourceData = owner;
                }
            }
            return sourceData != null;
        }

        /// <summary>
        /// The refresh type of the text that shows the item in its owner's shape (see
        /// TryGetAttachMapDataByBusinessRelation).
        /// </summary>
        private static bool TryGetMapRefreshFirstType(DataItem dataItem, out MapRefreshFirstType type)
        {
            type = MapRefreshFirstType.None;
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ExtensionPoint"), false, false))
            {
                type = MapRefreshFirstType.Uc_ExtendPoint;
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Trigger"), false, false))
            {
                type = MapRefreshFirstType.ST_DelayTrigger;
            }
            return type != MapRefreshFirstType.None;
        }

        /// <summary>
        /// Shows the behavior that the state's entry, exit or do-activity property refers to in
        /// the state's shape, as "prefix/name" (function and opaque behaviors show their body);
        /// an empty or unresolved reference removes that text.
        /// </summary>
        private static void ChangeBehaviorData(DataItem dataItem, string dataId, MapRefreshFirstType behavior, string prefix)
        {
            if (DataExtends.TryGetDataItem(currentService, dataId, out DataItem data))
            {
                string strValue = data.Value;
                if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("FunctionBehavior"), false, false)
                    || data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueBehavior"), false, false))
                {
                    strValue = TryGetDataProperty(data, "body", out DataProperty body) ? body.Value : string.Empty;
                }
                RefreshMapElement(dataItem, behavior, MapRefreshSecondType.None,
                    new PropertyItem(data.Id, strValue, $"{prefix.ToLanguageString()}/{strValue}"));
                return;
            }
            RefreshMapElement(dataItem, behavior, MapRefreshSecondType.None,
                new PropertyItem(string.Empty, string.Empty, string.Empty, OperType.Remove));
        }

        /// <summary>
        /// Refreshes the text of a transition: an internal transition is a line of its state's
        /// shape, any other one the label of its own line.
        /// </summary>
        public static void ModifyTransition(this DataItem transition)
        {
            if (TryGetDataProperty(transition, "kind", out DataProperty kind) && kind.Value == "internal"
                && DataExtends.TryGetDataItem(currentService, transition.SourceId, out DataItem state))
            {
                RefreshMapElement(state, MapRefreshFirstType.ST_InnerConvert, MapRefreshSecondType.None,
                    new PropertyItem(transition.Id, transition.Value, GetCaptionOfAttachText(transition)));
            }
            else
            {
                RefreshCaptionOfMapElement(transition);
            }
        }

        /// <summary>
        /// Whether a shape of the item shows another caption than the one the item gives now.
        /// </summary>
        private static bool IsNeedRefreshCaption(DataItem dataItem)
        {
            return TryGetMainElementItems(dataItem, out ElementItem[] elements)
                && elements.Any(o => o.Caption != GetCaptionOfMapElement(dataItem, o));
        }

        /// <summary>
        /// Takes an item that is about to be deleted out of the shapes that show it as a part of
        /// another item: its compartment entry, its text in the owner's shape (extension point,
        /// deferred trigger) or, for a constraint, its text at the constrained element.
        /// </summary>
        public static void DeleteElementItem(this DataItem dataItem)
        {
            if (TryGetAttachMapDataByUML(dataItem, out DataItem mapData))
            {
                RefreshCompartmentElement(mapData, dataItem.SchemaId.ToMapRefreshSecondType(), OperType.Delete, dataItem);
            }
            else if (TryGetAttachMapDataByBusinessRelation(dataItem, out DataItem sourceData) && TryGetMapRefreshFirstType(dataItem, out var type))
            {
                RefreshMapElement(sourceData, type, MapRefreshSecondType.None,
                    new PropertyItem(dataItem.Id, dataItem.Value, string.Empty, OperType.Delete));
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Constraint"), false, false)
                && TryGetDataProperty(dataItem, "constrainedElement", out DataProperty constrained))
            {
                // The constrained elements show their remaining constraints without this one.
                foreach (var id in constrained.Value.ToListBySplit(';'))
                {
                    if (DataExtends.TryGetDataItem(currentService, id, out DataItem constrainedItem))
                    {
                        RefreshConstraint(constrainedItem, OperType.Update, dataItem.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the active hyperlink of an item whose linked item is deleted: its "Active
        /// Hyperlink" property, the target of its HyperlinkRef relation and the link mark on its
        /// shapes.
        /// </summary>
        public static void ResetHyperlink(this DataItem dataItem)
        {
            TrySetDataPropertyValue(dataItem, "Active Hyperlink", string.Empty);
            if (DataExtends.TryGetDataRelationBySource(currentService, dataItem.Id, out List<DataRelation> relations))
            {
                foreach (var relation in relations.Where(o => o.RelationType == "HyperlinkRef"))
                {
                    relation.TargetId = string.Empty;
                }
            }
            RefreshMapElement(dataItem, MapRefreshFirstType.HyperlinkImage, MapRefreshSecondType.None, new PropertyItem("", "", ""));
        }

        #endregion
    }
}
