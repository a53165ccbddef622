/*
 * Validation rules for model elements in SingleApp.Instance().CurrentWork, where each class
 * overrides Validate to return true when the element passes and false when it violates the rule. A
 * typical rule first checks whether it applies, through a stereotype, a schema or a named
 * property. If it does not apply, the rule returns true. When it does apply, the rule follows ids
 * through DataExtends lookups and compares schema or stereotype ids from CustomizationExtend. A
 * reference that cannot be resolved usually makes the rule pass, not fail. None of these classes
 * override CascadeValidate, so they all keep the base behaviour.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// ClassifierBehavior does not conform with the referenced metafeature settings lower multiplicity.
    /// </summary>
    public class ClassifierBehavior : AbstractValidationRuleImpl
    {
        #region Methods

        public override bool Validate(DataItem dataItem)
        {
            bool bReturn = true;
            string strClassifierBehaviorPropertyId = CustomizationExtend.ToStereotypeId("ClassifierBehaviorProperty");
            List<string> lstStereotypeId = new List<string>() { strClassifierBehaviorPropertyId };
            var isApply = DataExtends.IsApplyStereotypes(SingleApp.Instance().CurrentWork, dataItem, lstStereotypeId.ToArray());
            return bReturn;
        }

        #endregion
    }

    /// <summary>
    /// Design Constraint satisfied by an invalid element.
    /// </summary>
    public class DesignConstraintsatisfiedbyaninvalidelement : AbstractValidationRuleImpl
    {
        #region Methods

        public override bool Validate(DataItem dataItem)
        {
            // Gets the items linked to this element by its Id as target, or falls through to the
            // final return of true when none are found. The cast assumes the element is a
            // DataProperty and throws InvalidCastException otherwise.
            if (DataExtends.TryGetDataItemByTarget(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).Id, out List<DataItem> ldiSatisfyTarget))
            {
                string SatisfySchemaId = CustomizationExtend.ToSchemaId("Satisfy");
                // Keeps only the relations whose schema generalizes from Satisfy, so any other
                // relation aimed at the element is ignored.
                List<DataItem> lSatisfiedFunctionalRequirement = ldiSatisfyTarget.FindAll(o => CustomizationExtend.IsGeneralizationFrom(((DataProperty)o).SchemaId, SatisfySchemaId));
                string BlockSchemaId = CustomizationExtend.ToSchemaId("Block");
                string PartPropertySchemaId = CustomizationExtend.ToSchemaId("PartProperty");
                // Starts true, so an element targeted only by non-Satisfy relations, or whose
                // satisfiers cannot be found, passes.
                bool bResult = true;
                foreach (DataItem dataItems in lSatisfiedFunctionalRequirement)
                {
                    // A Satisfy relation whose source id does not resolve is skipped, and bResult
                    // keeps its current value.
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItems.SourceId, out DataItem diSource))
                    {
                        // A source passes if its schema generalizes from Block or from
                        // PartProperty, and the loop stops at the first source that does not. For
                        // example, with sources [Block, Activity], bResult is true after the first
                        // one, then false at the second, and the break returns false.
                        if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)diSource).SchemaId, BlockSchemaId, false)
                            || CustomizationExtend.IsGeneralizationFrom(((DataProperty)diSource).SchemaId, PartPropertySchemaId, false))
                        {
                            bResult = true;
                        }
                        else
                        {
                            bResult = false;
                            break;
                        }
                    }
                }

                return bResult;
            }
            return true;
        }

        #endregion
    }
    /// <summary>
    /// Full port cannot also be a proxy port.
    /// </summary>
    public class Fullportcannotalsobeproxyport : AbstractValidationRuleImpl
    {
        #region Methods

        public override bool Validate(DataItem dataItem)
        {
            // Only elements whose schema generalizes from FullPort are checked, and all other
            // elements pass at the final return.
            if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)dataItem).SchemaId, CustomizationExtend.ToSchemaId("FullPort")))
            {
                string[] arrFullPortStereotypeIds = new string[] { CustomizationExtend.ToStereotypeId("FullPort"), CustomizationExtend.ToStereotypeId("ProxyPort") };
                // The result is negated, so the port fails when IsApplyStereotypes reports the
                // FullPort and ProxyPort stereotype ids as applied.
                return !DataExtends.IsApplyStereotypes(SingleApp.Instance().CurrentWork, dataItem, arrFullPortStereotypeIds);
            }

            return true;
        }
        #endregion
    }

    /// <summary>
    /// Full port contains invalid isBebehavioral value.
    /// </summary>
    public class Fullportcannotbebehavioral : AbstractValidationRuleImpl
    {
        #region Methods

        public override bool Validate(DataItem dataItem)
        {
            bool bReturn = true;
            // Both steps must succeed before the flag counts: the property must exist and its
            // value must parse as a bool. A value of "True" makes the rule return false, while a
            // missing property or text such as "yes" leaves the default of true.
            if (GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(dataItem, "isBehavior", out DataProperty dpIsBehavior) && bool.TryParse(dpIsBehavior.Value, out bool isbehavior))
            {
                bReturn = !isbehavior;
            }
            return bReturn;
        }

        #endregion
    }

    /// <summary>
    /// FullPort contains invalid isConjugated value.
    /// </summary>
    public class Fullportcannotbeconjugated : AbstractValidationRuleImpl
    {
        #region Methods

        public override bool Validate(DataItem dataItem)
        {
            bool bReturn = true;
            // Same pattern as the isBehavior rule: a parsed isConjugated of true fails, and a
            // missing or unparseable value passes.
            if (GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(dataItem, "isConjugated", out DataProperty dpIsConjugated) && bool.TryParse(dpIsConjugated.Value, out bool isconj))
            {
                bReturn = !isconj;
            }

            return bReturn;
        }
        #endregion
    }

    /// <summary>
    /// Function Requirement satisfied by an invalid element.
    /// </summary>
    public class FunctionalRequirementsatisfiedbyaninvalidelement : AbstractValidationRuleImpl
    {
        #region Methods

        public override bool Validate(DataItem dataItem)
        {
            // Collects the items linked to this element as target. When there are none, the
            // element passes at the final return.
            if (DataExtends.TryGetDataItemByTarget(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).Id, out List<DataItem> ldiSatisfyTarget))
            {
                string SatisfySchemaId = CustomizationExtend.ToSchemaId("Satisfy");
                List<DataItem> lSatisfiedFunctionalRequirement = ldiSatisfyTarget.FindAll(o => CustomizationExtend.IsGeneralizationFrom(((DataProperty)o).SchemaId, SatisfySchemaId));
                // These are the four schema families that a Satisfy source may generalize from for
                // the requirement to be valid.
                List<string> loperationSchemaId = new List<string>() { CustomizationExtend.ToSchemaId("Operation"), CustomizationExtend.ToSchemaId("Action"), CustomizationExtend.ToSchemaId("State"), CustomizationExtend.ToSchemaId("Behavior") };
                // Starts true, so an element with no resolvable Satisfy sources passes.
                bool bResult = true;
                foreach (DataItem dataItems in lSatisfiedFunctionalRequirement)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItems.SourceId, out DataItem diSource))
                    {
                        // Resetting to false for each resolved source means every source has to
                        // match one of the families on its own, and a match sets the value back to
                        // true.
                        bResult = false;
                        foreach (string opSchemaId in loperationSchemaId)
                        {
                            if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)diSource).SchemaId, opSchemaId, false))
                            {
                                bResult = true;
                                break;
                            }
                        }
                        // Stops at the first source that matched none of the families, so false is
                        // returned. For example, with sources [Operation, Block], the first sets
                        // true, the second leaves false, and the loop ends here.
                        if (!bResult)
                        {
                            break;
                        }
                    }
                }

                return bResult;
            }
            return true;
        }

        #endregion
    }

    /// <summary>
    /// Constraint Property must be owned by a block.
    /// </summary>
    public class InappropriateownerofConstraintProperty : AbstractValidationRuleImpl
    {
        #region Methods

        public override bool Validate(DataItem dataItem)
        {
            string strConstraintPropertyId = CustomizationExtend.ToStereotypeId("ConstraintProperty");
            // Short-circuit order matters. An element without the ConstraintProperty stereotype
            // passes, and so does one whose owner does not resolve. Otherwise the owner's schema
            // must generalize from Block. diOwner is read only after TryGetDataItem has succeeded.
            return !DataExtends.IsApplyStereotypes(SingleApp.Instance().CurrentWork, dataItem, strConstraintPropertyId) || !DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).OwnerId, out DataItem diOwner) ||
                CustomizationExtend.IsGeneralizationFrom(((DataProperty)diOwner).SchemaId, CustomizationExtend.ToSchemaId("Block"), false);
        }

        #endregion
    }
    /// <summary>
    /// Interface Requirement satisfied by an invalid element.
    /// </summary>
    public class InterfaceRequirementsatisfiedbyaninvalidelement : AbstractValidationRuleImpl
    {
        #region Methods

        public override bool Validate(DataItem dataItem)
        {
            // Works like the functional requirement rule, but with interface-related schemas; an
            // element with no linked items passes.
            if (DataExtends.TryGetDataItemByTarget(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).Id, out List<DataItem> ldiSatisfyTarget))
            {
                string SatisfySchemaId = CustomizationExtend.ToSchemaId("Satisfy");
                List<DataItem> lSatisfiedFunctionalRequirement = ldiSatisfyTarget.FindAll(o => CustomizationExtend.IsGeneralizationFrom(((DataProperty)o).SchemaId, SatisfySchemaId));
                // These are the allowed schema families for a source that satisfies an interface
                // requirement.
                List<string> linterfaceSchemaId = new List<string>() { CustomizationExtend.ToSchemaId("Port"), CustomizationExtend.ToSchemaId("Connector"), CustomizationExtend.ToSchemaId("ConstraintProperty"), CustomizationExtend.ToSchemaId("ItemFlow") };
                // Starts true, so an element whose Satisfy sources all fail to resolve, or that
                // has none, passes.
                bool bResult = true;
                foreach (DataItem dataItems in lSatisfiedFunctionalRequirement)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItems.SourceId, out DataItem diSource))
                    {
                        // Each resolved source starts as failing until its schema matches one of
                        // the four families.
                        bResult = false;
                        foreach (string intfSchemaId in linterfaceSchemaId)
                        {
                            if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)diSource).SchemaId, intfSchemaId, false))
                            {
                                bResult = true;
                                break;
                            }
                        }
                        // Ends the scan at the first source that matches no family, so false is
                        // returned.
                        if (!bResult)
                        {
                            break;
                        }
                    }
                }

                return bResult;
            }
            return true;
        }

        #endregion
    }
    /// <summary>
    /// Invalid conveyed classifier with relation ends.
    /// </summary>
    public class InvalidConveyedClassifierwithRelationEnds : AbstractValidationRuleImpl
    {
        #region Methods

        public override bool Validate(DataItem dataItem)
        {
            bool bResult = true;
            if (GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(dataItem, "conveyed", out DataProperty dpConveyed) && GARVELIO.MelveRel.CommonClass.GeneralExtensionClass.IsGuids(dpConveyed.Value, out List<string> lstConveyed))
            {
                foreach (string conveyedId in lstConveyed)
                {
                    DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, conveyedId, out DataItem diClassifier);
                }
            }
            return bResult;
        }

        #endregion
    }
    /// <summary>
    /// Invalid ends type compatibility.
    /// </summary>
    public class Invalidendstypecompatibility : AbstractValidationRuleImpl
    {
        #region Methods

        public override bool Validate(DataItem dataItem)
        {
            // Both ends of the relation must resolve. If either the SourceId or the TargetId
            // lookup fails, the rule returns false at the end of the method.
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.SourceId, out DataItem diSource) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.TargetId, out DataItem diTarget))
            {
                // The Try results are not checked. A missing property leaves the out value null,
                // which the null-conditional reads below treat as empty.
                GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(diSource, "type", out DataProperty dpSourceType);
                GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(diTarget, "type", out DataProperty dpTargetType);
                if (string.IsNullOrEmpty(dpSourceType?.Value) == false && string.IsNullOrEmpty(dpTargetType?.Value) == false)
                {
                    // Each end's type value is itself treated as an id and resolved to the type
                    // element.
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dpSourceType.Value, out DataItem diFrom) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dpTargetType.Value, out DataItem diTo))
                    {
                        // Identical types are compatible.
                        if (((DataProperty)diFrom).Id == ((DataProperty)diTo).Id)
                        {
                            return true;
                        }
                        // Types are also compatible when either one inherits from the other, so
                        // both directions are tested.
                        if (GARVELIO.MelveRel.Extend.ExtendMethodService.IsInheritedFrom(diFrom, diTo))
                        {
                            return true;
                        }
                        if (GARVELIO.MelveRel.Extend.ExtendMethodService.IsInheritedFrom(diTo, diFrom))
                        {
                            return true;
                        }

                        // Both types resolved but are neither the same nor related by inheritance,
                        // so the ends are incompatible.
                        return false;
                    }
                }
                else if (string.IsNullOrEmpty(dpSourceType?.Value) || string.IsNullOrEmpty(dpTargetType?.Value))
                {
                    return true;
                }

                // This is reached when both type values are non-empty but at least one of them
                // does not resolve to an element.
                return false;
            }
            return false;
        }

        #endregion
    }
    /// <summary>
    /// Invalid ends type compatibility on port.
    /// </summary>
    public class InvalidendstypecompatibilityOnPort : AbstractValidationRuleImpl
    {
        #region Methods

        public override bool Validate(DataItem dataItem)
        {

            return true;
        }

        #endregion
    }
    /// <summary>
    /// Invalid Featuring Classifier of the Structural Feature
    /// The Featuring Classifier of the StructuralFeature is not contained in the model.
    /// </summary>
    public class InvalidFeaturingClassifieroftheStructuralFeature : AbstractValidationRuleImpl
    {
        #region Methods

        public override bool Validate(DataItem dataItem)
        {
            bool bReturn = true;
            // The rule applies only when four steps succeed: the structuralFeature property
            // resolves to an element, the IDataPropertyAccess service is obtained, and its
            // featuringClassifier value parses as a list of GUIDs. A failure at any step passes
            // the element.
            if (GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(dataItem, "structuralFeature", out DataProperty dpStructuralFeature) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dpStructuralFeature.Value, out DataItem diStructuralFeature) && GARVELIO.MelveRel.DataAccess.DataAccessService.GetProxy().GetService(out GARVELIO.MelveRel.Interface.DataAccess.IDataPropertyAccess dataPropertyAccess) && GARVELIO.MelveRel.CommonClass.GeneralExtensionClass.IsGuids(dataPropertyAccess.GetRealValueOfProperty(diStructuralFeature, "featuringClassifier"), out List<string> lstFeaturingClassifier))
            {
                int lstItems = 0;
                foreach (string featuringClassifierId in lstFeaturingClassifier)
                {
                    // Ids that do not resolve in the current work are not counted.
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, featuringClassifierId, out DataItem diFeaturingClassifier))
                    {
                        //统计包含的item
                        lstItems++;
                    }
                }
                // Passes only when exactly one listed classifier resolves. For example, ids [a, b]
                // with only a present give 1 and pass, both present give 2 and fail, and neither
                // present gives 0 and fails.
                return (lstItems == 1);
            }
            return bReturn;
        }

        #endregion
    }
    /// <summary>
    /// Invalid Flow Property type
    /// The flow property type must be a Value Type, Block, or Signal.
    /// </summary>
    public class InvalidFlowPropertytype : AbstractValidationRuleImpl
    {
        #region Methods

        public override bool Validate(DataItem dataItem)
        {
            // A missing type property, or a type id that does not resolve, passes at the final
            // return.
            if (GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(dataItem, "type", out DataProperty dpType) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dpType.Value, out DataItem diType))
            {
                // The type's schema must generalize from ValueType, Block or Signal, and any one
                // of the three is enough.
                if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)diType).SchemaId, CustomizationExtend.ToSchemaId("ValueType")) || CustomizationExtend.IsGeneralizationFrom(((DataProperty)diType).SchemaId, CustomizationExtend.ToSchemaId("Block")) || CustomizationExtend.IsGeneralizationFrom(((DataProperty)diType).SchemaId, CustomizationExtend.ToSchemaId("Signal")))
                {
                    return true;
                }

                return false;
            }
            return true;
        }

        #endregion
    }
    /// <summary>
    /// Invalid isStream tag:the isStream tag is only used on streaming flows, on rate constraints. 
    /// </summary>
    public class InvalidisStreamtag : AbstractValidationRuleImpl
    {
        #region Methods

        public override bool Validate(DataItem dataItem)
        {
            string[] arrRateStereotypeIds = new string[] { CustomizationExtend.ToStereotypeId("Rate") };
            // Applies only to elements with the Rate stereotype whose isStream value parses as a
            // bool. All other elements pass.
            if (DataExtends.IsApplyStereotypes(SingleApp.Instance().CurrentWork, dataItem, arrRateStereotypeIds) && GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(dataItem, "isStream", out DataProperty dpIsStream) && bool.TryParse(dpIsStream.Value, out bool isStream))
            {
                // The flag is returned directly, so a Rate element with isStream false fails and
                // one with isStream true passes.
                return isStream;
            }
            return true;
        }

        #endregion
    }
    /// <summary>
    /// Item Property has an invalid value according to the restrictions in its reference.
    /// </summary>
    public class InvalidItemProperty : AbstractValidationRuleImpl
    {
        #region Methods

        public override bool Validate(DataItem dataItem)
        {
            bool bReturn = true;
            if (GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(dataItem, "itemProperty", out DataProperty dpItemProperty))
            {

                string strSource = dataItem.SourceId;
                string strTarget = dataItem.TargetId;
            }
            return bReturn;
        }

        #endregion
    }
    /// <summary>
    /// Item Property type
    /// The Flow Property type must be Value Type, Block or Signal.
    /// </summary>
    public class InvalidItemPropertytype : AbstractValidationRuleImpl
    {
        #region Methods

        public override bool Validate(DataItem dataItem)
        {

            // Follows a chain of four steps: the itemProperty value is the id of a property
            // element, that element's type value is the id of a type element. A break anywhere in
            // the chain passes at the final return.
            if (GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(dataItem, "itemProperty", out DataProperty dpItemProperty) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dpItemProperty.Value, out DataItem diPropertyId) && GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(diPropertyId, "type", out DataProperty dpType) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dpType.Value, out DataItem diType))
            {

                // Applies the same ValueType, Block or Signal test as the flow property rule, but
                // to the type of the referenced item property.
                if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)diType).SchemaId, CustomizationExtend.ToSchemaId("ValueType")) || CustomizationExtend.IsGeneralizationFrom(((DataProperty)diType).SchemaId, CustomizationExtend.ToSchemaId("Block")) || CustomizationExtend.IsGeneralizationFrom(((DataProperty)diType).SchemaId, CustomizationExtend.ToSchemaId("Signal")))
                {
                    return true;
                }

                return false;
            }
            return true;
        }

        #endregion
    }

    /// <summary>
    /// The Matching Unit and Quantity Kind is invalid. It does not exist in the referred ValueType.
    /// </summary>
    public class InvalidMatchingUnitandQuantityKind : AbstractValidationRuleImpl
    {
        #region Methods

        public override bool Validate(DataItem dataItem)
        {

            return true;
        }

        #endregion
    }
    /// <summary>
    /// No Optional tagged Property has a lower multiplicity of zero.
    /// </summary>
    public class InvalidNoOptionallowermultiplicity : AbstractValidationRuleImpl
    {
        #region Methods

        public override bool Validate(DataItem dataItem)
        {
            string[] arrOptionalStereotypeIds = new string[] { CustomizationExtend.ToStereotypeId("Optional") };
            // Optional-stereotyped properties pass here; for others, only a parsed lower bound of
            // zero fails. A missing or non-integer lower passes.
            return DataExtends.IsApplyStereotypes(SingleApp.Instance().CurrentWork, dataItem, arrOptionalStereotypeIds) || !GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(dataItem, "lower", out DataProperty dpLower) || !int.TryParse(dpLower.Value, out int lower) || lower != 0;
        }

        #endregion
    }
    /// <summary>
    /// Optional tagged Property has a lower multiplicity of zero.
    /// </summary>
    public class InvalidOptionallowermultiplicity : AbstractValidationRuleImpl
    {
        #region Methods

        public override bool Validate(DataItem dataItem)
        {
            string[] arrOptionalStereotypeIds = new string[] { CustomizationExtend.ToStereotypeId("Optional") };
            // Mirrors the previous rule. It fails only for an Optional-stereotyped element whose
            // lower parses to exactly 0. For example, lower "0" fails, "1" passes and "*" passes
            // because it is not an integer.
            return !DataExtends.IsApplyStereotypes(SingleApp.Instance().CurrentWork, dataItem, arrOptionalStereotypeIds) || !GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(dataItem, "lower", out DataProperty dpLower) || !int.TryParse(dpLower.Value, out int lower) || lower != 0;
        }

        #endregion
    }
    /// <summary>
    /// An Distributed Property must be owned by a block or valuetype.
    /// 
    /// The distributed property contains values for the property is owned by each element of a statically defined system model.
    /// 
    /// Stereotypes[0..*]: Identifies the stereotypes that extend Distributed Property.
    /// </summary>
    public class InvalidownerofDistributedProperty : AbstractValidationRuleImpl
    {
        #region Methods

        public override bool Validate(DataItem dataItem)
        {
            string[] arrDPropertyStereotypeIds = new string[] { CustomizationExtend.ToStereotypeId("DistributedProperty") };
            // Only elements with the DistributedProperty stereotype are checked, and all others
            // pass.
            if (DataExtends.IsApplyStereotypes(SingleApp.Instance().CurrentWork, dataItem, arrDPropertyStereotypeIds))
            {
                // Block and ValueType are looked up as stereotype ids and tested against the
                // owner's applied stereotypes, not against its schema.
                string blockId = CustomizationExtend.ToStereotypeId("Block");
                string valueTypeId = CustomizationExtend.ToStereotypeId("ValueType");
                // An owner that does not resolve is accepted.
                if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).OwnerId, out DataItem diOwner))
                {
                    return true;
                }
                // The owner passes if either the Block stereotype or the ValueType stereotype is
                // applied to it.
                return DataExtends.IsApplyStereotypes(SingleApp.Instance().CurrentWork, diOwner, blockId) || DataExtends.IsApplyStereotypes(SingleApp.Instance().CurrentWork, diOwner, valueTypeId);
            }
            return true;
        }

        #endregion
    }
    /// <summary>
    /// The Type of the property is not of the type of its owner.
    /// </summary>
    public class InvalidOwnerType : AbstractValidationRuleImpl
    {
        #region Methods

        public override bool Validate(DataItem dataItem)
        {
            // Applies only when the element's type property resolves to an element, and otherwise
            // passes.
            if (GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(dataItem, "type", out DataProperty dpType) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dpType.Value, out DataItem diType))
            {
                string strPropertySpecificType = CustomizationExtend.ToSchemaId("PropertySpecificType");
                // Only types whose schema generalizes from PropertySpecificType are checked. Other
                // resolved types pass.
                if (CustomizationExtend.IsGeneralizationFrom(((DataProperty)diType).SchemaId, strPropertySpecificType, false))
                {
                    // An owner that cannot be found is accepted.
                    if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).OwnerId, out DataItem diOwner))
                    {
                        return true;
                    }
                    string blockShemaId = CustomizationExtend.ToSchemaId("Block");
                    // For a property-specific type, the owner's schema must generalize from Block.
                    return CustomizationExtend.IsGeneralizationFrom(((DataProperty)diOwner).SchemaId, blockShemaId, false);
                }

            }
            return true;
        }

        #endregion
    }
    /// <summary>
    /// Control Operator parameter has an invalid type.
    /// </summary>
    public class Invalidparametertype : AbstractValidationRuleImpl
    {
        #region Methods

        public override bool Validate(DataItem dataItem)
        {
            string[] arrControllerOperatorStereotypeIds = new string[] { CustomizationExtend.ToStereotypeId("ControlOperator") };
            // Only elements with the ControlOperator stereotype are checked, and all others pass
            // at the final return.
            if (DataExtends.IsApplyStereotypes(SingleApp.Instance().CurrentWork, dataItem, arrControllerOperatorStereotypeIds))
            {
                // This is a fixed id string that each owned parameter's type value is compared to
                // by exact string equality.
                string strBooleanType = "b1167bb7-da00-4884-2c38-547b56687741";
                // Starts false, so a ControlOperator passes only when a matching parameter is
                // found. If the service cannot be obtained or ownedParameter does not parse as
                // GUIDs, the operator fails.
                bool bResult = false;
                if (GARVELIO.MelveRel.DataAccess.DataAccessService.GetProxy().GetService(out GARVELIO.MelveRel.Interface.DataAccess.IDataPropertyAccess dataPropertyAccess) && GARVELIO.MelveRel.CommonClass.GeneralExtensionClass.IsGuids(dataPropertyAccess.GetRealValueOfProperty(dataItem, "ownedParameter"), out List<string> lstOwnedParameter))
                {
                    foreach (string strParameter in lstOwnedParameter)
                    {
                        // A parameter that does not resolve or has no type property is skipped.
                        // The first parameter whose type equals the fixed id ends the search with
                        // true.
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, strParameter, out DataItem diParameter) && GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(diParameter, "type", out DataProperty dpType) && dpType.Value.Equals(strBooleanType))
                        {
                            bResult = true;
                            break;
                        }
                    }

                }
                return bResult;
            }
            return true;
        }

        #endregion
    }
}
