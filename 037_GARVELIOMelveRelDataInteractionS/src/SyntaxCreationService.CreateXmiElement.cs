/*
 * Builds UML syntax nodes (Parameter, ParameterSet, Property, RedefinableTemplateSignature, Slot)
 * from stored DataItem records, as part of SyntaxCreationService. Each Create method makes the
 * node, copies its base attributes, and reads named properties from the DataItem. Properties that
 * hold ids are resolved through SingleApp.Instance().CurrentWork, and the referenced node is built
 * by another Create method. The isSimple flag splits the work: a simple call records the id with
 * AddSimpleCreateData and returns early. A full call, unless DecideIsFullCreatedData stops it,
 * also fills child items and element-specific properties. CreateRedefinableElement and
 * CreateProperty first pick a more specific builder from the schema's generalization.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.Values;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    /// <summary>
    /// 语法数据生成
    /// </summary>
    public partial class SyntaxCreationService
    {
        /// <summary>
        /// 创建Parameter
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private Parameter CreateParameter(DataItem dataItem, bool isSimple = false)
        {
            // Everything set before the isSimple check (direction, default, isException, isStream,
            // lower/upper and their value specifications) lands on the node in both simple and
            // full mode. Only the block after the DecideIsFullCreatedData check is limited to full
            // creation.
            Parameter tagetNode = new Parameter();
            ///设置基本属性
            SetBaseAttribute(tagetNode, dataItem);
            // GetDirectionKind reads the direction from the DataItem, so this is set on every
            // call, including simple ones.
            tagetNode.direction = GetDirectionKind(dataItem);



            ///Default
            DataProperty defaultPro;
            // The raw string of the "default" property is added as is, with no parsing, whenever
            // the property exists.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "default", out defaultPro))
            {
                tagetNode.addDefault(defaultPro.Value);
            }

            ///isException
            DataProperty isExceptionPro;
            bool isExceptionB;
            // The setter runs only if the property exists and its text parses as a boolean
            // ("true"/"True" both work). A missing or malformed value leaves the node's own
            // default untouched.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isException", out isExceptionPro) && bool.TryParse(isExceptionPro.Value, out isExceptionB))
            {
                tagetNode.setIsException(isExceptionB);
            }

            ///isStream
            DataProperty isStreamPro;
            bool isStreamB;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isStream", out isStreamPro) && bool.TryParse(isStreamPro.Value, out isStreamB))
            {
                tagetNode.setIsStream(isStreamB);
            }

            ///lower
            DataProperty lowerPro;
            int lowerI;
            // lower is stored as plain text; int.TryParse failing (for example "*" or an empty
            // string) just skips setLower, with no error raised.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "lower", out lowerPro) && int.TryParse(lowerPro.Value, out lowerI))
            {
                tagetNode.setLower(lowerI);
            }

            ///lowerValue
            DataProperty lowerValuePro;
            DataItem? lowerValueChild;
            // lowerValue holds the id of another DataItem. If that id is not found in the current
            // work, nothing is set. The referenced ValueSpecification is built in simple mode, so
            // only its early attributes are filled here.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "lowerValue", out lowerValuePro) && SingleApp.Instance().CurrentWork.TryGetDataItem(lowerValuePro.Value, out lowerValueChild))
            {
                ValueSpecification lowerValueNode = CreateValueSpecification(lowerValueChild, true);
                if (IsNotNullNodeElement(lowerValueNode))
                {
                    tagetNode.setLowerValue(lowerValueNode);
                }
            }

            ///upper
            DataProperty upperPro;
            int upperI;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "upper", out upperPro) && int.TryParse(upperPro.Value, out upperI))
            {
                tagetNode.setUpper(upperI);
            }

            ///upperValue
            DataProperty upperValuePro;
            DataItem? upperValueChild;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "upperValue", out upperValuePro) && SingleApp.Instance().CurrentWork.TryGetDataItem(upperValuePro.Value, out upperValueChild))
            {
                ValueSpecification upperValueNode = CreateValueSpecification(upperValueChild, true);
                if (IsNotNullNodeElement(upperValueNode))
                {
                    tagetNode.setUpperValue(upperValueNode);
                }
            }

            // In simple mode the id is registered through AddSimpleCreateData and the partially
            // filled node is returned. Children, defaultValue, effect, operation and parameterSet
            // are left out.
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return tagetNode;
            }

            // A full call also returns here when DecideIsFullCreatedData reports true for this id,
            // skipping the children and the element-specific properties below.
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return tagetNode;
            }

            /*处理孩子节点*/

            FillChildItemsForConnectableElement(tagetNode, dataItem);

            /*处理元素特有属性*/

            ///defaultValue
            DataProperty defaultValuePro;
            DataItem? defaultValueChild;
            // Unlike lowerValue/upperValue, the default value specification is built with isSimple
            // false, so its own children and specific properties are filled as well.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "defaultValue", out defaultValuePro) && SingleApp.Instance().CurrentWork.TryGetDataItem(defaultValuePro.Value, out defaultValueChild))
            {
                ValueSpecification defaultValueNode = CreateValueSpecification(defaultValueChild, false);
                if (IsNotNullNodeElement(defaultValueNode))
                {
                    tagetNode.setDefaultValue(defaultValueNode);
                }
            }

            ///effect
            DataProperty effectPro;
            ParameterEffectKind effectE;
            // Enum.TryParse here is case-sensitive by default, so the stored text must match a
            // ParameterEffectKind member name exactly or the effect is skipped.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "effect", out effectPro) && Enum.TryParse(effectPro.Value, out effectE))
            {
                tagetNode.setEffect(effectE);
            }

            ///operation
            string? operationId;
            DataItem? operationChild;
            // operation is read with TryGetPropertyDataByDataSpecification, not
            // ExtendMethodService.TryGetDataProperty, and yields the id string directly. The
            // owning operation is built in simple mode only.
            if (TryGetPropertyDataByDataSpecification(dataItem, "operation", out operationId) && SingleApp.Instance().CurrentWork.TryGetDataItem(operationId, out operationChild))
            {
                Operation operationNode = CreateOperation(operationChild, true);
                if (IsNotNullNodeElement(operationNode))
                {
                    tagetNode.setOperation(operationNode);
                }
            }

            ///parameterSet
            DataProperty parameterSetPro;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "parameterSet", out parameterSetPro))
            {
                // parameterSet holds several ids separated by ';'. Each id is looked up on its
                // own, and ids that do not resolve are skipped without stopping the loop.
                // CreateParameterSet is called with isSimple false, and it in turn calls
                // CreateParameter with isSimple false, so only the DecideIsFullCreatedData checks
                // sit between these two methods re-entering each other.
                foreach (var id in parameterSetPro.Value.ToListBySplit(';'))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem? parameterSetChild))
                    {
                        ParameterSet parameterSetNode = CreateParameterSet(parameterSetChild, false);
                        if (IsNotNullNodeElement(parameterSetNode))
                        {
                            tagetNode.addParameterSet(parameterSetNode);
                        }
                    }
                }
            }


            return tagetNode;
        }

        /// <summary>
        /// 创建ParameterSet
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private ParameterSet CreateParameterSet(DataItem dataItem, bool isSimple = false)
        {
            // A ParameterSet gets no attributes before the isSimple check beyond SetBaseAttribute,
            // so a simple ParameterSet carries only base data.
            ParameterSet tagetNode = new ParameterSet();
            ///设置基本属性
            SetBaseAttribute(tagetNode, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return tagetNode;
            }

            // Past this point, child items are filled as for a NamedElement, then condition and
            // parameter are resolved.
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return tagetNode;
            }

            /*处理孩子节点*/

            FillChildItemsForNamedElement(tagetNode, dataItem);

            /*处理元素特有属性*/

            ///condition
            DataProperty conditionPro;
            DataItem? conditionChild;
            // The condition Constraint is built fully (isSimple false).
            if (ExtendMethodService.TryGetDataProperty(dataItem, "condition", out conditionPro) && SingleApp.Instance().CurrentWork.TryGetDataItem(conditionPro.Value, out conditionChild))
            {
                Constraint conditionNode = CreateConstraint(conditionChild, false);
                if (IsNotNullNodeElement(conditionNode))
                {
                    tagetNode.setCondition(conditionNode);
                }
            }

            ///parameter
            DataProperty parameterPro;
            // Only a single id is read from "parameter" here. The whole property value is passed
            // to TryGetDataItem, not split on ';' as parameterSet is in CreateParameter.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "parameter", out parameterPro) && SingleApp.Instance().CurrentWork.TryGetDataItem(parameterPro.Value, out DataItem? parameterChild))
            {
                Parameter parameterNode = CreateParameter(parameterChild, false);
                if (IsNotNullNodeElement(parameterNode))
                {
                    tagetNode.setParameter(parameterNode);
                }
            }

            return tagetNode;
        }

        /// <summary>
        /// 创建Property
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <param name="datatype"></param>
        /// <returns></returns>
        private Property CreateProperty(DataItem dataItem, bool isSimple = false,string datatype="")
        {
            //如果是Port则生成Port
            if (dataItem.SchemaId.IsGeneralizationFrom("Port".ToSchemaId()))
            {
                // Port and ExtensionEnd are checked before any Property work, so items whose
                // schema derives from either never reach the generic Property path. The isSimple
                // flag is passed along, but datatype is not.
                return CreatePort(dataItem, isSimple);
            }
            //如果是ExtensionEnd则生成ExtensionEnd
            if (dataItem.SchemaId.IsGeneralizationFrom("ExtensionEnd".ToSchemaId()))
            {
                return CreateExtensionEnd(dataItem, isSimple);
            }
            Property tagetNode = new Property();
            ///设置基本属性
            SetBaseAttribute(tagetNode, dataItem);
            // A non-empty datatype argument overwrites the qualifiedName that SetBaseAttribute may
            // already have set. With "" (the default, and what CreateSlot and
            // CreateStructuralFeature pass) the base value stays.
            if (!string.IsNullOrEmpty(datatype))
            {
                tagetNode.qualifiedName = datatype;
            }
            ///aggregation
            DataProperty aggregationPro;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "aggregation", out aggregationPro))
            {
                // The stored text "share" is mapped to "shared" before the case-sensitive parse,
                // so both spellings give AggregationKind shared. Any other text must match a
                // member name exactly, or aggregation is not set.
                if (Enum.TryParse(aggregationPro.Value == "share" ? "shared" : aggregationPro.Value, out AggregationKind aggregationE))
                {
                    tagetNode.setAggregation(aggregationE);
                }
            }

            ///association
            string? associationId;
            DataItem? associationChild;
            // The association is built through SimpleCreateAssociation rather than a Create method
            // with an isSimple flag.
            if (TryGetPropertyDataByDataSpecification(dataItem, "association", out associationId) && SingleApp.Instance().CurrentWork.TryGetDataItem(associationId, out associationChild))
            {
                var associationNode = SimpleCreateAssociation(associationChild);
                if (IsNotNullNodeElement(associationNode))
                {
                    tagetNode.setAssociation(associationNode);
                }
            }

            ///type
            DataProperty typePro;
            DataItem? typeChild;
            // The type is resolved by id and built in simple mode through CreateType, which
            // receives the full UMLSyntax.CommonStructure.Type qualified name to avoid clashing
            // with System.Type.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "type", out typePro) && SingleApp.Instance().CurrentWork.TryGetDataItem(typePro.Value, out typeChild))
            {
                GARVELIO.MelveRel.UMLSyntax.CommonStructure.Type typeNode = CreateType(typeChild, true);
                if (IsNotNullNodeElement(typeNode))
                {
                    tagetNode.setType(typeNode);
                }
            }

            ///class
            string? classId;
            DataItem? classChild;
            // The owning class id comes from TryGetPropertyDataByDataSpecification. CreateClass
            // returns a nullable Class_, so IsNotNullNodeElement guards against setting null.
            if (TryGetPropertyDataByDataSpecification(dataItem, "class", out classId) && SingleApp.Instance().CurrentWork.TryGetDataItem(classId, out classChild))
            {
                Class_? classNode = CreateClass(classChild, true);
                if (IsNotNullNodeElement(classNode))
                {
                    tagetNode.setClass(classNode);
                }
            }

            ///isComposite
            DataProperty isCompositePro;
            bool isCompositeB;
            // The boolean flags below (isComposite, isDerived, isDerivedUnion, isID, isNavigable)
            // follow one rule each: set only when the property exists and parses as a boolean.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isComposite", out isCompositePro) && bool.TryParse(isCompositePro.Value, out isCompositeB))
            {
                tagetNode.setIsComposite(isCompositeB);
            }

            ///isDerived
            DataProperty isDerivedPro;
            bool isDerivedB;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isDerived", out isDerivedPro) && bool.TryParse(isDerivedPro.Value, out isDerivedB))
            {
                tagetNode.setIsDerived(isDerivedB);
            }

            ///isDerivedUnion
            DataProperty isDerivedUnionPro;
            bool isDerivedUnionB;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isDerivedUnion", out isDerivedUnionPro) && bool.TryParse(isDerivedUnionPro.Value, out isDerivedUnionB))
            {
                tagetNode.setIsDerivedUnion(isDerivedUnionB);
            }

            ///isID
            DataProperty isIDPro;
            bool isIDB;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isID", out isIDPro) && bool.TryParse(isIDPro.Value, out isIDB))
            {
                tagetNode.setIsID(isIDB);
            }

            ///isNavigable
            DataProperty isNavigablePro;
            bool isNavigableB;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isNavigable", out isNavigablePro) && bool.TryParse(isNavigablePro.Value, out isNavigableB))
            {
                tagetNode.setIsNavigable(isNavigableB);
            }

            ///lower
            DataProperty lowerPro;
            int lowerI;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "lower", out lowerPro) && int.TryParse(lowerPro.Value, out lowerI))
            {
                tagetNode.setLower(lowerI);
            }

            ///lowerValue
            DataProperty lowerValuePro;
            DataItem? lowerValueChild;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "lowerValue", out lowerValuePro) && SingleApp.Instance().CurrentWork.TryGetDataItem(lowerValuePro.Value, out lowerValueChild))
            {
                ValueSpecification lowerValueNode = CreateValueSpecification(lowerValueChild, true);
                if (IsNotNullNodeElement(lowerValueNode))
                {
                    tagetNode.setLowerValue(lowerValueNode);
                }
            }

            ///upper
            DataProperty upperPro;
            int upperI;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "upper", out upperPro) && int.TryParse(upperPro.Value, out upperI))
            {
                tagetNode.setUpper(upperI);
            }

            ///upperValue
            DataProperty upperValuePro;
            DataItem? upperValueChild;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "upperValue", out upperValuePro) && SingleApp.Instance().CurrentWork.TryGetDataItem(upperValuePro.Value, out upperValueChild))
            {
                ValueSpecification upperValueNode = CreateValueSpecification(upperValueChild, true);
                if (IsNotNullNodeElement(upperValueNode))
                {
                    tagetNode.setUpperValue(upperValueNode);
                }
            }

            // Every attribute above is already on the node, so a simple Property differs from a
            // full one only by the missing child items.
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return tagetNode;
            }

            // When DecideIsFullCreatedData reports true, the node is returned with all attributes
            // but without children.
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return tagetNode;
            }

            /*处理孩子节点*/

            FillChildItemsForProperty(tagetNode, dataItem);



            // A Property has no element-specific properties after its children;
            // FillChildItemsForProperty is the only full-mode step.
            return tagetNode;
        }


        /// <summary>
        /// 创建RedefinableElement
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private RedefinableElement CreateRedefinableElement(DataItem dataItem, bool isSimple = false)
        {
            //如果是Region则生成Region
            if (dataItem.SchemaId.IsGeneralizationFrom("Region".ToSchemaId()))
            {
                // The checks run in this fixed order and the first schema match wins. A schema
                // that derives from several of these bases gets the earliest builder, so moving a
                // check changes the node type produced.
                return CreateRegion(dataItem, isSimple);
            }
            //如果是Transition则生成Transition
            if (dataItem.SchemaId.IsGeneralizationFrom("Transition".ToSchemaId()))
            {
                return CreateTransition(dataItem, isSimple);
            }
            //如果是Vertex则生成Vertex
            if (dataItem.SchemaId.IsGeneralizationFrom("Vertex".ToSchemaId()))
            {
                return CreateVertex(dataItem, isSimple);
            }
            //如果是Classifier则生成Classifier
            if (dataItem.SchemaId.IsGeneralizationFrom("Classifier".ToSchemaId()))
            {
                // Classifiers go through CreateTempClassifierForRedefinableElement, not
                // CreateClassifier.
                return CreateTempClassifierForRedefinableElement(dataItem, isSimple);
            }
            //如果是Feature则生成Feature
            if (dataItem.SchemaId.IsGeneralizationFrom("Feature".ToSchemaId()))
            {
                return CreateFeature(dataItem, isSimple);
            }
            //如果是RedefinableTemplateSignature则生成RedefinableTemplateSignature
            if (dataItem.SchemaId.IsGeneralizationFrom("RedefinableTemplateSignature".ToSchemaId()))
            {
                return CreateRedefinableTemplateSignature(dataItem, isSimple);
            }
            
            //如果是ExtensionPoint则生成ExtensionPoint
            if (dataItem.SchemaId.IsGeneralizationFrom("ExtensionPoint".ToSchemaId()))
            {
                return CreateExtensionPoint(dataItem, isSimple);
            }
            //如果是ActivityEdge则生成ActivityEdge
            if (dataItem.SchemaId.IsGeneralizationFrom("ActivityEdge".ToSchemaId()))
            {
                return CreateActivityEdge(dataItem, isSimple);
            }




            // Any item that matches none of the checks above is built as an ActivityNode, with no
            // schema check of its own.
            return CreateActivityNode(dataItem, isSimple);

        }
        /// <summary>
        /// 创建RedefinableTemplateSignature
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private RedefinableTemplateSignature CreateRedefinableTemplateSignature(DataItem dataItem, bool isSimple = false)
        {
            // Apart from base attributes, nothing is set before the isSimple check, so a simple
            // signature carries only base data.
            RedefinableTemplateSignature tagetNode = new RedefinableTemplateSignature();
            ///设置基本属性
            SetBaseAttribute(tagetNode, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return tagetNode;
            }

            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return tagetNode;
            }

            /*处理孩子节点*/

            FillChildItemsForRedefinableElement(tagetNode, dataItem);

            /*处理元素特有属性*/

            ///classifier
            string? classifierId;
            DataItem? classifierChild;
            // The classifier that owns this signature is built in simple mode, so it is not filled
            // with children from here.
            if (TryGetPropertyDataByDataSpecification(dataItem, "classifier", out classifierId) && SingleApp.Instance().CurrentWork.TryGetDataItem(classifierId, out classifierChild))
            {
                Classifier classifierNode = CreateClassifier(classifierChild, true);
                if (IsNotNullNodeElement(classifierNode))
                {
                    tagetNode.setClassifier(classifierNode);
                }
            }

            ///extendedSignature
            DataProperty extendedSignaturePro;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "extendedSignature", out extendedSignaturePro))
            {
                // extendedSignature holds ';'-separated ids. Each is built recursively as a
                // RedefinableTemplateSignature, but in simple mode, so this recursion stops after
                // one level and does not follow the extended signature's own extensions.
                foreach (var id in extendedSignaturePro.Value.ToListBySplit(';'))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem? extendedSignatureChild))
                    {
                        // isSimple true makes the nested call return right after SetBaseAttribute
                        // and AddSimpleCreateData.
                        RedefinableTemplateSignature extendedSignatureNode = CreateRedefinableTemplateSignature(extendedSignatureChild, true);
                        if (IsNotNullNodeElement(extendedSignatureNode))
                        {
                            tagetNode.addExtendedSignature(extendedSignatureNode);
                        }
                    }
                }
            }

            ///inheritedParameter
            DataProperty inheritedParameterPro;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "inheritedParameter", out inheritedParameterPro))
            {
                foreach (var id in inheritedParameterPro.Value.ToListBySplit(';'))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem? inheritedParameterChild))
                    {
                        // Inherited parameters are built fully (isSimple false) as
                        // OperationTemplateParameter, whatever their schema.
                        OperationTemplateParameter inheritedParameterNode = CreateOperationTemplateParameter(inheritedParameterChild, false);
                        if (IsNotNullNodeElement(inheritedParameterNode))
                        {
                            tagetNode.addInheritedParameter(inheritedParameterNode);
                        }
                    }
                }
            }

            ///ownedParameter
            string? ownedParameterId;
            if (TryGetPropertyDataByDataSpecification(dataItem, "ownedParameter", out ownedParameterId))
            {
                // ownedParameter comes from TryGetPropertyDataByDataSpecification and is split on
                // ';'. Owned template parameters are built fully.
                foreach (var id in ownedParameterId.ToListBySplit(';'))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem? ownedParameterChild))
                    {
                        TemplateParameter ownedParameterNode = CreateTemplateParameter(ownedParameterChild, false);
                        if (IsNotNullNodeElement(ownedParameterNode))
                        {
                            tagetNode.addOwnedParameter(ownedParameterNode);
                        }
                    }
                }
            }

            ///parameter
            string? parameterId;
            if (TryGetPropertyDataByDataSpecification(dataItem, "parameter", out parameterId))
            {
                foreach (var id in parameterId.ToListBySplit(';'))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem? parameterChild))
                    {
                        // The same TemplateParameter builder is used as for ownedParameter, but in
                        // simple mode, so a parameter listed under both is built fully once and as
                        // a reference here.
                        TemplateParameter parameterNode = CreateTemplateParameter(parameterChild, true);
                        if (IsNotNullNodeElement(parameterNode))
                        {
                            tagetNode.addParameter(parameterNode);
                        }
                    }
                }
            }

            ///template
            DataProperty templatePro;
            DataItem? templateChild;
            // template is a single id; the templateable element is built in simple mode.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "template", out templatePro) && SingleApp.Instance().CurrentWork.TryGetDataItem(templatePro.Value, out templateChild))
            {
                TemplateableElement templateNode = CreateTemplateableElement(templateChild, true);
                if (IsNotNullNodeElement(templateNode))
                {
                    tagetNode.setTemplate(templateNode);
                }
            }



            return tagetNode;
        }
        /// <summary>
        /// 创建Slot
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private Slot CreateSlot(DataItem dataItem, bool isSimple = false)
        {
            Slot tagetNode = new Slot();
            // A Slot does not go through SetBaseAttribute: only its xmi id is set, and stereotypes
            // are handled by SetStereotypeNodes on the DataItem.
            tagetNode.setXmiId(dataItem.Id);
            // SetStereotypeNodes is called with the DataItem only, not the node, and runs in both
            // simple and full mode.
            SetStereotypeNodes(dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return tagetNode;
            }

            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return tagetNode;
            }

            /*处理孩子节点*/

            FillChildItemsForElement(tagetNode, dataItem);

            /*处理元素特有属性*/

            ///definingFeature
            DataProperty definingFeaturePro;
            DataItem? definingFeatureChild;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "definingFeature", out definingFeaturePro) && SingleApp.Instance().CurrentWork.TryGetDataItem(definingFeaturePro.Value, out definingFeatureChild))
            {
                // The defining feature is built in simple mode with an empty datatype, so its
                // qualifiedName is left as SetBaseAttribute set it. Port or ExtensionEnd schemas
                // are still dispatched by CreateProperty.
                Property definingFeatureNode = CreateProperty(definingFeatureChild, true, "");
                if (IsNotNullNodeElement(definingFeatureNode))
                {
                    tagetNode.setDefiningFeature(definingFeatureNode);
                }
            }

            ///value
            if (TryGetChildDataItems(dataItem, "ValueSpecification".ToSchemaId(), out List<DataItem>? valueChilds))
            {
                ValueSpecification tempValueNode;
                // Values are found among the Slot's child DataItems of schema ValueSpecification,
                // not through a property holding ids. Each one is built in simple mode and added
                // in list order, and an empty list adds nothing.
                foreach (DataItem valueChild in valueChilds)
                {
                    tempValueNode = CreateValueSpecification(valueChild, true);
                    if (IsNotNullNodeElement(tempValueNode))
                    {
                        tagetNode.addValue(tempValueNode);
                    }
                }
            }

            ///owningInstance
            string? owningInstanceId;
            DataItem? owningInstanceChild;
            // The owning InstanceSpecification is resolved by id and built in simple mode.
            if (TryGetPropertyDataByDataSpecification(dataItem, "owningInstance", out owningInstanceId) && SingleApp.Instance().CurrentWork.TryGetDataItem(owningInstanceId, out owningInstanceChild))
            {
                InstanceSpecification owningInstanceNode = CreateInstanceSpecification(owningInstanceChild, true);
                if (IsNotNullNodeElement(owningInstanceNode))
                {
                    tagetNode.setOwningInstance(owningInstanceNode);
                }
            }

            return tagetNode;
        }
        /// <summary>
        /// 创建StructuralFeature
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private StructuralFeature CreateStructuralFeature(DataItem dataItem, bool isSimple = false)
        {
            // Delegates to CreateProperty with the default empty datatype, so Port and
            // ExtensionEnd items are still routed to their own builders and every other
            // StructuralFeature becomes a Property.
            return CreateProperty(dataItem, isSimple);
        }
    }
}
