/*
 * Fills already-created UML syntax objects from the stored data items of the current work. Each
 * FillChildItemsFor* method first runs the fill for its base kind, then reads the item's named
 * properties and owned child items and attaches what they produce. Referenced values are stored as
 * id strings: each id is looked up in SingleApp.Instance().CurrentWork, turned into a syntax
 * object by the matching Create* factory, and attached only when IsNotNullNodeElement accepts it.
 * Boolean and enum values are set only when parsing succeeds, and ids not found in the current
 * work are skipped without error, so a missing or malformed value leaves the object as it was.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers;
using GARVELIO.MelveRel.UMLSyntax.UseCases;
using GARVELIO.MelveRel.UMLSyntax.Values;

using System;
using System.Collections.Generic;
using System.Linq;
namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    public partial class SyntaxCreationService
    {
        /// <summary>
        /// 补充获取isSuitableClass的Classifier类的数据-子数据项
        /// </summary>
        /// <param name="classifier"></param>
        /// <param name="dataItem"></param>
        private void FillChildItemsForClassifier(Classifier classifier, DataItem dataItem)
        {
            // Type-level data is filled before anything classifier-specific, so every value set
            // below is applied after that base fill has run.
            FillChildItemsForType(classifier, dataItem);
            // Owned children are found by the owner's id. dataItem must really be a DataProperty:
            // the as cast gives null for any other DataItem, and reading Id then throws
            // NullReferenceException. When no children are found, the whole loop is skipped and
            // nothing is attached.
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, (dataItem as DataProperty).Id, out List<DataItem> childDataItems))
            {
                foreach (DataItem childDataItem in childDataItems)
                {
                    // The five schema checks are separate ifs, not else-ifs. A child whose schema
                    // generalizes from more than one of UseCase, Property, CollaborationUse,
                    // RedefinableTemplateSignature and Feature is created and attached once per
                    // matching branch, for example both through addAttribute and through
                    // addFeature. Each child must also be a DataProperty for its SchemaId to be
                    // read.
                    if (CustomizationExtend.IsGeneralizationFrom((childDataItem as DataProperty).SchemaId, CustomizationExtend.ToSchemaId("UseCase")))
                    {
                        UseCase owneduseCase = CreateUseCase(childDataItem, false);
                        if (IsNotNullNodeElement(owneduseCase))
                        {
                            classifier.addOwnedUseCase(owneduseCase);
                        }
                    }
                    if (CustomizationExtend.IsGeneralizationFrom((childDataItem as DataProperty).SchemaId, CustomizationExtend.ToSchemaId("Property")))
                    {
                        // Owned attributes and features pass true to their factories, while owned
                        // use cases, collaboration uses and the template signature pass false; the
                        // flag is handed to the factory as is.
                        Property ownedAttribute = CreateProperty(childDataItem, true);
                        if (IsNotNullNodeElement(ownedAttribute))
                        {
                            classifier.addAttribute(ownedAttribute);
                        }
                    }
                    if (CustomizationExtend.IsGeneralizationFrom((childDataItem as DataProperty).SchemaId, CustomizationExtend.ToSchemaId("CollaborationUse")))
                    {
                        CollaborationUse collaborationUse = CreateCollaborationUse(childDataItem, false);
                        if (IsNotNullNodeElement(collaborationUse))
                        {
                            classifier.addCollaborationUse(collaborationUse);
                        }
                    }
                    if (CustomizationExtend.IsGeneralizationFrom((childDataItem as DataProperty).SchemaId, CustomizationExtend.ToSchemaId("RedefinableTemplateSignature")))
                    {
                        RedefinableTemplateSignature ownedTemplateSignature = CreateRedefinableTemplateSignature(childDataItem, false);
                        if (IsNotNullNodeElement(ownedTemplateSignature))
                        {
                            classifier.addOwnedTemplateSignature(ownedTemplateSignature);
                        }
                    }
                    if (CustomizationExtend.IsGeneralizationFrom((childDataItem as DataProperty).SchemaId, CustomizationExtend.ToSchemaId("Feature")))
                    {
                        Feature feature = CreateFeature(childDataItem, true);
                        if (IsNotNullNodeElement(feature))
                        {
                            classifier.addFeature(feature);
                        }
                    }
                }
            }

            // general may hold several ids in one string. For a value with two ids, ToListBySplit
            // yields both, each is looked up in turn, and addGeneral runs once for every id that
            // resolves to a non-null classifier; an id that is absent from the current work is
            // dropped silently.
            if (TryGetPropertyDataByDataSpecification(dataItem, "general", out string generalIds))
            {
                List<string> generalIdList = GeneralExtensionClass.ToListBySplit(generalIds).ToList();
                foreach (string generalId in generalIdList)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, generalId, out DataItem generalDataItem))
                    {
                        // CreateClassifier builds a full classifier for the referenced item, so
                        // adding one general can lead to further lookups and factory calls for
                        // that item's own references.
                        Classifier general = CreateClassifier(generalDataItem, true);
                        if (IsNotNullNodeElement(general))
                        {
                            classifier.addGeneral(general);
                        }
                    }
                }
            }
            if (TryGetPropertyDataByDataSpecification(dataItem, "generalization", out string generalizationIds))
            {
                List<string> generalizationIdList = GeneralExtensionClass.ToListBySplit(generalizationIds).ToList();
                foreach (string generalizationId in generalizationIdList)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, generalizationId, out DataItem generalizationDataItem))
                    {
                        // Generalization objects are built separately from the general classifiers
                        // above; the two lists are read from different properties and nothing here
                        // checks that they agree.
                        Generalization generalization = CreateGeneralization(generalizationDataItem, true);
                        if (IsNotNullNodeElement(generalization))
                        {
                            classifier.addGeneralization(generalization);
                        }
                    }
                }
            }
            // Inherited members come from stored ids, not from walking the generals added above.
            // Each id that resolves becomes a NamedElement through CreateNamedElement, so members
            // of any kind share this one list.
            if (TryGetPropertyDataByDataSpecification(dataItem, "inheritedMember", out string inheritedMemberIds))
            {
                List<string> inheritedMemberIdList = GeneralExtensionClass.ToListBySplit(inheritedMemberIds).ToList();
                foreach (string inheritedMemberId in inheritedMemberIdList)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, inheritedMemberId, out DataItem inheritedMemberDataItem))
                    {
                        NamedElement inheritedMember = CreateNamedElement(inheritedMemberDataItem, true);
                        if (IsNotNullNodeElement(inheritedMember))
                        {
                            classifier.addInheritedMember(inheritedMember);
                        }
                    }
                }
            }

            // bool.TryParse accepts true or false in any letter case, with surrounding whitespace
            // allowed. A value such as 1 or yes fails to parse, setIsAbstract is not called, and
            // the classifier keeps whatever value it already had.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isAbstract", out DataProperty? isAbstractProperty))
            {
                if (bool.TryParse(isAbstractProperty.Value, out bool isAbstract))
                {
                    classifier.setIsAbstract(isAbstract);
                }
            }
            // Same rule as isAbstract, folded into one condition: both the property lookup and the
            // parse must succeed before the setter runs.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isFinalSpecialization", out DataProperty? isFinalSpecializationProperty) && bool.TryParse(isFinalSpecializationProperty.Value, out bool isFinalSpecialization))
            {
                classifier.setIsFinalSpecialization(isFinalSpecialization);
            }
            // powertypeExtent is read as one id and used without splitting.
            // CreateGeneralizationSet takes only the data item, unlike most factories in this
            // file, which also take a flag.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "powertypeExtent", out DataProperty? powertypeExtentProperty))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, powertypeExtentProperty.Value, out DataItem powertypeExtentDataItem))
                {
                    GeneralizationSet powertypeExtent = CreateGeneralizationSet(powertypeExtentDataItem);
                    if (IsNotNullNodeElement(powertypeExtent))
                    {
                        classifier.setPowertypeExtent(powertypeExtent);
                    }
                }
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, "redefinedClassifier", out DataProperty? redefinedClassifierProperty))
            {
                // This list names ';' explicitly; general, generalization, member and the other
                // lists use ToListBySplit's default separator, which is also ';'.
                foreach (string classifierId in GeneralExtensionClass.ToListBySplit(redefinedClassifierProperty.Value, ";").ToList())
                {
                    // Example: with a value of a;b split on ';', a and b are looked up in turn; if
                    // only a exists in the current work, exactly one redefined classifier is
                    // added.
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, classifierId, out DataItem classifierDataItem))
                    {
                        Classifier redefinedClassifier = CreateClassifier(classifierDataItem, true);
                        if (IsNotNullNodeElement(redefinedClassifier))
                        {
                            classifier.addRedefinedClassifier(redefinedClassifier);
                        }
                    }
                }
            }
            // representation is a single collaboration use referenced by id and passes true, while
            // owned collaboration uses found among the children above pass false.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "representation", out DataProperty? representationProperty))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, representationProperty.Value, out DataItem representationDataItem))
                {
                    CollaborationUse representation = CreateCollaborationUse(representationDataItem, true);
                    if (IsNotNullNodeElement(representation))
                    {
                        classifier.setRepresentation(representation);
                    }
                }
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, "substitution", out DataProperty? substitutionProperty))
            {
                foreach (string substitutionId in GeneralExtensionClass.ToListBySplit(substitutionProperty.Value, ";").ToList())
                {

                    // Substitutions follow the same id-list pattern: a value of x;y gives up to
                    // two substitutions, one for each id that resolves.
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, substitutionId, out DataItem substitutionDataItem))
                    {
                        // The namespace-qualified name makes the Substitution type from
                        // UMLSyntax.Classification explicit at this call.
                        UMLSyntax.Classification.Substitution substitution = CreateSubstitution(substitutionDataItem, true);
                        if (IsNotNullNodeElement(substitution))
                        {
                            classifier.addSubstitution(substitution);
                        }
                    }
                }
            }
            // templateParameter is treated as one id, not a list. If the stored string held
            // several ids, it would be looked up as one whole string and nothing would be set
            // unless an item has exactly that id.
            if (TryGetPropertyDataByDataSpecification(dataItem, "templateParameter", out string templateParameterId))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, templateParameterId, out DataItem templateParameterDataItem))
                {
                    ClassifierTemplateParameter templateParameter = CreateClassifierTemplateParameter(templateParameterDataItem, true);
                    if (IsNotNullNodeElement(templateParameter))
                    {
                        classifier.setTemplateParameter(templateParameter);
                    }
                }
            }
            // Use cases referenced by id go through addUseCase, while the use cases owned as
            // children above go through addOwnedUseCase, so the two collections are filled from
            // different sources.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "useCase", out DataProperty? useCaseProperty))
            {
                List<string> useCaseIdList = GeneralExtensionClass.ToListBySplit(useCaseProperty.Value).ToList();
                foreach (string useCaseId in useCaseIdList)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, useCaseId, out DataItem useCaseDataItem))
                    {
                        UseCase useCase = CreateUseCase(useCaseDataItem, true);
                        if (IsNotNullNodeElement(useCase))
                        {
                            classifier.addUseCase(useCase);
                        }
                    }
                }
            }
            if (TryGetPropertyDataByDataSpecification(dataItem, "templateBinding", out string templateBindingIds))
            {
                List<string> templateBindingIdList = GeneralExtensionClass.ToListBySplit(templateBindingIds).ToList();
                foreach (string templateBindingId in templateBindingIdList)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, templateBindingId, out DataItem templateBindingDataItem))
                    {
                        // Template bindings pass false to their factory, unlike the other
                        // referenced lists in this method, which pass true.
                        TemplateBinding templateBinding = CreateTemplateBinding(templateBindingDataItem, false);
                        if (IsNotNullNodeElement(templateBinding))
                        {
                            // Bindings are appended straight to the templateBinding collection,
                            // not through an add method as the other list properties are.
                            classifier.templateBinding.Add(templateBinding);
                        }
                    }
                }
            }
            // member ids are resolved the same way as inheritedMember: each id that is found
            // becomes a NamedElement and is added in list order.
            if (TryGetPropertyDataByDataSpecification(dataItem, "member", out string memberIds))
            {
                List<string> memberIdList = GeneralExtensionClass.ToListBySplit(memberIds).ToList();
                foreach (string memberId in memberIdList)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, memberId, out DataItem memberDataItem))
                    {
                        NamedElement member = CreateNamedElement(memberDataItem, true);
                        if (IsNotNullNodeElement(member))
                        {
                            classifier.addMember(member);
                        }
                    }
                }
            }
            // Owned children are fetched a second time for events and constraints. This pass runs
            // after the referenced lists above, so owned members and rules are attached after
            // general, member and the others. The DataProperty cast precondition applies here as
            // well.
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, (dataItem as DataProperty).Id, out List<DataItem> cChildDataItems))
            {
                foreach (DataItem cChildDataItem in cChildDataItems)
                {
                    // As in the first pass, the Event and Constraint checks are independent, so a
                    // child matching both schemas is added as an owned member and as an owned
                    // rule.
                    if (CustomizationExtend.IsGeneralizationFrom((cChildDataItem as DataProperty).SchemaId, CustomizationExtend.ToSchemaId("Event")))
                    {
                        // Events are attached as owned members through the generic
                        // CreateNamedElement factory rather than an event-specific one.
                        NamedElement ownedMember = CreateNamedElement(cChildDataItem, false);
                        if (IsNotNullNodeElement(ownedMember))
                        {
                            classifier.addOwnedMember(ownedMember);
                        }
                    }
                    if (CustomizationExtend.IsGeneralizationFrom((cChildDataItem as DataProperty).SchemaId, CustomizationExtend.ToSchemaId("Constraint")))
                    {
                        UMLSyntax.CommonStructure.Constraint ownedRule = CreateConstraint(cChildDataItem, false);
                        if (IsNotNullNodeElement(ownedRule))
                        {
                            classifier.addOwnedRule(ownedRule);
                        }
                    }
                }
            }
            // Element imports and package imports are separate id lists; each resolved id adds one
            // import through its own factory.
            if (TryGetPropertyDataByDataSpecification(dataItem, "elementImport", out string elementImportIds))
            {
                List<string> elementImportIdList = GeneralExtensionClass.ToListBySplit(elementImportIds).ToList();
                foreach (string elementImportId in elementImportIdList)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, elementImportId, out DataItem elementImportDataItem))
                    {
                        UMLSyntax.CommonStructure.ElementImport elementImport = CreateElementImport(elementImportDataItem, true);
                        if (IsNotNullNodeElement(elementImport))
                        {
                            classifier.addElementImport(elementImport);
                        }
                    }
                }
            }
            if (TryGetPropertyDataByDataSpecification(dataItem, "packageImport", out string packageImportIds))
            {
                List<string> packageImportIdList = GeneralExtensionClass.ToListBySplit(packageImportIds).ToList();
                foreach (string packageImportId in packageImportIdList)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, packageImportId, out DataItem packageImportDataItem))
                    {
                        UMLSyntax.CommonStructure.PackageImport packageImport = CreatePackageImport(packageImportDataItem, true);
                        if (IsNotNullNodeElement(packageImport))
                        {
                            classifier.addPackageImport(packageImport);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 补充获取isSuitableClass的Property类的数据-子数据项
        /// </summary>
        /// <param name="pro"></param>
        /// <param name="dataItem"></param>
        private void FillChildItemsForProperty(Property pro, DataItem dataItem)
        {
            // StructuralFeature-level data is filled first, so the property-specific values below
            // are applied on top of it.
            FillChildItemsForStructuralFeature(pro, dataItem);
            if (ExtendMethodService.TryGetDataProperty(dataItem, "aggregation", out DataProperty? aggregationProperty))
            {
                // Enum.TryParse matches member names case-sensitively and also accepts numeric
                // strings, so a stored number converts even when no named member has that value.
                // Any other text leaves aggregation unchanged.
                if (Enum.TryParse<AggregationKind>(aggregationProperty.Value, out AggregationKind aggregation))
                {
                    pro.setAggregation(aggregation);
                }
            }
            // association, class, datatype, interface, opposite and owningAssociation are each
            // read as one id through TryGetPropertyDataByDataSpecification. associationEnd,
            // defaultValue and type come from ExtendMethodService.TryGetDataProperty instead. In
            // both cases a missing property or an unknown id leaves that reference unset.
            if (TryGetPropertyDataByDataSpecification(dataItem, "association", out string associationId))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, associationId, out DataItem associationDataItem))
                {
                    Association association = CreateAssociation(associationDataItem, true);
                    if (IsNotNullNodeElement(association))
                    {
                        pro.setAssociation(association);
                    }
                }
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, "associationEnd", out DataProperty? associationEndProperty))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, associationEndProperty.Value, out DataItem associationEndDataItem))
                {
                    // associationEnd resolves to another Property through CreateProperty, so
                    // filling one property can create and fill a second one.
                    Property associationEnd = CreateProperty(associationEndDataItem, true);
                    if (IsNotNullNodeElement(associationEnd))
                    {
                        pro.setAssociationEnd(associationEnd);
                    }
                }
            }
            if (TryGetPropertyDataByDataSpecification(dataItem, "class", out string classId))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, classId, out DataItem classDataItem))
                {
                    GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers.Class_ class_ = CreateClass(classDataItem, true);
                    if (IsNotNullNodeElement(class_))
                    {
                        pro.setClass(class_);
                    }
                }
            }
            if (TryGetPropertyDataByDataSpecification(dataItem, "datatype", out string datatypeId))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, datatypeId, out DataItem datatypeDataItem))
                {
                    GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers.DataType datatype = CreateDataType(datatypeDataItem, true);
                    if (IsNotNullNodeElement(datatype))
                    {
                        pro.setDatatype(datatype);
                    }
                }
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, "defaultValue", out DataProperty? defaultValueProperty))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, defaultValueProperty.Value, out DataItem defaultValueDataItem))
                {
                    // The default value is built by CreateValueSpecification, which takes no flag;
                    // the resulting ValueSpecification is set as is.
                    ValueSpecification defaultValue = CreateValueSpecification(defaultValueDataItem);
                    if (IsNotNullNodeElement(defaultValue))
                    {
                        pro.setDefaultValue(defaultValue);
                    }
                }
            }
            if (TryGetPropertyDataByDataSpecification(dataItem, "interface", out string interfaceId))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, interfaceId, out DataItem interfaceDataItem))
                {
                    GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers.Interface_ interface_ = CreateInterface(interfaceDataItem, true);
                    if (IsNotNullNodeElement(interface_))
                    {
                        pro.setInterface(interface_);
                    }
                }
            }
            // isComposite, isDerived, isDerivedUnion, isID and isNavigable are parsed one by one.
            // For example, isDerived = TRUE sets true, while an empty value fails to parse and
            // skips only that setter. Nothing here reconciles isComposite with the aggregation set
            // above.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isComposite", out DataProperty? isCompositeProperty))
            {
                if (bool.TryParse(isCompositeProperty.Value, out bool isComposite))
                {
                    pro.setIsComposite(isComposite);
                }
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isDerived", out DataProperty? isDerivedProperty))
            {
                if (bool.TryParse(isDerivedProperty.Value, out bool isDerived))
                {
                    pro.setIsDerived(isDerived);
                }
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isDerivedUnion", out DataProperty? isDerivedUnionProperty))
            {
                if (bool.TryParse(isDerivedUnionProperty.Value, out bool isDerivedUnion))
                {
                    pro.setIsDerivedUnion(isDerivedUnion);
                }
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isID", out DataProperty? isIDProperty))
            {
                if (bool.TryParse(isIDProperty.Value, out bool isID))
                {
                    pro.setIsID(isID);
                }
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isNavigable", out DataProperty? isNavigableProperty))
            {
                if (bool.TryParse(isNavigableProperty.Value, out bool isNavigable))
                {
                    pro.setIsNavigable(isNavigable);
                }
            }
            if (TryGetPropertyDataByDataSpecification(dataItem, "opposite", out string oppositeId))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, oppositeId, out DataItem oppositeDataItem))
                {
                    // The opposite end goes through the same CreateProperty factory used for this
                    // property's qualifiers, redefinitions and subsets.
                    Property opposite = CreateProperty(oppositeDataItem, true);
                    if (IsNotNullNodeElement(opposite))
                    {
                        pro.setOpposite(opposite);
                    }
                }
            }
            if (TryGetPropertyDataByDataSpecification(dataItem, "owningAssociation", out string owningAssociationId))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, owningAssociationId, out DataItem owningAssociationDataItem))
                {
                    Association owningAssociation = CreateAssociation(owningAssociationDataItem, true);
                    if (IsNotNullNodeElement(owningAssociation))
                    {
                        pro.setOwningAssociation(owningAssociation);
                    }
                }
            }
            // Every child item that TryGetChildDataItems returns for the Property schema id
            // becomes a qualifier. No further role is checked, so each of those owned properties
            // of this item is added through addQualifier.
            if (TryGetChildDataItems(dataItem, CustomizationExtend.ToSchemaId("Property"), out List<DataItem> childDataItems))
            {
                foreach (DataItem childDataItem in childDataItems)
                {
                    Property qualifier = CreateProperty(childDataItem, true);
                    if (IsNotNullNodeElement(qualifier))
                    {
                        pro.addQualifier(qualifier);
                    }
                }
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, "redefinedProperty", out DataProperty? rProp))
            {
                foreach (string rPropId in GeneralExtensionClass.ToListBySplit(rProp.Value, ";").ToList())
                {
                    // Example: a value of p1;p2 split on ';' gives two lookups, and each id found
                    // adds one redefined property in that order.
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, rPropId, out DataItem rPropDataItem))
                    {
                        Property redefinedProperty = CreateProperty(rPropDataItem, true);
                        if (IsNotNullNodeElement(redefinedProperty))
                        {
                            pro.addRedefinedProperty(redefinedProperty);
                        }
                    }
                }
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, "subsettedProperty", out DataProperty? sProp))
            {
                foreach (string sPropId in GeneralExtensionClass.ToListBySplit(sProp.Value, ";").ToList())
                {
                    // Subsetted properties follow the same ';'-split list rule as
                    // redefinedProperty; unknown ids are skipped.
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, sPropId, out DataItem sPropDataItem))
                    {
                        Property subsettedProperty = CreateProperty(sPropDataItem, true);
                        if (IsNotNullNodeElement(subsettedProperty))
                        {
                            pro.addSubsettedProperty(subsettedProperty);
                        }
                    }
                }
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, "type", out DataProperty? typeProperty))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, typeProperty.Value, out DataItem typeDataItem))
                {
                    GARVELIO.MelveRel.UMLSyntax.CommonStructure.Type type = CreateType(typeDataItem, true);
                    // The explicit cast binds the call at compile time to the setType visible on
                    // StructuralFeature.
                    if (IsNotNullNodeElement(type))
                    {
                        ((StructuralFeature)pro).setType(type);
                    }
                }
            }
        }

        /// <summary>
        /// 补充获取isSuitableClass的RedefinableElement类的数据-子数据项
        /// </summary>
        /// <param name="element"></param>
        /// <param name="dataItem"></param>
        private void FillChildItemsForRedefinableElement(RedefinableElement element, DataItem dataItem)
        {
            // NamedElement-level data is filled first, and isLeaf and the redefinition lists are
            // applied after it.
            FillChildItemsForNamedElement(element, dataItem);
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isLeaf", out DataProperty? isLeafProperty))
            {
                if (bool.TryParse(isLeafProperty.Value, out bool isLeaf))
                {
                    element.setIsLeaf(isLeaf);
                }
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, "redefinedElement", out DataProperty? redefinedElementProperty))
            {
                // These ids use ToListBySplit's default separator, ';', the same one that
                // redefinedClassifier and redefinedProperty name explicitly.
                List<string> redefinedElementIdList = GeneralExtensionClass.ToListBySplit(redefinedElementProperty.Value).ToList();
                foreach (string redefinedElementId in redefinedElementIdList)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, redefinedElementId, out DataItem redefinedElementDataItem))
                    {
                        // Each id is built through CreateRedefinableElement, so the result is
                        // typed only as RedefinableElement and the list may hold elements of
                        // different kinds.
                        RedefinableElement redefinedElement = CreateRedefinableElement(redefinedElementDataItem, true);
                        if (IsNotNullNodeElement(redefinedElement))
                        {
                            element.addRedefinedElement(redefinedElement);
                        }
                    }
                }
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, "redefinitionContext", out DataProperty? redefinitionContextProperty))
            {
                // Redefinition contexts are classifiers resolved by id; each id that resolves adds
                // one context, in list order.
                List<string> redefinitionContextIdList = GeneralExtensionClass.ToListBySplit(redefinitionContextProperty.Value).ToList();
                foreach (string redefinitionContextId in redefinitionContextIdList)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, redefinitionContextId, out DataItem redefinitionContextDataItem))
                    {
                        Classifier redefinitionContext = CreateClassifier(redefinitionContextDataItem, true);
                        if (IsNotNullNodeElement(redefinitionContext))
                        {
                            element.addRedefinitionContext(redefinitionContext);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 补充获取isSuitableClass的InstanceSpecification类的数据-子数据项
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="dataItem"></param>
        private void FillChildItemsForInstanceSpecification(InstanceSpecification instance, DataItem dataItem)
        {
            // PackageableElement data is filled first, then slots and the specification.
            FillChildItemsForPackageableElement(instance, dataItem);
            // Every child returned for the Slot schema id is built by CreateSlot, which takes only
            // the item, and added in the order the children come back.
            if (TryGetChildDataItems(dataItem, CustomizationExtend.ToSchemaId("Slot"), out List<DataItem> childDataItems))
            {
                foreach (DataItem childDataItem in childDataItems)
                {
                    Slot slot = CreateSlot(childDataItem);
                    if (IsNotNullNodeElement(slot))
                    {
                        instance.addSlot(slot);
                    }
                }
            }
            // specification is a single id; if it is absent from the current work, the instance
            // keeps any specification it already had.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "specification", out DataProperty? specificationProperty))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, specificationProperty.Value, out DataItem specificationDataItem))
                {
                    ValueSpecification specification = CreateValueSpecification(specificationDataItem);
                    if (IsNotNullNodeElement(specification))
                    {
                        instance.setSpecification(specification);
                    }
                }
            }
        }

        /// <summary>
        /// 补充获取isSuitableClass的Feature类的数据-子数据项
        /// </summary>
        /// <param name="feature"></param>
        /// <param name="dataItem"></param>
        private void FillChildItemsForFeature(Feature feature, DataItem dataItem)
        {
            // FillChildItemsForRedefinableElement itself calls FillChildItemsForNamedElement
            // first, so this one call fills NamedElement, RedefinableElement and then Feature
            // data, in that order.
            FillChildItemsForRedefinableElement(feature, dataItem);
            if (TryGetPropertyDataByDataSpecification(dataItem, "featuringClassifier", out string featuringClassifierId))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, featuringClassifierId, out DataItem featuringClassifierDataItem))
                {
                    // The featuring classifier is built through CreateClassifier, so the value
                    // passed to setFeaturingClassifier comes from the Classifier factory.
                    Classifier featuringClassifier = CreateClassifier(featuringClassifierDataItem, true);
                    if (IsNotNullNodeElement(featuringClassifier))
                    {
                        feature.setFeaturingClassifier(featuringClassifier);
                    }
                }
            }
            // isStatic follows the same parse rule as the other flags: text that bool.TryParse
            // rejects leaves the feature unchanged.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isStatic", out DataProperty? isStaticProperty))
            {
                if (bool.TryParse(isStaticProperty.Value, out bool isStatic))
                {
                    feature.setIsStatic(isStatic);
                }
            }
        }
    }
}
