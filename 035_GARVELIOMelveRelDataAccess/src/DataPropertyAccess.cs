/*
 * Works out what a model element's property holds. Everything is read from
 * SingleApp.Instance().CurrentWork at the moment of each call, and the class keeps no state of its
 * own. A property is either stored on the item as a DataProperty or, when its schema control is
 * marked Separated, computed by a query chosen by the control's Specification text; a computed
 * item list is flattened into semicolon-joined ids. GetSimpleDisplayValueOfProperty turns those
 * ids back into names, and GetFillDataOfPropertyControl supplies picker options. Most private
 * queries work in two steps: first the relation items touching the element, then the far ends of
 * those relations.
 */
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using Serilog;
using GARVELIO.MelveRel.CommonClass;
using System.Linq;

namespace GARVELIO.MelveRel.DataAccess
{
    /// <summary>
    /// 数据属性访问类
    /// </summary>
	public class DataPropertyAccess : IDataPropertyAccess
    {
        /// <summary>
        /// 根据指定的值初始化一个数据属性
        /// </summary>
        /// <param name="dataItem">属性所有者</param>
        /// <param name="propertyIdOrName">属性ID或名称</param>
        /// <returns>返回数据属性；若模型中不存在则返回null</returns>
        DataProperty IDataPropertyAccess.GetDataPropertyBy(DataItem dataItem, string propertyIdOrName)
        {
            // Hands the id-or-name string unchanged to TryGetDataProperty, which decides what
            // counts as a match. A miss yields null rather than an empty property, so helpers such
            // as FindChildPart, FindDefault and FindNavigableOwnedEnd test for null before reading
            // Value.
            if (SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, propertyIdOrName, out DataProperty dataProperty))
            {
                return dataProperty;
            }

            return null;
        }

