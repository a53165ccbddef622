/*
 * Builds captions for triggers and transitions. A trigger owned by a State, in rich-text mode,
 * shows its event name, a slash and a localized label. As a node, a trigger shows its
 * customization caption and event name. In every other case the item is captioned by
 * GetCaptionOfTransition. That method lists the events and source ports of the child Trigger
 * items, then the guard in brackets and the effect after a slash. Referenced items are looked up
 * through currentService.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Media;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache.ExpressionParser;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Language;

namespace GARVELIO.MelveRel.Extend;

public static partial class ExtendMethodService
{
    /// <summary>
    /// 获取触发器的标题
    /// </summary>
    private static string GetCaptionOfTrigger(this DataItem dataItem, bool isNode = false, bool isAttachText = false, bool isMapCaption = false)
    {
        string triggerCaptionText = string.Empty;// 触发器标题
        // The owner must resolve and have a schema derived from State; otherwise rich-text
        // requests fall through to the node or transition form.
        if (isAttachText && DataExtends.TryGetDataItem(currentService, dataItem.OwnerId, out var transitionDataItem) && transitionDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("State", SchemaOrigin.Rose)))
        {
            triggerCaptionText = "/" + LanguageDic.ToLanguageString("延迟");
            if (DataAccessService.GetProxy().GetService(out IDataPropertyAccess dataPropertyAccess)
                    && dataPropertyAccess.GetDataPropertyBy(dataItem, "event") is DataProperty propertyOfevent
                    && DataExtends.TryGetDataItem(currentService, propertyOfevent.Value, out var eventDataItem))
            {
                // With a resolved event E the result is E/<label>; without one it is only
                // /<label>.
                triggerCaptionText = eventDataItem.GetEventDisplayName() + triggerCaptionText;
            }
            return triggerCaptionText;
        }
        if (isNode)
        {
            // Without a customization the prefix is empty, so only the event name is returned, or
            // an empty string if the event does not resolve.
            if (CustomizationExtend.TryGetCustomizationItem(currentService, dataItem.SchemaId, out var triggerCustomization))
                triggerCaptionText = LanguageDic.ToLanguageString(triggerCustomization.Caption) + ":";
            if (DataAccessService.GetProxy().GetService(out IDataPropertyAccess dataPropertyAccess)
                && dataPropertyAccess.GetDataPropertyBy(dataItem, "event") is DataProperty propertyOfevent
                && DataExtends.TryGetDataItem(currentService, propertyOfevent.Value, out var eventDataItem))
            {
                triggerCaptionText += eventDataItem.GetEventDisplayName();
            }
            return triggerCaptionText;
        }
        // The same item is passed on, so its own child Trigger items and its guard and effect
        // properties make up the caption.
        return dataItem.GetCaptionOfTransition(isNode, isAttachText, isMapCaption);
    }
    /// <summary>
    /// 获取转换的标题
    /// </summary>
    private static string GetCaptionOfTransition(this DataItem dataItem, bool isNode = false, bool isAttachText = false, bool isMapCaption = false)
    {
        string mainText = string.Empty; string triggersText = string.Empty;
        string ownerTextOfEffect = string.Empty; string ownerTextOfGuard = string.Empty; string triggerCaptionText = string.Empty;
        List<string> triggerCaption = new List<string>();
        if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
        {
            var triggers = dataItemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, CustomizationExtend.ToSchemaId("Trigger", SchemaOrigin.Rose), false, false);
            if (triggers != null && triggers.Count > 0)
            {
                foreach (var trigger in triggers)
                {
                    // Reset for each trigger so that a trigger with no event does not reuse the
                    // previous trigger's name.
                    triggerCaptionText = string.Empty;
                    if (DataAccessService.GetProxy().GetService(out IDataPropertyAccess dataPropertyAccess))
                    {
                        if (dataPropertyAccess.GetDataPropertyBy(trigger, "event") is DataProperty propertyOfevent
                                && DataExtends.TryGetDataItem(currentService, propertyOfevent.Value, out var eventDataItem))
                        {
                            triggerCaptionText = eventDataItem.GetEventDisplayName();
                        }
                        if (dataPropertyAccess.GetDataPropertyBy(trigger, "port") is DataProperty propertyOfPort)
                        {
                            List<string> ports = new List<string>();
                            // Port ids are separated by semicolons; ids that do not resolve are
                            // skipped.
                            var portIds = propertyOfPort.Value?.ToListBySplit(";");
                            if (portIds != null)
                            {
                                foreach (string portId in portIds)
                                {
                                    if (DataExtends.TryGetDataItem(currentService, portId, out var portOfTriggerDataItem))
                                    {
                                        ports.Add(portOfTriggerDataItem.Value);
                                    }
                                }
                            }
                            if (ports.Count > 0)
                            {
                                // A trigger with event ev and ports p1 and p2 gives "ev «from»
                                // p1,p2"; with ports but no event, the text starts with a space.
                                triggerCaptionText += " «from» " + string.Join(",", ports);
                            }
                        }
                    }
                    // Triggers that yield no text are left out of the comma-joined list.
                    if (!string.IsNullOrEmpty(triggerCaptionText))
                    {
                        triggerCaption.Add(triggerCaptionText);
                    }
                }
            }
        }
        if (TryGetDataProperty(dataItem, "effect", out var property) && DataExtends.TryGetDataItem(currentService, property.Value, out var effectDataItem))
        {
            // Node captions use the effect's name. Otherwise opaque and function behaviours show
            // their body property, or nothing if it is missing, and other behaviours show their
            // name.
            if (isNode)
            {
                ownerTextOfEffect = effectDataItem.Value;
            }
            else if (effectDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueBehavior", SchemaOrigin.Rose)) || effectDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("FunctionBehavior", SchemaOrigin.Rose)))
            {
                if (TryGetDataProperty(effectDataItem, "body", out var propertyOfOpaqueBehavior))
                {
                    ownerTextOfEffect = propertyOfOpaqueBehavior.Value;
                }
            }
            else
            {
                ownerTextOfEffect = effectDataItem.Value;
            }
        }
        // The guard must resolve and its specification must yield a display value; only the first
        // out value is used.
        if (TryGetDataProperty(dataItem, "guard", out property) && DataExtends.TryGetDataItem(currentService, property.Value, out var preconditionDataItem) && TryGetDisplayValueOfValueSpecification(preconditionDataItem, "specification", out var ownerTextOfPrecondition, out var ownerTextOfPreconditionCateGory))
        {
            ownerTextOfGuard = ownerTextOfPrecondition;
        }
        if (triggerCaption.Count > 0)
        {
            triggersText = string.Join(",", triggerCaption);
        }
        if (!string.IsNullOrEmpty(triggersText))
        {
            mainText = triggersText;
        }
        if (!string.IsNullOrEmpty(ownerTextOfGuard))
        {
            // Parts join as triggers[guard]/effect, and each part is omitted when empty. Triggers
            // e1 and e2, guard g and effect act give "e1,e2[g]/act", with g passed through
            // ExpressToBody first.
            mainText = mainText + "[" + ExpressToBody(ownerTextOfGuard) + "]";
        }
        if (!string.IsNullOrEmpty(ownerTextOfEffect))
        {
            mainText = mainText + "/" + ownerTextOfEffect;
        }
        return mainText;
    }
}
