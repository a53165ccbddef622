/*
 * Turns DataItem records into UML syntax objects for NamedElement and several element and
 * relationship categories. Each item goes through an ordered chain of schema checks that hands it
 * to the first Create method whose schema its SchemaId generalizes from. Abstract categories are
 * either returned straight from that dispatch or wrapped in a TEMP object, whose Tag holds the
 * concrete result and whose DataType records that result's runtime class name. Concrete builders
 * such as PackageImport and Realization work in two modes. With isSimple set, they record the item
 * id through AddSimpleCreateData and fill only core data. Otherwise they return early when
 * DecideIsFullCreatedData reports the id, and fill child items only when it does not. Referenced
 * elements are resolved against SingleApp.Instance().CurrentWork and are built in simple mode.
 */
using System;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.StateMachines;
using GARVELIO.MelveRel.UMLSyntax.TempClass;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    public partial class SyntaxCreationService
    {
        #region 创建DataItem CreateXXX

        /// <summary>
        /// 创建NamedElement对象
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple">是否仅提取核心属性</param>
        /// <returns></returns>
        private NamedElement CreateNamedElement(DataItem dataItem, bool isSimple = false)
        {
            #region 取子节点类型

            //如果是ActivityGroup的不完整类型，调用CreateActivityGroup方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("ActivityGroup".ToSchemaId()))
            {
                // The checks run top to bottom and the first match returns at once. So when a
                // SchemaId generalizes from more than one listed schema, the order decides which
                // builder wins, and moving a check changes how such items are built.
                return CreateActivityGroup(dataItem, isSimple);
            }
            //如果是Extend的不完整类型，调用CreateExtend方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Extend".ToSchemaId()))
            {
                return CreateExtend(dataItem, isSimple);
            }
            //如果是Include的不完整类型，调用CreateInclude方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Include".ToSchemaId()))
            {
                return CreateInclude(dataItem, isSimple);
            }
            //如果是CollaborationUse的不完整类型，调用CreateCollaborationUse方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("CollaborationUse".ToSchemaId()))
            {
                return CreateCollaborationUse(dataItem, isSimple);
            }
            //如果是Vertex的不完整类型，调用CreateVertex方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Vertex".ToSchemaId()))
            {
                return CreateVertex(dataItem, isSimple);
            }
            //如果是GeneralOrdering的不完整类型，调用CreateGeneralOrdering方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("GeneralOrdering".ToSchemaId()))
            {
                return CreateGeneralOrdering(dataItem, isSimple);
            }
            //如果是InteractionFragment的不完整类型，调用CreateInteractionFragment方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("InteractionFragment".ToSchemaId()))
            {
                // InteractionFragment is tested before Lifeline, Message and MessageEnd, so it
                // takes precedence for a schema that matches it and a later entry.
                return CreateInteractionFragment(dataItem, isSimple);
            }
            //如果是Lifeline的不完整类型，调用CreateLifeline方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Lifeline".ToSchemaId()))
            {
                return CreateLifeline(dataItem, isSimple);
            }
            //如果是Message的不完整类型，调用CreateMessage方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Message".ToSchemaId()))
            {
                return CreateMessage(dataItem, isSimple);
            }
            //如果是MessageEnd的不完整类型，调用CreateMessageEnd方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("MessageEnd".ToSchemaId()))
            {
                return CreateMessageEnd(dataItem, isSimple);
            }
            //如果是DeployedArtifact的不完整类型，调用CreateDeployedArtifact方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("DeployedArtifact".ToSchemaId()))
            {
                return CreateDeployedArtifact(dataItem, isSimple);
            }
            //如果是DeploymentTarget的不完整类型，调用CreateDeploymentTarget方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("DeploymentTarget".ToSchemaId()))
            {
                return CreateDeploymentTarget(dataItem, isSimple);
            }
            //如果是Namespace的不完整类型，调用CreateTempNamespace方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Namespace".ToSchemaId()))
            {
                // This branch passes isSimple through, so a namespace reached through this
                // method is built with the attributes the caller asked for.
                return CreateTempNamespace(dataItem, isSimple);
            }
            //如果是PackageableElement的不完整类型，调用CreatePackageableElement方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("PackageableElement".ToSchemaId()))
            {
                // This is reached only by items that failed the Namespace test above. An item
                // deriving from both Namespace and PackageableElement is therefore built as a
                // TEMPNamespace wrapper rather than through CreatePackageableElement.
                return CreatePackageableElement(dataItem, isSimple);
            }
            //如果是TypedElement的不完整类型，调用CreateTypedElement方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("TypedElement".ToSchemaId()))
            {
                return CreateTypedElement(dataItem, isSimple);
            }
            //如果是Trigger的不完整类型，调用CreateTrigger方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Trigger".ToSchemaId()))
            {
                return CreateTrigger(dataItem, isSimple);
            }
            //如果是ParameterSet的不完整类型，调用CreateParameterSet方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("ParameterSet".ToSchemaId()))
            {
                return CreateParameterSet(dataItem, isSimple);
            }

            #endregion

            // This is the fallback for any item that matched none of the schemas tested above. Its
            // result is passed to the caller without a null check.
            return CreateRedefinableElement(dataItem, isSimple);
        }

        /// <summary>
        /// 创建TEMPNamespace对象
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple">是否仅提取核心属性</param>
        /// <returns></returns>
        private TEMPNamespace CreateTempNamespace(DataItem dataItem, bool isSimple = false)
        {
            //创建当前属性的基础性质的对象
            var result = new TEMPNamespace();

            #region 取子节点类型

            //如果是Region的不完整类型，调用CreateRegion方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Region".ToSchemaId()))
            {
                // Unlike CreateNamedElement, this uses an else-if chain, so exactly one builder
                // runs and its result is stored in Tag rather than returned. Region is tested
                // first, so a schema matching Region and a later entry is built as a Region.
                result.Tag = CreateRegion(dataItem, isSimple);
            }
            //如果是State的不完整类型，调用CreateState方法完成其创建
            else if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("State".ToSchemaId()))
            {
                result.Tag = CreateState(dataItem, isSimple);
            }
            //如果是Transition的不完整类型，调用CreateTransition方法完成其创建
            else if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Transition".ToSchemaId()))
            {
                result.Tag = CreateTransition(dataItem, isSimple);
            }
            //如果是Package的不完整类型，调用CreatePackage方法完成其创建
            else if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Package".ToSchemaId()))
            {
                result.Tag = CreatePackage(dataItem, isSimple);
            }
            //如果是InteractionOperand的不完整类型，调用CreateInteractionOperand方法完成其创建
            else if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("InteractionOperand".ToSchemaId()))
            {
                result.Tag = CreateInteractionOperand(dataItem, isSimple);
            }
            //如果是BehavioralFeature的不完整类型，调用CreateBehavioralFeature方法完成其创建
            else if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("BehavioralFeature".ToSchemaId()))
            {
                result.Tag = CreateBehavioralFeature(dataItem, isSimple);
            }
            //如果是Classifier的不完整类型，调用CreateClassifier方法完成其创建
            else if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Classifier".ToSchemaId()))
            {
                // Classifier comes after BehavioralFeature, Package and the state machine schemas,
                // so those builders take precedence when a schema matches several of them.
                result.Tag = CreateClassifier(dataItem, isSimple);
            }
            else
            {
                // Any item matching none of the listed schemas is built as a structured activity
                // node, so every path through this chain assigns Tag.
                result.Tag = CreateStructuredActivityNode(dataItem, isSimple);
            }

            // When TryGetRealDataAndType succeeds for the built object, Tag is replaced with the
            // object it yields. Later code therefore reads that value instead of the builder's
            // direct result.
            if (TryGetRealDataAndType(result.Tag, out var realData))
            {
                result.Tag = realData;
            }
            // DataType is the runtime class name of the final Tag; for example, it is the name of
            // the class CreateRegion returned when the Region branch ran. The null-conditional
            // leaves DataType null when Tag is null.
            result.DataType = result.Tag?.GetType().Name;
            #endregion


            // A new wrapper is returned on every path, even when the inner builder produced
            // nothing.
            return result;
        }

        /// <summary>
        /// 创建TEMPPackageableElement对象
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple">是否仅提取核心属性</param>
        /// <returns></returns>
        private TEMPPackageableElement CreateTempPackageableElement(DataItem dataItem, bool isSimple = false)
        {
            //创建当前属性的基础性质的对象
            var result = new TEMPPackageableElement();

            #region 取子节点类型

            //如果是ValueSpecification的不完整类型，调用CreateValueSpecification方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("ValueSpecification".ToSchemaId()))
            {
                // Only two schemas are handled and there is no else branch. An item matching
                // neither leaves Tag unassigned, so the caller receives a wrapper with no builder
                // result in it.
                result.Tag = CreateValueSpecification(dataItem, isSimple);
            }
            //如果是Dependency的不完整类型，调用CreateDependency方法完成其创建
            else if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Dependency".ToSchemaId()))
            {
                result.Tag = CreateDependency(dataItem, isSimple);
            }

            // The same replacement step as in CreateTempNamespace runs here whether or not a
            // branch assigned Tag.
            if (TryGetRealDataAndType(result.Tag, out var realData))
            {
                result.Tag = realData;
            }
            result.DataType = result.Tag?.GetType().Name;
            #endregion


            return result;
        }

        /// <summary>
        /// 创建PackageableElement对象
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple">是否仅提取核心属性</param>
        /// <returns></returns>
        private PackageableElement CreatePackageableElement(DataItem dataItem, bool isSimple = false)
        {
            // This writes the item's Value and Id to standard output on every call, before any
            // dispatch. Each item routed through here therefore produces one console line,
            // including items handed on to other builders.
            Console.WriteLine("ExportData:" + ((DataProperty)dataItem).Value + "," + ((DataProperty)dataItem).Id);

            #region 取子节点类型

            //如果是Observation的不完整类型，调用CreateObservation方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Observation".ToSchemaId()))
            {
                // Observation is tested first, so it takes precedence over any later schema the
                // item also generalizes from.
                return CreateObservation(dataItem, isSimple);
            }
            //如果是ValueSpecification的不完整类型，调用CreateTempPackageableElement方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("ValueSpecification".ToSchemaId()))
            {
                // ValueSpecification and Dependency items are not built directly here. They are
                // wrapped in a TEMPPackageableElement, whose own chain calls
                // CreateValueSpecification or CreateDependency and stores the result in Tag.
                return CreateTempPackageableElement(dataItem, isSimple);
            }
            //如果是Package的不完整类型，调用CreatePackage方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Package".ToSchemaId()))
            {
                return CreatePackage(dataItem, isSimple);
            }
            //如果是InformationFlow的不完整类型，调用CreateInformationFlow方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("InformationFlow".ToSchemaId()))
            {
                return CreateInformationFlow(dataItem, isSimple);
            }
            //如果是Constraint的不完整类型，调用CreateConstraint方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Constraint".ToSchemaId()))
            {
                return CreateConstraint(dataItem, isSimple);
            }
            //如果是Dependency的不完整类型，调用CreateTempPackageableElement方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Dependency".ToSchemaId()))
            {
                // This is the second route into the same wrapper. Inside it ValueSpecification is
                // also checked first, so an item matching both schemas still ends up as a value
                // specification.
                return CreateTempPackageableElement(dataItem, isSimple);
            }
            //如果是Type的不完整类型，调用CreateType方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Type".ToSchemaId()))
            {
                return CreateType(dataItem, isSimple);
            }
            //如果是Event的不完整类型，调用CreateEvent方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Event".ToSchemaId()))
            {
                return CreateEvent(dataItem, isSimple);
            }
            //如果是GeneralizationSet的不完整类型，调用CreateGeneralizationSet方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("GeneralizationSet".ToSchemaId()))
            {
                return CreateGeneralizationSet(dataItem, isSimple);
            }

            #endregion


            // Packageable items that match none of the listed schemas are built as instance
            // specifications.
            return CreateInstanceSpecification(dataItem, isSimple);
        }

        /// <summary>
        /// 创建PackageImport对象
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple">是否仅提取核心属性</param>
        /// <returns></returns>
        private PackageImport CreatePackageImport(DataItem dataItem, bool isSimple = false)
        {
            //创建当前属性的基础性质的对象
            var result = new PackageImport();
            // The item's Id becomes the XMI id before any property is read, so it is set in both
            // modes and on the null-returning paths.
            result.setXmiId(((DataProperty)dataItem).Id);
            // Stereotype handling receives only the data item, not the result object, and it runs
            // in both simple and full mode.
            SetStereotypeNodes(dataItem);


            #region 引用属性

            //引用属性 importedPackage
            if (TryGetPropertyDataByDataSpecification(dataItem, "importedPackage", out var importedPackageValue) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, importedPackageValue, out var importedPackageItem))
            {
                //Package.CreateNode
                var importedPackageNode = CreatePackage(importedPackageItem, true);
                // The reference is followed only when the property value is found and resolves to
                // a DataItem in the current work. The package is built in simple mode and attached
                // only if IsNotNullNodeElement accepts it. Otherwise importedPackage stays unset,
                // and the checks below make the method return null.
                if (IsNotNullNodeElement(importedPackageNode))
                {
                    result.setImportedPackage(importedPackageNode);
                }
            }
            //引用属性 importingNamespace
            if (TryGetPropertyDataByDataSpecification(dataItem, "importingNamespace", out var importingNamespaceValue) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, importingNamespaceValue, out var importingNamespaceItem))
            {
                //Namespace.CreateNode
                var importingNamespaceNode = CreateTempNamespace(importingNamespaceItem, true);
                // The importing namespace is built through CreateTempNamespace, so the object
                // attached is a TEMPNamespace wrapper whose Tag holds the concrete namespace. An
                // unresolved or rejected namespace leaves the field unset but does not on its own
                // make the result null.
                if (IsNotNullNodeElement(importingNamespaceNode))
                {
                    result.setImportingNamespace(importingNamespaceNode);
                }
            }

            #endregion


            #region 枚举属性

            //枚举属性 visibility
            if (ExtendMethodService.TryGetDataProperty(dataItem, "visibility", out var VisibilityValue) &&
                Enum.TryParse<VisibilityKind>($"{VisibilityValue.Value}_", out var visibility))
            {
                // Visibility is set only when the stored value, with an underscore appended,
                // parses as a VisibilityKind name. For a stored value "public" the parse input is
                // "public_". A value that fails to parse leaves visibility unchanged.
                result.setVisibility(visibility);
            }

            #endregion

            if (isSimple)
            {
                // Recording the id comes before the mode branch below, so it happens whether or
                // not the import is later discarded.
                AddSimpleCreateData(((DataProperty)dataItem).Id);
            }
            if (isSimple)
            {
                // In simple mode the result is returned without filling child items, but only if
                // importedPackage was resolved. An import with no package yields null.
                if (result.importedPackage == null) { return null; }
                return result;
            }
            else
            {
                // In full mode, if DecideIsFullCreatedData reports this id, the method returns at
                // once. That path fills no child items and skips the importedPackage check further
                // down.
                if (DecideIsFullCreatedData(((DataProperty)dataItem).Id))
                {
                    return result;
                }
            }
            // Otherwise full creation fills the child items shared by directed relationships, and
            // only then checks the package.
            FillChildItemsForDirectedRelationship(result, dataItem);


            // Even after a full fill, an import without a resolved imported package is discarded,
            // and null goes back to the caller.
            if (result.importedPackage == null) { return null; }
            return result;

        }

        /// <summary>
        /// 创建ParameterableElement对象
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple">是否仅提取核心属性</param>
        /// <returns></returns>
        private ParameterableElement CreateParameterableElement(DataItem dataItem, bool isSimple = false)
        {
            // ParameterableElement is produced only through the TEMP wrapper, so callers receive a
            // TEMPParameterableElement whose Tag holds the concrete element.
            return CreateTempParameterableElement(dataItem, isSimple);
        }

        /// <summary>
        /// 创建TEMPParameterableElement对象
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple">是否仅提取核心属性</param>
        /// <returns></returns>
        private TEMPParameterableElement CreateTempParameterableElement(DataItem dataItem, bool isSimple = false)
        {
            //创建当前属性的基础性质的对象
            var result = new TEMPParameterableElement();

            #region 取子节点类型

            //如果是PackageableElement的不完整类型，调用CreatePackageableElement方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("PackageableElement".ToSchemaId()))
            {
                // PackageableElement is tested before Operation, so an item matching both goes
                // through CreatePackageableElement and its own dispatch chain.
                result.Tag = CreatePackageableElement(dataItem, isSimple);
            }
            //如果是Operation的不完整类型，调用CreateOperation方法完成其创建
            else if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Operation".ToSchemaId()))
            {
                result.Tag = CreateOperation(dataItem, isSimple);
            }
            else
            {
                // Items matching neither schema are built as connectable elements, so Tag is
                // assigned on every path.
                result.Tag = CreateConnectableElement(dataItem, isSimple);
            }

            if (TryGetRealDataAndType(result.Tag, out var realData))
            {
                result.Tag = realData;
            }
            result.DataType = result.Tag?.GetType().Name;
            #endregion


            return result;
        }

        /// <summary>
        /// 创建Realization对象
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple">是否仅提取核心属性</param>
        /// <returns></returns>
        private Realization CreateRealization(DataItem dataItem, bool isSimple = false)
        {
            #region 取子节点类型

            //如果是ComponentRealization的不完整类型，调用CreateComponentRealization方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("ComponentRealization".ToSchemaId()))
            {
                // Specialised realizations are built by their own methods and returned directly.
                // Only items matching none of the three fall through to the plain Realization
                // below.
                return CreateComponentRealization(dataItem, isSimple);
            }
            //如果是InterfaceRealization的不完整类型，调用CreateInterfaceRealization方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("InterfaceRealization".ToSchemaId()))
            {
                return CreateInterfaceRealization(dataItem, isSimple);
            }
            //如果是Substitution的不完整类型，调用CreateSubstitution方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Substitution".ToSchemaId()))
            {
                return CreateSubstitution(dataItem, isSimple);
            }

            #endregion


            var result = new Realization();
            // Base attributes are filled before the mode branch, so both simple and full results
            // carry them.
            SetBaseAttribute(result, dataItem);
            if (isSimple)
            {
                AddSimpleCreateData(((DataProperty)dataItem).Id);
            }
            if (isSimple)
            {
                // Simple mode fills only the Dependency-level children and returns the result.
                // Unlike CreatePackageImport, it applies no null check.
                SimpleFillChildItemsForDependency(result, dataItem);
                return result;
            }
            else
            {
                if (DecideIsFullCreatedData(((DataProperty)dataItem).Id))
                {
                    // Full mode returns here with only the base attributes set when
                    // DecideIsFullCreatedData reports the id.
                    return result;
                }
            }
            // The full fill calls the Abstraction-level method, not the Dependency-level one used
            // in simple mode.
            FillChildItemsForAbstraction(result, dataItem);
            return result;

        }

        /// <summary>
        /// 创建Relationship对象
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple">是否仅提取核心属性</param>
        /// <returns></returns>
        private Relationship CreateRelationship(DataItem dataItem, bool isSimple = false)
        {
            // Relationship objects are always returned as a TEMPRelationship wrapper.
            return CreateTempRelationship(dataItem, isSimple);
        }

        /// <summary>
        /// 创建TEMPRelationship对象
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple">是否仅提取核心属性</param>
        /// <returns></returns>
        private TEMPRelationship CreateTempRelationship(DataItem dataItem, bool isSimple = false)
        {
            //创建当前属性的基础性质的对象
            var result = new TEMPRelationship();

            #region 取子节点类型

            //如果是Association的不完整类型，调用CreateAssociation方法完成其创建，否则调用CreateDirectedRelationship
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Association".ToSchemaId()))
            {
                // Association is the only schema tested here. Every other relationship goes to
                // CreateDirectedRelationship.
                result.Tag = CreateAssociation(dataItem, isSimple);
            }
            else
            {
                var temp = CreateDirectedRelationship(dataItem, isSimple);
                // A null result from CreateDirectedRelationship is not assigned, so Tag keeps
                // whatever the new wrapper holds. This method also has no TryGetRealDataAndType
                // step, so Tag holds the builder's direct result.
                if (temp != null)
                {
                    result.Tag = temp;
                }
            }
            // The null-conditional leaves DataType null when Tag is null.
            result.DataType = result.Tag?.GetType().Name;
            #endregion


            return result;
        }

        /// <summary>
        /// 创建TemplateableElement对象
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple">是否仅提取核心属性</param>
        /// <returns></returns>
        private TemplateableElement CreateTemplateableElement(DataItem dataItem, bool isSimple = false)
        {
            // TemplateableElement is likewise produced only through its TEMP wrapper.
            return CreateTempTemplateableElement(dataItem, isSimple);
        }

        /// <summary>
        /// 创建TEMPTemplateableElement对象
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple">是否仅提取核心属性</param>
        /// <returns></returns>
        private TEMPTemplateableElement CreateTempTemplateableElement(DataItem dataItem, bool isSimple = false)
        {
            //创建当前属性的基础性质的对象
            var result = new TEMPTemplateableElement();

            #region 取子节点类型

            //如果是Operation的不完整类型，调用CreateOperation方法完成其创建
            if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Operation".ToSchemaId()))
            {
                // Operation is tested first, then StringExpression, then Classifier. The order
                // matters only for schemas that match more than one of them.
                result.Tag = CreateOperation(dataItem, isSimple);
            }
            //如果是StringExpression的不完整类型，调用CreateStringExpression方法完成其创建
            else if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("StringExpression".ToSchemaId()))
            {
                result.Tag = CreateStringExpression(dataItem, isSimple);
            }
            //如果是Classifier的不完整类型，调用CreateClassifier方法完成其创建
            else if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom("Classifier".ToSchemaId()))
            {
                result.Tag = CreateClassifier(dataItem, isSimple);
            }
            else
            {
                // Anything not matched above is built as a Package, so Tag is assigned on every
                // path.
                result.Tag = CreatePackage(dataItem, isSimple);
            }

            // As in the other wrappers, Tag is replaced with the object TryGetRealDataAndType
            // yields when it succeeds, and DataType is then taken from that final value.
            if (TryGetRealDataAndType(result.Tag, out var realData))
            {
                result.Tag = realData;
            }
            result.DataType = result.Tag?.GetType().Name;
            #endregion


            return result;
        }

        #endregion
    }
}
