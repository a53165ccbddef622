/*
 * Reacts to an edit of one property on a model element by running the side effects that keep
 * diagram shapes, the product tree, the property grid and linked model data in step.
 * RefreshDataByPropertyValueChanged is the only public entry point. It switches on the edited
 * property's name, and inside most cases the element's schema generalization picks which refresh
 * applies. Most cases send a refresh request to the element's shapes through RefreshMapElement and
 * then update its tree node. Other cases copy the value onto linked items, such as generalization
 * and generalization-set back-references, trigger and owner events, and association end labels, or
 * they create relations and child items. The private helpers compare old and new
 * semicolon-separated id lists, and all state is read and written through CurrentWork and
 * singleton services.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Vml.Office;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Property.PropertyValueTrigger;

namespace GARVELIO.MelveRel.Property.PropertyValueTrigger
{
    /// <summary>
    /// The class has no fields. All of its behaviour lies in the override below and the private
    /// helpers it calls, and these work only on the passed element and on shared services.
    /// </summary>
    public class AToGStartPorpertyTrigger : BasePropertyTrigger
    {
        /// <summary>
        /// Fixed identifier that this trigger reports through the overridden Key property.
        /// </summary>
        public override string Key => "aTog";

        /// <summary>
        /// Dispatches on schema.Name, not on the element's type. newValue and oldValue are the raw
        /// property strings, and several cases read them as semicolon-joined id lists. The method
        /// returns true for every listed name, including names whose case does nothing, and false
        /// only through default.
        /// </summary>
        public override bool RefreshDataByPropertyValueChanged(DataItem dataItem, SchemaPropertyItem schema, string newValue, string oldValue)
        {

            bool result;

            // result starts as true, so every case that ends in a normal break reports the name as
            // handled. Only default sets it to false.
            result = true;

            switch (schema.Name)
            {
                case "Applied Stereotype":

                    string[] newValueList;

                    // A null newValue passes a null array to TryApplyNewStereotype rather than an
                    // empty one. Otherwise the ids are split on ';', so "s1;s2" gives two entries.
                    if (newValue != null)
                    {
                        newValueList = GeneralExtensionClass.ToListBySplit(newValue, ';');
                    }
                    else
                    {
                        newValueList = null;
                    }

                    // applyNewStew is kept for the attached-data refresh further down. The tree
                    // image and the property grid are refreshed right after the stereotypes are
                    // applied, so they show the new set.
                    bool applyNewStew = CurrentWork.TryApplyNewStereotype(dataItem, newValueList);
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeImage(dataItem);

                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(dataItem);

                    // metaType starts as an empty string, so the null check further down passes
                    // even when neither lookup finds a map type. The style refresh then runs with
                    // an empty map type.
                    string metaType = string.Empty;

                    // Association-class elements restyle their class shape through RefreshMapStyle
                    // instead of using the schema-based lookup in the else branch.
                    if (CurrentWork.IsGeneralizedFromAssociationClass(dataItem))
                    {
                        RefreshMapStyle(dataItem);

                    }
                    else
                    {
                        // The map-template cache is tried first. The customization item is
                        // consulted only when the cache has no entry for the schema id.
                        if (MapTemplateMappingCacheService.Instance().TryGetMapTypeBySchemaId(dataItem.SchemaId, out var mapType))
                        {
                            metaType = mapType;
                        }
                        else
                        {
                            CustomizationItem custom;

                            // Looks for the symbol style whose Id equals the first customization
                            // target of the schema's customization item. When no style matches,
                            // metaType stays empty.
                            if (CurrentWork.TryGetCustomizationItem(dataItem.SchemaId, out custom))
                            {
                                var stereotype = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(
                                    delegate (SymbolStylesItem o)
                                    {
                                        return o.Id == custom.CustomizationTarget[0];
                                    }
                                    );

                                if (stereotype != null)
                                {
                                    metaType = stereotype.MapTemplate!.MapType!;
                                }
                            }

                        }
                        if (metaType != null)
                        {
                            // Sends the schema id together with the resolved map type, so the
                            // shape's style is chosen for that type.
                            dataItem.RefreshMapElement(MapRefreshFirstType.STYLE, MapRefreshSecondType.NONE, new PropertyItem("", dataItem.SchemaId, metaType));
                        }
                    }

                    // Both branches send the items from TryGetDisplayStereotypes as a DISPLAY
                    // refresh. Only the success branch can add the extra border refresh for
                    // connection point references.
                    if (ExtendMethodService.TryGetDisplayStereotypes(dataItem, out var stereotypePropertyItems))
                    {
                        dataItem.RefreshMapElement(MapRefreshFirstType.DISPLAY, MapRefreshSecondType.NONE, stereotypePropertyItems.ToArray());

                        // A connection point reference also gets a REFRESH_BORDER request that
                        // carries "2" as its value.
                        if (dataItem.GetDataType() == EnumDataType.CONNECTION_POINT_REFERENCE)
                        {
                            dataItem.RefreshMapElement(MapRefreshFirstType.REFRESH_BORDER, MapRefreshSecondType.NONE, new PropertyItem("", "", "2"));
                        }
                    }
                    else
                    {
                        dataItem.RefreshMapElement(MapRefreshFirstType.DISPLAY, MapRefreshSecondType.NONE, stereotypePropertyItems.ToArray());
                    }

                    // Runs only when TryApplyNewStereotype reported success and the element has
                    // attached map data. The attached item then gets a REFRESH_BELONG_PACKAGE
                    // request with this element's id and, as text, the integer of the schema's
                    // mapped second refresh type.
                    if (applyNewStew && dataItem.TryGetAttachMapDataByUML(out var attachDataItem))
                    {
                        attachDataItem.RefreshMapElement(
                            MapRefreshFirstType.REFRESH_BELONG_PACKAGE,
                            MapRefreshSecondType.NONE,
                            new PropertyItem(
                                dataItem.Id,
                                "",
                                ((int)dataItem.SchemaId.ToMapRefreshSecondType()).ToString()));
                    }


                    // For Property subtypes the stereotypes are checked in the order PartProperty,
                    // ReferenceProperty, SharedProperty. The first one applied sets aggregation to
                    // composite, none or shared. When none of them is applied, aggregation keeps
                    // its current value.
                    if (dataItem.SchemaId.IsGeneralizationFrom("Property"))
                    {
                        if (CurrentWork.IsApplyStereotypes(dataItem, new[] {
                            CustomizationExtend.ToStereotypeId("PartProperty", SchemaOrigin.SYSTEM) }))
                        {
                            dataItem.TrySetDataPropertyValue("aggregation", "composite");
                        }
                        else if (CurrentWork.IsApplyStereotypes(dataItem, new[] {
                            CustomizationExtend.ToStereotypeId("ReferenceProperty", SchemaOrigin.SYSTEM) }))
                        {
                            dataItem.TrySetDataPropertyValue("aggregation", "none");
                        }
                        else if (CurrentWork.IsApplyStereotypes(dataItem, new[] {
                                CustomizationExtend.ToStereotypeId("SharedProperty", SchemaOrigin.SYSTEM) }))
                        {
                            dataItem.TrySetDataPropertyValue("aggregation", "shared");
                        }
                    }
                    else if (dataItem.SchemaId.IsGeneralizationFrom("Diagram"))
                    {
                        // Diagram subtypes refresh the canvas caption keyed by this element's id,
                        // not the tree or property data.
                        GlobalInterfaceController.Instance().MainViewOperate.RefreshCanvasCaption(dataItem.Id);
                    }



                    // ModifyElementItem runs before the association scan, and the tagged-value and
                    // tree refreshes come only after that scan.
                    dataItem.ModifyElementItem();
                    // Finds every item that targets this element through a createRef relation. For
                    // each one that is an Association or an association class, the element's
                    // displayed stereotypes are copied onto the matching end label of that line.
                    if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var iDataItemAccess))
                    {
                        var isFromAssociationRels = iDataItemAccess.GetAssociatedDataItemByTarget(dataItem.Id, "createRef");
                        if (isFromAssociationRels != null)
                            foreach (var isFromAssociation in isFromAssociationRels)
                            {
                                if (isFromAssociation.SchemaId.IsGeneralizationFrom("Association")
                                    || CurrentWork.IsGeneralizedFromAssociationClass(isFromAssociation))
                                {
                                    // Only the first lineStart property is compared with this
                                    // element. On a match the start stereotype label is set, or it
                                    // is cleared with an all-empty PropertyItem when no
                                    // stereotypes are displayed.
                                    var startPropertys = iDataItemAccess.GetAssociatedDataItemBySource(isFromAssociation.Id, "createRef", "lineStart");
                                    if (startPropertys != null && startPropertys.Count > 0)
                                        if (startPropertys[0].Id == dataItem.Id)
                                        {
                                            if (ExtendMethodService.TryGetDisplayStereotypes(dataItem, out var startStereotypes))
                                            {
                                                isFromAssociation.RefreshMapElement(MapRefreshFirstType.Property_Start_Stereotype, MapRefreshSecondType.NAVIGABLE_ROLE, startStereotypes.ToArray());
                                            }
                                            else
                                            {
                                                isFromAssociation.RefreshMapElement(MapRefreshFirstType.Property_Start_Stereotype, MapRefreshSecondType.NAVIGABLE_ROLE, new PropertyItem("", "", ""));
                                            }

                                        }
                                    // The lineEnd side follows the same rule. An element that is
                                    // both the first start and the first end of one association
                                    // updates both labels.
                                    var endPropertys = iDataItemAccess.GetAssociatedDataItemBySource(isFromAssociation.Id, "createRef", "lineEnd");
                                    if (endPropertys != null && endPropertys.Count > 0)
                                        if (endPropertys[0].Id == dataItem.Id)
                                        {
                                            if (ExtendMethodService.TryGetDisplayStereotypes(dataItem, out var endStereotypes))
                                            {
                                                isFromAssociation.RefreshMapElement(MapRefreshFirstType.Property_End_Stereotype, MapRefreshSecondType.NAVIGABLE_ROLE, endStereotypes.ToArray());
                                            }
                                            else
                                            {
                                                isFromAssociation.RefreshMapElement(MapRefreshFirstType.Property_End_Stereotype, MapRefreshSecondType.NAVIGABLE_ROLE, new PropertyItem("", "", ""));
                                            }
                                        }
                                }

                            }
                    }

                    // Header tagged values and the tree name are refreshed last, after all the
                    // stereotype-dependent data above has been updated.
                    dataItem.RefreshTaggedValueInHeader(null, OperType.Update);
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem);
                    break;

                case "annotatedElement":

                    // Elements not generalized from ElementGroup are ignored, but the case still
                    // reports true.
                    if (!CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("ElementGroup")))
                        break;

                    // The new value is copied into member and then into orderedMember, and each
                    // copy is followed by a row refresh in the property grid. A missing member
                    // property still lets orderedMember be updated, but a missing orderedMember
                    // ends the case.
                    if (SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, "member", out var member))
                    {
                        dataItem.TrySetDataPropertyValueBy(member.SchemaId, newValue);
                        GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(member.SchemaId, dataItem);

                    }

                    if (!SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, "orderedMember", out var orderedMember))
                        break;
                    dataItem.TrySetDataPropertyValueBy(orderedMember.SchemaId, newValue);
                    GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(orderedMember.SchemaId, dataItem);
                    break;

                case "conveyed":
                    // The caption is recomputed from the element rather than taken from newValue,
                    // and it is sent as the third field of the ATTRIBUTE refresh.
                    dataItem.RefreshMapElement(MapRefreshFirstType.ATTRIBUTE, MapRefreshSecondType.NONE, new PropertyItem("", "", ExtendMethodService.GetCaptionOfMapElement(dataItem, null)));

                    break;
                case "alias":
                    // For alias the same recomputed caption fills both the second and the third
                    // field, and the tree name is refreshed afterwards.
                    string aliasCaption = ExtendMethodService.GetCaptionOfMapElement(dataItem, null);
                    dataItem.RefreshMapElement(MapRefreshFirstType.ATTRIBUTE, MapRefreshSecondType.NONE, new PropertyItem("", aliasCaption, aliasCaption));
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem);
                    break;
                case "changeExpression":
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                    break;
                case "classifierBehavior":
                    // Only use cases react to this property. A non-empty value sets the
                    // extension-point flag to "1", and an empty or null value sets it to "0".
                    if (!dataItem.SchemaId.IsGeneralizationFrom("UseCase"))
                        break;
                    if (!string.IsNullOrEmpty(newValue))
                    {
                        dataItem.RefreshMapElement(MapRefreshFirstType.IS_EXTENSION_POINT, MapRefreshSecondType.NONE, new PropertyItem("", "1", "1"));
                    }
                    else
                        dataItem.RefreshMapElement(MapRefreshFirstType.IS_EXTENSION_POINT, MapRefreshSecondType.NONE, new PropertyItem("", "0", "0"));
                    break;
                case "aggregation":
                    // unrequired becomes true only for "composite". The shape gets "0" for
                    // composite and "1" for any other value, null and "shared" included.
                    bool unrequired = false;

                    if (newValue == "composite")
                    {
                        dataItem.RefreshMapElement(MapRefreshFirstType.AGGREGATION_VALUE, MapRefreshSecondType.NONE, new PropertyItem("", "", "0"));
                        unrequired = true;
                    }
                    else
                        dataItem.RefreshMapElement(MapRefreshFirstType.AGGREGATION_VALUE, MapRefreshSecondType.NONE, new PropertyItem("", "", "1"));

                    // isComposite receives bool.ToString, so it is set to "True" or "False". For
                    // example, newValue "none" sets "False" and sends "1" to the shape. Elements
                    // that are not Property subtypes stop after the row refresh, while Property
                    // subtypes get the same AGGREGATION_VALUE sent again.
                    if (CurrentWork.TryGetDataProperty(dataItem, "isComposite", out var compositeProperty))
                    {
                        dataItem.TrySetDataPropertyValueBy(compositeProperty.SchemaId, unrequired.ToString());
                        GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(compositeProperty.SchemaId, dataItem);

                        if (!dataItem.SchemaId.IsGeneralizationFrom("Property", true))
                            break;

                        dataItem.RefreshMapElement(MapRefreshFirstType.AGGREGATION_VALUE, MapRefreshSecondType.NONE, new PropertyItem("", "", unrequired ? "0" : "1"));
                    }

                    break;
                case "effect":
                    // ModifyTransition runs for every effect value. A diagram is created in the
                    // state only when newValue resolves to an existing item.
                    dataItem.ModifyTransition();

                    if (CurrentWork.TryGetDataItem(newValue, out var effect))
                    {
                        CreateDiagramInState(effect, dataItem);
                    }
                    break;
                case "classifier":
                    dataItem.RefreshCaptionOfMapElement();
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem);
                    break;
                case "constrainingClassifier":
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem);
                    dataItem.ModifyElementItem();
                    break;

                case "EventElement":
                    // The property pattern requires schema to be non-null with AdditionalFeature
                    // equal to 1. The schema property named by AdditionalTarget must also resolve,
                    // and then the same value is written to the property of that name.
                    if (schema is { AdditionalFeature: 1 } &&
                        CurrentWork.TryGetSchemaPropertyBy(schema.AdditionalTarget, out SchemaPropertyItem eventSchema))
                    {
                        dataItem.TrySetDataPropertyValue(eventSchema.Name, newValue);

                        // For transitions and accept-event actions, the first child generalized
                        // from Trigger receives the event. If there is no such child and the value
                        // is non-empty, a new Trigger is created under this element and given the
                        // event. An empty value with no trigger creates nothing.
                        if (dataItem.SchemaId.IsGeneralizationFrom("Transition") || dataItem.SchemaId.IsGeneralizationFrom("AcceptEventAction"))
                        {
                            DataItem? diagram = null;
                            if (CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var dataItems))
                            {
                                diagram = dataItems.FirstOrDefault(o => o.SchemaId.IsGeneralizationFrom("Trigger"));
                            }

                            if (diagram != null)
                            {
                                diagram.TrySetDataPropertyValue("event", newValue);
                                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(diagram);
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(newValue))
                                {
                                    DataItem trigger = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("Trigger")).CreateNew(dataItem.Id);
                                    trigger.TrySetDataPropertyValue("event", newValue);
                                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(trigger);

                                }
                            }
                        }

                        // The null-conditional skips the grid refresh when no property operator is
                        // available.
                        GlobalInterfaceController.Instance().PropertyOperate?.ShowProperty(dataItem);
                    }

                    // The tree name refresh and ModifyElementItem run for every EventElement
                    // change, whether or not the schema pattern above matched.
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem);
                    dataItem.ModifyElementItem();
                    break;

                case "element":
                    // Items that are not ElementValue go to BingingSignal, which itself ignores
                    // anything that is not a Button. ElementValue items only refresh their tree
                    // node.
                    if (!dataItem.SchemaId.IsGeneralizationFrom("ElementValue"))
                    {
                        BingingSignal(dataItem, newValue);

                        break;
                    }
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);

                    break;
                case "event":
                    // This is the reverse of the EventElement case. When this item is the first
                    // Trigger child of a transition or accept-event-action owner, the owner's
                    // trigger property takes the new value. Trigger children after the first are
                    // not synced.
                    if (CurrentWork.TryGetDataItem(dataItem.OwnerId, out var eventOwner)
                        && (eventOwner.SchemaId.IsGeneralizationFrom("Transition") || eventOwner.SchemaId.IsGeneralizationFrom("AcceptEventAction")))
                    {
                        DataItem? ownerTrigger = null;
                        if (CurrentWork.TryGetChildDataItemsByOwner(eventOwner.Id, out var ownerChildren))
                        {
                            ownerTrigger = ownerChildren.FirstOrDefault(o => o.SchemaId.IsGeneralizationFrom("Trigger"));
                        }

                        if (ownerTrigger != null && dataItem.Id == ownerTrigger.Id)
                        {
                            eventOwner.TrySetDataPropertyValue("trigger", newValue);
                            GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(dataItem);
                        }
                    }

                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem);
                    dataItem.ModifyElementItem();
                    break;
                case "entry":
                    // For states, entry goes to ChangeBehaviorData with its own refresh type.
                    // Other elements refresh their caption and recompute the connection point
                    // reference line style, which reads only the exit property.
                    if (dataItem.SchemaId.IsGeneralizationFrom("State"))
                    {
                        ChangeBehaviorData(dataItem, newValue, MapRefreshFirstType.STATE_ENTRY, "入口行为");
                        break;
                    }
                    dataItem.RefreshCaptionOfMapElement();
                    ChangeStyleConnectionPointReference(dataItem);
                    break;
                case "doActivity":
                    // doActivity goes to ChangeBehaviorData without any schema check.
                    ChangeBehaviorData(dataItem, newValue, MapRefreshFirstType.STATE_DO_ACTIVITY, "运行行为");
                    break;
                case "exit":
                    if (dataItem.SchemaId.IsGeneralizationFrom("State"))
                    {
                        // Exit mirrors the entry case, differing only in the STATE_EXIT refresh
                        // type and the label text passed for states.
                        ChangeBehaviorData(dataItem, newValue, MapRefreshFirstType.STATE_EXIT, "出口行为");
                        break;
                    }
                    dataItem.RefreshCaptionOfMapElement();
                    ChangeStyleConnectionPointReference(dataItem);
                    break;
                case "guard":
                    string guardCaption;

                    // ProtocolTransition is tested before Transition, so a schema generalized from
                    // both takes this branch. The guard body is read back from the stored guard
                    // property, not from newValue, and is copied into preCondition. The caption
                    // then comes from GetCaptionOfAttachText.
                    if (dataItem.SchemaId.IsGeneralizationFrom("ProtocolTransition"))
                    {
                        string guardBody = string.Empty;
                        if (dataItem.TryGetDataProperty("guard", out var guardDataProperty))
                        {
                            guardBody = guardDataProperty.Value;
                        }

                        dataItem.TryGetDataProperty("preCondition", out var preCondition);

                        if (preCondition != null)
                        {
                            dataItem.TrySetDataPropertyValueBy(preCondition.SchemaId, guardBody);
                            GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(preCondition.SchemaId);
                        }

                        guardCaption = dataItem.GetCaptionOfAttachText();
                        dataItem.RefreshMapElement(MapRefreshFirstType.ATTRIBUTE, MapRefreshSecondType.NONE, new PropertyItem("", guardCaption, guardCaption));

                    }
                    else if (dataItem.SchemaId.IsGeneralizationFrom("Transition"))
                    {
                        // Plain transitions use GetCaptionOfMapElement for both caption fields.
                        guardCaption = dataItem.GetCaptionOfMapElement();

                        dataItem.RefreshMapElement(MapRefreshFirstType.ATTRIBUTE, MapRefreshSecondType.NONE, new PropertyItem("", guardCaption, guardCaption));

                    }
                    else if (
                        dataItem.SchemaId.IsGeneralizationFrom("InteractionOperand")
                        || dataItem.SchemaId.IsGeneralizationFrom("ControlFlow")
                        || dataItem.SchemaId.IsGeneralizationFrom("ObjectFlow")
                        )
                    {
                        // Interaction operands and control or object flows only recompute their
                        // shape caption. Their tree names are not refreshed here.
                        dataItem.RefreshCaptionOfMapElement();
                    }
                    else
                    {
                        // For other elements, a GUID value is shown as the referenced item's Value
                        // in brackets, or as nothing when the id does not resolve. A text
                        // expression is reduced to its body and bracketed, so a body of x > 0
                        // becomes "[x > 0]", and an empty body gives an empty caption.
                        string caption;
                        if (GeneralExtensionClass.IsGuid(newValue))
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(newValue, out var item))
                            {
                                caption = "[" + item.Value + "]";
                            }
                            else
                            {
                                caption = string.Empty;
                            }
                        }
                        else
                        {
                            caption = string.IsNullOrEmpty(ExtendMethodService.ExpressToBody(newValue)) ? string.Empty : "[" + ExtendMethodService.ExpressToBody(newValue) + "]";
                        }

                        dataItem.RefreshMapElement(MapRefreshFirstType.ATTRIBUTE, MapRefreshSecondType.NONE, new PropertyItem("", "", caption));

                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem);
                    }
                    break;
                case "adornment":
                    // The legend service receives both the old and the new adornment value.
                    LegendService.Instance().Adornment(dataItem, newValue, oldValue);
                    break;
                case "activity":
                    ChangeOwner(dataItem, newValue);
                    break;
                case "direction":

                    if (dataItem.SchemaId.IsGeneralizationFrom("Port"))
                    {
                        // Port directions are redrawn from the value, adjusted for conjugation.
                        bool converted;
                        bool isConjugated = false;

                        // Conjugation applies only when isConjugated exists and parses as a bool
                        // that is true. In that case "in" and "out" swap and any other value
                        // passes through unchanged. For example, a conjugated port set to "in" is
                        // drawn with the code for "out".
                        if (CurrentWork.TryGetDataProperty(dataItem, "isConjugated", out var isConjugatedProperty))
                        {
                            converted = bool.TryParse(isConjugatedProperty.Value, out isConjugated);

                        }
                        else
                        {
                            converted = false;
                        }

                        if (converted && isConjugated)
                        {
                            if (newValue == "in")
                            {
                                newValue = "out";
                            }
                            else if (newValue == "out")
                            {
                                newValue = "in";
                            }
                        }

                        dataItem.RefreshMapElement(MapRefreshFirstType.DIRECTION, MapRefreshSecondType.NONE, new PropertyItem("", "", ConvertToByDirection(newValue).ToString()));
                    }
                    else if (dataItem.SchemaId.IsGeneralizationFrom("Parameter") || dataItem.SchemaId.IsGeneralizationFrom("Property"))
                    {

                        // Parameters and properties refresh their tree node, their owning
                        // operation and any equal-reference data, all with the value as given.
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                        RefreshOwningOperation(dataItem);
                        SyncRefreshEqualRefData(dataItem, "direction", newValue);
                        // A FlowProperty owned by a Block also recomputes the direction of every
                        // Port among the items associated to that Block as target.
                        // GetPortDirectionByType derives the direction from the Block id, and each
                        // such port gets both its drawn direction and its direction property set
                        // to that result.
                        if (dataItem.SchemaId.IsGeneralizationFrom("FlowProperty")
                            && CurrentWork.TryGetDataItem(dataItem.OwnerId, out var owner) && owner.SchemaId.IsGeneralizationFrom("Block")
                            && DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataSourceAccess))
                        {
                            var relationItems = dataSourceAccess.GetAssociatedDataItemByTarget(owner.Id);
                            if (relationItems != null && relationItems.Count > 0)
                            {
                                foreach (var relationItem in relationItems)
                                {
                                    if (relationItem.SchemaId.IsGeneralizationFrom("Port"))
                                    {
                                        if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess))
                                        {
                                            var portDirection = dataPropertyAccess.GetPortDirectionByType(owner.Id);

                                            relationItem.RefreshMapElement(MapRefreshFirstType.DIRECTION, MapRefreshSecondType.NONE, new PropertyItem("", "", ConvertToByDirection(portDirection).ToString()));

                                            relationItem.TrySetDataPropertyValue("direction", portDirection);
                                        }

                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any other element is handled as a table or matrix whose condition, named
                        // by schema.Name, has changed.
                        TableMatrixRefreshCondition(dataItem, schema.Name);
                    }
                    break;
                case "ExhibitsCapability":
                    // Each relation case passes the old and new values to AddAndRemoveRelation
                    // along with a relation schema. Paired names such as derived and derivedFrom,
                    // or Allocated To and Allocated From, pass the same schema with opposite
                    // flags.
                    AddAndRemoveRelation(dataItem, newValue, oldValue, CustomizationExtend.ToSchemaId("Exhibits"), true);
                    break;
                case "generalization":
                    GeneralizationPropertyChanged(dataItem, newValue, oldValue);
                    break;
                case "generalizationSet":
                    GeneralizationSetPropertyChanged(dataItem, newValue, oldValue);
                    break;
                case "goal":
                    AddAndRemoveRelation(dataItem, newValue, oldValue, CustomizationExtend.ToSchemaId("Phases"), true);
                    break;
                case "derived":
                    AddAndRemoveRelation(dataItem, newValue, oldValue, CustomizationExtend.ToSchemaId("DeriveReqt"), false);
                    break;
                case "derivedFrom":
                    AddAndRemoveRelation(dataItem, newValue, oldValue, CustomizationExtend.ToSchemaId("DeriveReqt"), true);
                    break;
                case "covered":
                    ChangeCovered(dataItem, newValue, oldValue);
                    break;
                case "Allocated To":
                    AddAndRemoveRelation(dataItem, newValue, oldValue, CustomizationExtend.ToSchemaId("Allocate"), true);
                    break;
                case "Allocated From":
                    AddAndRemoveRelation(dataItem, newValue, oldValue, CustomizationExtend.ToSchemaId("Allocate"), false);
                    break;
                case "Active Hyperlink":
                    // The hyperlink image is set only when newValue names an existing item. Empty
                    // or unresolved values clear the ACTIVE_HYPERLINK display.
                    if (string.IsNullOrEmpty(newValue))
                    {
                        dataItem.RefreshMapElement(MapRefreshFirstType.ACTIVE_HYPERLINK, MapRefreshSecondType.NONE, new PropertyItem("", "", ""));
                    }
                    else
                    if (CurrentWork.TryGetDataItem(newValue, out var hyperlinkItem))
                    {
                        HyperlinkService.SetHyperlinkImage(hyperlinkItem, dataItem);
                    }
                    else
                        dataItem.RefreshMapElement(MapRefreshFirstType.ACTIVE_HYPERLINK, MapRefreshSecondType.NONE, new PropertyItem("", "", ""));

                    // The first HyperlinkRef relation from this element is retargeted to newValue
                    // exactly as given. A new HyperlinkRef relation is stored under the package
                    // only when none exists and a package owner is found.
                    bool isUpdate = false;
                    if (CurrentWork.TryGetDataRelationBySource(dataItem.Id, out var relations))
                    {
                        foreach (var relation in relations)
                        {
                            if (relation.RelationType == "HyperlinkRef")
                            {
                                isUpdate = true;
                                relation.TargetId = newValue; break;
                            }
                        }
                    }

                    if (!isUpdate && CurrentWork.TryGetPackageOwner(dataItem.Id, out var package))
                    {
                        var hyperlink = new DataRelation()
                        {
                            SourceId = dataItem.Id,
                            TargetId = newValue,
                            RelationType = "HyperlinkRef"
                        };
                        DataStorageService.Instance().AddRelationData(hyperlink, package.Id);
                    }
                    break;
                // Documention is accepted without side effects, so the method still returns true
                // for it.
                case "Documention":
                    break;
                case "columnSortingMode":
                    // Changing the column sorting or owner display mode reloads the table data
                    // rather than only refreshing its condition.
                    TableMatrixRefreshDatas(dataItem);

                    break;
                case "columnOwnerDisplayMode":
                    TableMatrixRefreshDatas(dataItem);
                    break;
                case "columnScope":
                case "columnElementType":
                case "columnTypeIncludeSubtypes":
                case "dependencyCriteria":
                case "elementTypes":
                case "cutElementNames":
                case "depth":
                case "expandedElements":
                case "contextElement":
                    // These table and matrix settings share the type checks of the direction case.
                    // A Port is redrawn with the value passed through ConvertToByDirection,
                    // parameters and properties refresh their tree node, and everything else
                    // refreshes the table condition.
                    if (dataItem.SchemaId.IsGeneralizationFrom("Port"))
                    {
                        dataItem.RefreshMapElement(MapRefreshFirstType.DIRECTION, MapRefreshSecondType.NONE, new PropertyItem("", "", ConvertToByDirection(newValue).ToString()));
                    }
                    else if (dataItem.SchemaId.IsGeneralizationFrom("Parameter") || dataItem.SchemaId.IsGeneralizationFrom("Property"))
                    {
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                    }
                    else
                    {
                        TableMatrixRefreshCondition(dataItem, schema.Name);
                    }
                    break;
                case "body":
                case "criterion":
                    // Opaque expressions and behaviors only refresh their tree node. Comments
                    // refresh their caption and tree name. Everything else sends its recomputed
                    // caption as the opaque expression body label.
                    if (dataItem.SchemaId.IsGeneralizationFrom("OpaqueExpression")
                        || dataItem.SchemaId.IsGeneralizationFrom("OpaqueBehavior"))
                    {
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                    }
                    else if (dataItem.SchemaId.IsGeneralizationFrom("Comment"))
                    {
                        dataItem.RefreshCaptionOfMapElement();
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem);
                    }
                    else
                    {
                        string comment = ExtendMethodService.GetCaptionOfMapElement(dataItem);
                        dataItem.RefreshMapElement(MapRefreshFirstType.OPAQUE_EXPRESSION_BODY, MapRefreshSecondType.NONE, new PropertyItem("", comment, comment));
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem);
                    }
                    break;
                case "expr":
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);

                    break;
                case "defaultValue":
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);

                    break;
                case "behavior":
                    // For call behavior actions the action is updated first. The shape flag is
                    // then "1" when a behavior is set and empty otherwise. Other elements refresh
                    // their tree node, and the active hyperlink follows the behavior in every
                    // case.
                    if (dataItem.SchemaId.IsGeneralizationFrom("CallBehaviorAction"))
                    {
                        UpdateActionByChangeProperty(dataItem, newValue);
                        dataItem.RefreshMapElement(MapRefreshFirstType.CALL_BEHAVIOR_ACTION, MapRefreshSecondType.NONE, new PropertyItem("", "", string.IsNullOrEmpty(newValue) ? "" : "1"));
                    }
                    else
                    {
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                    }

                    SetActiveHyperlinkByBehavior(dataItem, newValue, oldValue);
                    break;
                case "container":
                case "enumeration":
                case "datatype":
                case "class":
                case "deployment":
                case "activityScope":
                    // All of these names are handled by ChangeOwner with newValue, the same as the
                    // activity case.
                    ChangeOwner(dataItem, newValue);
                    break;
                case "argument":
                    dataItem.RefreshCaptionOfMapElement();
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem);
                    break;
                case "condition":
                    // guard stays empty when a GUID value does not resolve to an item.
                    string guard = string.Empty;

                    if (GeneralExtensionClass.IsGuid(newValue))
                    {
                        if (CurrentWork.TryGetDataItem(newValue, out var diagram))
                        {
                            guard = "[" + diagram.Value + "]";
                        }
                    }
                    else
                    {
                        // Extend relations show the bare expression body without brackets. Other
                        // elements bracket the body when it is non-empty.
                        if (dataItem.SchemaId.IsGeneralizationFrom("Extend"))
                        {
                            guard = ExtendMethodService.ExpressToBody(newValue);
                        }

                        else
                        {
                            guard = string.IsNullOrEmpty(ExtendMethodService.ExpressToBody(newValue)) ? string.Empty : "[" + ExtendMethodService.ExpressToBody(newValue) + "]";
                        }

                    }

                    dataItem.RefreshMapElement(MapRefreshFirstType.ATTRIBUTE, MapRefreshSecondType.NONE, new PropertyItem("", "", guard));

                    break;
                case "file":
                    // flagList collects the names of the properties written here, so their grid
                    // rows can be refreshed at the end. It always includes body.
                    var flagList = new List<string> { "body" };
                    dataItem.TrySetDataPropertyValue("body", newValue);
                    var path = FileOperationService.Instance().GetAttachedFilePathBy(dataItem);
                    if (!string.IsNullOrEmpty(path))
                    {
                        // size is the file length in whole kilobytes by integer division. For
                        // example, 2560 bytes gives "2KB", and anything under 1024 bytes gives
                        // "0KB".
                        FileInfo fi = new FileInfo(path);
                        dataItem.TrySetDataPropertyValue("size", (fi.Length / 1024).ToString() + "KB");
                        flagList.Add("size");
                        // attachedAt and author are written only when no author property exists
                        // yet, so an existing author is never overwritten. modifiedAt is rewritten
                        // on every change whose path resolves.
                        if (!dataItem.TryGetDataProperty("author", out var author))
                        {
                            dataItem.TrySetDataPropertyValue("attachedAt", DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss"));
                            dataItem.TrySetDataPropertyValue("author", System.Environment.UserName);
                            flagList.Add("attachedAt");
                            flagList.Add("author");
                        }
                        dataItem.TrySetDataPropertyValue("modifiedAt", DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss"));
                        flagList.Add("modifiedAt");
                    }
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem);
                    // Names in flagList that the element has no property for are skipped without
                    // error.
                    foreach (var propertyId in flagList)
                    {
                        if (CurrentWork.TryGetDataProperty(dataItem, propertyId, out var property))
                        {
                            GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(property.SchemaId, dataItem);
                        }
                    }
                    break;

                case "appliedProfile":
                case "addition":
                case "abstraction":
                case "deployedArtifact":
                case "exceptionInput":
                case "extendedCase":
                case "contract":
                case "general":
                    // These names go to ChangeLineTarget and the next three go to
                    // ChangeLineSource, each with newValue.
                    ChangeLineTarget(dataItem, newValue);
                    break;
                case "applyingPackage":
                case "extension":
                case "client":
                    ChangeLineSource(dataItem, newValue);
                    break;
                case "displayMode":
                    TableDisplayMode tableDisplayMode;
                    // "Complete tree" maps to STRUCTURE and "Compact tree" maps to
                    // RELATION_NAVIGATION. Any other value, null included, maps to MATRIX.
                    switch (newValue)
                    {
                        case "Complete tree":
                            tableDisplayMode = TableDisplayMode.STRUCTURE;
                            break;
                        case "Compact tree":
                            tableDisplayMode = TableDisplayMode.RELATION_NAVIGATION;
                            break;
                        default:
                            tableDisplayMode = TableDisplayMode.MATRIX;
                            break;
                    }
                    EnumDataType type = dataItem.GetDataType();
                    // The empty property pattern binds tableMatrixOperate only when it is
                    // non-null, and the display mode is applied only to TABLE_MATRIX items.
                    if (type == EnumDataType.TABLE_MATRIX && GlobalInterfaceController.Instance().TableMatrixOperate is
                    {
                    } tableMatrixOperate)
                    {
                        tableMatrixOperate.RefreshDataByDisplayModel(tableDisplayMode);
                    }
                    break;
                default:
                    // Property names not listed above report false.
                    result = false;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Sets CPR_LINE_STYLE to "1" when at least one id in the exit property resolves to an
        /// existing item, and to "0" otherwise. For example, "a;b" with only b existing gives "1",
        /// and a missing exit property gives "0".
        /// </summary>
        private void ChangeStyleConnectionPointReference(DataItem dataItem)
        {
            bool result = false;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "exit", out var exitDataProperty))
            {
                var exitArray = GeneralExtensionClass.ToListBySplit(exitDataProperty.Value, ";");

                if (exitArray != null && exitArray.Length > 0)
                {
                    foreach (var exit in exitArray)
                    {
                        if (CurrentWork.TryGetDataItem(exit, out var exitItem))
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            string compassLineValue = "0";
            if (result)
            {
                compassLineValue = "1";
            }

            dataItem.RefreshMapElement(MapRefreshFirstType.CPR_LINE_STYLE, MapRefreshSecondType.NONE, new PropertyItem("", "", compassLineValue));

        }

        /// <summary>
        /// Splits both values on ';' and compares them with Except, which also drops duplicates.
        /// For example, old "a;b" and new "b;c" add c and remove a. Each covered id is expanded to
        /// its main element items, and additions and removals are sent as two separate ADD_CPRS
        /// refreshes, the second marked REMOVE. Empty batches are not sent.
        /// </summary>
        private void ChangeCovered(DataItem dataItem, string newValue, string oldValue)
        {
            List<string> oldList = new List<string>();
            List<string> newList = new List<string>();
            if (!string.IsNullOrEmpty(oldValue))
                oldList = GeneralExtensionClass.ToListBySplit(oldValue, ';').ToList();
            if (!string.IsNullOrEmpty(newValue))
                newList = GeneralExtensionClass.ToListBySplit(newValue, ';').ToList();

            var addValues = newList.Except(oldList).ToList();
            var removeValues = oldList.Except(newList).ToList();

            List<PropertyItem> addItems = new List<PropertyItem>();

            foreach (var value in addValues)
            {
                if (CurrentWork.TryGetDataItem(value, out var dataTarget))
                {
                    if (ExtendMethodService.TryGetMainElementItems(dataTarget, out var elements))
                    {
                        foreach (var element in elements)
                        {
                            addItems.Add(new PropertyItem(element.Id, OperType.ADD));
                        }
                    }
                }
            }
            if (addItems.Count > 0)
                dataItem.RefreshMapElement(MapRefreshFirstType.ADD_CPRS, MapRefreshSecondType.NONE, addItems.ToArray());

            List<PropertyItem> removeItems = new List<PropertyItem>();
            foreach (var value in removeValues)
            {
                if (CurrentWork.TryGetDataItem(value, out var dataTarget))
                {
                    if (ExtendMethodService.TryGetMainElementItems(dataTarget, out var elements))
                    {
                        foreach (var element in elements)
                        {
                            removeItems.Add(new PropertyItem(element.Id, OperType.REMOVE));
                        }
                    }
                }
            }

            if (removeItems.Count > 0)
                dataItem.RefreshMapElement(MapRefreshFirstType.ADD_CPRS, MapRefreshSecondType.NONE, removeItems.ToArray());

        }
        /// <summary>
        /// Keeps back-references in step. Each set newly listed in this element's generalizationSet
        /// gets this element's id added once to its generalization list. Each dropped set has the
        /// id removed. Afterwards this element's label is refreshed from its own set list, and ids
        /// that do not resolve are skipped.
        /// </summary>
        private void GeneralizationSetPropertyChanged(DataItem dataItem, string newValue, string oldValue)
        {
            List<string> oldList = new List<string>();
            List<string> newList = new List<string>();
            if (!string.IsNullOrEmpty(oldValue))
                oldList = GeneralExtensionClass.ToListBySplit(oldValue, ';').ToList();
            if (!string.IsNullOrEmpty(newValue))
                newList = GeneralExtensionClass.ToListBySplit(newValue, ';').ToList();

            var addValues = newList.Except(oldList).ToList();
            var removeValues = oldList.Except(newList).ToList();
            foreach (var imp in addValues)
            {
                if (CurrentWork.TryGetDataItem(imp, out var oldItem))
                {
                    var value = string.Empty;
                    if (oldItem.TryGetDataProperty("generalization", out var oldProperty))
                    {
                        value = oldProperty.Value;
                    }

                    var ids = GeneralExtensionClass.ToListBySplit(value, ";").ToList();
                    if (!ids.Contains(dataItem.Id))
                    {
                        ids.Add(dataItem.Id);
                    }
                    oldItem.TrySetDataPropertyValue("generalization", string.Join(";", ids));
                }


            }
            foreach (var imp in removeValues)
            {
                if (CurrentWork.TryGetDataItem(imp, out var oldItem))
                {
                    var value = string.Empty;
                    if (oldItem.TryGetDataProperty("generalization", out var oldProperty))
                    {
                        value = oldProperty.Value;
                    }

                    var ids = GeneralExtensionClass.ToListBySplit(value, ";").ToList();
                    if (ids.Contains(dataItem.Id))
                    {
                        ids.Remove(dataItem.Id);
                    }
                    oldItem.TrySetDataPropertyValue("generalization", string.Join(";", ids));
                }


            }
            RefreshGeneralizationSet(dataItem);
        }

        /// <summary>
        /// Mirrors the method above. For each item added to or removed from this element's
        /// generalization list, this element's id is added once to, or removed from, that item's
        /// generalizationSet. That item's label is then refreshed immediately. List.Remove deletes
        /// one occurrence and does nothing when the id is absent.
        /// </summary>
        private void GeneralizationPropertyChanged(DataItem dataItem, string newValue, string oldValue)
        {
            List<string> oldList = new List<string>();
            List<string> newList = new List<string>();
            if (!string.IsNullOrEmpty(oldValue))
                oldList = GeneralExtensionClass.ToListBySplit(oldValue, ';').ToList();
            if (!string.IsNullOrEmpty(newValue))
                newList = GeneralExtensionClass.ToListBySplit(newValue, ';').ToList();

            var addValues = newList.Except(oldList).ToList();
            var removeValues = oldList.Except(newList).ToList();
            foreach (var imp in addValues)
            {
                if (CurrentWork.TryGetDataItem(imp, out var oldItem))
                {
                    var value = string.Empty;
                    DataProperty? oldProperty;
                    if (oldItem.TryGetDataProperty("generalizationSet", out oldProperty))
                    {
                        value = oldProperty.Value;
                    }

                    var ids = GeneralExtensionClass.ToListBySplit(value, ";").ToList();
                    if (!ids.Contains(dataItem.Id))
                    {
                        ids.Add(dataItem.Id);
                    }
                    oldItem.TrySetDataPropertyValue("generalizationSet", string.Join(";", ids));
                    RefreshGeneralizationSet(oldItem);
                }


            }
            foreach (var imp in removeValues)
            {
                if (CurrentWork.TryGetDataItem(imp, out var oldItem))
                {
                    var value = string.Empty;
                    if (oldItem.TryGetDataProperty("generalizationSet", out var oldProperty))
                    {
                        value = oldProperty.Value;
                    }

                    var ids = GeneralExtensionClass.ToListBySplit(value, ";").ToList();
                    ids.Remove(dataItem.Id);
                    oldItem.TrySetDataPropertyValue("generalizationSet", string.Join(";", ids));
                    RefreshGeneralizationSet(oldItem);
                }


            }
        }

        /// <summary>
        /// Uses the first id in generalizationSet that resolves to an item. That item's Value
        /// becomes the name label and its Id the key. With no property or no resolvable id, both
        /// stay empty, which clears the label.
        /// </summary>
        private void RefreshGeneralizationSet(DataItem dataItem)
        {
            var name = string.Empty;
            var id = string.Empty;
            if (dataItem.TryGetDataProperty("generalizationSet", out var generalSet))
            {
                foreach (var item in GeneralExtensionClass.ToListBySplit(generalSet.Value, ";"))
                {
                    if (CurrentWork.TryGetDataItem(item, out var gItem))
                    {
                        name = gItem.Value;
                        id = gItem.Id;
                        break;
                    }
                }
            }

            dataItem.RefreshMapElement(MapRefreshFirstType.NAME, MapRefreshSecondType.NONE, new PropertyItem(id, name, name));

            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem);
        }

        /// <summary>
        /// Returns the transformed first element item whose BaseType is "8". Returns null when no
        /// item matches or the element items cannot be read.
        /// </summary>
        private global::MelveRel.DiagramMap.Core.Interface.IElement GetClssShapeByAssociationClass(DataItem dataItem)
        {
            if (dataItem.TryGetAllElementItems(out var elements))
            {
                foreach (var element in elements)
                {
                    if (element.BaseType == "8")
                    {
                        return element.Transform();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 刷新样式
        /// 关联类的话，样式需要变化刷新一下
        /// </summary>
        /// <param name="dataItem"></param>
        private void RefreshMapStyle(DataItem dataItem)
        {
            SchemaDataItem[]? ster;
            string metaType = string.Empty;

            // The first returned stereotype decides the symbol style. When there are none, the
            // style registered under the Class stereotype id is used. metaType stays empty when
            // nothing is found or no style matches.
            bool isExist = CustomizationExtend.TryGetInherentMetaClassAndStereotype(SingleApp.Instance().CurrentWork,
                dataItem.SchemaId,
                out var metaClass,
                out ster);

            if (isExist)
            {
                if (ster is { Length: > 0 })
                {
                    var stereotype = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(
                        delegate (SymbolStylesItem o)
                        {
                            return o.Id == ster[0].Id;
                        }
                    );

                    if (stereotype != null)
                    {
                        metaType = stereotype.MapTemplate.MapType;
                    }
                }
                else
                {
                    var stereotype = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(
                        delegate (SymbolStylesItem o)
                        {
                            return o.Id == CustomizationExtend.ToStereotypeId("Class");
                        }
                    );

                    if (stereotype != null)
                    {
                        metaType = stereotype.MapTemplate.MapType;
                    }
                }
            }


            // The style is applied to the shape from GetClssShapeByAssociationClass, not to the
            // element's own map element. When no such shape exists, nothing is refreshed.
            var ste = GetClssShapeByAssociationClass(dataItem);
            if (ste != null)
            {
                ste.RefreshMapElement(MapRefreshFirstType.STYLE, MapRefreshSecondType.NONE, new PropertyItem("", dataItem.SchemaId, metaType));
            }
        }

        /// <summary>
        /// Only Buttons react. The existing children are removed from the tree, and the button's
        /// element is set to newValue. Then, for each child of the item named by newValue, a
        /// RuntimeValue is created under the button that copies the child's Value and points its
        /// element at the child.
        /// </summary>
        private void BingingSignal(DataItem button, string newValue)
        {
            if (!button.SchemaId.IsGeneralizationFrom("Button"))
                return;

            if (CurrentWork.TryGetChildDataItemsByOwner(button.Id, out var childButtons))
            {
                ProductTreeServiceProxyer.Instance().DeleteTreeNodes(childButtons);
            }

            button.TrySetDataPropertyValue("element", newValue);
            // The created values are added under the package owner returned here for the button.
            CurrentWork.TryGetPackageOwner(button.Id, out var son);

            if (CurrentWork.TryGetChildDataItemsByOwner(newValue, out var signals))
            {
                var signalButtonIds = new List<string>();

                foreach (var signal in signals)
                {
                    DataItem tempItem = CurrentWork.CreateInstance(CustomizationExtend.ToSchemaId("RuntimeValue"), button.Id);

                    tempItem.Value = signal.Value;
                    tempItem.TrySetDataPropertyValue("element", signal.Id);

                    CurrentWork.AddNew(son.Id, tempItem);
                    ProductTreeServiceProxyer.Instance().AddTreeNode(tempItem);
                    signalButtonIds.Add(tempItem.Id);
                }

                // values is rewritten with the semicolon-joined ids of the created items only when
                // at least one item was created.
                if (signalButtonIds.Count > 0)
                {
                    button.TrySetDataPropertyValue("values", string.Join(";", signalButtonIds));
                }
            }
        }
    }
}
