/*
 * Creates Event items under an owner found by walking up the owner chain, and links each new event
 * to a Trigger. If the given owner is not a Trigger, its first Trigger child is reused or a new
 * one is created, and that trigger's event property gets the new event. If the owner is a Trigger,
 * the event id goes into the trigger property of the Transition or AcceptEventAction above it, but
 * only when that trigger is the first Trigger child there.
 */
using GARVELIO.MelveRel.Interface.DataCreation;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using MelveRel.DiagramMap.Core.Interface;
using System.Linq;

namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
    public class EventCreation : NonRelationalDataCreation
    {

        public override DataItem CreateNew(string ownerId, string name="", LogicalMark logicType = LogicalMark.None)
        {
            // The event goes under the resolved owner, which may differ from ownerId, while the
            // trigger logic below still works on ownerId itself.
            string realOwnerId = GetOwnerId(ownerId);
            bool isTransition = false;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(ownerId,out DataItem dataItem) && dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Trigger")))
            {
                isTransition = true;
            }
            DataItem data = SingleApp.Instance().CurrentWork.CreateInstance(SchemaId, realOwnerId);
            data.Value = string.IsNullOrEmpty(name) ? GetIncrementName(data) : name;
            AddNewData(data, realOwnerId);
            ProductTreeServiceProxyer.Instance().AddTreeNode(data, TreeOperate.None);
            if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TimeEvent")))
            {
                var timeExpression = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("TimeExpression")).CreateNew(data.Id);
                // Because of timeExpression?.Id, a failed TimeExpression creation writes null to
                // when instead of throwing.
                ExtendMethodService.TrySetDataPropertyValue(data, "when", timeExpression?.Id);
            }

            if (!isTransition)
            {
                DataItem trigger = null;
                if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(ownerId, out var childData))
                {
                    // Only the first matching child is used, so an owner with several triggers
                    // links just that one. An existing event on it is overwritten.
                    trigger = childData.FirstOrDefault(o => o.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Trigger")));

                }
                if (trigger == null)
                {
                    trigger = SingleApp.Instance().CurrentWork.CreateInstance(CustomizationExtend.ToSchemaId("Trigger"), ownerId);
                    trigger.Value = GetIncrementName(trigger);
                    AddNewData(trigger, ownerId);
                    ProductTreeServiceProxyer.Instance().AddTreeNode(trigger, TreeOperate.None);
                }
                ExtendMethodService.TrySetDataPropertyValue(trigger, "event", data.Id);
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(trigger);
            }
            else
            {
                // isTransition implies dataItem was found, so its OwnerId is usable. If that owner
                // is neither a Transition nor an AcceptEventAction, nothing is linked.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.OwnerId,out var transition))
                {
                    if (transition.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Transition"))||transition.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("AcceptEventAction")))
                    {
                        DataItem trigger = null;
                        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(transition.Id, out var childData))
                        {
                            trigger = childData.FirstOrDefault(o => o.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Trigger")));

                        }
                        // For example, if a transition has trigger children T1 then T2, an event
                        // created under T2 is not linked to the transition.
                        if (trigger != null&& dataItem.Id==trigger.Id)
                        {
                            ExtendMethodService.TrySetDataPropertyValue(transition, "trigger", data.Id);
                        }
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Activity, StateMachine and Interaction ancestors are tried in that order, so an Activity
        /// anywhere above wins over a nearer StateMachine. The package owner comes next, and
        /// ownerId is returned unchanged when it cannot be resolved or none of these is found.
        /// </summary>
        public string GetOwnerId(string ownerId)
        {
            string retoowner = ownerId;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(ownerId,out DataItem dataItem))
            {
                if (trygetOwnerId(dataItem,CustomizationExtend.ToSchemaId("Activity"),out var activityId))
                {
                    return activityId;
                }
                if (trygetOwnerId(dataItem, CustomizationExtend.ToSchemaId("StateMachine"), out var stateId))
                {
                    return stateId;
                }
                if (trygetOwnerId(dataItem, CustomizationExtend.ToSchemaId("Interaction"), out var interactiveId))
                {
                    return interactiveId;
                }
                if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(ownerId,out BusinessModel packagModel))
                {
                    return packagModel.Id;
                }

            }
            return retoowner;
        }

        /// <summary>
        /// Walks up through OwnerId links, starting with data itself, until a schema equal to or
        /// specializing schemaId is reached. Returns false, with id left as data.Id, when an owner
        /// lookup fails first.
        /// </summary>
        private bool trygetOwnerId(DataItem data, string schemaId,out string id)
        {
            id = data.Id;
            bool b = false;
            bool errorLoop = false;
            var itemData = data;
            while (false==itemData.SchemaId.IsGeneralizationFrom(schemaId))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(itemData.OwnerId, out var parentData))
                {
                    itemData = parentData;
                }
                else
                {
                    errorLoop = true;
                    break;
                }
            }

            if (false==errorLoop&&itemData.SchemaId.IsGeneralizationFrom(schemaId))
            {
                b = true;
                id = itemData.Id;
            }
            return b;

        }
    }
}
