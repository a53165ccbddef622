/*
 * Reacts to a change in one property of a model element by updating the diagram shapes, product
 * tree nodes and related model data that depend on that property.
 * RefreshDataByPropertyValueChanged switches on the property's schema name and either does the
 * work inline or passes it to a helper. The multiplicity path replaces the element's lower and
 * upper value children with newly created literal elements and refreshes the matching property
 * rows. InterruptingEdgeChange compares old and new id lists to set or clear the interrupts
 * property on regions. RefreshMetaClass removes Extension relations that a generalization makes
 * redundant and redraws the metaclass label. Every lookup goes through the current work from
 * SingleApp, and a step that needs a data access service is skipped when that service cannot be
 * obtained.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.Property.PropertyValueTrigger
{
    /// <summary>
    /// Property trigger that handles the property names listed in the switch below; Key is the
    /// string this trigger reports for itself.
    /// </summary>
    public class HToNStartPorpertyTrigger : BasePropertyTrigger
    {
        public override string Key => "hTon";

        /// <summary>
        /// Returns true whenever schema.Name matches a case, even if no shape, owner or related
        /// element was found to refresh; newValue and oldValue are the raw property strings.
        /// </summary>
        public override bool RefreshDataByPropertyValueChanged(DataItem dataItem, SchemaPropertyItem schema, string newValue, string oldValue)
        {
            // Stays true for every matched case; only the default branch sets it to false.
            bool result = true;

            switch (schema.Name)
            {
                case "name":
                    this.UpdateElementName(dataItem);
                    break;
                case "messageSort":
                    this.MessageChange(dataItem, newValue, oldValue);
                    break;
                case "message":
                    // The tree node name is refreshed first, then the caption is recomputed from
                    // the element and sent to the map as a modify.
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { dataItem });
                    string name = ExtendMethodService.GetCaptionOfMapElement(dataItem, null);
                    ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.Caption, MapRefreshSecondType.None, new PropertyItem("", name, name, OperType.modify));
                    break;
                case "interactionOperator":
                    string operatorCaption = ExtendMethodService.GetCaptionOfMapElement(dataItem, null);
                    ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.Caption, MapRefreshSecondType.None, new PropertyItem("", operatorCaption, operatorCaption, OperType.modify));
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { dataItem });
                    break;
                case "id":
                    // The tagged-value compartment row is keyed by the DataProperty's own Id, so
                    // the property is found by schema id; if it is missing, only the tree name is
                    // refreshed.
                    DataProperty idProperty = dataItem.DataProperties.Find(o => o.SchemaId == schema.Id);
                    if (idProperty != null)
                    {
                        ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.Compartment, MapRefreshSecondType.TaggedValue, new PropertyItem(idProperty.Id, newValue, ExtendMethodService.GetTextOfTaggedValue(idProperty)));
                    }
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { dataItem });
                    break;
                case "hideScope":
                case "hideType":
                case "hideDependencyCriteria":
                case "includeSubtypes":
                case "markingMode":
                case "isMarkToday":
                case "markingStartDate":
                case "markingEndDate":
                case "showElementIcons":
                case "exhibitElementType":
                case "showHorizontalGridLines":
                case "layout":
                    // The schema name is passed on so the table or matrix helper knows which
                    // setting changed.
                    this.TableMatrixRefreshCondition(dataItem, schema.Name);
                    break;
                case "isOrdered":
                case "isStatic":
                case "isUnique":
                case "concurrency":
                case "isDerivedUnion":
                case "redefinedOperation":
                case "isReadOnly":
                case "isID":
                case "isQuery":
                case "redefinedProperty":
                case "subsettedProperty":
                case "redefinedPort":
                    // The owner's compartment row for this feature is redrawn, with the
                    // compartment kind derived from the feature's schema id; if the owner cannot
                    // be resolved, that step is skipped.
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.OwnerId, out DataItem featureOwner))
                    {
                        ExtendMethodService.RefreshCompartmentElement(featureOwner, ExtendMethodService.ToMapRefreshSecondType(dataItem.SchemaId), OperType.modify, new DataItem[] { dataItem });
                    }
                    if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess featureAccess))
                    {
                        // Only the first element that points at this feature through createRef is
                        // re-modified, so one element that created the feature can redraw itself.
                        List<DataItem> featureCreators = featureAccess.GetAssociatedDataItemByTarget(dataItem.Id, "createRef");
                        if (featureCreators.Count > 0)
                        {
                            // Any further createRef sources in the list are left untouched.
                            ExtendMethodService.ModifyElementItem(featureCreators[0]);
                        }
                    }
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { dataItem });
                    break;
                // Same steps as the feature flags above, except that the tree name is refreshed
                // before the creating element is re-modified.
                case "isDerived":
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.OwnerId, out DataItem derivedOwner))
                    {
                        ExtendMethodService.RefreshCompartmentElement(derivedOwner, ExtendMethodService.ToMapRefreshSecondType(dataItem.SchemaId), OperType.modify, new DataItem[] { dataItem });
                    }
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { dataItem });
                    if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess derivedAccess))
                    {
                        List<DataItem> derivedCreators = derivedAccess.GetAssociatedDataItemByTarget(dataItem.Id, "createRef");
                        if (derivedCreators.Count > 0)
                        {
                            ExtendMethodService.ModifyElementItem(derivedCreators[0]);
                        }
                    }
                    break;
                case "invariant":
                    ExtendMethodService.RefreshCaptionOfMapElement(dataItem);
                    break;
                case "interface":
                case "inActivity":
                    // newValue carries the id of the new owner.
                    this.ChangeOwner(dataItem, newValue);
                    break;
                case "Metaclass":
                    // The Extension relation is added or removed before RefreshMetaClass runs,
                    // because the pruning works on the relations as they stand after this change.
                    this.AddAndRemoveRelation(dataItem, newValue, oldValue, CustomizationExtend.ToSchemaId("Extension", SchemaOrigin.Uml), true);
                    this.RefreshMetaClass(dataItem);
                    break;
                case "master":
                    this.AddAndRemoveRelation(dataItem, newValue, oldValue, CustomizationExtend.ToSchemaId("Copy", SchemaOrigin.Uml), true);
                    break;
                case "incoming":
                    this.ChangeOutgoingOrIncoming(dataItem, newValue, oldValue, false);
                    break;
                case "isActive":
                    // The active state is drawn on this element and then on every Property whose
                    // "type" refers to it, so typed usages show the same state.
                    ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.ActiveState, MapRefreshSecondType.None, new PropertyItem(null, null, newValue));
                    if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess activeAccess))
                    {
                        foreach (DataItem typedData in activeAccess.TryGetDatasReferencedByProperty("type", dataItem.Id, new string[] { CustomizationExtend.ToSchemaId("Property", SchemaOrigin.Uml) }))
                        {
                            ExtendMethodService.RefreshMapElement(typedData, MapRefreshFirstType.ActiveState, MapRefreshSecondType.None, new PropertyItem(null, null, newValue));
                        }
                    }
                    break;
                case "instance":
                    if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("InstanceValue", SchemaOrigin.Uml), false, false)
                        && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.OwnerId, out DataItem slotData)
                        && CustomizationExtend.IsGeneralizationFrom(slotData.SchemaId, CustomizationExtend.ToSchemaId("Slot", SchemaOrigin.Uml), false, false)
                        && DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess slotAccess))
                    {
                        slotAccess.GetChildDataItemsByGeneralSchemaId(slotData.Id, CustomizationExtend.ToSchemaId("InstanceValue", SchemaOrigin.Uml), false, false);
                    }
                    // The tree node is modified whether or not the InstanceValue and Slot
                    // conditions held.
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                    break;
                case "isStream":
                    // Equal-reference data is synced first; then, for parameters, every associated
                    // element that is an ActivityParameterNode gets its caption redrawn, because
                    // the empty name matches associations of any kind.
                    this.SyncRefreshEqualRefData(dataItem, schema.Name, newValue);
                    if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("Parameter", SchemaOrigin.Uml), false, false)
                        && DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess streamAccess))
                    {
                        foreach (DataItem nodeData in streamAccess.GetAssociatedDataItemByTarget(dataItem.Id, ""))
                        {
                            if (CustomizationExtend.IsGeneralizationFrom(nodeData.SchemaId, CustomizationExtend.ToSchemaId("ActivityParameterNode", SchemaOrigin.Uml), false, false))
                            {
                                ExtendMethodService.RefreshCaptionOfMapElement(nodeData);
                            }
                        }
                    }
                    break;
                case "location":
                case "implementingClassifier":
                case "importingNamespace":
                case "informationSource":
                case "includingCase":
                    // newValue is the id of the element that becomes the line's source.
                    this.ChangeLineSource(dataItem, newValue);
                    break;
                case "importedElement":
                case "importedPackage":
                case "informationTarget":
                case "mergedPackage":
                    // newValue is the id of the element that becomes the line's target.
                    this.ChangeLineTarget(dataItem, newValue);
                    break;
                case "minimize":
                    // bool.TryParse leaves false for null or unparsable text, so an invalid value
                    // is drawn as flag "0".
                    bool.TryParse(newValue, out bool minimized);
                    ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.Minimize, MapRefreshSecondType.None, new PropertyItem("", "", minimized ? "1" : "0"));
                    break;
                case "maximize":
                    bool.TryParse(newValue, out bool maximized);
                    ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.Maximize, MapRefreshSecondType.None, new PropertyItem("", "", maximized ? "1" : "0"));
                    break;
                case "isComposite":
                    bool.TryParse(newValue, out bool composite);
                    ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.Composite, MapRefreshSecondType.None, new PropertyItem("", "", composite ? "1" : "0"));
                    // The aggregation property follows the flag: true writes "composite", false or
                    // unparsable writes "none".
                    ExtendMethodService.TrySetDataPropertyValue(dataItem, "aggregation", composite ? "composite" : "none");
                    break;
                case "interruptingEdge":
                    this.InterruptingEdgeChange(dataItem, newValue, oldValue);
                    break;
                case "isRelative":
                case "min":
                case "max":
                    // These properties only change what the tree node shows.
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                    break;
                case "isAbstract":
                    // An unparsable value changes nothing; a Classifier draws its own abstract
                    // flag, while a BehavioralFeature redraws its row inside the owner's
                    // compartment with a fresh caption.
                    if (bool.TryParse(newValue, out bool isAbstract))
                    {
                        if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("Classifier", SchemaOrigin.Uml), false, false))
                        {
                            ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.Abstract, MapRefreshSecondType.None, new PropertyItem("", "", isAbstract ? "1" : "0"));
                        }
                        else if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("BehavioralFeature", SchemaOrigin.Uml), false, false)
                            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.OwnerId, out DataItem abstractOwner))
                        {
                            ExtendMethodService.RefreshMapElement(abstractOwner, MapRefreshFirstType.Compartment, ExtendMethodService.ToMapRefreshSecondType(dataItem.SchemaId), new PropertyItem(dataItem.Id, dataItem.Value, ExtendMethodService.GetCaptionOfAttachText(dataItem, "", null), OperType.modify));
                        }
                    }
                    break;
                case "isRequired":
                    // A required element maps to multiplicity "1" and a non-required or unparsable
                    // one to "0..1"; the multiplicity case does the reverse mapping for
                    // ExtensionEnd.
                    string requiredMultiplicity = "0..1";
                    bool.TryParse(newValue, out bool required);
                    if (required)
                    {
                        requiredMultiplicity = "1";
                    }
                    string requiredText = required ? "{请求}" : "";
                    // The constraint text is a fixed label when required and empty otherwise, so
                    // clearing the flag removes the label from the shape.
                    ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.Constraint, MapRefreshSecondType.Constraint, new PropertyItem("", requiredText, requiredText));
                    if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess requiredAccess))
                    {
                        // Only the first element reached through createRef with lineStart gets the
                        // new multiplicity; its lower and upper values are rebuilt and its tree
                        // name refreshed.
                        List<DataItem> endDatas = requiredAccess.GetAssociatedDataItemBySource(dataItem.Id, "createRef", "lineStart");
                        if (endDatas != null && endDatas.Count > 0)
                        {
                            DataItem endData = endDatas[0];
                            ExtendMethodService.TrySetDataPropertyValue(endData, "multiplicity", requiredMultiplicity);
                            this.SetPropertyByMultiplicityEx(endData, requiredMultiplicity);
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { endData });
                        }
                    }
                    break;
                case "interrupts":
                    // An empty value only deletes the interrupt icon.
                    if (string.IsNullOrEmpty(newValue))
                    {
                        ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.Interrupt, MapRefreshSecondType.None, new PropertyItem("", "", "", OperType.delete));
                    }
                    else
                    {
                        // An existing icon is deleted before the new one is added, so the shape
                        // does not carry two of them.
                        if (!string.IsNullOrEmpty(oldValue))
                        {
                            ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.Interrupt, MapRefreshSecondType.None, new PropertyItem("", "", "", OperType.delete));
                        }
                        // The icon path is null when the resource manager is not an
                        // _IResourceManagerService.
                        string handlerIcon = (SingleApp.Instance().ResourceManager as _IResourceManagerService)?.ImageService.GetSvgPathBy("ExceptionHandler.svg");
                        ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.Interrupt, MapRefreshSecondType.None, new PropertyItem("", "", handlerIcon));
                    }
                    break;
                case "inState":
                    // For an ActivityParameterNode the stored inState property is read, not
                    // newValue, and the Value of each referenced state is joined in brackets, for
                    // example states A and B give "[A,B]"; with no property the text stays empty.
                    if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("ActivityParameterNode", SchemaOrigin.Uml), false, false))
                    {
                        string stateText = string.Empty;
                        if (ExtendMethodService.TryGetDataProperty(dataItem, "inState", out DataProperty stateProperty))
                        {
                            List<DataItem> stateDatas = this.GetDatasByMultiline(stateProperty.Value);
                            stateText = "[" + string.Join(",", stateDatas.Select(o => o.Value)) + "]";
                        }
                        ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.InState, MapRefreshSecondType.None, new PropertyItem("", "", stateText, OperType.add));
                    }
                    else
                    {
                        // Other elements redraw their attached text caption instead.
                        ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.AttachText, MapRefreshSecondType.None, new PropertyItem("", "", ExtendMethodService.GetCaptionOfAttachText(dataItem, "", null), OperType.add));
                    }
                    break;
                case "isConjugated":
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                    // Stays empty unless a direction is found below; an empty direction means no
                    // map refresh.
                    string direction = string.Empty;
                    if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess propertyAccess))
                    {
                        DataProperty directionProperty = propertyAccess.GetDataPropertyBy(dataItem, "direction");
                        if (directionProperty != null)
                        {
                            // With its own direction property, conjugation swaps "in" and "out";
                            // "inout", any other value, or a non-conjugated port keeps the stored
                            // direction.
                            direction = directionProperty.Value;
                            if (bool.TryParse(newValue, out bool conjugated) && conjugated)
                            {
                                if (direction == "in")
                                {
                                    direction = "out";
                                }
                                else if (direction == "out")
                                {
                                    direction = "in";
                                }
                            }
                        }
                        else if (bool.TryParse(newValue, out bool isConjugated)
                            && ExtendMethodService.TryGetDataProperty(dataItem, "type", out DataProperty typeProperty)
                            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, typeProperty.Value, out DataItem typeData)
                            && CustomizationExtend.IsGeneralizationFrom(typeData.SchemaId, CustomizationExtend.ToSchemaId("Block", SchemaOrigin.Uml), false, false))
                        {
                            // Without a direction property the port's direction comes from its
                            // Block type, for example type "in" with isConjugated true gives
                            // "out".
                            string typeDirection = propertyAccess.GetPortDirectionByType(typeData.Id);
                            if (isConjugated)
                            {
                                if (typeDirection == "in")
                                {
                                    direction = "out";
                                }
                                else if (typeDirection == "out")
                                {
                                    direction = "in";
                                }
                            }
                            else
                            {
                                // Not conjugated uses the type's direction, except "inout", which
                                // becomes empty; conjugated with "inout" also leaves the direction
                                // empty.
                                direction = typeDirection != "inout" ? typeDirection : "";
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(direction))
                    {
                        ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.Direction, MapRefreshSecondType.None, new PropertyItem("", "", this.ConvertToByDirection(direction).ToString()));
                    }
                    break;
                case "knobPosition":
                    ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.KnobPosition, MapRefreshSecondType.None, new PropertyItem("", "", newValue));
                    break;
                case "multiplicity":
                    // The literal values are rebuilt first, then the tree node; every Association
                    // that created this element through createRef is re-modified, not only the
                    // first.
                    this.SetPropertyByMultiplicityEx(dataItem, newValue);
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                    if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess multiplicityAccess))
                    {
                        foreach (DataItem creator in multiplicityAccess.GetAssociatedDataItemByTarget(dataItem.Id, "createRef"))
                        {
                            if (CustomizationExtend.IsGeneralizationFrom(creator.SchemaId, CustomizationExtend.ToSchemaId("Association", SchemaOrigin.Uml), false, false))
                            {
                                ExtendMethodService.ModifyElementItem(creator);
                            }
                        }
                    }
                    if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("ExtensionEnd", SchemaOrigin.Uml), false, false))
                    {
                        // For an ExtensionEnd, "1" or "1..1" makes the owning Extension required
                        // and any other value, such as "0..1", makes it not required.
                        bool isRequired = newValue == "1" || newValue == "1..1";
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.OwnerId, out DataItem extensionData))
                        {
                            ExtendMethodService.TrySetDataPropertyValue(extensionData, "isRequired", isRequired.ToString());
                            string extensionText = isRequired ? "{请求}" : "";
                            ExtendMethodService.RefreshMapElement(extensionData, MapRefreshFirstType.Constraint, MapRefreshSecondType.Constraint, new PropertyItem("", extensionText, extensionText));
                        }
                    }
                    break;
                case "minimumValue":
                    ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.MinimumValue, MapRefreshSecondType.None, new PropertyItem("", "", newValue));
                    break;
                case "maximumValue":
                    ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.MaximumValue, MapRefreshSecondType.None, new PropertyItem("", "", newValue));
                    break;
                case "Image":
                    ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.Image, MapRefreshSecondType.None, new PropertyItem("", "", newValue));
                    // After the image path is sent, the display mode is refreshed with the fixed
                    // value "4".
                    ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.ImageDisplayMode, MapRefreshSecondType.None, new PropertyItem("", "", "4"));
                    break;
                case "items":
                    // Each line (CRLF or LF, as the panel's text box breaks it) becomes one item on the shape, in order.
                    string[] lines = GeneralExtensionClass.ToListBySplit(newValue?.Replace("\r\n", "\n"), '\n');
                    List<PropertyItem> itemList = new List<PropertyItem>();
                    foreach (string line in lines)
                    {
                        itemList.Add(new PropertyItem("", "", line));
                    }
                    // All items go to the shape in one refresh call, in line order.
                    ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.Items, MapRefreshSecondType.None, itemList.ToArray());
                    break;
                case "method":
                    // newValue is passed on as the method reference the parameters are built from.
                    this.AddParameter(dataItem, newValue);
                    break;
                default:
                    // Unmatched property names are reported as not handled.
                    result = false;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Rebuilds an element's bounds from a multiplicity string. The tree nodes of the old
        /// lowerValue and upperValue elements are deleted first, then lower, upper and the new
        /// literal value elements are written, the affected property rows are refreshed, and the
        /// multiplicity text is stored last. For example "1..*" gives lower "1", upper "-1", a
        /// LiteralInteger with text "1" and a LiteralUnlimitedNatural with text "*".
        /// </summary>
        private void SetPropertyByMultiplicityEx(DataItem dataItem, string value)
        {
            // The old value ids are read before the properties are overwritten, while they still
            // point at the previous literals.
            List<string> oldValueIds = new List<string>();
            if (ExtendMethodService.TryGetDataProperty(dataItem, "lowerValue", out DataProperty lowerProperty))
            {
                oldValueIds.Add(lowerProperty.Value);
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, "upperValue", out DataProperty upperProperty))
            {
                oldValueIds.Add(upperProperty.Value);
            }
            foreach (string oldValueId in oldValueIds)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, oldValueId, out DataItem oldValueData))
                {
                    // Only the tree nodes of the old literal elements are deleted here.
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(oldValueData, TreeOperate.None);
                }
            }

            string integerSchema = CustomizationExtend.ToSchemaId("LiteralInteger", SchemaOrigin.Uml);
            string unlimitedSchema = CustomizationExtend.ToSchemaId("LiteralUnlimitedNatural", SchemaOrigin.Uml);
            string stringSchema = CustomizationExtend.ToSchemaId("LiteralString", SchemaOrigin.Uml);

            // Empty or "Unspecified" resets the bounds to 1 and 1 and clears both value
            // references, without creating any literal elements.
            if (string.IsNullOrEmpty(value) || value == "Unspecified")
            {
                ExtendMethodService.TrySetDataPropertyValue(dataItem, "lower", "1");
                ExtendMethodService.TrySetDataPropertyValue(dataItem, "upper", "1");
                ExtendMethodService.TrySetDataPropertyValue(dataItem, "lowerValue", "");
                ExtendMethodService.TrySetDataPropertyValue(dataItem, "upperValue", "");
            }
            else
            {
                string lower;
                string upper;
                string lowerText;
                string upperText;
                // By default the lower literal is an integer and the upper literal is an unlimited
                // natural, with -1 as the unbounded upper number and "*" as its text.
                string lowerSchema = integerSchema;
                string upperSchema = unlimitedSchema;
                switch (value)
                {
                    case "0":
                        lower = "0"; upper = "0"; lowerText = "0"; upperText = "0";
                        break;
                    case "0..1":
                        lower = "0"; upper = "1"; lowerText = "0"; upperText = "1";
                        break;
                    case "0..*":
                        lower = "0"; upper = "-1"; lowerText = "0"; upperText = "*";
                        break;
                    case "1":
                        lower = "1"; upper = "1"; lowerText = "1"; upperText = "1";
                        break;
                    case "1..*":
                        lower = "1"; upper = "-1"; lowerText = "1"; upperText = "*";
                        break;
                    case "*":
                        lower = "0"; upper = "-1"; lowerText = "0"; upperText = "*";
                        // "*" has the same bounds as "0..*", but its lower literal also uses the
                        // unlimited natural schema.
                        lowerSchema = unlimitedSchema;
                        break;
                    default:
                        // A bare integer such as "3" sets both bounds and both literal texts to
                        // "3"; any other text, such as "2..5", keeps bounds 0 and -1 and stores
                        // the whole raw text as a string literal on both ends.
                        if (int.TryParse(value, out _))
                        {
                            lower = value;
                            upper = value;
                        }
                        else
                        {
                            lower = "0";
                            upper = "-1";
                            lowerSchema = stringSchema;
                            upperSchema = stringSchema;
                        }
                        lowerText = value;
                        upperText = value;
                        break;
                }

                ExtendMethodService.TrySetDataPropertyValue(dataItem, "lower", lower);
                ExtendMethodService.TrySetDataPropertyValue(dataItem, "upper", upper);
                // Each literal is created, owned by this element and added to the tree before its
                // id is written into lowerValue or upperValue.
                DataItem lowerData = this.CreateMultiplicityData(dataItem, lowerSchema, lowerText);
                ExtendMethodService.TrySetDataPropertyValue(dataItem, "lowerValue", lowerData.Id);
                DataItem upperData = this.CreateMultiplicityData(dataItem, upperSchema, upperText);
                ExtendMethodService.TrySetDataPropertyValue(dataItem, "upperValue", upperData.Id);
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { lowerData });
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { upperData });
            }

            // Only rows whose property exists on the element are refreshed, so the property panel
            // shows the new bounds and references.
            List<string> rowNames = new List<string> { "upperValue", "upper", "lowerValue", "lower" };
            foreach (string rowName in rowNames)
            {
                if (DataExtends.TryGetDataProperty(SingleApp.Instance().CurrentWork, dataItem, rowName, out DataProperty rowProperty, false))
                {
                    GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(rowProperty.SchemaId, dataItem);
                }
            }
            // The multiplicity text is written after the derived fields, so it matches the
            // literals that were just built.
            ExtendMethodService.TrySetDataPropertyValue(dataItem, "multiplicity", value);
        }

        /// <summary>
        /// Creates a literal of the given schema owned by ownerData, sets its "value" to dValue,
        /// adds it to the owner's package when one is found, and adds its tree node; the caller
        /// stores the returned element's Id.
        /// </summary>
        private DataItem CreateMultiplicityData(DataItem ownerData, string schemaId, string dValue)
        {
            DataItem valueData = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, schemaId, ownerData.Id, null);
            ExtendMethodService.TrySetDataPropertyValue(valueData, "value", dValue);
            if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, ownerData.Id, out BusinessModel package))
            {
                DataExtends.AddNew(SingleApp.Instance().CurrentWork, package.Id, valueData);
            }
            ProductTreeServiceProxyer.Instance().AddTreeNode(valueData, TreeOperate.None);
            return valueData;
        }

        /// <summary>
        /// Both values are ';'-separated region ids, and only the difference is applied: old "a;b"
        /// with new "b;c" adds c, removes a and leaves b untouched. Except also drops duplicate
        /// ids.
        /// </summary>
        private void InterruptingEdgeChange(DataItem dataItem, string newValue, string oldValue)
        {
            List<string> oldIds = new List<string>();
            List<string> newIds = new List<string>();
            if (!string.IsNullOrEmpty(oldValue))
            {
                oldIds = GeneralExtensionClass.ToListBySplit(oldValue, ';').ToList();
            }
            if (!string.IsNullOrEmpty(newValue))
            {
                newIds = GeneralExtensionClass.ToListBySplit(newValue, ';').ToList();
            }
            List<string> addedIds = newIds.Except(oldIds).ToList();
            List<string> removedIds = oldIds.Except(newIds).ToList();

            foreach (string addedId in addedIds)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, addedId, out DataItem regionData))
                {
                    // An icon that is already on the region is deleted before the region is
                    // pointed at this edge and the icon is drawn again.
                    if (ExtendMethodService.TryGetDataProperty(regionData, "interrupts", out DataProperty _))
                    {
                        ExtendMethodService.RefreshMapElement(regionData, MapRefreshFirstType.Interrupt, MapRefreshSecondType.None, new PropertyItem("", "", "", OperType.delete));
                    }
                    ExtendMethodService.TrySetDataPropertyValue(regionData, "interrupts", dataItem.Id);
                    string handlerIcon = (SingleApp.Instance().ResourceManager as _IResourceManagerService)?.ImageService.GetSvgPathBy("ExceptionHandler.svg");
                    ExtendMethodService.RefreshMapElement(regionData, MapRefreshFirstType.Interrupt, MapRefreshSecondType.None, new PropertyItem("", "", handlerIcon));
                }
            }
            foreach (string removedId in removedIds)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, removedId, out DataItem regionData))
                {
                    // A removed region has its interrupts cleared and its icon deleted.
                    ExtendMethodService.TrySetDataPropertyValue(regionData, "interrupts", "");
                    ExtendMethodService.RefreshMapElement(regionData, MapRefreshFirstType.Interrupt, MapRefreshSecondType.None, new PropertyItem("", "", "", OperType.delete));
                }
            }
        }

        /// <summary>
        /// Gathers the Extension relations that have this element as their source, matched by exact
        /// schema id so subtypes are not included. For each pair where IsExistGeneralization
        /// reports a generalization from one to the other, the second relation is marked redundant,
        /// and sources already marked are skipped. Redundant relations are deleted from the tree,
        /// and the metaclass label is redrawn only when at least one was deleted.
        /// </summary>
        private void RefreshMetaClass(DataItem dataItem)
        {
            List<DataItem> extensions = new List<DataItem>();
            if (DataExtends.TryGetDataItemBySource(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataItem> sourceDatas))
            {
                foreach (DataItem sourceData in sourceDatas)
                {
                    if (sourceData.SchemaId == CustomizationExtend.ToSchemaId("Extension", SchemaOrigin.Uml))
                    {
                        extensions.Add(sourceData);
                    }
                }
            }
            if (extensions.Count > 0)
            {
                List<DataItem> redundant = new List<DataItem>();
                foreach (DataItem source in extensions)
                {
                    // Skipping a source that is already marked keeps it from marking further
                    // relations.
                    if (redundant.Exists(o => o.Id == source.Id))
                    {
                        continue;
                    }
                    foreach (DataItem other in extensions)
                    {
                        if (source.Id != other.Id && CustomizationExtend.IsExistGeneralization(SingleApp.Instance().CurrentWork, source.Id, other.Id))
                        {
                            // The same relation can be added more than once when several sources
                            // generalize to it.
                            redundant.Add(other);
                        }
                    }
                }
                if (redundant.Count > 0)
                {
                    ProductTreeServiceProxyer.Instance().DeleteTreeNodes(redundant, TreeOperate.None);
                    if (ExtendMethodService.TryGetPropertyDataByDataSpecification(dataItem, "Metaclass", out string metaclassValue))
                    {
                        // The Metaclass value is a ';'-separated id list; ids that do not resolve
                        // are skipped, so the names A and B give the label "[A,B]".
                        string[] metaclassIds = GeneralExtensionClass.ToListBySplit(metaclassValue, ";");
                        if (metaclassIds != null && metaclassIds.Length != 0)
                        {
                            List<string> metaclassNames = new List<string>();
                            foreach (string metaclassId in metaclassIds)
                            {
                                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, metaclassId, out DataItem metaclassData))
                                {
                                    metaclassNames.Add(metaclassData.Value);
                                }
                            }
                            ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.Metaclass, MapRefreshSecondType.None, new PropertyItem("", "", "[" + string.Join(",", metaclassNames) + "]"));
                        }
                    }
                }
            }
        }
    }
}
