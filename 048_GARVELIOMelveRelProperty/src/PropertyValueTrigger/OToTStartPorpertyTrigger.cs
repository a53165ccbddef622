/*
 * Keeps related model data, the product tree, the property grid and the diagram in step when one
 * property value of a model element changes. RefreshDataByPropertyValueChanged switches on the
 * changed property's name and hands each case to helpers, many of them imported statically from
 * ExtendMethodService, then reports whether it knew the name. The type change path is the largest:
 * ChangeType branches on the element's schema and may retype return parameters, build
 * compositions, restyle lifelines or open a port mapping dialog. That dialog's result chooses
 * between MappingPort, which rewires connectors from old ports to mapped ports, and
 * MoveConnectorAndRemovePorts, which moves them onto the element itself. Lookups go through
 * SingleApp.Instance().CurrentWork and the data access proxy, so a work must be loaded first.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using Serilog;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.PubControl.ViewModels;
using static GARVELIO.MelveRel.Extend.ExtendMethodService;

namespace GARVELIO.MelveRel.Property.PropertyValueTrigger
{
    /// <summary>
    /// Follow-up handler for a fixed set of property names; the override reports false for any name
    /// it does not list.
    /// </summary>
    public class OToTStartPorpertyTrigger:BasePropertyTrigger
    {
        public override string Key => "oTot"; // 唯一标识

        /// <summary>
        /// schema.Name is the changed property's name; newValue and oldValue are raw strings,
        /// usually an item id or a ';'-joined id list. Returns true for every listed name, even
        /// when a case body does nothing because a schema check or lookup failed, and false only
        /// from the default branch.
        /// </summary>
        public override bool RefreshDataByPropertyValueChanged(DataItem dataItem, SchemaPropertyItem schema, string newValue, string oldValue)
        {

            // Starts true and only the default branch clears it, so the early return in the
            // preCondition case also reports true.
            bool refrshedMapElement = true;

            var name = schema.Name;
            #region 修改属性值需要联动修改的
            // Matching is exact and case sensitive, so names such as "Refines", "Satisfies" and
            // "Trace From" only match that precise spelling and spacing.
            switch (name)
            {
                case "operation":
                    // Schema checks use IsGeneralizationFrom, so subtypes of Parameter or
                    // CallOperationAction take these branches as well; any other element only gets
                    // its tree node refreshed.
                    if (dataItem.SchemaId.IsGeneralizationFrom(SchemaEnum.Parameter.ToSchemaId()))
                    {//更换参数.operation属性时，需要修改owner属性
                        ChangeOwner(dataItem, newValue);
                    }
                    else if (dataItem.SchemaId.IsGeneralizationFrom(SchemaEnum.CallOperationAction.ToSchemaId()))
                    {//触发调用操作的操作名称属性
                        UpdateActionByChangeProperty(dataItem, newValue);
                    }
                    // Runs after either branch, and also when neither schema check matched.
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                    break;
                // Both names re-parent the element to the item whose id is newValue.
                case "owner":
                case "owningInstance":
                    ChangeOwner(dataItem, newValue);
                    break;
                case "outgoing":
                    ChangeOutgoingOrIncoming(dataItem, newValue, oldValue, true);
                    break;
                case "onPort":
                    RefreshCaptionOfMapElement(dataItem);
                    break;
                case "orderedMember":
                    // Mirrors a non-empty orderedMember value into the member property and,
                    // separately, into annotatedElement, each only when the element already has
                    // that data property; an empty newValue leaves both untouched.
                    if (SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, SchemaEnum.BehavioralFeature_member.ToSchemaId(), out DataProperty mem, false))
                    {
                        if (!string.IsNullOrEmpty(newValue))
                        {
                            dataItem.TrySetDataPropertyValueBy(mem.SchemaId, newValue);
                            // Refreshes only that row so the mirrored value shows in the grid.
                            GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(mem.SchemaId, dataItem);
                        }
                    }
                    // Same mirroring for annotatedElement; here the empty check runs before the
                    // lookup, unlike the member block above.
                    if (!string.IsNullOrEmpty(newValue) && SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, SchemaEnum.Table_annotatedElement.ToSchemaId(), out DataProperty annotated, false))
                    {
                        dataItem.TrySetDataPropertyValueBy(annotated.SchemaId, newValue);
                        GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(annotated.SchemaId, dataItem);
                    }
                    break;
                case "protectedNode":
                    // Elements of any other schema ignore the change and still report true.
                    if (dataItem.SchemaId.IsGeneralizationFrom(SchemaEnum.ProtocolStateMachine.ToSchemaId()))
                    {//对话时
                        ChangeLineSource(dataItem, newValue);
                    }
                    break;
                case "parameter":
                    if (dataItem.SchemaId.IsGeneralizationFrom(SchemaEnum.ActivityParameterNode.ToSchemaId()))
                    {
                        RefreshCaptionOfMapElement(dataItem);
                    }
                    break;
                case "port":
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                    break;
                case "provided":
                    {
                        // Resolves each ';'-separated interface id to its item's display value and
                        // joins the values with ';', skipping ids missing from the current work.
                        // Example: newValue "a;b" where only b resolves, with Value "IB", gives
                        // "IB", which updates the provided-interface notation.
                        string[] interIds = newValue.ToListBySplit(';');
                        string value = string.Empty;
                        foreach (string interId in interIds)
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(interId, out DataItem dItem))
                            {
                                value += dItem.Value + ';';
                            }
                        }
                        // Drops the separator appended after the last resolved name.
                        value = value.TrimEnd(';');
                        if (!string.IsNullOrEmpty(value))
                        {
                            //classifier Provide Interface.canvas
                            RefreshMapElement(dataItem, MapRefreshFirstType.ProvideInterfaceNotation, MapRefreshSecondType.FullTextDisplayModel, new PropertyItem("", "", value, OperType.Update));
                        }
                        else
                        {
                            // When no id resolves, the notation is removed rather than shown with
                            // empty text.
                            RefreshMapElement(dataItem, MapRefreshFirstType.ProvideInterfaceNotation, MapRefreshSecondType.FullTextDisplayModel, new PropertyItem("", "", "", OperType.Remove));
                        }
                    }
                    break;
                case "preCondition":
                    // For protocol transitions the guard is made to hold the same id as
                    // preCondition, read back from the element rather than taken from newValue;
                    // when the element has no preCondition property, the guard is set to an empty
                    // string.
                    if (dataItem.SchemaId.IsGeneralizationFrom(SchemaEnum.ProtocolTransition.ToSchemaId()))
                    {
                        string preConditionId = string.Empty;
                        if (TryGetDataProperty(dataItem, "preCondition", out DataProperty preCondition))
                        {
                            preConditionId = preCondition.Value;
                        }
                        // The bool result is not used; guard stays null when the element lacks the
                        // property, and the null test below covers that case.
                        TryGetDataProperty(dataItem, "guard", out DataProperty guard);
                        if (guard == null)
                        {
                            // No guard property: returns at once, reporting true, without
                            // refreshing any grid row.
                            return refrshedMapElement;
                        }
                        TrySetDataPropertyValueBy(dataItem, guard.SchemaId, preConditionId);
                        // Refreshes the guard row so the copied id is displayed.
                        GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(guard.SchemaId);
                    }
                    break;

                // These two names rebuild the table or matrix condition and pass the property name
                // along, while the three names below only call TableMatrixRefreshDatas.
                case "rowElementType":
                case "rowScope":
                    TableMatrixRefreshCondition(dataItem, schema.Name);
                    break;
                case "rowSortingMode":
                case "showFullPath":
                case "rowOwnerDisplayMode":
                    TableMatrixRefreshDatas(dataItem);
                    break;

                // Both names move the relationship's line source to the element whose id is
                // newValue.
                case "realizingClassifier":
                case "receivingPackage":
                    //改变端点
                    ChangeLineSource(dataItem, newValue);
                    break;
                // The three realizing names share AddInformationFlow, which receives both the old
                // and the new value.
                case "realizingMessage":
                case "realizingConnector":
                case "realizingActivityEdge":
                    AddInformationFlow(dataItem, newValue, oldValue);
                    break;
                // Refines and refinedBy both edit Refine relations and differ only in the boolean,
                // true here and false below; Satisfies/satisfiedBy and tracedTo/Trace From use the
                // same pairing for their relation kinds.
                case "Refines":
                    AddAndRemoveRelation(dataItem, newValue, oldValue, SchemaEnum.Refine.ToSchemaId(), true);
                    break;
                case "refinedBy":
                    AddAndRemoveRelation(dataItem, newValue, oldValue, SchemaEnum.Refine.ToSchemaId(), false);
                    break;
                case "refersTo":
                    ChangeSignatureOrRefersTo(dataItem, newValue);
                    break;
                case "represents":
                    RepresentsOfActivityPartitionByPropertyChanged(dataItem, newValue, oldValue);
                    break;
                case "required":
                    {
                        // Same id-to-name join as the provided case, but drives the
                        // required-interface notation.
                        string[] interIds = newValue.ToListBySplit(';');
                        string value = string.Empty;
                        foreach (string interId in interIds)
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(interId, out DataItem dItem))
                            {
                                value += dItem.Value + ';';
                            }
                        }
                        value = value.TrimEnd(';');
                        if (!string.IsNullOrEmpty(value))
                        {
                            RefreshMapElement(dataItem, MapRefreshFirstType.RequireInterfaceNotation, MapRefreshSecondType.FullTextDisplayModel, new PropertyItem("", "", value, OperType.Update));
                        }
                        else
                        {
                            RefreshMapElement(dataItem, MapRefreshFirstType.RequireInterfaceNotation, MapRefreshSecondType.FullTextDisplayModel, new PropertyItem("", "", "", OperType.Remove));
                        }
                    }
                    break;
                // The three redefined names share one body, which rewrites redefinedElement in its
                // ';'-joined form and refreshes its grid row.
                case "redefinedNode":
                case "redefinedEdge":
                case "redefinedVertex":
                    // Needs the element's actual schema property list to find the id of the
                    // redefinedElement row for the grid refresh.
                    if (SingleApp.Instance().CurrentWork.TryGetActualSchemaProperty(dataItem.Id, out List<SchemaPropertyItem> schemas))
                    {
                        List<string> redefined = new List<string>();
                        if (ExtendMethodService.TryGetDataProperty(dataItem, "redefinedElement", out DataProperty e))
                        {
                            redefined = e.Value.ToListBySplit(';').ToList();
                        }
                        ExtendMethodService.TrySetDataPropertyValue(dataItem, "redefinedElement", string.Join(";", redefined));
                        var redefinedElementSchema = schemas.Find(o => o.Name == "redefinedElement");
                        if (redefinedElementSchema != null)
                        {
                            GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(redefinedElementSchema.Id);
                        }
                    }
                    break;
                case "redefinedInterface":
                    // Interfaces only: appends newValue to both the redefinedClassifier list and
                    // the redefinedElement list and writes each back joined by ';'. Example:
                    // redefinedClassifier "a" with newValue "b" becomes "a;b"; a missing property
                    // starts from an empty list and gives just "b". Ids already in a list are not
                    // filtered out, so choosing the same interface twice stores it twice.
                    if (SingleApp.Instance().CurrentWork.TryGetActualSchemaProperty(dataItem.Id, out List<SchemaPropertyItem> interfaceschema)
                        && dataItem.SchemaId.IsGeneralizationFrom(SchemaEnum.Interface.ToSchemaId()))
                    {
                        List<string> redefinedClassifier = new List<string>();
                        List<string> redefinedElement = new List<string>();
                        // Schema entries are looked up by name so their ids can be used for the
                        // grid refresh; either may be null.
                        SchemaPropertyItem redefined = interfaceschema.Find(o => o.Name == "redefinedElement");
                        SchemaPropertyItem classifier = interfaceschema.Find(o => o.Name == "redefinedClassifier");
                        if (ExtendMethodService.TryGetDataProperty(dataItem, "redefinedClassifier", out DataProperty redefinedC))
                        {
                            redefinedClassifier = redefinedC.Value.ToListBySplit(';').ToList();
                        }
                        if (ExtendMethodService.TryGetDataProperty(dataItem, "redefinedElement", out DataProperty redefinedE))
                        {
                            redefinedElement = redefinedE.Value.ToListBySplit(';').ToList();
                        }
                        redefinedClassifier.Add(newValue.ToString());
                        redefinedElement.Add(newValue.ToString());
                        ExtendMethodService.TrySetDataPropertyValue(dataItem, "redefinedClassifier", string.Join(";", redefinedClassifier));
                        ExtendMethodService.TrySetDataPropertyValue(dataItem, "redefinedElement", string.Join(";", redefinedElement));
                        // Grid rows are refreshed only for properties that the schema list
                        // actually contains.
                        if (redefined != null)
                        {
                            GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(redefined.Id);
                        }
                        if (classifier != null)
                        {
                            GlobalInterfaceController.Instance().PropertyOperate.RefreshPropertyRow(classifier.Id);
                        }
                    }
                    break;
                // The supplier end of a relationship is its line target.
                case "supplier":
                    ChangeLineTarget(dataItem, newValue);
                    break;
                // View and filter settings of tables and matrices all rebuild the condition,
                // passing the property name so the helper can tell which setting changed.
                case "showScope":
                case "showParameters":
                case "readOnly":
                case "typeIncludeSubtypes":
                case "filterAreaExpanded":
                case "showElementNumbers":
                case "suppressedElements":
                case "showRelationCriterion":
                case "showInnerDependencies":
                case "showFilter":
                case "showLegend":
                case "showElementType":
                case "removedElements":
                case "suppressCriteriaArea":
                case "showElement":
                case "showContext":
                case "showAppliedStereotypes":
                case "rowTypeIncludeSubtypes":
                case "relationCriterion":
                    TableMatrixRefreshCondition(dataItem, schema.Name);
                    break;
                case "scope":
                    // For variables, scope is treated as the owner; for any other element, scope
                    // is a table or matrix setting.
                    if (dataItem.SchemaId.IsGeneralizationFrom(SchemaEnum.Variable.ToSchemaId()))
                    {
                        ChangeOwner(dataItem, newValue);
                    }
                    else
                    {
                        TableMatrixRefreshCondition(dataItem, schema.Name);
                    }
                    break;
                case "signal":
                    // Same pattern as operation: only send signal actions update their action, but
                    // every element gets its tree node refreshed.
                    if (dataItem.SchemaId.IsGeneralizationFrom(SchemaEnum.SendSignalAction.ToSchemaId()))
                    {
                        UpdateActionByChangeProperty(dataItem, newValue);
                    }
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                    break;
                case "structuralFeature":
                    RefreshCaptionOfMapElement(dataItem);
                    break;
                case "stateInvariant":
                    // Converts the expression value to its body text and shows it as the state's
                    // invariant; elements that are not states ignore the change.
                    if (dataItem.SchemaId.IsGeneralizationFrom(SchemaEnum.State.ToSchemaId()))
                    {
                        string body = newValue.ExpressToBody();
                        RefreshMapElement(dataItem, MapRefreshFirstType.StateInvariant, MapRefreshSecondType.FullTextDisplayModel, new PropertyItem("", body, body));
                    }
                    break;
                case "submachine":
                    // Clearing submachine marks the element as not a submachine state and, when
                    // isComposite parses as false, as a simple state; an unparseable isComposite
                    // also parses as false. If the isComposite property is missing, isSimple is
                    // left unchanged.
                    if (string.IsNullOrEmpty(newValue))
                    {
                        TrySetDataPropertyValue(dataItem, "isSubmachineState", false.ToString());
                        if (TryGetDataProperty(dataItem, "isComposite", out DataProperty data))
                        {
                            bool.TryParse(data.Value, out bool isComposite);
                            if (!isComposite)
                            {
                                TrySetDataPropertyValue(dataItem, "isSimple", true.ToString());
                            }
                        }
                        RefreshMapElement(dataItem, MapRefreshFirstType.SubmachineType, MapRefreshSecondType.FullTextDisplayModel, new PropertyItem("", OperType.Remove));
                    }
                    else
                    {
                        // Setting any submachine clears isSimple, whatever isComposite holds.
                        TrySetDataPropertyValue(dataItem, "isSubmachineState", true.ToString());
                        TrySetDataPropertyValue(dataItem, "isSimple", false.ToString());
                        RefreshMapElement(dataItem, MapRefreshFirstType.SubmachineType, MapRefreshSecondType.FullTextDisplayModel, new PropertyItem("", OperType.Add));
                    }
                    // Grid, caption, tree name and icon are refreshed after the flags are written,
                    // so every view reads the updated flags.
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(dataItem);
                    ExtendMethodService.RefreshCaptionOfMapElement(dataItem);
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem);
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeImage(dataItem);
                    // Receives both the new and the previous submachine id.
                    SetActiveHyperlinkByBehavior(dataItem, newValue, oldValue);
                    break;

                case "source":
                    ChangeLineSource(dataItem, newValue);
                    break;
                case "specific":
                    ChangeLineSource(dataItem, newValue);
                    break;
                case "Satisfies":
                    AddAndRemoveRelation(dataItem, newValue, oldValue, SchemaEnum.Satisfy.ToSchemaId(), true);
                    break;
                case "satisfiedBy":
                    AddAndRemoveRelation(dataItem, newValue, oldValue, SchemaEnum.Satisfy.ToSchemaId(), false);
                    break;
                case "symbol":
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                    break;
                case "specification":
                    // Legend items are skipped; other elements have their diagram element item
                    // updated through ModifyElementItem.
                    if (!dataItem.SchemaId.IsGeneralizationFrom("LegendItem"))
                    {
                        ExtendMethodService.ModifyElementItem(dataItem);
                    }
                    break;
                case "selector":
                    //类型属性
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                    break;
                case "signature":
                    ChangeSignatureOrRefersTo(dataItem, newValue);
                    // After the value items are rebuilt, the message sort is kept in line with the
                    // signature kind; an unresolved signature id stops here.
                    if (!SingleApp.Instance().CurrentWork.TryGetDataItem(newValue, out DataItem eventData))
                    {
                        break;
                    }
                    string sort=string.Empty;
                    // A missing messageSort property leaves sort empty, which matches none of the
                    // comparisons below.
                    if (TryGetDataProperty(dataItem, SchemaEnum.Message_messageSort.ToSchemaId(),out DataProperty messageSort))
                    {
                        sort = messageSort.Value;
                    }
                    // A signal signature turns synchCall or asynchCall into asynchSignal; an
                    // operation signature turns asynchSignal into synchCall. Any other sort value,
                    // and any other signature kind, is left alone.
                    if (eventData.SchemaId.IsGeneralizationFrom(SchemaEnum.Signal.ToSchemaId()))
                    {
                        if (sort== MessageSortEnum.synchCall.ToString() || sort==MessageSortEnum.asynchCall.ToString())
                        {
                            ExtendMethodService.TrySetDataPropertyValue(dataItem, SchemaEnum.Message_messageSort.ToSchemaId(), MessageSortEnum.asynchSignal.ToString());
                            MessageChange(dataItem, MessageSortEnum.asynchSignal.ToString(),sort);
                        }
                    }
                    else if(eventData.SchemaId.IsGeneralizationFrom(SchemaEnum.Operation.ToSchemaId()))
                    {
                        if(sort == MessageSortEnum.asynchSignal.ToString())
                        {
                            ExtendMethodService.TrySetDataPropertyValue(dataItem, SchemaEnum.Message_messageSort.ToSchemaId(), MessageSortEnum.synchCall.ToString());
                            MessageChange(dataItem, MessageSortEnum.synchCall.ToString(), sort);
                        }
                    }
                    break;
                case "state":
                    // A state invariant rebinds its invariant constraint to the chosen state; any
                    // other element is re-parented to it.
                    if (dataItem.SchemaId.IsGeneralizationFrom(SchemaEnum.StateInvariant.ToSchemaId()))
                    {
                        StateInvariantSelectState(dataItem, newValue);
                    }
                    else
                    {
                        ChangeOwner(dataItem, newValue);
                    }
                    break;

                case "stateMachine":
                    ChangeOwner(dataItem, newValue);
                    break;
                case "spacing":
                    // The raw string is passed on unparsed as the lifeline width.
                    RefreshMapElement(dataItem, MapRefreshFirstType.LifeLineWidth, MapRefreshSecondType.FullTextDisplayModel, new PropertyItem("", "", newValue));
                    break;
                case "selected":
                    // bool.TryParse ignores case, so "True" and "true" send "1"; any text that
                    // does not parse sends "0".
                    bool.TryParse(newValue, out bool isSelected);
                    RefreshMapElement(dataItem, MapRefreshFirstType.LifeLineDisplay, MapRefreshSecondType.FullTextDisplayModel, new PropertyItem("", "", isSelected ? "1" : "0"));
                    break;
                case "subject":
                    // ChangeRelevanceProperty receives both values and the UseCase schema id.
                    ChangeRelevanceProperty(dataItem, newValue, oldValue, SchemaEnum.UseCase.ToSchemaId());
                    break;
                case "substitutingClassifier":
                    //改变端点
                    ChangeLineSource(dataItem, newValue);
                    break;

                case "specificDiagrams":
                    // Both legend names hand old and new values to LegendService.
                    LegendService.Instance().LegendSpecificDiagrams(dataItem, newValue, oldValue);
                    break;

                case "specificElements":
                    LegendService.Instance().LegendItemSpecificElements(dataItem, newValue, oldValue);
                    break;

                case "target":
                    ChangeLineTarget(dataItem, newValue);
                    break;
                case "type":
                    ChangeType(dataItem, newValue, oldValue);
                    break;
                case "trigger":
                    #region Event Occurrence.Trigger的触发事件类型 参考ProcessService throughWaypointByTaggedValueValueChange
                    // hasEvent starts true and is cleared only when an accept event action's new
                    // trigger resolves to a time event. In that case full-text mode gets "1" and
                    // time-event mode gets "0"; otherwise it is the reverse. An id that does not
                    // resolve, or an element that is not an accept event action, takes the default
                    // pair.
                    bool hasEvent = true;
                    if (dataItem.SchemaId.IsGeneralizationFrom(SchemaEnum.AcceptEventAction.ToSchemaId()))
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(newValue, out DataItem mevent))
                        {
                            if (mevent.SchemaId.IsGeneralizationFrom(SchemaEnum.TimeEvent.ToSchemaId()))//时间事件
                            {
                                RefreshMapElement(dataItem, MapRefreshFirstType.AcceptEventActionTiggerType, MapRefreshSecondType.FullTextDisplayModel, new PropertyItem("", "", "1"));
                                RefreshMapElement(dataItem, MapRefreshFirstType.AcceptEventActionTiggerType, MapRefreshSecondType.TimeEventDisplayModel, new PropertyItem("", "", "0"));
                                hasEvent = false;
                            }
                        }
                    }
                    if (hasEvent)
                    {
                        RefreshMapElement(dataItem, MapRefreshFirstType.AcceptEventActionTiggerType, MapRefreshSecondType.FullTextDisplayModel, new PropertyItem("", "", "0"));
                        RefreshMapElement(dataItem, MapRefreshFirstType.AcceptEventActionTiggerType, MapRefreshSecondType.TimeEventDisplayModel, new PropertyItem("", "", "1"));
                    }
                    #endregion
                    // Runs for every element after the display pair has been chosen.
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem);
                    ExtendMethodService.ModifyElementItem(dataItem);
                    break;
                // Trace From passes false and tracedTo passes true to the same relation helper.
                case "Trace From":
                    AddAndRemoveRelation(dataItem, newValue, oldValue, SchemaEnum.Trace.ToSchemaId(), false);
                    break;
                case "tracedTo":
                    AddAndRemoveRelation(dataItem, newValue, oldValue, SchemaEnum.Trace.ToSchemaId(), true);
                    break;
                case "text":
                    // Inactive elements show the text directly and rename their tree node. Other
                    // elements refresh the tagged value shown below them, found as the data
                    // property whose schema id equals the changed schema's id, and stop if that
                    // property is missing.
                    if (dataItem.SchemaId.IsGeneralizationFrom(SchemaEnum.Inactive.ToSchemaId()))
                    {
                        RefreshMapElement(dataItem, MapRefreshFirstType.InactiveElementDisplayText, MapRefreshSecondType.FullTextDisplayModel, new PropertyItem(null, null, newValue));
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem);
                    }
                    else
                    {
                        var currentProperty = dataItem.DataProperties.Find(o => o.SchemaId == schema.Id);
                        if (currentProperty == null)
                        {
                            break;
                        }

                        // PropertyItem carries the property id, the new value and the display text
                        // that GetTextOfTaggedValue builds from the property.
                        RefreshMapElement(dataItem, MapRefreshFirstType.TaggedValueBottom, MapRefreshSecondType.TaggedValueSetting, new PropertyItem(currentProperty.Id, newValue, GetTextOfTaggedValue(currentProperty)));
                    }
                    break;
                case "title":
                    // Only components rename their tree node; any other element breaks out and
                    // still reports true.
                    if (!dataItem.SchemaId.IsGeneralizationFrom(SchemaEnum.Component.ToSchemaId()))
                    {
                        break;
                    }
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem);
                    break;
                case "titled":
                    // Same parse rule as selected: "1" only when the value parses as true.
                    bool.TryParse(newValue, out bool titled);
                    RefreshMapElement(dataItem, MapRefreshFirstType.LifeLinePrintTitle, MapRefreshSecondType.FullTextDisplayModel, new PropertyItem(null, null, titled ? "1" : "0"));
                    break;
                default:
                    // Any unlisted name ends here and reports false.
                    refrshedMapElement = false;
                    break;
            }
            #endregion
            // The single exit apart from the preCondition early return.
            return refrshedMapElement;
        }
        /// <summary>
        /// 类型属性改变后的联动
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="newValue"></param>
        /// <param name="oldValue"></param>
        private void ChangeType(DataItem dataItem, string newValue, string oldValue)
        {
            // The access service is fetched once; hasAccess gates only the queries for children or
            // associated items, and the rest of each branch still runs when it is false.
            IDataItemAccess itemAccess = null;
            bool hasAccess = DataAccessService.GetProxy().GetService<IDataItemAccess>(out itemAccess);
            // Branches are tested in the order Port, Property, Pin, Operation,
            // ActivityParameterNode, Parameter, ConnectableElement, so an element matching several
            // takes only the first. Every path then syncs equalRef copies and redisplays the grid
            // at the end.
            if (dataItem.SchemaId.IsGeneralizationFrom(SchemaEnum.Port.ToSchemaId()))
            {
                // Any actual change of type clears both the provided and the required interface
                // notations of the port.
                if (newValue != oldValue)
                {
                    RefreshMapElement(dataItem, MapRefreshFirstType.ProvideInterfaceNotation, MapRefreshSecondType.FullTextDisplayModel, new PropertyItem("", "", "", OperType.Remove));
                    RefreshMapElement(dataItem, MapRefreshFirstType.RequireInterfaceNotation, MapRefreshSecondType.FullTextDisplayModel, new PropertyItem("", "", "", OperType.Remove));
                }
                // Ports passing one of these three schema checks get their direction recomputed
                // from the new type.
                if (dataItem.SchemaId.IsGeneralizationFrom(SchemaEnum.Port.ToSchemaId(), true)
                    || dataItem.SchemaId.IsGeneralizationFrom("ProxyPort".ToSchemaId())
                    || dataItem.SchemaId.IsGeneralizationFrom("FullPort".ToSchemaId()))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(newValue, out DataItem typeItem))
                    {
                        // Only a Block type yields a direction, from GetPortDirectionByType; a
                        // resolved type that is not a Block leaves the stored direction and its
                        // display unchanged.
                        if (typeItem.SchemaId.IsGeneralizationFrom("Block".ToSchemaId()) && DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess propertyAccess))
                        {
                            string direction = propertyAccess.GetPortDirectionByType(typeItem.Id);
                            // A conjugated port swaps "in" and "out"; for example, a Block giving
                            // "in" ends up stored and shown as "out". Any other direction text
                            // stays as is, and a missing or unparseable isConjugated counts as not
                            // conjugated.
                            if (TryGetDataProperty(dataItem, "isConjugated", out DataProperty conjugated) && bool.TryParse(conjugated.Value, out bool isConjugated))
                            {
                                if (isConjugated)
                                {//反向端口方向取反
                                    switch (direction)
                                    {
                                        case "in":
                                            direction = "out";
                                            break;
                                        case "out":
                                            direction = "in";
                                            break;
                                    }
                                }
                            }
                            // The display gets the code from ConvertToByDirection, while the data
                            // property stores the direction text itself.
                            RefreshMapElement(dataItem, MapRefreshFirstType.PortDirection, MapRefreshSecondType.FullTextDisplayModel, new PropertyItem("", "", ConvertToByDirection(direction).ToString()));
                            TrySetDataPropertyValue(dataItem, "direction", direction);
                        }
                    }
                    else
                    {
                        // When the new type id does not resolve, the display resets to "0" and the
                        // stored direction is cleared.
                        RefreshMapElement(dataItem, MapRefreshFirstType.PortDirection, MapRefreshSecondType.FullTextDisplayModel, new PropertyItem("", "", "0"));
                        TrySetDataPropertyValue(dataItem, "direction", "");
                    }
                    // Only a port that had a type before gets its part division line refreshed.
                    if (!string.IsNullOrEmpty(oldValue))
                    {
                        RefreshMapElement(dataItem, MapRefreshFirstType.PartDivisionLine, MapRefreshSecondType.FullTextDisplayModel, null);
                    }
                }
                // Runs for every port, including ports that failed the three checks above;
                // lifelines associated with the port then take the new type's stereotypes.
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                RefreshLifeByTypeChanged(dataItem, newValue);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(SchemaEnum.Property.ToSchemaId()))
            {
                // A previous type means the type compartment has to be refreshed.
                if (!string.IsNullOrEmpty(oldValue))
                {
                    RefreshMapElement(dataItem, MapRefreshFirstType.PropertyTypeCompartment, MapRefreshSecondType.FullTextDisplayModel, null);
                }
                // The active display is "True" only when the new type resolves and its isActive
                // parses as true; a missing type, a missing property or any other text shows
                // "False".
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(newValue, out DataItem newType))
                {
                    if (TryGetDataProperty(newType, "isActive", out DataProperty active) && bool.TryParse(active.Value, out bool isActive) && isActive)
                    {
                        RefreshMapElement(dataItem, MapRefreshFirstType.PropertyActiveDisplay, MapRefreshSecondType.FullTextDisplayModel, new PropertyItem(null, null, "True"));
                    }
                    else
                    {
                        RefreshMapElement(dataItem, MapRefreshFirstType.PropertyActiveDisplay, MapRefreshSecondType.FullTextDisplayModel, new PropertyItem(null, null, "False"));
                    }
                }
                else
                {
                    RefreshMapElement(dataItem, MapRefreshFirstType.PropertyActiveDisplay, MapRefreshSecondType.FullTextDisplayModel, new PropertyItem(null, null, "False"));
                }
                RefreshCaptionOfMapElement(dataItem);
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                // With a new type, the constraint from the resolved constraint block is shown and
                // the stereotype label becomes "constraint"; clearing the type removes both. The
                // label is set even when the type id does not resolve.
                if (dataItem.SchemaId.IsGeneralizationFrom("ConstraintProperty".ToSchemaId()))
                {
                    if (!string.IsNullOrEmpty(newValue))
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(newValue, out DataItem constraintBlock))
                        {
                            ShowConstraint(dataItem, constraintBlock);
                        }
                        RefreshMapElement(dataItem, MapRefreshFirstType.StereotypeDefinition, MapRefreshSecondType.FullTextDisplayModel, new PropertyItem("", "", "constraint"));
                    }
                    else
                    {
                        RefreshConstraint(dataItem, OperType.Remove, "");
                        RefreshMapElement(dataItem, MapRefreshFirstType.StereotypeDefinition, MapRefreshSecondType.FullTextDisplayModel, null);
                    }
                }
                RefreshLifeByTypeChanged(dataItem, newValue);
                // IterationAssociationByChangeType only acts when oldValue is empty, that is, when
                // a part property gets its first type.
                if (dataItem.SchemaId.IsGeneralizationFrom("PartProperty".ToSchemaId()))
                {
                    IterationAssociationByChangeType(dataItem, newValue, oldValue);
                }
                // On a retype of a property that is an end of an association, the association's
                // other end is moved over to the new type.
                if (!string.IsNullOrEmpty(oldValue) && IsCreatedByAssociation(dataItem, out DataItem association, out bool isLineStart))
                {
                    ReverseLogicProcessByType(dataItem, association, isLineStart, newValue);
                }
                // If the previous type owned ports and the new type resolves, the port mapping
                // dialog opens; its outcome decides whether connectors go to mapped ports or onto
                // this property.
                if (!string.IsNullOrEmpty(oldValue) && SingleApp.Instance().CurrentWork.TryGetDataItem(oldValue, out DataItem oldType))
                {
                    if (hasAccess)
                    {
                        List<DataItem> ports = itemAccess.GetChildDataItemsByGeneralSchemaId(oldType.Id, SchemaEnum.Port.ToSchemaId());
                        if (ports != null && ports.Count > 0 && SingleApp.Instance().CurrentWork.TryGetDataItem(newValue, out DataItem newTypeItem))
                        {//旧类型有端口，打开端口映射窗口
                            PortMappingSetOfForm(dataItem, oldType, newTypeItem);
                        }
                    }
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("Pin".ToSchemaId()))
            {
                // A pin's new type spreads to items linked to it by equalRef that have no type
                // property yet; items that already have one are skipped, along with everything
                // reached through them.
                RefreshCaptionOfMapElement(dataItem);
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem);
                if (hasAccess)
                {
                    // Each item here is linked to the pin with the pin as target of an equalRef
                    // relation.
                    List<DataItem> equalList = itemAccess.GetAssociatedDataItemByTarget(dataItem.Id, "equalRef");
                    if (equalList?.Count > 0)
                    {
                        foreach (DataItem equalItem in equalList)
                        {
                            if (!TryGetDataProperty(equalItem, "type", out DataProperty _))
                            {
                                TrySetDataPropertyValue(equalItem, "type", newValue);
                                ProductTreeServiceProxyer.Instance().ModifyTreeNode(equalItem);
                                if (equalItem.SchemaId.IsGeneralizationFrom(SchemaEnum.Parameter.ToSchemaId()))
                                {
                                    // Other items linked by equalRef from this parameter, except
                                    // the parameter itself, get the same type.
                                    List<DataItem> sourceList = itemAccess.GetAssociatedDataItemBySource(equalItem.Id, "equalRef", "");
                                    if (sourceList?.Count > 0)
                                    {
                                        foreach (DataItem source in sourceList)
                                        {
                                            if (source.Id != equalItem.Id)
                                            {
                                                TrySetDataPropertyValue(source, "type", newValue);
                                                ProductTreeServiceProxyer.Instance().ModifyTreeNode(source);
                                            }
                                        }
                                    }
                                    // The pin itself, plus activity parameter nodes and lifelines
                                    // linked to the parameter, get the type, their stereotype
                                    // display and their tree node refreshed.
                                    List<DataItem> refreshList = new List<DataItem>() { dataItem };
                                    List<DataItem> targetList = itemAccess.GetAssociatedDataItemByTarget(equalItem.Id, "");
                                    if (targetList?.Count > 0)
                                    {
                                        foreach (DataItem target in targetList)
                                        {
                                            if (target.SchemaId.IsGeneralizationFrom(SchemaEnum.ActivityParameterNode.ToSchemaId()) || target.SchemaId.IsGeneralizationFrom(SchemaEnum.Lifeline.ToSchemaId()))
                                            {
                                                refreshList.Add(target);
                                            }
                                        }
                                    }
                                    foreach (DataItem refreshItem in refreshList)
                                    {
                                        TrySetDataPropertyValue(refreshItem, "type", newValue);
                                        RefreshStereotype(refreshItem, newValue);
                                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(refreshItem);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(SchemaEnum.Operation.ToSchemaId()))
            {
                // An operation's type is stored on its return parameter: the first child parameter
                // whose direction is "return" gets the new type. When none exists, or the access
                // service is unavailable, a new return parameter is created under the operation,
                // even for an empty newValue.
                bool hasReturn = false;
                if (hasAccess)
                {
                    foreach (DataItem parameter in itemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, SchemaEnum.Parameter.ToSchemaId()))
                    {
                        if (TryGetDataProperty(parameter, "direction", out DataProperty direction) && direction.Value == "return")
                        {//修改返回参数的类型
                            TrySetDataPropertyValueBy(parameter, "type", newValue);
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(parameter);
                            hasReturn = true;
                            // Only the first return parameter found is updated.
                            break;
                        }
                    }
                }
                if (!hasReturn)
                {//创建返回参数
                    // Created under the operation's id; type and direction are written after
                    // creation, then its tree name is refreshed.
                    DataItem returnParameter = DataCreationService.GetService<INonRelationalDataCreation>(SchemaEnum.Parameter.ToSchemaId()).CreateNew(dataItem.Id);
                    TrySetDataPropertyValue(returnParameter, "type", newValue);
                    TrySetDataPropertyValue(returnParameter, "direction", "return");
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(returnParameter);
                }
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(SchemaEnum.ActivityParameterNode.ToSchemaId()))
            {
                // Restyles the node, then pushes the type to the parameter named in its parameter
                // property and on to that parameter's equalRef copies.
                RefreshStereotype(dataItem, newValue);
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                if (TryGetDataProperty(dataItem, "parameter", out DataProperty parameterProperty) && SingleApp.Instance().CurrentWork.TryGetDataItem(parameterProperty.Value, out DataItem parameterItem))
                {
                    TrySetDataPropertyValue(parameterItem, "type", newValue);
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(parameterItem);
                    SyncRefreshEqualRefData(parameterItem, "type", newValue);
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(SchemaEnum.Parameter.ToSchemaId()))
            {
                // Counterpart of the node case: the parameter, and nodes or lifelines linked to
                // it, get the type and a restyle.
                if (hasAccess)
                {
                    List<DataItem> refreshList = new List<DataItem>() { dataItem };
                    List<DataItem> targetList = itemAccess.GetAssociatedDataItemByTarget(dataItem.Id, "");
                    if (targetList?.Count > 0)
                    {
                        foreach (DataItem target in targetList)
                        {
                            if (target.SchemaId.IsGeneralizationFrom(SchemaEnum.ActivityParameterNode.ToSchemaId()) || target.SchemaId.IsGeneralizationFrom(SchemaEnum.Lifeline.ToSchemaId()))
                            {
                                refreshList.Add(target);
                            }
                        }
                    }
                    foreach (DataItem refreshItem in refreshList)
                    {
                        TrySetDataPropertyValue(refreshItem, "type", newValue);
                        RefreshStereotype(refreshItem, newValue);
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(refreshItem);
                    }
                }
                // Runs even when the access service is unavailable.
                RefreshOwningOperation(dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("ConnectableElement".ToSchemaId()))
            {
                // Other connectable elements only restyle their associated lifelines.
                RefreshLifeByTypeChanged(dataItem, newValue);
            }
            else
            {
                // Any other schema only gets its tree node refreshed.
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
            }
            // Runs after every branch, so equalRef copies of the element itself receive the new
            // type too.
            SyncRefreshEqualRefData(dataItem, "type", newValue);
            GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(dataItem);
        }
        #region 类型改变联动后续 新的类型 1.创建过程端口映射窗口
        /// <summary>
        /// 创建端口映射过程窗口
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="oldItem"></param>
        /// <param name="newItem"></param>
        private async void PortMappingSetOfForm(DataItem dataItem, DataItem oldItem, DataItem newItem)
        {
            // The view model is built from the element's display value and both type items before
            // the view is shown.
            var viewModel = new PortMappingViewModel();
            var view = new PortMappingView(viewModel);
            viewModel.InitData(dataItem.Value, oldItem, newItem);
            // The main window serves as dialog owner; it is null outside a classic desktop
            // lifetime.
            var lifetime = Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
            var mainWindow = lifetime?.MainWindow;
            var result = Ursa.Controls.DialogResult.None;
            using var cts = new CancellationTokenSource();

            // On the UI thread, the dialog is posted and a nested dispatcher loop runs until the
            // dialog's continuation cancels the token, so this method waits for the user's choice
            // before going on. Off the UI thread nothing is shown and result stays None.
            if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
            {
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    view.ShowDialog<Ursa.Controls.DialogResult>(mainWindow).ContinueWith(t =>
                    {
                        // Reads the finished dialog's result, then cancels the token to end the
                        // nested loop.
                        result = t.Result;
                        cts.Cancel();
                    });
                });

                Avalonia.Threading.Dispatcher.UIThread.MainLoop(cts.Token);
            }
            // OK maps ports by the user's choices; any other result, including None, moves
            // connectors from the old type's ports onto the element.
            if (result == Ursa.Controls.DialogResult.OK)
            {
                MappingPort(dataItem, viewModel.MappingResult, oldItem.Id);
            }
            else
            {
                RefreshConnector(dataItem);
                MoveConnectorAndRemovePorts(dataItem, oldItem.Id);
            }
        }
        /// <summary>
        /// 创建并列关系的部分级联
        ///
        /// </summary>
        /// <param name="data"></param>
        /// <param name="newValue"></param>
        /// <param name="oldValue"></param>
        private void IterationAssociationByChangeType(DataItem data, string newValue, string oldValue)
        {
            // Acts only when the part had no type before and its package owner is found. Creates a
            // Direct Composition item, links the part to it as line end, and adds a near-end
            // property as line start.
            if (string.IsNullOrEmpty(oldValue) && DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, data.Id, out BusinessModel package))
            {
                //服务-受约束特性<->并列约束
                DataItem dComposition = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "Direct Composition".ToSchemaId(), package.Id);
                // Source is the part's owner and target is the new type id.
                dComposition.SourceId = data.OwnerId;
                dComposition.TargetId = newValue;
                DataExtends.AddNew(SingleApp.Instance().CurrentWork, package.Id, dComposition);
                ProductTreeServiceProxyer.Instance().AddTreeNode(dComposition);
                // A createRef relation whose value is lineEnd ties the composition to the part;
                // IsCreatedByAssociation searches for createRef relations with lineStart or
                // lineEnd values.
                DataRelation relationAndHaveCond = new DataRelation();
                relationAndHaveCond.SourceId = dComposition.Id; relationAndHaveCond.TargetId = data.Id;
                relationAndHaveCond.RelationType = InternalRelationType.createRef.ToString();
                relationAndHaveCond.Value = ConnectorEndType.lineEnd.ToString();
                DataExtends.AddNew(SingleApp.Instance().CurrentWork, package.Id, relationAndHaveCond);
                //服务.属性-并列约束.属性
                DataItem dPropertySource = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, SchemaEnum.Property.ToSchemaId(), dComposition.Id);
                if (dPropertySource != null)
                {
                    // Added to the package before its values are set; its createRef relation uses
                    // lineStart, and aggregation none with isNavigable false are written as text.
                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, package.Id, dPropertySource);
                    dPropertySource.TrySetDataPropertyValue("type", data.OwnerId);
                    dPropertySource.TrySetDataPropertyValue("aggregation", AggregationKindEnum.none.ToString());
                    dPropertySource.TrySetDataPropertyValue("isNavigable", false.ToString());
                    DataRelation relationBDSource = new DataRelation();
                    relationBDSource.SourceId = dComposition.Id; relationBDSource.TargetId = dPropertySource.Id;
                    relationBDSource.RelationType = InternalRelationType.createRef.ToString();
                    relationBDSource.Value = ConnectorEndType.lineStart.ToString();
                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, package.Id, relationBDSource);
                    ProductTreeServiceProxyer.Instance().AddTreeNode(dPropertySource);
                }
            }
        }
        /// <summary>
        /// 修改类关联相关的类型
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="id"></param>
        private void RefreshStereotype(DataItem dataItem, string id)
        {
            // An empty id clears the stereotype label and the polygon display; a non-empty id that
            // does not resolve changes nothing.
            if (string.IsNullOrEmpty(id))
            {
                RefreshMapElement(dataItem, MapRefreshFirstType.StereotypeDefinition, MapRefreshSecondType.FullTextDisplayModel,
                                                                                             new PropertyItem("", "", "", OperType.Remove));
                RefreshMapElement(dataItem, MapRefreshFirstType.ModelElementPolygonDisplay, MapRefreshSecondType.FullTextDisplayModel,
                                                                                                              new PropertyItem("", "", ""));
            }
            else
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem dataType))
                {
                    // Reads the applied stereotypes of the type item, not of the element, and
                    // shows them on the element.
                    if (TryGetDataProperty(dataType, PackageableElementEnum.NamedElement_appliedStereotype.ToSchemaId(), out DataProperty property))
                    {
                        List<PropertyItem> items = new List<PropertyItem>();
                        string[] ids = property.Value.ToListBySplit(';');
                        string text = string.Empty;
                        foreach (string element in ids)
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(element, out DataItem keyword))
                            {
                                // Stereotype entries contribute their keyword, or their own value
                                // when no keyword is found; empty texts are skipped.
                                if(keyword.SchemaId.IsGeneralizationFrom(SchemaEnum.Stereotype.ToSchemaId()))
                                {
                                    if (CustomizationExtend.TryGetKeyword(SingleApp.Instance().CurrentWork, keyword, out string metaRights))
                                        text = metaRights;
                                    else
                                        text = keyword.Value;
                                    if (!string.IsNullOrEmpty(text))
                                    {
                                        items.Add(new PropertyItem("", "", text));
                                    }
                                    continue;
                                }
                                // Other entries are followed through the value of their first data
                                // property to another item, whose keyword or value is used in the
                                // same way.
                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(keyword.DataProperties[0].Value, out DataItem key))
                                {
                                    if (CustomizationExtend.TryGetKeyword(SingleApp.Instance().CurrentWork, key, out string metaRights))
                                        text = metaRights;
                                    else
                                        text = key.Value;
                                    if (!string.IsNullOrEmpty(text))
                                    {
                                        items.Add(new PropertyItem("", "", text));
                                    }
                                }
                            }
                        }
                        // With at least one label the polygon display gets the element's own
                        // schema id; otherwise both displays are cleared.
                        if (items.Count > 0)
                        {
                            RefreshMapElement(dataItem, MapRefreshFirstType.StereotypeDefinition, MapRefreshSecondType.FullTextDisplayModel, items.ToArray());
                            RefreshMapElement(dataItem, MapRefreshFirstType.ModelElementPolygonDisplay, MapRefreshSecondType.FullTextDisplayModel,
                                                                  new PropertyItem("", "", dataItem.SchemaId));
                        }
                        else
                        {
                            RefreshMapElement(dataItem, MapRefreshFirstType.StereotypeDefinition, MapRefreshSecondType.FullTextDisplayModel,
                                                                                             new PropertyItem("", "", "", OperType.Remove));
                            RefreshMapElement(dataItem, MapRefreshFirstType.ModelElementPolygonDisplay, MapRefreshSecondType.FullTextDisplayModel,
                                                                                                          new PropertyItem("", "", ""));
                        }
                    }
                    else
                    {
                        // A type without applied stereotypes clears both displays.
                        RefreshMapElement(dataItem, MapRefreshFirstType.StereotypeDefinition, MapRefreshSecondType.FullTextDisplayModel,
                                                                                          new PropertyItem("", "", "", OperType.Remove));
                        RefreshMapElement(dataItem, MapRefreshFirstType.ModelElementPolygonDisplay, MapRefreshSecondType.FullTextDisplayModel,
                                                                                                          new PropertyItem("", "", ""));
                    }
                }
            }
        }
        /// <summary>
        /// 修改生命线对应项
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="newValue"></param>
        private void RefreshLifeByTypeChanged(DataItem dataItem, string newValue)
        {
            // Returns silently if the item access service is unavailable.
            IDataItemAccess itemAccess = null;
            if (!DataAccessService.GetProxy().GetService<IDataItemAccess>(out itemAccess))
            {
                return;
            }
            List<DataItem> lifelist = new List<DataItem>();
            // Collects the lifelines among items associated with this element as target, then
            // gives each the stereotypes of the new type; an empty newValue clears their labels.
            var list = itemAccess.GetAssociatedDataItemByTarget(dataItem.Id);
            if (list?.Count > 0)
            {
                foreach (var childTypeValue in list)
                {
                    if (childTypeValue.SchemaId.IsGeneralizationFrom(SchemaEnum.Lifeline.ToSchemaId()))
                    {
                        lifelist.Add(childTypeValue);
                    }
                }
            }
            foreach (var lifeline in lifelist)
            {
                RefreshStereotype(lifeline, newValue);
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(lifeline);
            }
        }
        /// <summary>
        /// 消息和生命线.represents改变需要刷新源和目标显示
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="propertyId"></param>
        private void ChangeSignatureOrRefersTo(DataItem dataItem, string propertyId)
        {
            IDataItemAccess itemAccess = null;
            if (!DataAccessService.GetProxy().GetService<IDataItemAccess>(out itemAccess))
            {
                return;
            }

            // The element's value specification children are collected before branching, and both
            // branches use them.
            List<DataItem> valueList = itemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, SchemaEnum.ValueSpecification.ToSchemaId());
            // An empty id keeps the values but clears their Sync Element link.
            if (string.IsNullOrEmpty(propertyId))
            {
                //清除value中的syncElement
                foreach (DataItem data in valueList)
                {
                    ExtendMethodService.TrySetDataPropertyValue(data, "Sync Element", "");
                }
            }
            else
            {
                // A new id first deletes the old value nodes from the tree, then creates one value
                // per parameter of an operation or interaction, or per property of a signal.
                foreach (DataItem childTypeValue in valueList)
                {
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(childTypeValue);
                }
                string ownerSchemaId = string.Empty;
                //为操作或者交互时取参数，为信号时取属性，为其生成同步的值
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(propertyId, out DataItem tdata))
                {
                    if (tdata.SchemaId.IsGeneralizationFrom(SchemaEnum.Operation.ToSchemaId()) || tdata.SchemaId.IsGeneralizationFrom(SchemaEnum.Interaction.ToSchemaId()))
                    {
                        ownerSchemaId = SchemaEnum.Parameter.ToSchemaId();
                    }
                    else if(tdata.SchemaId.IsGeneralizationFrom(SchemaEnum.Signal.ToSchemaId()))
                    {
                        ownerSchemaId = SchemaEnum.Property.ToSchemaId();
                    }
                }

                string proTypeShemaId = string.Empty;

                List<DataItem> currentTypelist = itemAccess.GetChildDataItemsByGeneralSchemaId(propertyId, ownerSchemaId);
                if (currentTypelist?.Count > 0)
                {
                    // One value item is created under the element for each child found.
                    foreach (DataItem childTypeValue in currentTypelist)
                    {
                        //按类型创建对应的值
                        proTypeShemaId = SchemaEnum.OpaqueExpression.ToSchemaId();
                        // Each value starts as an opaque expression and becomes a literal kind
                        // only when the child's type maps to Integer, UnlimitedNatural, Boolean,
                        // Real or String; for example, a parameter typed Integer gets a
                        // LiteralInteger.
                        if (TryGetDataProperty(childTypeValue, "type", out DataProperty typeProperty))
                        {
                            switch (SingleApp.Instance().CurrentWork.GetMetaDataType(typeProperty.Value))
                            {
                                case MetaDataType.Integer:
                                    proTypeShemaId = "LiteralInteger".ToSchemaId();
                                    break;
                                case MetaDataType.UnlimitedNatural:
                                    proTypeShemaId = "LiteralUnlimitedNatural".ToSchemaId();
                                    break;
                                case MetaDataType.Boolean:
                                    proTypeShemaId = "LiteralBoolean".ToSchemaId();
                                    break;
                                case MetaDataType.Real:
                                    proTypeShemaId = "LiteralReal".ToSchemaId();
                                    break;
                                case MetaDataType.String:
                                    proTypeShemaId = "LiteralString".ToSchemaId();
                                    break;
                            }
                        }
                        DataItem valueGuider = DataCreationService.GetService<INonRelationalDataCreation>(proTypeShemaId).CreateNew(dataItem.Id);
                        if (valueGuider != null)
                        {
                            // Sync Element stores the id of the parameter or property that this
                            // value mirrors.
                            ExtendMethodService.TrySetDataPropertyValue(valueGuider, "Sync Element", childTypeValue.Id);
                        }
                        // Opaque expressions get the body "-" and a refreshed tree name; literal
                        // values keep their defaults.
                        if (valueGuider.SchemaId.IsGeneralizationFrom(SchemaEnum.OpaqueExpression.ToSchemaId()))
                        {
                            ExtendMethodService.TrySetDataPropertyValue(valueGuider, "body", "-");
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(valueGuider);
                        }
                    }
                }
            }
            // Caption and tree name are refreshed on both paths.
            ExtendMethodService.RefreshCaptionOfMapElement(dataItem);
            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem);
        }
        /// <summary>
        /// 获取当前元素上自动创建出来的关联元素和约束元素
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="propertyName"></param>
        /// <param name="constraint"></param>
        /// <returns></returns>
        private DataItem GetAssociationData(DataItem dataItem, string propertyName, out DataItem constraint)
        {
            // Returns the item referenced by propertyName when the value is a GUID that resolves.
            // If that item is a constraint, it is also handed out through constraint and the
            // result is replaced by its specification item when that resolves; otherwise the
            // constraint itself is returned. constraint stays null for references that are not
            // constraints.
            DataItem association = null;
            constraint = null;
            if (ExtendMethodService.TryGetDataProperty(dataItem, propertyName, out DataProperty property) && property.Value.IsGuid() && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, property.Value, out DataItem asson))
            {
                association = asson;
                //如果是约束先赋值给constraint,然后换成关联元素
                if (asson.SchemaId.IsGeneralizationFrom(SchemaEnum.Constraint.ToSchemaId()))
                {
                    constraint = asson;
                    if (ExtendMethodService.TryGetDataProperty(asson, "specification", out DataProperty specfication) &&
                         DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, specfication.Value, out DataItem ocl))
                    {
                        association = ocl;
                    }
                }
            }
            // Null when the property is missing, is not a GUID, or does not resolve.
            return association;
        }
        /// <summary>
        /// 改变状态不变量的状态
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="stateId"></param>
        private void StateInvariantSelectState(DataItem dataItem, string stateId)
        {
            // ret is a constraint whose specification did not resolve, the specification of a
            // constraint, or some other referenced item.
            DataItem ret = GetAssociationData(dataItem, "invariant", out DataItem constraint);
            // No resolvable invariant goes to the else branch, which creates one.
            if (ret != null)
            {
                //存在
                if (ret.SchemaId.IsGeneralizationFrom(SchemaEnum.Constraint.ToSchemaId()))
                {
                    // A constraint came back, so it has no resolvable specification: a non-empty
                    // state id gets a new element value as specification pointing at the state,
                    // and an empty id leaves it unchanged.
                    if (!string.IsNullOrEmpty(stateId))
                    {//给其赋值元素值
                        DataItem elementValue = DataCreationService.GetService<INonRelationalDataCreation>(SchemaEnum.ElementValue.ToSchemaId()).CreateNew(ret.Id);
                        ret.TrySetDataPropertyValue("specification", elementValue?.Id);
                        elementValue.TrySetDataPropertyValue("element", stateId);
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(elementValue);
                    }
                }
                else if (!ret.SchemaId.IsGeneralizationFrom(SchemaEnum.ElementValue.ToSchemaId()))
                {
                    // A specification of another kind is deleted from the tree; when a constraint
                    // was found, a new element value replaces it, pointing at stateId even when
                    // that is empty.
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(ret);
                    if (constraint != null)
                    {
                        DataItem elementValue = DataCreationService.GetService<INonRelationalDataCreation>(SchemaEnum.ElementValue.ToSchemaId()).CreateNew(constraint.Id);
                        constraint.TrySetDataPropertyValue("specification", elementValue?.Id);
                        elementValue.TrySetDataPropertyValue("element", stateId);
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(elementValue);
                    }
                }
                else//元素值，直接修改即可
                {
                    // An empty stateId is written as is, clearing the element reference.
                    ret.TrySetDataPropertyValue("element", stateId);
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(ret);
                }
            }
            else
            {
                // No invariant and an empty stateId leaves the element untouched.
                if (!string.IsNullOrEmpty(stateId))
                {//绑定新的状态
                    DataItem cons = DataCreationService.GetService<INonRelationalDataCreation>(SchemaEnum.Constraint.ToSchemaId()).CreateNew(dataItem.Id);
                    if (cons != null)
                    {
                        ExtendMethodService.TrySetDataPropertyValue(dataItem, "invariant", cons.Id);
                        // Deletes value specification children of the new constraint from the tree
                        // before the element value is added.
                        if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, cons.Id, out List<DataItem> children))
                        {
                            foreach (var child in children)
                            {

                                if (child.SchemaId.IsGeneralizationFrom(SchemaEnum.ValueSpecification.ToSchemaId()))
                                {
                                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(child);
                                }
                            }
                        }
                        // Element value created under the constraint, stored as its specification,
                        // and pointed at the state.
                        DataItem elementValue = DataCreationService.GetService<INonRelationalDataCreation>(SchemaEnum.ElementValue.ToSchemaId()).CreateNew(cons.Id);
                        ExtendMethodService.TrySetDataPropertyValue(cons, "specification", elementValue?.Id);
                        ExtendMethodService.TrySetDataPropertyValue(elementValue, "element", stateId);
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(elementValue);
                    }
                }
            }
        }
        #endregion

        #region 方法
        /// <summary>
        /// 判断是否是通过子级关联创建的
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isLineStart"></param>
        /// <returns></returns>
        private bool IsCreatedByAssociation(DataItem dataItem, out DataItem association, out bool isLineStart)
        {
            // isLineStart defaults to true and only carries meaning when true is returned.
            association = null;
            isLineStart = true;
            // Scans the createRef relations that target the property; the first whose value is
            // lineStart or lineEnd and whose source is an association decides. Example: a lineEnd
            // relation from an association gives true with isLineStart false.
            if (dataItem.SchemaId.IsGeneralizationFrom(SchemaEnum.Property.ToSchemaId())
                && DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataRelation> children)
            )
            {
                foreach (var child in children)
                {
                    // Relations of other types are ignored, as are createRef relations with other
                    // values or non-association sources.
                    if (child.RelationType == InternalRelationType.createRef.ToString())
                    {
                        if (child.Value == ConnectorEndType.lineStart.ToString() || child.Value == ConnectorEndType.lineEnd.ToString())
                        {
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, child.SourceId, out DataItem parent)
                                && parent.SchemaId.IsGeneralizationFrom(SchemaEnum.Association.ToSchemaId()))
                            {
                                association = parent;
                                // Set from this relation's own value before returning.
                                isLineStart = child.Value == ConnectorEndType.lineStart.ToString();
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// 反向逻辑操作
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="asso"></param>
        /// <param name="isLineStart"></param>
        private void ReverseLogicProcessByType(DataItem dataItem, DataItem asso, bool isLineStart, string newType)
        {
            IDataItemAccess propertyAccess = null;
            if (!DataAccessService.GetProxy().GetService<IDataItemAccess>(out propertyAccess))
            {
                return;
            }


            // Line start: the association's lineEnd item is re-owned by the new type, the line
            // source moves there, and the property takes the new type's name. The navigability
            // label is updated only when IsNegative is false for the association.
            if (isLineStart)
            {
                //改变组合近端类型，改变属性类型，改变连线类型
                var list = propertyAccess.GetAssociatedDataItemBySource(asso.Id, InternalRelationType.createRef.ToString(), ConnectorEndType.lineEnd.ToString());


                // Only the first lineEnd item is moved, and only for an association.
                if (list?.Count > 0 && asso.SchemaId.IsGeneralizationFrom(SchemaEnum.Association.ToSchemaId()))
                {//解决修改主动模型属性类型，导致组合的远端的所有者改变
                    DataExtends.SetDataItemOwnership(SingleApp.Instance().CurrentWork, list[0].Id, newType);
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(list[0]);
                    ChangeLineSource(asso, newType);
                    if ((DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, newType, out DataItem newOwner)))
                    {
                        // The property's display value becomes the new owner's value.
                        dataItem.Value = newOwner.Value;
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem, asso);
                        if (!ExtendMethodService.IsNegative(asso))
                            ExtendMethodService.RefreshMapElement(asso, MapRefreshFirstType.AssociationNavigability, MapRefreshSecondType.ClassifierName, new PropertyItem("", newOwner.Value, newOwner.Value));

                    }
                }

            }
            else
            {
                // Line end: works on the first lineStart item instead.
                var list = propertyAccess.GetAssociatedDataItemBySource(asso.Id, InternalRelationType.createRef.ToString(), ConnectorEndType.lineStart.ToString());
                if (list?.Count > 0)
                {
                    // When IsNegative holds, only the line target moves; otherwise the lineStart
                    // item is re-owned by the new type first.
                    if (ExtendMethodService.IsNegative(asso))
                    {
                        ChangeLineTarget(asso, newType);
                    }
                    else
                    {
                        DataExtends.SetDataItemOwnership(SingleApp.Instance().CurrentWork, list[0].Id, newType);
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(list[0]);
                        ChangeLineTarget(asso, newType);
                    }
                    // The end label and the tree name are refreshed in both cases once the new
                    // type resolves.
                    if ((DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, newType, out DataItem newOwner)))
                    {
                        dataItem.Value = newOwner.Value;
                        ExtendMethodService.RefreshMapElement(asso, MapRefreshFirstType.AssociationNavigabilityEnd, MapRefreshSecondType.ClassifierName, new PropertyItem("", newOwner.Value, newOwner.Value));
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem, asso);
                    }
                }
            }
        }
        /// <summary>
        /// 映射端口和元素和超图
        /// </summary>
        /// <param name="mappingResult"></param>
        private void MappingPort(DataItem dataItem, Dictionary<string, string> mappingResult, string oldType)
        {
            IDataItemAccess propertyAccess = null;

            // Returns without changes if the item access service is unavailable.
            if (!DataAccessService.GetProxy().GetService<IDataItemAccess>(out propertyAccess))
            {
                return;
            }
            // An empty mapping takes the same path as a dialog that was not confirmed.
            if (mappingResult.Count > 0)
            {
                // Collects port items and diagram elements attached to the part's diagram elements
                // before any rewiring.
                TryGetAdhereDataItemsByMapRelation(dataItem, out List<DataItem> adheres, out List<ElementItem> adhereElements);
                List<string> remove = new List<string>();
                ElementItem[] eles;
                // eles holds the part's main diagram elements, which are used to test attachment
                // below.
                ExtendMethodService.TryGetMainElementItems(dataItem, out eles);
                // Each entry maps a key port id to a value port id; entries where either id does
                // not resolve are skipped.
                foreach (var map in mappingResult)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, map.Key, out DataItem key) &&
                        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, map.Value, out DataItem value))
                    {
                        //map.value所有的关系和元素复制到map.Key

                        if (ExtendMethodService.TryGetMainElementItems(key, out ElementItem[] keyEles))
                        {
                           // A diagram element of the key port attached to one of the part's
                           // elements has its id recorded in remove, loses its relations, and gets
                           // a new relation from the value port.
                           foreach(var keyEle in keyEles)
                           {

                                if (eles.ToList().Exists(o => o.Id == keyEle.AttachId))
                                {
                                    // Ids in remove are exempt from the deletion loop at the end,
                                    // so these diagram elements are kept.
                                    remove.Add(keyEle.Id);
                                        DataExtends.TryRemoveDataRelations(SingleApp.Instance().CurrentWork, keyEle.Id, out _);
                                        // The new relation is added only when the value port's
                                        // package owner is found.
                                        if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, value.Id, out BusinessModel package))
                                        {
                                            DataRelation relationKeyMain = new DataRelation();
                                            relationKeyMain.SourceId = value.Id; relationKeyMain.TargetId = keyEle.Id;
                                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, package.Id, relationKeyMain);
                                        }
                                  
                                }
                          }
                        }
                        // Value port display is refreshed after its diagram elements are relinked.
                        RefreshCaptionOfMapElement(value);
                        RefreshStereotype(value);
                        RefreshPortDirection(value);
                        // Connectors that start at the key port now start at the value port and
                        // are re-owned by the owner that GetMountedOwnerId computes.
                        foreach (var connectorKeySource in FindRelationBySource(key, SchemaEnum.Connector.ToSchemaId(), false))
                        {
                            connectorKeySource.SourceId = value.Id;
                            DataExtends.SetDataItemOwnership(SingleApp.Instance().CurrentWork, connectorKeySource.Id, propertyAccess.GetMountedOwnerId(connectorKeySource));
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(connectorKeySource);
                            // Connector ends whose role was the key port now name the value port.
                            foreach (var ceKey in propertyAccess.GetChildDataItemsByGeneralSchemaId(connectorKeySource.Id, SchemaEnum.Connector_end.ToSchemaId()))
                            {
                                if (ceKey.TryGetDataPropertyValueBy(SchemaEnum.ConnectorEnd_role.ToSchemaId(), out string ceKeyRoleId) &&
                                ceKeyRoleId == key.Id)
                                {
                                    ceKey.TrySetDataPropertyValueBy(SchemaEnum.ConnectorEnd_role.ToSchemaId(), value.Id);
                                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(ceKey);
                                }
                            }
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(connectorKeySource);
                        }
                        // Connectors ending at the key port get their target and end roles
                        // changed; their ownership is left as is.
                        foreach (var connectorKeyTarget in FindRelationByTarget(key, SchemaEnum.Connector.ToSchemaId(), false))
                        {
                            connectorKeyTarget.TargetId = value.Id;
                            foreach (var ceKey in propertyAccess.GetChildDataItemsByGeneralSchemaId(connectorKeyTarget.Id, SchemaEnum.Connector_end.ToSchemaId()))
                            {
                                if (ceKey.TryGetDataPropertyValueBy(SchemaEnum.ConnectorEnd_role.ToSchemaId(), out string ceKeyRoleId) &&
                                ceKeyRoleId == key.Id)
                                {
                                    ceKey.TrySetDataPropertyValueBy(SchemaEnum.ConnectorEnd_role.ToSchemaId(), value.Id);
                                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(ceKey);
                                }
                            }
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(connectorKeyTarget);
                        }
                    }
                }
                // Attached ports that were not mapping keys have their connectors moved onto the
                // part.
                foreach (DataItem child in adheres)
                {
                    if (!mappingResult.Keys.Contains(child.Id))
                    {
                        MoveConnector(dataItem, child);
                    }
                }
                // Attached diagram elements not recorded in remove are taken off their diagram and
                // deleted from the work.
                foreach (ElementItem element in adhereElements)
                {
                    if (!remove.Contains(element.Id))
                    {
                    var diagramElement = element.Transform();
                        diagramElement.Diagram?.RemoveElement(diagramElement);
                        DataExtends.TryRemoveElementItem(SingleApp.Instance().CurrentWork, diagramElement.ID, out _);
                    }

                }
            }
            else
            {
                // Empty mapping: connector names are refreshed and connectors move from the old
                // type's ports onto the part.
                RefreshConnector(dataItem);
                MoveConnectorAndRemovePorts(dataItem, oldType);
            }
        }
        /// <summary>
        /// 消除端口元素
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="oldValue"></param>
        private void MoveConnectorAndRemovePorts(DataItem dataItem, string oldValue)
        {
            IDataItemAccess propertyAccess = null;

            if (!DataAccessService.GetProxy().GetService<IDataItemAccess>(out propertyAccess))
            {
                return;
            }
            // For each port of the old type, connectors move onto the element; an old type that
            // does not resolve skips this step.
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, oldValue, out DataItem type))
            {
                foreach (var child in propertyAccess.GetChildDataItemsByGeneralSchemaId(type.Id, SchemaEnum.Port.ToSchemaId()))
                {
                    MoveConnector(dataItem, child);
                }
            }
            // The part division line is refreshed in both cases.
            ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.PartDivisionLine, MapRefreshSecondType.FullTextDisplayModel, null);
        }
        /// <summary>
        /// 移动连接线
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="port"></param>
        private void MoveConnector(DataItem dataItem, DataItem port)
        {
            IDataItemAccess propertyAccess = null;
            if (!DataAccessService.GetProxy().GetService<IDataItemAccess>(out propertyAccess))
            {
                return;
            }
            // Connectors from the port get the element as their source.
            foreach (DataItem connectorChild in FindRelationBySource(port, SchemaEnum.Connector.ToSchemaId()))
            {

                ChangeLineSource(connectorChild, dataItem.Id);
                foreach (var ce in propertyAccess.GetChildDataItemsByGeneralSchemaId(connectorChild.Id, "ConnectorEnd".ToSchemaId()))
                {

                    // An end whose role was the port now names the element, loses partWithPort and
                    // drops the NestedConnectorEnd stereotype.
                    if (TryGetDataProperty(ce, "role", out DataProperty ceRole) &&
                     ceRole.Value == port.Id)
                    {
                        ce.TrySetDataPropertyValueBy(ceRole.SchemaId, dataItem.Id);
                        ce.TrySetDataPropertyValue("partWithPort", "");
                        DataExtends.TryRemoveExtraStereotypes(SingleApp.Instance().CurrentWork, ce, StereotypeEnum.NestedConnectorEnd.ToStereotypeId());
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(ce);
                    }
                }
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(connectorChild);
            }
            // The same rewiring for connectors that end at the port, using the line target.
            foreach (DataItem connectorChild in FindRelationByTarget(port, SchemaEnum.Connector.ToSchemaId()))
            {

                ChangeLineTarget(connectorChild, dataItem.Id);
                foreach (var ce in propertyAccess.GetChildDataItemsByGeneralSchemaId(connectorChild.Id, "ConnectorEnd".ToSchemaId()))
                {

                    if (TryGetDataProperty(ce, "role", out DataProperty ceRole) &&
                     ceRole.Value == port.Id)
                    {
                        ce.TrySetDataPropertyValueBy(ceRole.SchemaId, dataItem.Id);
                        ce.TrySetDataPropertyValue("partWithPort", "");
                        DataExtends.TryRemoveExtraStereotypes(SingleApp.Instance().CurrentWork, ce, StereotypeEnum.NestedConnectorEnd.ToStereotypeId());
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(ce);
                    }
                }
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(connectorChild);
            }
        }
        /// <summary>
        /// 刷新端口的连接线
        /// </summary>
        /// <param name="dataItem"></param>
        private void RefreshConnector(DataItem dataItem)
        {

            // Only renames the tree nodes of connectors at either end; no data changes.
            var sourceList = FindRelationBySource(dataItem, SchemaEnum.Connector.ToSchemaId());
            if (sourceList?.Count > 0)
            {
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(sourceList.ToArray());
            }
            var targetList = FindRelationByTarget(dataItem, SchemaEnum.Connector.ToSchemaId());
            if (targetList?.Count > 0)
            {
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(targetList.ToArray());
            }
        }
        /// <summary>
        /// 获取当前元素附属的元素见 Keyword：映射关系.win
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="dataItems"></param>
        /// <param name="elementItems"></param>
        /// <returns></returns>
        private bool TryGetAdhereDataItemsByMapRelation(DataItem dataItem, out List<DataItem> dataItems, out List<ElementItem> elementItems)
        {
            // Both lists start empty, so callers can iterate them even when false is returned.
            dataItems = new List<DataItem>();
            elementItems = new List<ElementItem>();
            // For each diagram element of the item, searches its map set for elements that depend
            // on or attach to it and whose data item is a port.
            if (dataItem.TryGetAllElementItems(out ElementItem[] elements))
            {
                foreach (var ele in elements)
                {
                    if (!string.IsNullOrEmpty(ele.OwnerId) && SingleApp.Instance().CurrentWork.TryGetMapSet(ele.OwnerId, out MapSetModel mapSet))
                    {
                        // Elements with an empty OwnerId, or whose map set is not found, are
                        // skipped.
                        foreach (var item in mapSet.ElementModels.Values.ToList().FindAll(o => o.DependId == ele.Id || o.AttachId == ele.Id))
                        {
                            if (item.TryGetDataItem(out DataItem data) && data.SchemaId.IsGeneralizationFrom(SchemaEnum.Port.ToSchemaId()))
                            {
                                elementItems.Add(item);
                                dataItems.Add(data);
                            }
                        }
                    }
                }
            }
            // True only when at least one port was found.
            return dataItems.Count > 0;
        }
        /// <summary>
        /// 刷新构造型的字符串
        /// </summary>
        /// <param name="dataItem"></param>
        private void RefreshStereotype(DataItem dataItem)
        {
            // This overload shows the element's own applied stereotypes, unlike the overload that
            // reads them from a type id.
            if (TryGetDataProperty(dataItem, PackageableElementEnum.NamedElement_appliedStereotype.ToSchemaId(), out DataProperty property))
            {
                List<PropertyItem> items = new List<PropertyItem>();
                string[] ids = property.Value.ToListBySplit(';');
                string text = string.Empty;
                foreach (string element in ids)
                {
                    // Every listed item that resolves contributes its keyword, or its value when
                    // no keyword is found, without the stereotype-kind check the other overload
                    // makes.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(element, out DataItem keyword))
                    {                       
                        if (CustomizationExtend.TryGetKeyword(SingleApp.Instance().CurrentWork, keyword, out string metaRights))
                            text = metaRights;
                        else
                            text = keyword.Value;
                        if (!string.IsNullOrEmpty(text))
                        {
                            items.Add(new PropertyItem("", "", text));
                        }                      
                    }
                }
                // At least one label sets the polygon display to the element's schema id; no
                // labels clears both displays.
                if (items.Count > 0)
                {
                    RefreshMapElement(dataItem, MapRefreshFirstType.StereotypeDefinition, MapRefreshSecondType.FullTextDisplayModel, items.ToArray());
                    RefreshMapElement(dataItem, MapRefreshFirstType.ModelElementPolygonDisplay, MapRefreshSecondType.FullTextDisplayModel,
                                                          new PropertyItem("", "", dataItem.SchemaId));
                }
                else
                {
                    RefreshMapElement(dataItem, MapRefreshFirstType.StereotypeDefinition, MapRefreshSecondType.FullTextDisplayModel,
                                                                                     new PropertyItem("", "", "", OperType.Remove));
                    RefreshMapElement(dataItem, MapRefreshFirstType.ModelElementPolygonDisplay, MapRefreshSecondType.FullTextDisplayModel,
                                                                                                  new PropertyItem("", "", ""));
                }
            }
            else
            {
                // An element without applied stereotypes also clears both displays.
                RefreshMapElement(dataItem, MapRefreshFirstType.StereotypeDefinition, MapRefreshSecondType.FullTextDisplayModel,
                                                                                  new PropertyItem("", "", "", OperType.Remove));
                RefreshMapElement(dataItem, MapRefreshFirstType.ModelElementPolygonDisplay, MapRefreshSecondType.FullTextDisplayModel,
                                                                                                  new PropertyItem("", "", ""));
            }
        }
        #endregion
    }
}