        /// <summary>
        /// 根据指定的值初始化一个数据属性真实值
        /// </summary>
        /// <param name="dataItem">属性所有者</param>
        /// <param name="propertyIdOrName">属性ID或名称</param>
        /// <returns>返回数据属性真实值；若模型中不存在则返回string.empty</returns>
        string IDataPropertyAccess.GetRealValueOfProperty(DataItem dataItem, string propertyIdOrName)
        {
            // The schema properties are fetched by the item's own Id, not by its SchemaId. Find
            // returns the first entry whose Id or Name equals the argument, so if one entry's name
            // equals another entry's id, the earlier one in the list wins. A failed lookup or no
            // match returns string.Empty, which callers cannot tell apart from a property whose
            // value is empty.
            if (SingleApp.Instance().CurrentWork.TryGetActualSchemaProperty(dataItem.Id, out var actualSchemaProperties))
            {
                var schemaProperty = actualSchemaProperties.Find(o => o.Id == propertyIdOrName || o.Name == propertyIdOrName);
                if (schemaProperty != null)
                {
                    // The overloads are explicit interface implementations, so they can only be
                    // reached through an IDataPropertyAccess reference; without the cast this call
                    // would not compile.
                    return ((IDataPropertyAccess)this).GetRealValueOfProperty(dataItem, schemaProperty);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// 根据指定的值初始化一个数据属性真实值
        /// </summary>
        /// <param name="dataItem">属性所有者</param>
        /// <param name="schemaProperty">元模型属性项</param>
        /// <returns>返回数据属性真实值；若模型中不存在则返回string.empty</returns>
        string IDataPropertyAccess.GetRealValueOfProperty(DataItem dataItem, SchemaPropertyItem schemaProperty)
        {
            // Any exception raised inside the body is caught and turned into string.Empty. This
            // covers a null Control, a failing query or a broken item chain, so one bad property
            // shows as blank instead of failing the caller.
            try
            {
                // Separated properties are derived, not stored. The Specification string names a
                // query, and DataSourceType is passed to it as the schema filter. The query's item
                // list becomes the value, while a few cases return a finished string directly and
                // never reach the join below.
                if (schemaProperty.Control.SpecPurpose == (int)SchemaMultiValue.Separated)
                {
                    // The empty list is only a starting value; every branch that stays in the
                    // switch assigns its own list before the join.
                    var dataList = new List<DataItem>();
                    switch (schemaProperty.Control.Specification)
                    {
                        case "FindOwner":
                            dataList = FindOwner(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindChildren":
                            dataList = FindChildren(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindAllChildren":
                            dataList = FindAllChildren(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindChildrenExceptRealization":
                            // Children whose schema derives from Realization, or from
                            // ActivityGroup in the next case, are dropped; the remaining children
                            // must still match DataSourceType.
                            dataList = FindChildrenExcept(dataItem, schemaProperty.Control.DataSourceType, CustomizationExtend.ToSchemaId("Realization"));
                            break;
                        case "FindChildrenExceptActivityGroup":
                            dataList = FindChildrenExcept(dataItem, schemaProperty.Control.DataSourceType, CustomizationExtend.ToSchemaId("ActivityGroup"));
                            break;
                        case "FindSuperClass":
                            dataList = FindSuperClass(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindMetaClass":
                            dataList = FindMetaClass(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindFirstChild":
                            dataList = FindFirstChild(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindFirstOwner":
                            dataList = FindFirstOwner(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindInherited":
                            dataList = FindAllInherited(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindImported":
                            dataList = FindAllImported(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindMember":
                            dataList = FindAllMember(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindPart":
                            dataList = FindChildPart(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindRelationBySource":
                            dataList = FindRelationBySource(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindRelationByTarget":
                            dataList = FindRelationByTarget(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindRelationSource":
                            dataList = FindRelationSource(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindRelationTarget":
                            dataList = FindRelationTarget(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindRelationBothEnd":
                            dataList = FindRelationBothEnd(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindMemberEnd":
                            dataList = FindMemberEnd(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindMatchConditionOwner":
                            dataList = FindMatchConditionOwner(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindAssociationRelationBy":
                            dataList = FindAssociatedRelationBy(dataItem, schemaProperty.Control.DataSourceType); 
                            break;
                        case "FindOpposite":
                            dataList = FindOpposite(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindAllocatedFrom":
                            dataList = FindAllocatedFrom(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindAllocatedTo":
                            dataList = FindAllocatedTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindRefineTo":
                            dataList = FindRefineTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindSatisfyTo":
                            dataList = FindSatisfyTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindTraceFrom":
                            dataList = FindTraceFrom(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindVerifyTo":
                            dataList = FindVerifyTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindDeriveTo":
                            dataList = FindDeriveTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindDeriveFrom":
                            dataList = FindDeriveFrom(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindExhibitedFrom":
                            dataList = FindExhibitedFrom(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindExhibitedTo":
                            dataList = FindExhibitedTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindResourceExchangeProducingActivity":
                            // Producing and consuming share one helper. The producing case reads
                            // the exchange's source end, the consuming case passes false so that
                            // the target end is read instead, and either way the result is that
                            // end's IsCapableToPerform targets.
                            dataList = FindResourceExchangeProducingFunction(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindResourceExchangeConsumingActivity":
                            dataList = FindResourceExchangeProducingFunction(dataItem, schemaProperty.Control.DataSourceType,false);
                            break;
                        case "FindExhibitsCapabilityWithAggregated":
                            dataList = FindExhibitsCapabilityWithAggregated(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindExhibitsCapabilityWithInherited":
                            dataList = FindExhibitsCapabilityWithInherited(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindMapsToCapabilityFrom":
                            dataList = FindMapsToCapabilityFrom(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        // Both specifications run the same query, so operational and resource
                        // exchanges are gathered identically, from relations in either direction.
                        case "FindOperationalExchanges":
                        case "FindResourceExchanges": 
                            dataList = FindOperationalExchanges(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindInformationFlowFrom":
                            // These two queries take no type argument; only
                            // InformationFlow-derived relations decide what is returned.
                            dataList = FindInformationFlowFrom(dataItem);
                            break;
                        case "FindInformationFlowTo":
                            dataList = FindInformationFlowTo(dataItem);
                            break;
                        case "FindTypeExhibitsTo":
                            dataList = FindTypeExhibitsTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindAssociatedDataItemByTarget":
                            dataList = FindAssociatedDataItemByTarget(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindContainedNode":
                            dataList = FindContainedNode(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindContainedEdge":
                            dataList = FindContainedEdge(dataItem);
                            break;
                        case "FindAttachedMap":
                            dataList = FindAttachedMap(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindArgumentPin":
                            dataList = FindArgumentPin(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindProvidedInterface":
                            dataList = FindProvidedInterface(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindRequiredInterface":
                            dataList = FindRequiredInterface(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindDefault":
                            // FindDefault produces display text, not ids, so it leaves the switch
                            // at once. Its result can be null when the referenced value item lacks
                            // the property read for its kind, and that null is returned as it is.
                            return FindDefault(dataItem, schemaProperty.Control.DataSourceType);
                        case "FindInheritedParameter":
                            dataList = FindInheritedParameter(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindArgument":
                            dataList = FindArgument(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindSelf":
                            // The item itself is the only entry, so the value is its own id.
                            dataList = new List<DataItem>() { dataItem };
                            break;
                        case "FindContextByBehavior":
                            dataList = FindContextByBehavior(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindItemRelationFrom":
                            dataList = FindItemRelationFrom(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindItemRelationTo":
                            dataList = FindItemRelationTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindSubsytemRelationTo":
                            dataList = FindSubsytemRelationTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindFailureModeRelationTo":
                            dataList = FindFailureModeRelationTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindCauseOfFailureRelationTo":
                            dataList = FindCauseOfFailureRelationTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindLocalEffectOfFailureRelationTo":
                            dataList = FindLocalEffectOfFailureRelationTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindFinalEffectOfFailureRelationTo":
                            dataList = FindFinalEffectOfFailureRelationTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindPreventionControlRelationTo":
                            dataList = FindPreventionControlRelationTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindDetectionControlRelationTo":
                            dataList = FindDetectionControlRelationTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindMitigationRelationTo":
                            dataList = FindMitigationRelationTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindRiskMitigationFrom":
                            dataList = FindRiskMitigationFrom(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindCoveredBySafetyAnalysis":
                            dataList = FindCoveredBySafetyAnalysis(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindHarmRelationTo":
                            dataList = FindHarmRelationTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindHazardRelationTo":
                            dataList = FindHazardRelationTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindRiskReferenceTo":
                            dataList = FindRiskReferenceTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindRiskReferenceFrom":
                            dataList = FindRiskReferenceFrom(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindHazardousSituationRelationTo":
                            dataList = FindHazardousSituationRelationTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindSequenceOfEventRelationTo":
                            dataList = FindSequenceOfEventRelationTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindRedefinedElement":
                            dataList = FindRedefinedElement(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindVertexRedefinitionContext":
                            dataList = FindVertexRedefinitionContext(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindNavigableOwnedEnd":
                            dataList = FindNavigableOwnedEnd(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindExhibitsRelationTo":
                            dataList = FindExhibitsTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindTracedTo":
                            dataList = FindTracedTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindSatisfiedBy":
                            dataList = FindSatisfiedBy(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindVerifiedBy":
                            dataList = FindVerifiedBy(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindRefinedBy":
                            dataList = FindRefinedBy(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindMaster":
                            dataList = FindMaster(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindDerived":
                            dataList = FindDerived(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindDerivedFrom":
                            dataList = FindDerivedFrom(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindViewpoint":
                            dataList = FindViewpoint(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindStakeholder":
                            // Stakeholder, concern and typed-part values are text built by their
                            // helpers, and FindSize returns a count. Returning here keeps these
                            // strings from being treated as a list of items and joined again.
                            return FindStakeholder(dataItem, schemaProperty.Control.DataSourceType);
                        case "FindConcern":
                            return FindConcern(dataItem, schemaProperty.Control.DataSourceType);
                        case "FindChildrenAndInheritedType":
                            return FindChildrenAndInheritedType(dataItem, schemaProperty.Control.DataSourceType);
                        case "FindDeployedElement":
                            dataList=FindDeployedElement(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        case "FindSize":
                            return FindSize(dataItem);
                        case "FindPhasesRelationTo":
                            dataList = FindPhasesRelationTo(dataItem, schemaProperty.Control.DataSourceType);
                            break;
                        // The four calculations return a number formatted as text, or "0" when an
                        // input is missing or not numeric; for example OCC 4 and DET 3 give "12"
                        // for CalculateOxD.
                        case "CalculateOxD":
                            return CalculateOxD(dataItem);
                        case "CalculateRPN":
                            return CalculateRPN(dataItem);
                        case "CalculateReducedOxD":
                            return CalculateReducedOxD(dataItem);
                        case "CalculateReducedRPN":
                            return CalculateReducedRPN(dataItem);
                        default:
                            // An unrecognised Specification leaves an empty list, so the value
                            // becomes an empty string rather than an error.
                            dataList = new List<DataItem>();
                            break;
                    }
                    
                    // Null entries are skipped but duplicates are kept, so the join follows the
                    // query's own order. For example, a relation whose source and target are the
                    // same item gives "X;X" through FindRelationBothEnd.
                    List<string> ids = new List<string>();
                    foreach (DataItem item in dataList)
                    {
                        if (item != null)
                        {
                            ids.Add(item.Id);
                        }
                    }
                    // Two items A and B give "A;B", one item gives its bare id, and an empty list
                    // gives "".
                    return String.Join(";", ids);
                }

                // Non-Separated properties offer three built-in specifications that read the item
                // itself; any other specification falls back to the stored property.
                switch (schemaProperty.Control.Specification)
                {
                    case "SelfID":
                        return dataItem.Id;
                    case "SelfName":
                        return dataItem.Value;
                    case "SelfQualifiedName":
                        // The qualified name is computed by the work from the item id, so it
                        // reflects the owner chain at the time of the call.
                        return SingleApp.Instance().CurrentWork.QualifiedName(dataItem.Id);
                    default:
                        // The stored property is looked up by the schema property's Id, not by
                        // whatever id-or-name string a caller passed to the other overload.
                        DataProperty dataProperty = ((IDataPropertyAccess)this).GetDataPropertyBy(dataItem, schemaProperty.Id);
                        if (dataProperty != null)
                        {
                            return dataProperty.Value;
                        }
                        break;
                }

            }
            catch (Exception)
            {
                // Returning an empty string instead of rethrowing lets a caller that renders many
                // properties still show all the others.
                return String.Empty;
            }
            // Reached when no stored property exists, so a missing value and an empty value look
            // the same to the caller.
            return String.Empty;
        }
        
        /// <summary>
        /// 获取指定属性的下拉选项数据
        /// </summary>
        /// <param name="dataItem">属性所有者</param>
        /// <param name="schemaControl">元模型属性控件</param>
        /// <returns>数据</returns>
        List<DataItem> IDataPropertyAccess.GetFillDataOfPropertyControl(DataItem dataItem, SchemaControl schemaControl)
        {
            // Only the listed specifications produce options; every other one, including the
            // Separated queries used by GetRealValueOfProperty, gives an empty list.
            // FindStereotype returns null, not a list, when it finds nothing or throws, so callers
            // must allow for null.
            switch (schemaControl.Specification)
            {
                case "FindAll":
                // A relation's end row shows its end; its picker offers every element of the row's type.
                case "FindRelationSource":
                case "FindRelationTarget":
                    // FindAll ignores the owning item and lists every item of DataSourceType in
                    // the whole work.
                    return FindAll(dataItem, schemaControl.DataSourceType);
                case "FindStereotype":
                    return FindStereotype(dataItem, schemaControl.DataSourceType);
                case "FindEnumerationLiteral":
                    return FindEnumerationLiteral(dataItem, schemaControl.DataSourceType);
                case "FindChildren":
                    return FindChildren(dataItem, schemaControl.DataSourceType);
                case "FindAllChildren":
                    return FindAllChildren(dataItem, schemaControl.DataSourceType);
                case "FindChildrenExceptRealization":
                    // These are the same exclusions that GetRealValueOfProperty applies, so a
                    // picker never offers a child that the computed value itself would leave out.
                    return FindChildrenExcept(dataItem, schemaControl.DataSourceType, CustomizationExtend.ToSchemaId("Realization"));
                case "FindChildrenExceptActivityGroup":
                    return FindChildrenExcept(dataItem, schemaControl.DataSourceType, CustomizationExtend.ToSchemaId("ActivityGroup"));
                case "FindMetaClass":
                    // This parameterless overload lists metaclasses from the whole schema. It
                    // differs from the overload used in GetRealValueOfProperty, which follows one
                    // item's Extension and Generalization relations.
                    return FindMetaClass();
                case "FindMetaClassAndStereotype":
                    return FindMetaClassAndStereotype();
                default:
                    break;
            }

            // Unlisted specifications fall through to here and get an empty list, never null.
            return new List<DataItem>();
        }

        /// <summary>
        /// 根据指定的数据项查找属性简明显示值
        /// </summary>
        /// <param name="dataItem">属性所有者</param>
        /// <param name="propertyIdOrName">属性ID或名称</param>
        /// <returns>属性简明显示值</returns>
        string IDataPropertyAccess.GetSimpleDisplayValueOfProperty(DataItem dataItem, string propertyIdOrName)
        {
            // Starts empty, so every path where the property cannot be found or resolved ends in
            // an empty string.
            string value = string.Empty;
            if (SingleApp.Instance().CurrentWork.TryGetActualSchemaProperty(dataItem.Id, out var actualSchemaProperties))
            {
                // The schema property is located exactly as in GetRealValueOfProperty: by the
                // item's Id, then by Id or Name. Its raw value is then fetched through the
                // schema-property overload, so derived values are computed first.
                var schemaProperty = actualSchemaProperties.Find(o => o.Id == propertyIdOrName || o.Name == propertyIdOrName);
                if (schemaProperty != null)
                {
                    string valueStr = ((IDataPropertyAccess)this).GetRealValueOfProperty(dataItem, schemaProperty);
                    // Separated values are semicolon-joined ids. Each resolvable id adds its
                    // item's Value and a comma, unknown ids are dropped, and the trailing comma is
                    // trimmed. For example, "A;B" where A is named Engine and B does not exist
                    // gives "Engine".
                    if (schemaProperty.Control.SpecPurpose == (int)SchemaMultiValue.Separated)
                    {
                        foreach (var id in valueStr.ToListBySplit(';'))
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out var data))
                            {
                                value += data.Value + ",";
                            }
                        }
                        value = value.TrimEnd(',');
                    }
                    else if (valueStr.IsGuid())
                    {
                        // A value accepted by IsGuid is treated as one item reference and replaced
                        // by that item's name. If no such item exists, the result stays empty
                        // rather than showing the raw id.
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(valueStr, out var data))
                        {
                            value = data.Value;
                        }
                    }
                    else if (valueStr.IsGuids(out var valids))
                    {
                        // Values that IsGuids splits into several ids are rendered like the
                        // Separated case: names joined by commas, with unresolvable ids left out.
                        foreach (var id in valids)
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out var data))
                            {
                                value += data.Value + ",";
                            }
                        }
                        value = value.TrimEnd(',');
                    }
                    else
                    {
                        // Anything else, such as plain text or a number, is shown unchanged.
                        value = valueStr;
                    }
                }
            }

            return value;
        }

        string IDataPropertyAccess.GetFullDisplayValueOfProperty(DataItem dataItem, string propertyIdOrName)
        {
            return string.Empty;
        }

        /// <summary>
        /// 获取数据项中有效的标签属性
        /// </summary>
        /// <param name="dataItem">属性所有者</param>
        /// <returns>有效的标签属性</returns>
        List<DataProperty> IDataPropertyAccess.GetValidDataPropertyOfTags(DataItem dataItem)
        {
            // Properties whose State equals DataState.Created form the working candidate list; the
            // fallback below adds to this same list.
            List<DataProperty> dataPropertylst = new List<DataProperty>();
            List<DataProperty> dataPropertyproperties = dataItem.DataProperties.FindAll(o => o.State == (int)DataState.Created);

            SchemaPropertyItem ownerPropertyItem = default;
            // The fallback runs only when no property is in the Created state and the item's
            // schema is outside the UML2 domain category. It then takes every property whose
            // schema property is owned by a schema entry of SysML or SysDev origin.
            if (dataPropertyproperties.Count == 0 && SchemaExtends.GetDomainCategoryBy(SingleApp.Instance().CurrentWork, dataItem.SchemaId) != SchemaOrigin.UML2)
            {
                foreach (var property in dataItem.DataProperties)
                {
                    // ownerPropertyItem is reused as the out target on each pass, so it only ever
                    // holds the current property's schema entry.
                    if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, property.SchemaId, out ownerPropertyItem))
                    {
                        // schemaDataItem is tested for null as well as for the lookup result
                        // before its Origin is read.
                        if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(ownerPropertyItem.OwnerId, out SchemaDataItem schemaDataItem) && schemaDataItem != null && (schemaDataItem.Origin == (int)SchemaOrigin.SysML || schemaDataItem.Origin == (int)SchemaOrigin.SysDev))
                        {
                            dataPropertyproperties.Add(property);
                        }
                    }
                }
            }

            SchemaPropertyItem schemaPropertyItem = default;
            foreach (var dataproperty in dataPropertyproperties)
            {
                // A property with a schema entry is kept only when all of these hold: it is not
                // the fixed-id property or one named customNumberingData; its default or its value
                // is non-empty; and its value differs from the default. FindEnumerationLiteral
                // properties are kept even at their default. For example, default "0" with value
                // "0" is dropped, value "1" is kept, and both empty is dropped.
                if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, dataproperty.SchemaId, out schemaPropertyItem))
                {
                    if (schemaPropertyItem.Id != "4f54a788-6cde-4ff8-656c-490ccd1118f4" && schemaPropertyItem.Name != "customNumberingData" && (!string.IsNullOrEmpty(schemaPropertyItem.DefaultValue) || !string.IsNullOrEmpty(dataproperty.Value)) && (schemaPropertyItem.DefaultValue != dataproperty.Value || schemaPropertyItem.Control.Specification == "FindEnumerationLiteral"))
                    {
                        dataPropertylst.Add(dataproperty);
                    }
                }
                else if(SingleApp.Instance().CurrentWork.TryGetDataItem(dataproperty.SchemaId, out _))
                {
                    // A property whose SchemaId is not a schema property but names an existing
                    // data item is kept without any default or emptiness check.
                    dataPropertylst.Add(dataproperty);
                }
                
            }
            
            // The order follows the candidate list: Created properties in their stored order, or
            // the fallback properties in DataProperties order.
            return dataPropertylst;
        }

        /// <summary>
        /// Derives a port direction from the flow properties owned by the type with the given id.
        /// Each FlowProperty-derived child appends its direction text to a running string, and the
        /// result depends on whether "in" and "out" occur in it. For example, children in and in
        /// give "inin", which holds only "in", so the answer is "in". Children in and out give
        /// "inout", and a single inout child also gives "inout" because that text holds both
        /// substrings. With no recognised direction the result is "".
        /// </summary>
        string IDataPropertyAccess.GetPortDirectionByType(string type)
        {
            string direction = string.Empty;
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(type, out var childItems))
            {
                foreach (var item in childItems)
                {
                    // Checked before each child, so the loop stops once both substrings have been
                    // seen and skips the remaining children. The same test after the loop covers
                    // the case where the last child completes the pair.
                    if ((direction.Contains("in") && direction.Contains("out")))
                    {
                        return "inout";
                    }

                    // Children that are not flow properties, and flow properties whose direction
                    // is missing or another text, add nothing to the string.
                    if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("FlowProperty")))
                    {
                        DataProperty dataProperty = ((IDataPropertyAccess)this).GetDataPropertyBy(item, "direction");
                        if (dataProperty != null)
                        {
                            if (dataProperty.Value == "in")
                            {
                                direction += "in";
                            }
                            else if (dataProperty.Value == "out")
                            {
                                direction += "out";
                            }
                            else if (dataProperty.Value == "inout")
                            {
                                direction += "inout";
                            }
                        }
                        
                    }
                }
            }

            if (direction.Contains("in") && direction.Contains("out"))
            {
                return "inout";
            }
            else if (direction.Contains("in"))
            {
                return "in";
            }
            else if (direction.Contains("out"))
            {
                return "out";
            }

            return direction;
        }

        /// <summary>
        /// 获取指定类型的所有数据项
        /// </summary>
        /// <param name="dataItem">属性所有者</param>
        /// <param name="datasourceType">数据类型</param>
        /// <returns></returns>
        private List<DataItem> FindAll(DataItem dataItem, string datasourceType)
        {
            // The owning item is not used. The result is every item whose schema is datasourceType
            // as reported by TryGetDataItemsBySchemas, or a new empty list when that lookup fails.
            if (SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(new string[] { datasourceType }, out List<DataItem> dataItems, false))
            {
                return dataItems;
            }

            return new List<DataItem>();
        }
        private List<DataItem> FindChildren(DataItem dataItem, string datasourceType)
        {
            // Only direct children are examined. Each is kept when its SchemaId passes
            // IsGeneralizationFrom against datasourceType, in the order the owner lookup returns
            // them.
            List<DataItem> dataItems = new List<DataItem>();
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var lst))
            { 
                foreach(var data in lst)
                {
                   if(data.SchemaId.IsGeneralizationFrom(datasourceType))
                    {
                        dataItems.Add(data);
                    }
                }
            }

            return dataItems;
        }

        //查找子项和子项的子项
        private List<DataItem> FindAllChildren(DataItem dataItem, string datasourceType)
        {
            List<DataItem> dataItems = new List<DataItem>();
            // Uses the same schema filter as FindChildren, applied to the larger set returned by
            // TryGetAllDataItemsByOwner.
            if (SingleApp.Instance().CurrentWork.TryGetAllDataItemsByOwner(dataItem.Id, out var lst))
            {
                foreach (var data in lst)
                {
                    if (data.SchemaId.IsGeneralizationFrom(datasourceType))
                    {
                        dataItems.Add(data);
                    }
                }
            }

            return dataItems;
        }

        private List<DataItem> FindChildrenExcept(DataItem dataItem, string datasourceType,string exceptSchemaId)
        {
            List<DataItem> dataItems = new List<DataItem>();
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var lst))
            {
                foreach (var data in lst)
                {
                    // The exclusion is tested first, so a child deriving from exceptSchemaId is
                    // dropped even when it also matches datasourceType.
                    if(!data.SchemaId.IsGeneralizationFrom(exceptSchemaId) && data.SchemaId.IsGeneralizationFrom(datasourceType))
                    {
                        dataItems.Add(data);
                    }
                    
                }
            }

            return dataItems;
        }

        private List<DataItem> FindOwner(DataItem dataItem, string datasourceType)
        {
            List<DataItem> dataItems = new List<DataItem>();
            // The type argument is ignored; the direct owner is returned whatever its schema.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.OwnerId, out var item))
            {
                dataItems.Add(item);
            }
            else
            {
                // When OwnerId names no data item, the first ProjectBusiness entry whose OwnerId
                // equals the fixed marker id stands in as the owner. If several match, the pick
                // depends on the order of the dictionary's values; if none matches, the list stays
                // empty.
                var win = SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values.ToList().Find(o => o.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT");
                if (win != null)
                {
                    dataItems.Add(win);
                }
            }

            return dataItems;
        }

        /// <summary>
        /// 查找有效的构造型定义
        /// </summary>
        /// <param name="dataItem">属性所有者</param>
        /// <param name="datasourceType">数据类型</param>
        /// <returns></returns>
        private List<DataItem> FindStereotype(DataItem dataItem, string datasourceType)
        {
            try
            {
                var work = SingleApp.Instance().CurrentWork;
                // The metamodel's stereotypes are schema data, not data items: those extending the
                // element's metaclass or a base of it (and their derived ones) are listed as the
                // tree's 构造型 menu picks them (053 MenuGenerator.AddStereotypes), each as an item
                // holding the stereotype's id and name; then those of the project's profiles.
                var items = new List<DataItem>();
                // When the element's schema has no metaclass, nothing from the metamodel is
                // listed, but the profile stereotypes below are still added.
                if (work.TryGetInherentMetaClassAndStereotype(dataItem.SchemaId, out var metaClass, out var own) && metaClass != null)
                {
                    // bases is filled with the metaclass's generalization ancestors and then the
                    // metaclass itself, so extensions of any of them qualify.
                    work.TryGetInheritSchemaDataByGeneralization(metaClass.Id, out var bases);
                    bases.Add(metaClass.Id);
                    foreach (var extension in work.SchemaMode.SchemaRelations.Where(r => r.RelationType == "extension" && bases.Contains(r.TargetId)))
                    {
                        // An extension whose stereotype yields no derived-schema list is skipped
                        // entirely.
                        if (!work.TryGetDerivedSchemasByBaseSchema(extension.SourceId, out var ids)) continue;
                        // Entries already collected are skipped, so a stereotype reached through
                        // several extensions appears once.
                        foreach (var stereotype in work.SchemaMode.SchemaDatas.Where(s => ids.Contains(s.Id) && !items.Exists(i => i.Id == s.Id)))
                        {
                            // A stereotype is offered in three cases: it is already applied to the
                            // element; it has no customization item; or the element has no
                            // stereotypes of its own and this extension targets the exact
                            // metaclass rather than one of its bases.
                            if (work.IsApplyStereotypes(dataItem, stereotype.Id) || !work.TryGetCustomizationItemBy(stereotype.Id, out _)
                                || (!(own?.Length > 0) && extension.TargetId == metaClass.Id))
                                items.Add(new DataItem { Id = stereotype.Id, SchemaId = datasourceType, Value = stereotype.Name });
                        }
                    }
                }
                if (work.TryGetApplicableStereotypesBy(dataItem.SchemaId, out var profiled))
                {
                    // Profile stereotypes whose id is already present are left out, so the list
                    // keeps one entry per stereotype id.
                    items.AddRange(profiled.Where(p => !items.Exists(i => i.Id == p.Id)));
                }
                // The combined list is sorted by display name. An empty result is returned as
                // null, as is any exception, so callers must test for null rather than for an
                // empty list.
                return items.Count > 0 ? items.OrderBy(i => i.Value).ToList() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 查找父类型
        /// </summary>
        /// <param name="dataItem">属性所有者</param>
        /// <param name="datasourceType">数据类型</param>
        private List<DataItem> FindSuperClass(DataItem dataItem, string datasourceType)
        {
            List<DataItem> dataItems = new List<DataItem>();
            // Only relations whose SchemaId is exactly the Generalization id count; a schema
            // merely derived from it is not followed. The result is the direct parents, one per
            // generalization, with no recursion upward.
            if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(dataItem.Id, out var dataRelations))
            {
                foreach (var data in dataRelations)
                {
                    if (data.SchemaId == CustomizationExtend.ToSchemaId("Generalization") && SingleApp.Instance().CurrentWork.TryGetDataItem(data.TargetId,out var item))
                    {
                        dataItems.Add(item);
                    }
                }
            }

            return dataItems;
        }
        private List<DataItem> FindMetaClass(DataItem dataItem, string datasourceType)
        {
            List<DataItem> lst = new();

            // The delegate variable is declared first, so that the lambda body can call itself
            // through it.
            Action<string> findMetaClass = null;
            findMetaClass = id =>
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(id, out List<DataItem> dataItems))
                {
                    foreach (var data in dataItems)
                    {
                        // An Extension relation contributes its target unless an item with that id
                        // is already listed. A Generalization relation sends the search on to the
                        // parent, so extensions declared on any ancestor are collected too.
                        if (data.SchemaId == CustomizationExtend.ToSchemaId("Extension"))
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.TargetId, out var decunmenttype) && (lst.Find(o => o.Id == decunmenttype.Id) == null))
                            {
                                lst.Add(decunmenttype);
                            }
                        }
                        else if (data.SchemaId == CustomizationExtend.ToSchemaId("Generalization"))
                        {
                            findMetaClass(data.TargetId);
                        }
                    }

                }
            };

            // The search starts at the item itself, so its own extensions come first, followed by
            // those found through its parents.
            findMetaClass(dataItem.Id);
            List<string> removeLst = new();
            // Reduces the list to its most specific members. When IsExistGeneralization reports a
            // link from source to target, target is marked for removal; for example, with [A, B]
            // and a generalization from A to B, B is removed and [A] remains. Sources already
            // marked are not used to mark others.
            foreach (var source in lst)
            {
                if (removeLst.Exists(o => o == source.Id))
                {
                    continue;
                }

                foreach (var target in lst)
                {
                    if (source.Id == target.Id)
                    {
                        continue;
                    }

                    if (SingleApp.Instance().CurrentWork.IsExistGeneralization(source.Id, target.Id))
                    {
                        removeLst.Add(target.Id);
                    }
                }
            }

            // Removal happens only after the scan, because lst is being enumerated in the loops
            // above and cannot be changed while they run.
            lst.RemoveAll(o => removeLst.Exists(a => a == o.Id));

            return lst;
        }

        /// <summary>
        /// 查找第一个子项
        /// </summary>
        private List<DataItem> FindFirstChild(DataItem dataItem, string datasourceType)
        {
            List<DataItem> dataItems = new List<DataItem>();
            // The result holds at most one child: the first, in the owner lookup's order, whose
            // schema matches datasourceType.
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var lst))
            {
                foreach (var data in lst)
                {
                    if (data.SchemaId.IsGeneralizationFrom(datasourceType))
                    {
                        dataItems.Add(data);
                        break;
                    }
                }
            }

            return dataItems;
        }

        private List<DataItem> FindFirstOwner(DataItem dataItem, string datasourceType)
        {
            List<DataItem> dataItems = new List<DataItem>();
            // The walk starts from the item but never tests it; only its owners are checked,
            // nearest first.
            DataItem item = dataItem;
            while (item != null)
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(item.OwnerId, out var parent))
                {
                    item = parent;
                    // A non-matching owner moves the walk one level up, and the first matching one
                    // ends it. For example, item → package → model where only model matches
                    // returns [model].
                    if (!item.SchemaId.IsGeneralizationFrom(datasourceType))
                    {
                        continue;
                    }

                    dataItems.Add(item);
                    break;
                }
                // Reached when an owner lookup fails. This ends the walk with whatever has been
                // found so far, possibly nothing.
                item = null;
            }

            return dataItems;
        }

        /// <summary>
        /// 浅拷贝，循环查找泛化关系的继承
        /// </summary>
        private List<DataItem> FindAllInherited(DataItem dataItem, string datasourceType)
        {
            List<DataItem> dataList = new List<DataItem>();

            List<string> loadedClass = new List<string>();
            Action<string> loadClasses = null;
            loadClasses = (classId =>
            {
                // loadedClass records every class already visited, so a class reachable through
                // several parents, or a cycle of generalizations, is processed only once.
                if (loadedClass.Contains(classId))
                {
                    return;
                }

                loadedClass.Add(classId);
                // 首先获取当前子类
                if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(classId, out var superList))
                {
                    // 通过子类的泛化关系获取父类
                    foreach (var super in superList.ToList().FindAll(o => o.SchemaId == CustomizationExtend.ToSchemaId("Generalization")))
                    {
                        // 登记父类所有的属性
                        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(super.TargetId, out var items))
                        {
                            foreach (var item in items)
                            {
                                // Only the parents' owned members are collected, never the
                                // starting class's own members, and each must match
                                // datasourceType.
                                if (item.SchemaId.IsGeneralizationFrom(datasourceType))
                                {
                                    dataList.Add(item);
                                }
                            }

                            // Recursion continues from the parent, so grandparents and further
                            // ancestors contribute their members in depth-first order.
                            loadClasses(super.TargetId);
                        }
                    }

                }
            }
            );
            loadClasses(dataItem.Id);
            return dataList;
        }

        /// <summary>
        /// 浅拷贝，循环查找元素导入关系的导入项
        /// </summary>
        private List<DataItem> FindAllImported(DataItem dataItem, string datasourceType)
        {
            List<DataItem> dataList = new List<DataItem>();

            List<string> loadedClass = new List<string>();
            Action<string> loadClasses = null;
            loadClasses = (classId =>
            {
                if (loadedClass.Contains(classId))
                {
                    return;
                }

                loadedClass.Add(classId);
                // 首先获取当前子类
                if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(classId, out var superList))
                {
                    // 通过元素导入关系的父项
                    foreach (var super in superList.ToList().FindAll(o => o.SchemaId == CustomizationExtend.ToSchemaId("ElementImport")))
                    {
                        // 登记父类
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(super.TargetId, out var item) && item.SchemaId.IsGeneralizationFrom(datasourceType))
                        {
                            // Only imported elements that match datasourceType are added, and only
                            // those are followed to their own imports, so a chain through a
                            // non-matching element stops there.
                            dataList.Add(item);
                            
                            loadClasses(super.TargetId);
                        }
                    }

                }
            }
            );
            loadClasses(dataItem.Id);
            return dataList;
        }

        /// <summary>
        /// 浅拷贝，拥有的所有成员端=拥有的属性+继承的属性+导入的属性
        /// </summary>
        private List<DataItem> FindAllMember(DataItem dataItem, string datasourceType)
        {
            List<DataItem> dataList = new List<DataItem>();
            // 添加自己拥有的属性
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var attributeList))
            {
                // Owned children are added without a type filter, while the imported and inherited
                // parts are filtered by datasourceType. An element reached in more than one way
                // appears more than once.
                dataList.AddRange(attributeList);
            }
            // 添加导入和继承的属性
            dataList.AddRange(FindAllImported(dataItem, datasourceType));
            dataList.AddRange(FindAllInherited(dataItem, datasourceType));
            return dataList;
        }

        /// <summary>
        /// 拥有的组合属性
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="datasourceType"></param>
        /// <returns></returns>
        private List<DataItem> FindChildPart(DataItem dataItem, string datasourceType)
        {
            List<DataItem> results = new List<DataItem>();
            // Without the IDataItemAccess service no parts can be found, and the empty list is
            // returned.
            if (!DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
            {
                return results;
            }

            foreach (var item in dataItemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, datasourceType))
            {
                var prot = ((IDataPropertyAccess)this).GetDataPropertyBy(item, "isComposite");
                // A child counts as a part only when isComposite exists and parses as true; a
                // missing, empty or unparsable value excludes it. bool.TryParse accepts "true" in
                // any letter case.
                if (prot != null && bool.TryParse(prot.Value, out var flag))
                {
                    if (flag)
                    {
                        results.Add(item);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// 获取当前项作为关联关系源的项
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="datasourceType"></param>
        /// <param name="isSpecial"></param>
        /// <returns></returns>
        private List<DataItem> FindRelationBySource(DataItem dataItem, string datasourceType, bool isSpecial = false)
        {
            List<DataItem> results = new List<DataItem>();
            // TryGetDataItemBySource gives the items recorded with this item as their source. They
            // are returned themselves, not their targets, filtered by schema with isSpecial passed
            // on to IsGeneralizationFrom.
            if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(dataItem.Id, out var datas))
            {
                foreach (var data in datas)
                {
                    if (data.SchemaId.IsGeneralizationFrom(datasourceType, isSpecial))
                    {
                        results.Add(data);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// 获取当前项作为关联关系目标的项
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="datasourceType"></param>
        /// <param name="isSpecial"></param>
        /// <returns></returns>
        private List<DataItem> FindRelationByTarget(DataItem dataItem, string datasourceType, bool isSpecial = false)
        {
            List<DataItem> results = new List<DataItem>();
            // The mirror of FindRelationBySource: items recorded with this item as their target,
            // filtered by schema.
            if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(dataItem.Id, out var datas))
            {
                foreach (var data in datas)
                {
                    if (data.SchemaId.IsGeneralizationFrom(datasourceType))
                    {
                        results.Add(data);
                    }
                }
            }

            return results;
        }

        private List<DataItem> FindRelationSource(DataItem dataItem, string datasourceType)
        {
            List<DataItem> results = new List<DataItem>();
            // dataItem is treated as a relation, and its SourceId is resolved to an item. The type
            // argument is not read, so the end is returned whatever its schema; an unresolvable id
            // gives an empty list.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.SourceId, out var data))
            {
                results.Add(data);
            }

            return results;
        }

        private List<DataItem> FindRelationTarget(DataItem dataItem, string datasourceType)
        {
            List<DataItem> results = new List<DataItem>();
            // Same as FindRelationSource, for the TargetId; datasourceType is again not consulted.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.TargetId, out var data))
            {
                results.Add(data);
            }
            return results;
        }


        private List<DataItem> FindRelationBothEnd(DataItem dataItem, string datasourceType)
        {
            List<DataItem> results = new List<DataItem>();
            // Source comes first, then target. A relation whose two ends are the same item yields
            // that item twice, and an end that cannot be resolved is simply left out.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.SourceId, out var data))
            {
                results.Add(data);
            }

            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.TargetId, out var targetData))
            {
                results.Add(targetData);
            }
            return results;
        }

        private List<DataItem> FindEnumerationLiteral(DataItem dataItem, string datasourceType)
        {
            List<DataItem> results = new List<DataItem>();

            // datasourceType is used here as the id of the owning item, not as a schema filter.
            // The options are therefore all children of that item, whatever the current element
            // is.
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(datasourceType, out var allChilds))
            {
                results.AddRange(allChilds);
            }

            return results;
        }

        private List<DataItem> FindMemberEnd(DataItem dataItem, string datasourceType)
        {
            List<DataItem> results = new List<DataItem>();
            if (SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(dataItem.Id, out var datas))
            {
                foreach (var data in datas)
                {
                    // Unlike the item-based helpers, this reads DataRelations. Only createRef
                    // links with a non-empty Value, whose target resolves to an item of the wanted
                    // type, are kept.
                    if(data.RelationType == "createRef" && !string.IsNullOrEmpty(data.Value) && SingleApp.Instance().CurrentWork.TryGetDataItem(data.TargetId,out var linkModel) && linkModel.SchemaId.IsGeneralizationFrom(datasourceType))
                    {
                        results.Add(linkModel);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// 查找当前异常匹配条件的所有者
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="datasourceType"></param>
        /// <returns></returns>
        private List<DataItem> FindMatchConditionOwner(DataItem dataItem, string datasourceType)
        {
            List<DataItem> results = new List<DataItem>();

            // Only the immediate owner is considered; if it does not match datasourceType, the
            // list is empty and no higher owner is searched.
            if(SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.OwnerId,out var parent) && parent.SchemaId.IsGeneralizationFrom(datasourceType))
            {
                results.Add(parent);
            }

            return results;
        }

        private List<DataItem> FindAssociatedRelationBy(DataItem dataItem, string datasourceType)
        {
            List<DataItem> results = new List<DataItem>();

            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
            {
                // Only the createRef link kind is asked for, so other kinds of association to this
                // item are not returned.
                var dataItems = dataItemAccess.GetAssociatedDataItemByTarget(dataItem.Id, "createRef");
                if (dataItems != null && dataItems.Count > 0)
                {
                    foreach (var item in dataItems)
                    {
                        if (item.SchemaId.IsGeneralizationFrom(datasourceType))
                        {
                            results.Add(item);
                        }
                    }
                }
            }

            return results;
        }
        private List<DataItem> FindOpposite(DataItem dataItem, string datasourceType)
        {
            List<DataItem> results = new List<DataItem>();
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
            {
                // For each Association-derived item linked to this one by createRef, the other
                // items that association links to by createRef are collected, excluding this item
                // itself. For example, an association linking ends E1 and E2, asked from E1,
                // yields [E2]. Several associations can produce repeats.
                var dataItems = dataItemAccess.GetAssociatedDataItemByTarget(dataItem.Id, "createRef");
                if (dataItems != null && dataItems.Count > 0)
                {
                    foreach (var item in dataItems)
                    {
                        if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Association")))
                        {
                            var items = dataItemAccess.GetAssociatedDataItemBySource(item.Id, "createRef");
                            if (items != null && items.Count > 0)
                            {
                                foreach (var o in items)
                                {
                                    if (o.Id != dataItem.Id && o.SchemaId.IsGeneralizationFrom(datasourceType))
                                    {
                                        results.Add(o);
                                    }
                                }
                            }
                        }
                        
                    }
                }
            }

            return results;
        }

        [Obsolete]
        private List<DataItem> FindPartWithPort(DataItem dataItem, string datasourceType)
        {
            List<DataItem> results = new List<DataItem>();
            var role = ((IDataPropertyAccess)this).GetDataPropertyBy(dataItem, "role");
            if (role != null && SingleApp.Instance().CurrentWork.TryGetDataItem(role.Value, out var port)
                && port.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port"))
                && SingleApp.Instance().CurrentWork.TryGetDataItem(port.OwnerId, out var parent)
                && parent.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class"))
                && DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
            {
                var dataItems = dataItemAccess.GetAssociatedDataItemByTarget(parent.Id);
                if (dataItems != null && dataItems.Count > 0)
                {
                    foreach (var item in dataItems)
                    {
                        if (item.SchemaId.IsGeneralizationFrom(datasourceType))
                        {
                            results.Add(item);
                        }
                    }
                }
            }

            return results;
        }

        private List<DataItem> FindAllocatedFrom(DataItem dataItem, string datasourceType)
        {
            // The "From" wrappers return the sources of relations of one kind that point at this
            // item, and the "To" wrappers return the targets of relations that leave it. Here the
            // result is the sources of Allocate relations ending at this item.
            return FindElementRelationSource(dataItem, CustomizationExtend.ToSchemaId("Allocate"), datasourceType);
        }

        private List<DataItem> FindAllocatedTo(DataItem dataItem, string datasourceType)
        {
            // The targets of Allocate relations leaving this item, each listed once.
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("Allocate"), datasourceType);
        }

        private List<DataItem> FindRefineTo(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("Refine"), datasourceType);
        }

        private List<DataItem> FindSatisfyTo(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("Satisfy"), datasourceType);
        }

        private List<DataItem> FindTraceFrom(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationSource(dataItem, CustomizationExtend.ToSchemaId("Trace"), datasourceType, true);
        }

        private List<DataItem> FindVerifyTo(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("Verify"), datasourceType);
        }

        private List<DataItem> FindDeriveFrom(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationSource(dataItem, CustomizationExtend.ToSchemaId("Derive"), datasourceType);
        }

        private List<DataItem> FindExhibitedFrom(DataItem dataItem, string datasourceType)
        {
            // Exhibits is read in both directions: sources here, targets in FindExhibitedTo and
            // FindExhibitsTo.
            return FindElementRelationSource(dataItem, CustomizationExtend.ToSchemaId("Exhibits"), datasourceType);
        }

        private List<DataItem> FindExhibitedTo(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("Exhibits"), datasourceType);
        }

        private List<DataItem> FindMapsToCapabilityFrom(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationSource(dataItem, CustomizationExtend.ToSchemaId("MapsToCapability"), datasourceType);
        }

        private List<DataItem> FindOperationalExchanges(DataItem dataItem, string datasourceType)
        {
            List<DataItem> results = new List<DataItem>();

            // Relations leaving this item come first, then those arriving at it, each kept once by
            // id. The relation items themselves are returned, not their far ends, so a relation
            // from the item to itself appears once.
            if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(dataItem.Id, out var items))
            {
                foreach (var relationData in items)
                {
                    if (!relationData.SchemaId.IsGeneralizationFrom(datasourceType) || results.Exists(o => o.Id == relationData.Id))
                    {
                        continue;
                    }

                    results.Add(relationData);
                }
            }

            if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(dataItem.Id, out var datas))
            {
                foreach (var relationData in datas)
                {
                    if (!relationData.SchemaId.IsGeneralizationFrom(datasourceType) || results.Exists(o => o.Id == relationData.Id))
                    {
                        continue;
                    }

                    results.Add(relationData);
                }
            }
            return results;
        }

        private List<DataItem> FindExhibitsCapabilityWithInherited(DataItem dataItem, string datasourceType)
        {
            List<DataItem> capabilities = new List<DataItem>();
            // Capabilities exhibited directly by this item come first in the result.
            List<DataItem> directCapabilities = FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("Exhibits"), datasourceType);
            if (directCapabilities?.Count > 0)
            {
                capabilities.AddRange(directCapabilities);
                foreach (DataItem directCapability in directCapabilities)
                {
                    // Next, for each direct capability, the targets of its own Generalization
                    // relations are added, one level up only. These are not checked against those
                    // already collected, so a capability can appear twice.
                    List<DataItem> inheritedCapabilities = FindElementRelationTarget(directCapability, CustomizationExtend.ToSchemaId("Generalization"), datasourceType);
                    if (inheritedCapabilities?.Count > 0)
                    {
                        capabilities.AddRange(inheritedCapabilities);
                    }
                }
            }

            return capabilities;
        }

        private List<DataItem> FindExhibitsCapabilityWithAggregated(DataItem dataItem, string datasourceType)
        {
            List<DataItem> capabilities = new List<DataItem>();
            List<DataItem> directCapabilities = FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("Exhibits"), datasourceType);
            // Capabilities exhibited directly by this item come first.
            if (directCapabilities?.Count > 0) { capabilities.AddRange(directCapabilities); }

            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out List<DataItem> children))
            {
                foreach (var child in children)
                {
                    // For each PartProperty child, the capabilities exhibited by its type are
                    // added, skipping any already present.
                    if (child.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("PartProperty")))
                    {
                        foreach (var childCapability in FindTypeExhibitsTo(child, datasourceType))
                        {
                            if (!capabilities.Exists(o => o.Id == childCapability.Id))
                            {
                                capabilities.Add(childCapability);
                            }
                        }
                    }
                }
            }

            return capabilities;
        }

        private List<DataItem> FindResourceExchangeProducingFunction(DataItem dataItem, string datasourceType,bool isSend = true)
        {
            List<DataItem> datas = new List<DataItem>();
            // isSend true reads the exchange's source end, false its target end. An empty id or an
            // unknown item leaves the list empty.
            string value = isSend ? dataItem.SourceId : dataItem.TargetId;
            if (!string.IsNullOrEmpty(value) && SingleApp.Instance().CurrentWork.TryGetDataItem(value,out var item))
            {
                datas = FindElementRelationTarget(item, CustomizationExtend.ToSchemaId("IsCapableToPerform"), datasourceType);
            }

            return datas;
        }

        private List<DataItem> FindInformationFlowFrom(DataItem dataItem)
        {
            List<DataItem> dataItems = new List<DataItem>();
            // Incoming InformationFlow relations give their source items, each listed once.
            if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(dataItem.Id, out var infolst))
            {
                string schemaId = CustomizationExtend.ToSchemaId("InformationFlow");
                foreach (var info in infolst)
                {
                    if (info.SchemaId.IsGeneralizationFrom(schemaId))
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(info.SourceId, out var sourceData) && !dataItems.Exists(o => o.Id == sourceData.Id))
                        {
                            dataItems.Add(sourceData);
                        }
                    }
                }
            }

            return dataItems;
        }

        private List<DataItem> FindInformationFlowTo(DataItem dataItem)
        {
            List<DataItem> dataItems = new List<DataItem>();
            // Outgoing InformationFlow relations give their target items, each listed once.
            if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(dataItem.Id, out var infolst))
            {
                string schemaId = CustomizationExtend.ToSchemaId("InformationFlow");
                foreach (var info in infolst)
                {
                    if (info.SchemaId.IsGeneralizationFrom(schemaId))
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(info.TargetId, out var targetData) && !dataItems.Exists(o => o.Id == targetData.Id))
                        {
                            dataItems.Add(targetData);
                        }
                    }
                }
            }

            return dataItems;
        }

        private List<DataItem> FindTypeExhibitsTo(DataItem dataItem, string datasourceType)
        {
            List<DataItem> datas = new List<DataItem>();
            // The type is read through GetRealValueOfProperty, so if "type" is itself a derived
            // property its query runs first. The resulting text is then used as an item id.
            string value = ((IDataPropertyAccess)this).GetRealValueOfProperty(dataItem, "type");
            if (!string.IsNullOrEmpty(value) && SingleApp.Instance().CurrentWork.TryGetDataItem(value, out var item))
            {
                datas = FindElementRelationTarget(item, CustomizationExtend.ToSchemaId("Exhibits"), datasourceType);
            }

            return datas;
        }

        private List<DataItem> FindDeriveTo(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("Derive"), datasourceType);
        }

        private List<DataItem> FindProvidedInterface(DataItem dataItem, string datasourceType)
        {
            // A port is resolved through its type. A type that is not an interface gives the
            // interfaces it realizes, while an interface type is itself the provided interface.
            // Any other element gives the targets of its own InterfaceRealization relations.
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
            {
                var prot = ((IDataPropertyAccess)this).GetDataPropertyBy(dataItem, "type");
                // A port whose type property is missing, empty or names no item provides nothing.
                if (prot != null && !string.IsNullOrEmpty(prot.Value) && SingleApp.Instance().CurrentWork.TryGetDataItem(prot.Value, out var inter))
                {
                    if (!inter.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Interface")))
                    {
                        return FindElementRelationTarget(inter, CustomizationExtend.ToSchemaId("InterfaceRealization"), datasourceType);
                    }
                    else
                    {
                        return new List<DataItem>() { inter };
                    }
                }
            }
            else
            {
                return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("InterfaceRealization"), datasourceType);

            }

            // Reached only for a port whose type cannot be resolved; the result is an empty list.
            return new List<DataItem>();
        }

        private List<DataItem> FindRequiredInterface(DataItem dataItem, string datasourceType)
        {
            // Required interfaces come from Usage relations: those of the port's type when the
            // element is a port, whether or not that type is an interface, or those of the element
            // itself otherwise.
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
            {
                var prot = ((IDataPropertyAccess)this).GetDataPropertyBy(dataItem, "type");
                if (prot != null && !string.IsNullOrEmpty(prot.Value) && SingleApp.Instance().CurrentWork.TryGetDataItem(prot.Value, out var inter))
                {
                    return FindElementRelationTarget(inter, CustomizationExtend.ToSchemaId("Usage"), datasourceType);
                }
            }
            else
            {
                return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("Usage"), datasourceType);

            }

            return new List<DataItem>();
        }

        private List<DataItem> FindElementRelationTarget(DataItem dataItem, string relationType, string datasourceType, bool isSpecial = false)
        {
            List<DataItem> elements = new List<DataItem>();
            // Works in two steps: relations leaving dataItem whose schema matches relationType,
            // then the target of each. Only relationType filters; datasourceType is handed to
            // FindRelationTarget, which does not read it. Targets are de-duplicated by id, so A
            // with R1→B, R2→B and R3→C gives [B, C].
            List<DataItem> relationList = FindRelationBySource(dataItem, relationType, isSpecial);
            if (relationList != null && relationList.Count > 0)
            {
                foreach (DataItem relation in relationList)
                {
                    List<DataItem> sourtList = FindRelationTarget(relation, datasourceType);
                    if (sourtList != null && sourtList.Count > 0)
                    {
                        foreach (DataItem item in sourtList)
                        {
                            if (elements.FirstOrDefault(o => o.Id == item.Id) == null)
                            {
                                elements.Add(item);
                            }
                        }
                    }
                }
            }

            return elements;
        }

        private List<DataItem> FindElementRelationSource(DataItem dataItem, string relationType, string datasourceType, bool isSpecial = false)
        {
            List<DataItem> elements = new List<DataItem>();
            // The mirror of FindElementRelationTarget: relations arriving at dataItem whose schema
            // matches relationType, then their sources, de-duplicated by id.
            List<DataItem> relationList = FindRelationByTarget(dataItem, relationType, isSpecial);

            if (relationList != null && relationList.Count > 0)
            {
                foreach (DataItem relation in relationList)
                {
                    List<DataItem> sourtList = FindRelationSource(relation, datasourceType);
                    if (sourtList != null && sourtList.Count > 0)
                    {
                        foreach (DataItem item in sourtList)
                        {
                            if (elements.FirstOrDefault(o => o.Id == item.Id) == null)
                            {
                                elements.Add(item);
                            }
                        }
                    }
                }
            }

            return elements;
        }

        private List<DataItem> FindRelationSourceOrTarget(DataItem dataItem,bool isSource, string datasourceType)
        {
            if(isSource)
            {
                return FindRelationSource(dataItem, datasourceType);
            }
            return FindRelationTarget(dataItem, datasourceType);
        }

        private List<DataItem> FindAssociatedDataItemByTarget(DataItem dataItem, string datasourceType)
        {
            List<DataItem> dataItems = new List<DataItem>();
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
            {
                // No relation kind is passed here, unlike FindAssociatedRelationBy, so every
                // associated item reported for this target reaches the type filter.
                var items = dataItemAccess.GetAssociatedDataItemByTarget(dataItem.Id);
                if (items != null && items.Count > 0)
                {
                    foreach (var item in items)
                    {
                        if (item.SchemaId.IsGeneralizationFrom(datasourceType))
                        {
                            dataItems.Add(item);
                        }
                    }

                }
            }

            return dataItems;
        }

        private List<DataItem> FindContainedNode(DataItem dataItem, string dataSourceType)
        {
            List<DataItem> results = new List<DataItem>();

            // Works on diagrams. Each data relation from this item whose target is a shape on a
            // map is followed to that map.
            if(SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(dataItem.Id, out var dataRelations))
            {
                foreach (var dataRelation in dataRelations)
                {
                    if(SingleApp.Instance().CurrentWork.TryGetElementItem(dataRelation.TargetId, out var ele)
                        && SingleApp.Instance().CurrentWork.TryGetMapSet(ele.OwnerId, out var map))
                    {
                        List<ElementItem> eles = new List<ElementItem>();
                        // Collects the shapes attached to that shape, and the shapes attached to
                        // those, two levels down; shapes with no ElementType are skipped.
                        foreach (ElementItem item in map.ElementModels.Values.ToList().FindAll(o => o.AttachId == ele.Id && o.ElementType != null))
                        {
                            eles.Add(item);
                            eles.AddRange(map.ElementModels.Values.ToList().FindAll(o => o.AttachId == item.Id && o.ElementType != null));
                        }
                        foreach(var e in eles)
                        {
                            // Each collected shape is traced back to the data items that have a
                            // data relation pointing at it, and those items are kept when they
                            // match the type.
                            if(SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(e.Id, out var cons))
                            {
                                foreach(var con in cons)
                                {
                                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(con.SourceId, out var sourceData) && sourceData.SchemaId.IsGeneralizationFrom(dataSourceType))
                                    {
                                        // For an ActivityPartition, fork and join nodes are left
                                        // out. An item can be added more than once when it is
                                        // reached from several shapes or maps.
                                        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActivityPartition")))
                                        {
                                            if (!sourceData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ForkNode")) && !sourceData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("JoinNode")))
                                            {
                                                results.Add(sourceData);
                                            }
                                        }
                                        else
                                        {
                                            results.Add(sourceData);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return results;
        }

        private List<DataItem> FindContainedEdge(DataItem dataItem)
        {
            List<DataItem> results = new List<DataItem>();
            if (SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(dataItem.Id, out var dataRelations))
            {
                foreach (var dataRelation in dataRelations)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetElementItem(dataRelation.TargetId, out var ele)
                        && SingleApp.Instance().CurrentWork.TryGetMapSet(ele.OwnerId, out var map))
                    {
                        List<ElementItem> eles = new List<ElementItem>();
                        foreach (ElementItem item in map.ElementModels.Values.ToList().FindAll(o => o.AttachId == ele.Id && o.ElementType != null))
                        {
                            eles.Add(item);
                            eles.AddRange(map.ElementModels.Values.ToList().FindAll(o => o.AttachId == item.Id && o.ElementType != null));
                        }
                        foreach (var e in eles)
                        {
                            // The search text includes the closing quote, so shape S1 does not
                            // match an end point attached to S10. Any map element whose
                            // ElementInfo contains this text counts as an edge attached to one of
                            // the collected shapes. Items behind those edges are not filtered by
                            // type.
                            string condition = "<sEndPoint attachID=\"" + e.Id + "\"";
                            foreach (var edge in map.ElementModels.Values.ToList().FindAll(o => o.ElementInfo.Contains(condition)))
                            {
                                if (SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(edge.Id, out var cons))
                                {
                                    foreach (var con in cons)
                                    {
                                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(con.SourceId, out var sourceData))
                                        {
                                            results.Add(sourceData);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return results;
        }

        private List<DataItem> FindAttachedMap(DataItem dataItem, string dataSourceType)
        {
            List<DataItem> results = new List<DataItem>();
            if (SingleApp.Instance().CurrentWork.TryGetDataRelationBySource(dataItem.Id, out var dataRelations))
            {
                foreach (var dataRelation in dataRelations)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetElementItem(dataRelation.TargetId, out var ele)
                        && SingleApp.Instance().CurrentWork.TryGetMapSet(ele.OwnerId, out var map))
                    {
                        List<ElementItem> eles = new List<ElementItem>();
                        // Goes upward instead of downward: first the shape this item's shape is
                        // attached to, then the shape that one is attached to.
                        foreach (ElementItem item in map.ElementModels.Values.ToList().FindAll(o => o.Id == ele.AttachId && o.ElementType!=null))
                        {
                            eles.Add(item);
                            eles.AddRange(map.ElementModels.Values.ToList().FindAll(o => o.Id == item.AttachId && o.ElementType != null));
                        }
                        foreach (var e in eles)
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetDataRelationByTarget(e.Id, out var cons))
                            {
                                foreach (var con in cons)
                                {
                                    // Items related to those enclosing shapes are kept when they
                                    // match the type.
                                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(con.SourceId, out var sourceData) && sourceData.SchemaId.IsGeneralizationFrom(dataSourceType))
                                    {
                                        results.Add(sourceData);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return results;
        }

        private List<DataItem> FindArgumentPin(DataItem dataItem,string datasourceType)
        {
            List<DataItem> items = new List<DataItem>();
            List<string> codes = new List<string>();
            // The child named by the target property is removed, so the result is the remaining
            // children of the wanted type. An empty target leaves all of them.
            var targetProperty = ((IDataPropertyAccess)this).GetDataPropertyBy(dataItem, "target");
            if(targetProperty != null && !string.IsNullOrEmpty(targetProperty.Value))
            {
                codes.Add(targetProperty.Value);
            }

            var children = FindChildren(dataItem,datasourceType);
            if (children?.Count > 0)
            {
                items = children.Where(o => !codes.Contains(o.Id)).ToList();
            }

            return items;
        }

        private string FindDefault(DataItem dataItem, string dataSourceType)
        {
            string defaultValue = string.Empty;
            // defaultValue holds the id of a value item; text that names no item gives an empty
            // result.
            DataProperty prop = ((IDataPropertyAccess)this).GetDataPropertyBy(dataItem, "defaultValue");
            if (prop != null && !string.IsNullOrEmpty(prop.Value) && SingleApp.Instance().CurrentWork.TryGetDataItem(prop.Value, out var literal))
            {
                // The value item's kind picks the text. Kinds are tested in this order and the
                // first match wins: LiteralNull gives "null", InstanceValue the name of the item
                // its instance refers to, Interval "min,max", Expression its symbol,
                // OpaqueExpression its body, TimeExpression or Duration its expr, and anything
                // else its value property.
                if (literal.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LiteralNull"), true))
                {
                    defaultValue = "null";
                }
                else if (literal.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InstanceValue"), true))
                {
                   var id = ((IDataPropertyAccess)this).GetDataPropertyBy(literal, "instance")?.Value;
                   if(SingleApp.Instance().CurrentWork.TryGetDataItem(id, out var ele))
                   {
                        defaultValue = ele.Value;
                    }
                }
                else if (literal.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Interval")))
                {
                    // For example, min "1" and max "5" give "1,5"; only max "5" gives ",5"; only
                    // min "1" gives "1"; neither leaves the default empty.
                    var value = string.Empty;
                    var prop1 = ((IDataPropertyAccess)this).GetDataPropertyBy(literal, "min");
                    if (!string.IsNullOrEmpty(prop1?.Value))
                    {
                        value = prop1.Value;
                    }

                    var prop2 = ((IDataPropertyAccess)this).GetDataPropertyBy(literal, "max");
                    if (!string.IsNullOrEmpty(prop2?.Value))
                    {
                        value = value + "," + prop2.Value;
                    }

                    if (!string.IsNullOrEmpty(value))
                    {
                        defaultValue = value;
                    }
                }
                else if (literal.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Expression"), true))
                {
                    // When the property is missing, this and the following branches yield null,
                    // and GetRealValueOfProperty returns that null as it is.
                    defaultValue = ((IDataPropertyAccess)this).GetDataPropertyBy(literal, "symbol")?.Value;
                }
                else if (literal.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueExpression"), true))
                {
                    defaultValue = ((IDataPropertyAccess)this).GetDataPropertyBy(literal, "body")?.Value;
                }
                else if (literal.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TimeExpression"), true) || literal.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Duration"), true))
                {
                    defaultValue = ((IDataPropertyAccess)this).GetDataPropertyBy(literal, "expr")?.Value;
                }
                else
                {
                    defaultValue = ((IDataPropertyAccess)this).GetDataPropertyBy(literal, "value")?.Value;
                }

            }
            return defaultValue;
        }

        private List<DataItem> FindInheritedParameter(DataItem dataItem, string dataSourceType)
        {
            List<DataItem> items = new List<DataItem>();
            if(!DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
            {
                return items;
            }

            // extendedSignature is a semicolon-separated list of item ids. A missing service, or a
            // missing or empty value, gives an empty list.
            var valueProperty = ((IDataPropertyAccess)this).GetDataPropertyBy(dataItem, "extendedSignature");
            if (valueProperty == null || string.IsNullOrEmpty(valueProperty.Value))
            {
                return items;
            }
            string[] ids = valueProperty.Value.ToListBySplit(";");
            if (ids != null && ids.Length > 0)
            {
                foreach(var id in ids)
                {
                    if(SingleApp.Instance().CurrentWork.TryGetDataItem(id,out var activity))
                    {
                        // The matching children of each listed item are merged, keeping the first
                        // occurrence of each id.
                        var children = dataItemAccess.GetChildDataItemsByGeneralSchemaId(activity.Id, dataSourceType);
                        foreach (var child in children)
                        {
                            if (items.FirstOrDefault(o => o.Id == child.Id) == null)
                            {
                                items.Add(child);
                            }
                        }
                    }
                }
            }

            return items;
        }

        private List<DataItem> FindArgument(DataItem dataItem, string dataSourceType)
        {
            List<DataItem> items = new List<DataItem>();
            List<string> codes = new List<string>();
            // Same scheme as FindArgumentPin, but here the excluded child is the one named by
            // returnValue.
            var targetProperty = ((IDataPropertyAccess)this).GetDataPropertyBy(dataItem, "returnValue");
            if (targetProperty != null && !string.IsNullOrEmpty(targetProperty.Value))
            {
                codes.Add(targetProperty.Value);
            }

            var children = FindChildren(dataItem, dataSourceType);
            if (children?.Count > 0)
            {
                items = children.Where(o => !codes.Contains(o.Id)).ToList();
            }

            return items;
        }

        private List<DataItem> FindContextByBehavior(DataItem dataItem,string datasourceType)
        {
            DataItem activity = null;
            // Walks upward from the direct owner until an item passes the Class test, remembering
            // the first Behavior met above the direct owner. If the walk stops at a Class-derived
            // item, that item is returned. The remembered behavior is used only when data is null
            // once the loop ends.
            if(SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.OwnerId,out var data))
            {
                while (!data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class"), false, true))
                {
                    if(!SingleApp.Instance().CurrentWork.TryGetDataItem(data.OwnerId, out data))
                    {
                        break;
                    }

                    if(data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Behavior")) && activity == null)
                    {
                        activity = data;
                    }
                }

                if(data != null)
                {
                    return new List<DataItem>() { data };
                }
                else if(activity != null)
                {
                    return new List<DataItem>() { activity };
                }
            }

            return new List<DataItem>();
        }

        private List<DataItem> FindItemRelationFrom(DataItem dataItem, string datasourceType)
        {
            // Sources of ItemRelation relations arriving here; FindItemRelationTo gives the
            // targets of those leaving.
            return FindElementRelationSource(dataItem, CustomizationExtend.ToSchemaId("ItemRelation"), datasourceType);
        }

        private List<DataItem> FindItemRelationTo(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("ItemRelation"), datasourceType);
        }
        
        private List<DataItem> FindSubsytemRelationTo(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("SubsystemRelation"), datasourceType);
        }

        private List<DataItem> FindFailureModeRelationTo(DataItem dataItem, string datasourceType)
        {
            // The safety-analysis wrappers that follow each read one relation kind. "RelationTo"
            // means targets of relations leaving the item, and "From" means sources of relations
            // arriving at it.
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("FailureModeRelation"), datasourceType);
        }

        private List<DataItem> FindCauseOfFailureRelationTo(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("CauseOfFailureRelation"), datasourceType);
        }

        private List<DataItem> FindLocalEffectOfFailureRelationTo(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("LocalEffectOfFailureRelation"), datasourceType);
        }

        private List<DataItem> FindFinalEffectOfFailureRelationTo(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("FinalEffectOfFailureRelation"), datasourceType);
        }

        private List<DataItem> FindPreventionControlRelationTo(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("PreventionControlRelation"), datasourceType);
        }

        private List<DataItem> FindDetectionControlRelationTo(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("DetectionControlRelation"), datasourceType);
        }

        private List<DataItem> FindMitigationRelationTo(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("MitigationRelation"), datasourceType);
        }

        private List<DataItem> FindRiskMitigationFrom(DataItem dataItem, string datasourceType)
        {
            // Sources of RiskMitigation relations that end at this item.
            return FindElementRelationSource(dataItem, CustomizationExtend.ToSchemaId("RiskMitigation"), datasourceType);
        }

        private List<DataItem> FindHarmRelationTo(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("HarmRelation"), datasourceType);
        }

        private List<DataItem> FindRiskReferenceFrom(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationSource(dataItem, CustomizationExtend.ToSchemaId("RiskReference"), datasourceType);
        }

        private List<DataItem> FindRiskReferenceTo(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("RiskReference"), datasourceType);
        }

        private List<DataItem> FindHazardRelationTo(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("HazardRelation"), datasourceType);
        }

        private List<DataItem> FindHazardousSituationRelationTo(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("HazardousSituationRelation"), datasourceType);
        }

        private List<DataItem> FindSequenceOfEventRelationTo(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("SequenceOfEventRelation"), datasourceType);
        }
        
        private List<DataItem> FindCoveredBySafetyAnalysis(DataItem dataItem, string datasourceType)
        {
            List<DataItem> results = new List<DataItem>();
            // Takes the sources of ItemRelation relations arriving at this item, then the
            // RiskReference targets of each. The results are concatenated without removing
            // repeats.
            foreach (var o in FindElementRelationSource(dataItem, CustomizationExtend.ToSchemaId("ItemRelation"), CustomizationExtend.ToSchemaId("FMEAItem")))
            {
                results.AddRange(FindElementRelationTarget(o, CustomizationExtend.ToSchemaId("RiskReference"), datasourceType));
            }
            return results;
        }

        private List<DataItem> FindRedefinedElement(DataItem dataItem, string dataSourceType)
        {
            List<DataItem> dataItems = new List<DataItem>();
            string propertyName = string.Empty;
            // Which property holds the redefinitions depends on the element kind, tested in the
            // order Vertex, ActivityEdge, ActivityNode. Other kinds have none and give an empty
            // list.
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Vertex")))
            {
                propertyName = "redefinedVertex";
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActivityEdge")))
            {
                propertyName = "redefinedEdge";
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActivityNode")))
            {
                propertyName = "redefinedNode";
            }

            if (string.IsNullOrEmpty(propertyName))
            {
                return dataItems;
            }

            var prop = ((IDataPropertyAccess)this).GetDataPropertyBy(dataItem, propertyName);
            if (prop == null)
            {
                return dataItems;
            }

            // The value is a semicolon-separated list of ids. Unresolvable ids are skipped and the
            // order is kept.
            string[] array = prop.Value?.ToListBySplit(";");
            if (array != null && array.Length > 0)
            {
                foreach (string id in array)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out var data))
                    {
                        dataItems.Add(data);
                    }
                }
            }

            return dataItems;
        }

        private List<DataItem> FindVertexRedefinitionContext(DataItem dataItem, string dataSourceType)
        {
            List<DataItem> dataItems = new List<DataItem>();
            DataItem parent = null;
            DataItem current = dataItem;
            // Finds the nearest StateMachine ancestor; the item itself is never tested.
            while (current != null)
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(current.OwnerId, out var data))
                {
                    current = data;
                    if (!current.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("StateMachine")))
                    {
                        continue;
                    }

                    parent = current;
                    break;
                }
                current = null;
            }

            if (parent != null)
            {
                // A state machine with no context is itself the redefinition context; otherwise
                // the context item is, if it exists. With no state machine above the item, the
                // list is empty.
                string value = ((IDataPropertyAccess)this).GetRealValueOfProperty(parent, "context");
                if (string.IsNullOrEmpty(value))
                {
                    dataItems.Add(parent);
                }
                else if (SingleApp.Instance().CurrentWork.TryGetDataItem(value, out var data))
                {
                    dataItems.Add(data);
                }
            }

            return dataItems;
        }

        private List<DataItem> FindNavigableOwnedEnd(DataItem dataItem, string datasourceType)
        {
            List<DataItem> dataItems = new List<DataItem>();
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out List<DataItem> childrens))
            {
                foreach (DataItem item in childrens)
                {
                    if (item.SchemaId.IsGeneralizationFrom(datasourceType))
                    {
                        // Only children of the wanted type whose isNavigable parses as true are
                        // returned; empty or unparsable values count as false.
                        var prop = ((IDataPropertyAccess)this).GetDataPropertyBy(item, "isNavigable");
                        if (!string.IsNullOrEmpty(prop?.Value))
                        {
                            bool.TryParse(prop.Value, out bool flag);
                            if (flag)
                            {
                                dataItems.Add(item);
                            }
                        }
                    }
                }
            }

            return dataItems;
        }

        private List<DataItem> FindExhibitsTo(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("Exhibits"), datasourceType);
        }

        private List<DataItem> FindTracedTo(DataItem dataItem, string datasourceType)
        {
            // The isSpecial flag is set, and FindRelationBySource passes it to
            // IsGeneralizationFrom when matching Trace relations.
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("Trace"), datasourceType, true);
        }

        private List<DataItem> FindSatisfiedBy(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationSource(dataItem, CustomizationExtend.ToSchemaId("Satisfy"), datasourceType);
        }

        private List<DataItem> FindVerifiedBy(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationSource(dataItem, CustomizationExtend.ToSchemaId("Verify"), datasourceType);
        }

        private List<DataItem> FindRefinedBy(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationSource(dataItem, CustomizationExtend.ToSchemaId("Refine"), datasourceType);
        }

        private List<DataItem> FindMaster(DataItem dataItem, string datasourceType)
        {
            List<DataItem> datas = new List<DataItem>();
            // Only the Copy relation with the smallest SortIndex counts, and OrderBy is stable, so
            // ties keep the lookup order. If that relation's target is missing, the list is empty
            // even when other Copy relations exist.
            var relations = FindRelationBySource(dataItem, CustomizationExtend.ToSchemaId("Copy"));
            if (relations != null && relations.Count > 0)
            {
                relations = relations.OrderBy(o => o.SortIndex).ToList();
                var elements = FindRelationTarget(relations[0], datasourceType);
                if (elements != null && elements.Count > 0)
                {
                    datas.Add(elements[0]);
                }
            }

            return datas;
        }

        private List<DataItem> FindDerived(DataItem dataItem, string datasourceType)
        {
            // Sources of DeriveReqt relations arriving at this item; FindDerivedFrom below gives
            // the targets of those leaving it.
            return FindElementRelationSource(dataItem, CustomizationExtend.ToSchemaId("DeriveReqt"), datasourceType);
        }

        private List<DataItem> FindDerivedFrom(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("DeriveReqt"), datasourceType);
        }

        private List<DataItem> FindViewpoint(DataItem dataItem, string datasourceType)
        {
            // The viewpoint is the target of the Conform relation with the smallest SortIndex.
            return FindFistElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("Conform"), datasourceType);
        }

        private string FindStakeholder(DataItem dataItem, string datasourceType)
        {
            string value = string.Empty;
            // Reads the stakeholder property of that viewpoint as stored, without resolving any
            // ids in it. No viewpoint, or no such property, gives "".
            List<DataItem> viewpoints = FindFistElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("Conform"), datasourceType);
            if (viewpoints?.Count > 0)
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataProperty(viewpoints[0], "stakeholder", out var prop))
                {
                    value = prop.Value;
                }
            }

            return value;
        }

        private string FindConcern(DataItem dataItem, string datasourceType)
        {
            List<string> results = new List<string>();

            // concernList holds item ids. An ElementGroup contributes its criterion and any other
            // item its body; items without that property add nothing. The texts are joined with
            // CRLF, one concern per line.
            if (SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, "concernList", out var prop))
            {
                foreach (string id in prop.Value.ToListBySplit(";"))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out var data))
                    {
                        if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ElementGroup")))
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetDataProperty(data, "criterion", out var conceprop))
                            {
                                results.Add(conceprop.Value);
                            }
                        }
                        else if (SingleApp.Instance().CurrentWork.TryGetDataProperty(data, "body", out var dataprop))
                        {
                            results.Add(dataprop.Value);
                        }
                    }
                }
            }

            return string.Join("\r\n", results);
        }

        private string FindChildrenAndInheritedType(DataItem dataItem, string datasourceType)
        {
            List<string> result = new List<string>();

            // Property reads here go through the IDataPropertyAccess service from the proxy rather
            // than through this instance; without that service the value is empty.
            if (!DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess))
            {
                return string.Empty;
            }

            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var childItems))
            {
                foreach(var childItem in childItems)
                {
                    // Types of PartProperty children come first, then the types of inherited
                    // elements. Each type must match datasourceType and is listed once, and the
                    // ids are joined with ";".
                    if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("PartProperty")))
                    {
                        string id = dataPropertyAccess.GetRealValueOfProperty(childItem, "type");
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out var owner) && owner.SchemaId.IsGeneralizationFrom(datasourceType))
                        {
                            if (!result.Contains(owner.Id))
                            {
                                result.Add(owner.Id);
                            }
                        }
                    }
                }
            }

            // Inherited elements are gathered with the general Element schema, so any inherited
            // member that has a type is considered, not only parts.
            var inheritedItems = FindAllInherited(dataItem, CustomizationExtend.ToSchemaId("Element"));
            if(inheritedItems?.Count > 0)
            {
                foreach(var item in inheritedItems)
                {
                    string id = dataPropertyAccess.GetRealValueOfProperty(item, "type");
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out var owner) && owner.SchemaId.IsGeneralizationFrom(datasourceType))
                    {
                        if (!result.Contains(owner.Id))
                        {
                            result.Add(owner.Id);
                        }
                    }
                }
            }

            return String.Join(";", result);
        }

        private List<DataItem> FindDeployedElement(DataItem dataItem, string dataSourceType)
        {
            // Deployment targets are found first, then the Manifestation targets of each. The
            // Artifact id passed along is not used as a filter by FindElementRelationTarget, and
            // the final list is de-duplicated by id.
            var manifests = FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("Deployment"),CustomizationExtend.ToSchemaId("Artifact"));
            List<DataItem> dataItems = new List<DataItem>();
            foreach(var item in manifests)
            {
                foreach(var data in FindElementRelationTarget(item, CustomizationExtend.ToSchemaId("Manifestation"), dataSourceType))
                {
                    if (dataItems.FirstOrDefault(o => o.Id == data.Id) == null)
                    {
                        dataItems.Add(data);
                    }
                }
            }

            return dataItems;
        }

        private List<DataItem> FindPhasesRelationTo(DataItem dataItem, string datasourceType)
        {
            return FindElementRelationTarget(dataItem, CustomizationExtend.ToSchemaId("Phases"), datasourceType);
        }

        /// <summary>
        /// 查找第一个元素的关系目标
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="relationType"></param>
        /// <param name="datasourceType"></param>
        /// <returns></returns>
        private List<DataItem> FindFistElementRelationTarget(DataItem dataItem, string relationType, string datasourceType)
        {
            List<DataItem> datas = new List<DataItem>();
            // Follows the same one-relation rule as FindMaster for any relation kind: the lowest
            // SortIndex wins, and only the first target of that relation is returned.
            var relations = FindRelationBySource(dataItem, relationType);
            if (relations != null && relations.Count > 0)
            {
                relations = relations.OrderBy(o => o.SortIndex).ToList();
                var elements = FindRelationTarget(relations[0], datasourceType);
                if (elements != null && elements.Count > 0)
                {
                    datas.Add(elements[0]);
                }
            }

            return datas;
        }

        private List<DataItem> FindMetaClass()
        {
            List<DataItem> dataItems = new List<DataItem>();
            List<SchemaDataItem> items = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas;
            // The list is sorted by Name before the scan, so the result comes out in name order.
            items.Sort((a, b) => a.Name.CompareTo(b.Name));
            foreach (var source in items)
            {
                if (source == null)
                {
                    continue;
                }

                var owner = source;
                // Only schema entries of UML2 origin are considered. Each must also exist as a
                // data item whose SchemaId equals the fixed id checked below.
                if (owner.Origin != (int)SchemaOrigin.UML2) 
                {
                    continue;
                }

                if (!SingleApp.Instance().CurrentWork.TryGetDataItem(owner.Id, out var data) || data.SchemaId != "83e8373f-9f46-adff-cdb4-9c35452bd573")
                {
                    continue;
                }

                dataItems.Add(data);
            }

            return dataItems;
        }

        private List<DataItem> FindMetaClassAndStereotype()
        {
            // Stereotype items are appended after the metaclasses and not re-sorted, so the
            // combined list is not in one overall name order.
            List<DataItem> items = FindMetaClass();
            if (SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(new string[] { CustomizationExtend.ToSchemaId("Stereotype") }, out List<DataItem> st, false))
            {
                items.AddRange(st);
            }

            return items;
        }

        public List<DataItem> FindAllowCreateType(DataItem dataItem, string datasourceType)
        {
            List<DataItem> items = new List<DataItem>();

            if (SingleApp.Instance().CurrentWork.TryGetDerivedSchemasByBaseSchema(datasourceType, out var derivedSchemas))
            {
                foreach (var derivedSchema in derivedSchemas)
                {

                }
            }

            return items;
        }

        /// <summary>
        /// 风险和机会（SysML2.0）计算得到的值
        /// </summary>
        /// <param name="dataItem"></param>
        /// <returns></returns>
        private string CalculateOxD(DataItem dataItem)
        {
            // OCC times DET, parsed by float.TryParse and printed by ToString, both using the
            // current culture. For example, OCC "4" and DET "3" give "12", and "2.5" with "2" give
            // "5". A missing property or unparsable text gives "0".
            if (SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, "OCC", out var oc_prop)
                && SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, "DET", out var det_prop)
                && float.TryParse(oc_prop.Value, out var oc)
                && float.TryParse(det_prop.Value, out var det))
            {
                return (oc * det).ToString();
            }

            return "0";
        }

        private string CalculateRPN(DataItem dataItem)
        {
            // OCC times DET times SEV; for example 4, 3 and 5 give "60". All three properties must
            // exist and parse, or the result is "0".
            if (SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, "OCC", out var oc_prop) 
                && SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, "DET", out var det_prop) 
                && SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, "SEV", out var sev_prop)
                && float.TryParse(oc_prop.Value, out var oc) 
                && float.TryParse(det_prop.Value, out var det)
                && float.TryParse(sev_prop.Value, out var sev) )
            {
                return (oc * det * sev).ToString();
            }

            return "0";
        }

        private string CalculateReducedOxD(DataItem dataItem)
        {
            // Same as CalculateOxD, using reducedOCC and reducedDET.
            if (SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, "reducedOCC", out var oc_prop)
                && SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, "reducedDET", out var det_prop)
                && float.TryParse(oc_prop.Value, out var oc)
                && float.TryParse(det_prop.Value, out var det))
            {
                return (oc * det).ToString();
            }

            return "0";
        }

        private string CalculateReducedRPN(DataItem dataItem)
        {
            // Same as CalculateRPN, using reducedOCC, reducedDET and reducedSEV.
            if (SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, "reducedOCC", out var oc_prop)
                && SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, "reducedDET", out var det_prop)
                && SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem, "reducedSEV", out var sev_prop)
                && float.TryParse(oc_prop.Value, out var oc)
                && float.TryParse(det_prop.Value, out var det)
                && float.TryParse(sev_prop.Value, out var sev))
            {
                return (oc * det * sev).ToString();
            }

            return "0";
        }

        private string FindSize(DataItem dataItem)
        {
            int count = 0;

            // Counts the ids in member that resolve to items; unknown ids are not counted, and a
            // missing property gives "0". For example, "A;B;C" with C unknown gives "2".
            if(SingleApp.Instance().CurrentWork.TryGetDataProperty(dataItem,"member",out var prop))
            {
                foreach (string id in prop.Value.ToListBySplit(";"))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out var data))
                    {
                        count++;
                    }
                }
            }

            return count.ToString();
        }
    }
}
