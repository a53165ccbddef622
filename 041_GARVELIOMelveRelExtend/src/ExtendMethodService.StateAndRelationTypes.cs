/*
 * Classifies state-machine and relation elements from their schema and stored properties, as
 * extension methods on DataItem. Pseudostate "kind" values and the boolean flags isSimple,
 * isComposite, isOrthogonal and isSubmachineState are read to produce type names or StateType
 * flags. SetStateProperty writes three of those flags from the count of Region children, so
 * GetStateType and GetStateTypeString reflect the state's structure only after it has run.
 * EqualType and GetImageKey build on the string classifiers to compare an element with a type name
 * or to pick an image key. IsExistRelationType and IsNegative look at relations and customization
 * schema through currentService.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System.Linq;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.DataAccess;

namespace GARVELIO.MelveRel.Extend
{
    public static partial class ExtendMethodService
    {
        /// <summary>
        /// 获取伪状态的类型
        /// </summary>
        public static string GetPseudostateType(this DataItem dataItem)
        {
            // The result stays empty in several cases: the item is not a Pseudostate, the property
            // service cannot be obtained, there is no "kind" property, or the kind matches no
            // listed case. EqualType compares against this result, so an empty specialModelConst
            // matches such a pseudostate.
            string str = string.Empty;
            if (dataItem.SchemaId.IsGeneralizationFrom("Pseudostate".ToSchemaId()))
            {
                if (DataAccessService.GetProxy().GetService(out IDataPropertyAccess dataPropertyAccess))
                {
                    var kind = dataPropertyAccess.GetDataPropertyBy(dataItem, "kind");
                    if (kind is not null)
                    {
                        // Maps lower-camel kind values to the Pascal-case names used as type and
                        // image keys; for example, "deepHistory" gives "DeepHistory". Both
                        // "exitPoint" and "existPoint" give "ExitPoint".
                        switch (kind.Value.ToString())
                        {
                            case "initial":
                                str = "Initial";
                                break;
                            case "terminate":
                                str = "Terminate";
                                break;
                            case "entryPoint":
                                str = "EntryPoint";
                                break;
                            case "exitPoint":
                            case "existPoint":
                                str = "ExitPoint";
                                break;
                            case "deepHistory":
                                str = "DeepHistory";
                                break;
                            case "shallowHistory":
                                str = "ShallowHistory";
                                break;
                            case "junction":
                                str = "Junction";
                                break;
                            case "choice":
                                str = "Choice";
                                break;
                            case "fork":
                                str = "Fork";
                                break;
                            case "join":
                                str = "Join";
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// 获取状态类型
        /// </summary>
        public static StateType GetStateType(this DataItem dataItem)
        {
            // Starts from Normal and ORs in one flag for each true property, so flags can combine.
            // For example, isComposite and isOrthogonal both true, as SetStateProperty writes for
            // two or more regions, gives CompositeState | OrthogonalState.
            StateType stateType = global::GARVELIO.MelveRel.CommonClass.StateType.Normal;
            bool isSimple = false;
            bool isComposite = false;
            bool isOrthogonal = false;
            bool isSubmachineState = false;
            // A missing property, or a value bool.TryParse cannot read, leaves the flag false.
            // TryParse ignores case, so it reads the "True"/"False" text that SetStateProperty
            // writes with bool.ToString().
            if (TryGetDataProperty(dataItem, "isSimple", out DataProperty dataProperty))
            {
                _ = bool.TryParse(dataProperty.Value, out isSimple);
            }
            if (TryGetDataProperty(dataItem, "isComposite", out DataProperty dataProperty2))
            {
                _ = bool.TryParse(dataProperty2.Value, out isComposite);
            }
            if (TryGetDataProperty(dataItem, "isOrthogonal", out DataProperty dataProperty3))
            {
                _ = bool.TryParse(dataProperty3.Value, out isOrthogonal);
            }
            if (TryGetDataProperty(dataItem, "isSubmachineState", out DataProperty dataProperty4))
            {
                _ = bool.TryParse(dataProperty4.Value, out isSubmachineState);
            }
            if (isSimple)
            {
                stateType |= global::GARVELIO.MelveRel.CommonClass.StateType.SimpleState;
            }
            if (isComposite)
            {
                stateType |= global::GARVELIO.MelveRel.CommonClass.StateType.CompositeState;
            }
            if (isOrthogonal)
            {
                stateType |= global::GARVELIO.MelveRel.CommonClass.StateType.OrthogonalState;
            }
            if (isSubmachineState)
            {
                stateType |= global::GARVELIO.MelveRel.CommonClass.StateType.SubmachineState;
            }
            return stateType;
        }

        /// <summary>
        /// Returns one name by priority instead of flags: submachine beats orthogonal, which beats
        /// composite. Anything else, including an item with no flags set, is "SimpleState". For
        /// example, isComposite and isOrthogonal both true gives "OrthogonalState".
        /// </summary>
        public static string GetStateTypeString(this DataItem dataItem)
        {
            bool isSimple = false;
            bool isComposite = false;
            bool isOrthogonal = false;
            bool isSubmachineState = false;
            if (TryGetDataProperty(dataItem, "isSimple", out DataProperty dataProperty))
            {
                _ = bool.TryParse(dataProperty.Value, out isSimple);
            }
            if (TryGetDataProperty(dataItem, "isComposite", out DataProperty dataProperty2))
            {
                _ = bool.TryParse(dataProperty2.Value, out isComposite);
            }
            if (TryGetDataProperty(dataItem, "isOrthogonal", out DataProperty dataProperty3))
            {
                _ = bool.TryParse(dataProperty3.Value, out isOrthogonal);
            }
            if (TryGetDataProperty(dataItem, "isSubmachineState", out DataProperty dataProperty4))
            {
                _ = bool.TryParse(dataProperty4.Value, out isSubmachineState);
            }
            // The order of tests matters because SetStateProperty marks an orthogonal state as
            // composite too; testing composite first would never yield "OrthogonalState".
            if (isSubmachineState)
            {
                return "SubmachineState";
            }
            else if (isOrthogonal)
            {
                return "OrthogonalState";
            }
            else if (isComposite)
            {
                return "CompositeState";
            }
            else
            {
                return "SimpleState";
            }
        }

        /// <summary>
        /// 类型是否相同
        /// </summary>
        public static bool EqualType(this DataItem dataItem, string specialModelConst = "", StateType stateType = StateType.Normal)
        {
            // FinalState is tested before the Pseudostate and State branches. A final state
            // matches only an empty specialModelConst; otherwise it falls through to false.
            if (dataItem.SchemaId.IsGeneralizationFrom("FinalState".ToSchemaId(), true))
            {
                if (string.IsNullOrEmpty(specialModelConst))
                {
                    return true;
                }
            }
            else  if (dataItem.SchemaId.IsGeneralizationFrom("Pseudostate".ToSchemaId()))
            {
                // Pseudostates compare by kind name, so "Initial" matches an item whose kind is
                // "initial".
                return dataItem.GetPseudostateType() == specialModelConst;
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("State".ToSchemaId())) 
            {
                // Other states compare by GetStateTypeString, which always returns a non-empty
                // name, so an empty specialModelConst never matches them.
                return dataItem.GetStateTypeString() == specialModelConst;
            }
            return false;
        }

        /// <summary>
        /// 关系选择时有无相同的关系与不同的源等
        /// </summary>
        public static bool IsExistRelationType(this DataItem dataItem, string relationType, string exceptSourceId = "", string exceptTargetId = "")
        {
            // Checks relations where the item is the target first. When exceptSourceId is given,
            // relations from that source are ignored, so a relation re-selected from the same
            // source does not count as existing.
            if (currentService.TryGetDataRelationByTarget(dataItem.Id, out List<DataRelation> dataRelations))
            {
                if (!string.IsNullOrEmpty(exceptSourceId))
                {
                    if (dataRelations.Where(o => o.RelationType == relationType && o.SourceId != exceptSourceId).Count() > 0)
                    {
                        return true;
                    }
                }
                else
                {
                    if (dataRelations.Where(o => o.RelationType == relationType).Count() > 0)
                    {
                        return true;
                    }
                }
            }
            // Then checks relations where the item is the source, ignoring those to exceptTargetId
            // when it is given. A match on either side is enough to return true.
            if (currentService.TryGetDataRelationBySource(dataItem.Id, out List<DataRelation> dataRelations2))
            {
                if (!string.IsNullOrEmpty(exceptTargetId))
                {
                    if (dataRelations2.Where(o => o.RelationType == relationType && o.TargetId != exceptTargetId).Count() > 0)
                    {
                        return true;
                    }
                }
                else
                {
                    if (dataRelations2.Where(o => o.RelationType == relationType).Count() > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 状态属性设置
        /// </summary>
        public static void SetStateProperty(this DataItem dataItem)
        {
            // Only State-derived items are updated, and the three flags are chosen from how many
            // Region children the state has.
            if (dataItem.SchemaId.IsGeneralizationFrom("State".ToSchemaId()))
            {
                if (DataAccessService.GetProxy().GetService(out IDataItemAccess dataItemAccess))
                {
                    var listData = dataItemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, "Region".ToSchemaId());
                    // With no regions, the state is marked simple only if it has no "submachine"
                    // property; a submachine state without regions keeps its flags unchanged. This
                    // method never writes isSubmachineState.
                    if (listData == null || listData.Count == 0)
                    {
                        if (!TryGetDataProperty(dataItem, "submachine", out DataProperty dataProperty))
                        {
                            // The results of TrySetDataPropertyValue are discarded, so a failed
                            // write leaves the old value in place.
                            _ = TrySetDataPropertyValue(dataItem, "isSimple", true.ToString());
                            _ = TrySetDataPropertyValue(dataItem, "isComposite", false.ToString());
                            _ = TrySetDataPropertyValue(dataItem, "isOrthogonal", false.ToString());
                        }
                    }
                    else
                    {
                        // One region makes the state composite; two or more make it composite and
                        // orthogonal. For example, three regions give isSimple false, isComposite
                        // true and isOrthogonal true.
                        if (listData.Count == 1)
                        {
                            _ = TrySetDataPropertyValue(dataItem, "isSimple", false.ToString());
                            _ = TrySetDataPropertyValue(dataItem, "isComposite", true.ToString());
                            _ = TrySetDataPropertyValue(dataItem, "isOrthogonal", false.ToString());
                        }
                        else if (listData.Count > 1)
                        {
                            _ = TrySetDataPropertyValue(dataItem, "isSimple", false.ToString());
                            _ = TrySetDataPropertyValue(dataItem, "isComposite", true.ToString());
                            _ = TrySetDataPropertyValue(dataItem, "isOrthogonal", true.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 'DirectAggregation', 'DirectAssociation', 'DirectComposition', 'Extension'
        /// </summary>
        public static bool IsNegative(this DataItem association)
        {
            // Resolves the association's schema to its customization, then reads the name of the
            // first customization target. Returns true only when that name is one of the four
            // listed, and false whenever either lookup fails.
            if (currentService.TryGetCustomizationItem(association.SchemaId, out CustomizationItem customizationItem))
            {
                if(currentService.TryGetSchemaDataBy(customizationItem.CustomizationTarget[0], out SchemaDataItem schemaDataItem))
                {
                    var schemaName = schemaDataItem.Name;
                    if(schemaName == "Direct Aggregation" || schemaName == "Direct Association" || schemaName == "Direct Composition" ||  schemaName == "Extension")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Picks an image key for an element: a derived type name for messages, states,
        /// pseudostates, links and tagged values, and otherwise the schema id itself.
        /// </summary>
        public static string GetImageKey(this DataItem dataItem)
        {
            if (dataItem.SchemaId.IsGeneralizationFrom("Message".ToSchemaId()))
            {
                // Both call kinds share "CallMessage" and an asynchronous signal uses
                // "SendMessage"; any other message type string is returned unchanged.
                var messageType = dataItem.GetMessageType();
                switch (messageType)
                {
                    case "SynchCall":
                    case "AsynchCall":
                        return "CallMessage";
                    case "AsynchSignal":
                        return "SendMessage";
                    default:
                        return messageType;
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("State".ToSchemaId(), false, true))
            {
                // States use their priority name from GetStateTypeString, for example
                // "CompositeState" for a state with one region.
                return dataItem.GetStateTypeString();
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("Pseudostate".ToSchemaId()))
            {
                return dataItem.GetPseudostateType();
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("InstanceSpecification".ToSchemaId()))
            {
                // An instance specification with both ends set is shown as a link. One without
                // both ends falls through to the schema id at the end.
                if (!string.IsNullOrEmpty(dataItem.SourceId) && !string.IsNullOrEmpty(dataItem.TargetId))
                {
                    return "Link";
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("ElementTaggedValue".ToSchemaId()))
            {
                // The tagged value's "value" holds the id of another data item in the current
                // work, and that item's schema id becomes the key. If the item is not found, the
                // tagged value's own schema id is used.
                if (TryGetDataProperty(dataItem, "value", out DataProperty dataProperty))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataProperty.Value, out DataItem dataItem1))
                    {
                        return dataItem1.SchemaId;
                    }
                }
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("StringTaggedValue".ToSchemaId()))
            {
                if(TryGetDataProperty(dataItem,"value",out DataProperty dataProperty))
                {
                    // Only values beginning with "http:" give "webUrl"; any other string falls
                    // back to the schema id.
                    if (dataProperty.Value.StartsWith("http:"))
                    {
                        return "webUrl";
                    }
                }
            }
            return dataItem.SchemaId;
        }
    }
}
