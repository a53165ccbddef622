/*
 * Builds UML syntax objects for packages, models, profiles, profile applications, package merges,
 * stereotypes, extensions, extension ends, images and combined fragments from DataItem records in
 * SingleApp.Instance().CurrentWork. Most Create methods first set base attributes, then stop early
 * in one of two cases: in simple mode (isSimple) they build a shallow object, or
 * DecideIsFullCreatedData reports the item id as already fully created. Otherwise they call the
 * FillChildItemsFor method of the parent kind before reading their own properties. Related items
 * are resolved by id and usually built in simple form, which stops the recursion there.
 * FillChildItemsForPackage also drains the shared EventDataElements list into the package being
 * filled.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata.Ecma335;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UMLParser;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Interactions;
using GARVELIO.MelveRel.UMLSyntax.Packages;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using MelveRel.AppFrame.Core;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    public partial class SyntaxCreationService
    {
        /// <summary>
        /// Adds no children of its own and uses only what FillChildItemsForMessageEnd fills for the
        /// same item.
        /// </summary>
        private void FillChildItemsForMessageOccurrenceSpecification(MessageOccurrenceSpecification specification, DataItem dataItem)
        {
            this.FillChildItemsForMessageEnd(specification, dataItem);
        }
        /// <summary>
        /// Fills a combined fragment in three steps: the inherited interaction-fragment data, then
        /// its Gate and InteractionOperand children from the owner lookup, then the
        /// interactionOperator property. Any child or property that cannot be resolved or parsed is
        /// skipped and leaves the fragment unchanged.
        /// </summary>
        private void FillChildItemsForCombinedFragment(CombinedFragment fragment, DataItem dataItem)
        {
            // Inherited fragment data is filled first, so the gates and operands below are added
            // after anything that fill contributes.
            this.FillChildItemsForInteractionFragment(fragment, dataItem);
            List<DataItem> children;
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out children))
            {
                foreach (DataItem child in children)
                {
                    // The Gate and InteractionOperand checks are separate ifs, so a child whose
                    // schema generalizes from both is built and added twice, once as a gate and
                    // once as an operand.
                    if (CustomizationExtend.IsGeneralizationFrom(child.SchemaId, CustomizationExtend.ToSchemaId("Gate"), false))
                    {
                        Gate childItem = this.CreateGate(child);
                        if (this.IsNotNullNodeElement(childItem))
                        {
                            fragment.addCfragmentGate(childItem);
                        }
                    }
                    if (CustomizationExtend.IsGeneralizationFrom(child.SchemaId, CustomizationExtend.ToSchemaId("InteractionOperand"), false))
                    {
                        InteractionOperand childItem = this.CreateInteractionOperand(child);
                        if (this.IsNotNullNodeElement(childItem))
                        {
                            fragment.addOperand(childItem);
                        }
                    }
                }
            }
            DataProperty operatorProperty;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "interactionOperator", out operatorProperty))
            {
                string operatorName = operatorProperty.Value;
                // The stored value "break" is rewritten to "break_" before parsing so it matches
                // an enum member of that spelling, because break is a reserved C# keyword. All
                // other stored values are parsed exactly as stored.
                if (operatorProperty.Value == "break")
                {
                    operatorName = "break_";
                }
                InteractionOperatorKind operatorKind;
                // Enum.TryParse without an ignoreCase argument is case-sensitive, so "Break" or
                // "ALT" fail and leave the operator unset. A numeric string such as "3" parses
                // even if no member has that value.
                if (Enum.TryParse<InteractionOperatorKind>(operatorName, out operatorKind))
                {
                    fragment.setInteractionOperator(operatorKind);
                }
            }
        }
        /// <summary>
        /// Builds an Extension whose member ends come from the semicolon-separated "memberEnd" ids.
        /// In simple mode it stops after the member ends. In full mode it also fills the
        /// association data, isRequired, metaclass and ownedEnd. In both modes an empty member-end
        /// list returns null instead of a half-built extension.
        /// </summary>
        private Extension CreateExtension(DataItem dataItem, bool isSimple = false)
        {
            Extension extension = new Extension();
            this.SetBaseAttribute(extension, dataItem);
            if (isSimple)
            {
                this.AddSimpleCreateData(dataItem.Id);
            }
            string memberEnds;
            DataProperty isRequired;
            string metaclassStr;
            string ownedEndStr;
            if (this.TryGetPropertyDataByDataSpecification(dataItem, "memberEnd", out memberEnds))
            {
                // Each id from the "memberEnd" value, for example "idA;idB", is looked up
                // separately; an id with no matching item is skipped and the others are still
                // added. Each end is built as a simple Property.
                foreach (string memberEnd in memberEnds.ToListBySplit(';'))
                {
                    DataItem item;
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, memberEnd, out item))
                    {
                        Property memberEndItem = this.CreateProperty(item, true);
                        if (this.IsNotNullNodeElement(memberEndItem))
                        {
                            extension.addMemberEnd(memberEndItem);
                        }
                    }
                }
                extension.memberEnd.Reverse();
            }
            // Simple mode returns right after the member ends, before the full-created check, so
            // the association fill, isRequired, metaclass and owned end are never read for simple
            // extensions.
            if (isSimple)
            {
                if (extension.memberEnd?.Count == 0)
                {
                    return null;
                }
                return extension;
            }
            // If DecideIsFullCreatedData reports this id, the extension is returned with only base
            // attributes and member ends. It skips the empty-member-end null check at the end of
            // the method.
            if (this.DecideIsFullCreatedData(dataItem.Id))
            {
                return extension;
            }
            // Association data is filled before the extension's own properties are set.
            this.FillChildItemsForAssociation(extension, dataItem);
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isRequired", out isRequired))
            {
                bool createBool;
                // bool.TryParse accepts "true" or "False" in any case, with surrounding spaces
                // allowed; any other text leaves isRequired at whatever the Extension holds by
                // default.
                if (bool.TryParse(isRequired.Value, out createBool))
                {
                    extension.setIsRequired(createBool);
                }
            }
            if (this.TryGetPropertyDataByDataSpecification(dataItem, "metaclass", out metaclassStr))
            {
                DataItem metaclassItem;
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, metaclassStr, out metaclassItem))
                {
                    // The metaclass is built in simple form, so its own children are not expanded
                    // here.
                    Class_ metaclassClass = this.CreateClass(metaclassItem, true);
                    if (this.IsNotNullNodeElement(metaclassClass))
                    {
                        extension.setMetaclass(metaclassClass);
                    }
                }
            }
            DataItem ownedEndItem;
            if (this.TryGetPropertyDataByDataSpecification(dataItem, "ownedEnd", out ownedEndStr))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ownedEndStr, out ownedEndItem))
                {
                    ExtensionEnd ownedEndExtension = this.CreateExtensionEnd(ownedEndItem);
                    if (this.IsNotNullNodeElement(ownedEndExtension))
                    {
                        extension.setROwnedEnd(ownedEndExtension);
                    }
                }
            }
            // With ?. a null memberEnd gives null == 0, which is false, so the extension is
            // returned. Only an existing but empty list produces the null result.
            if (extension.memberEnd?.Count == 0)
            {
                return null;
            }
            return extension;
        }
        /// <summary>
        /// Builds an ExtensionEnd. In simple mode it records the id and returns it with only base
        /// attributes. In full mode it fills the inherited property data, then overrides lower and
        /// type from this item's own properties.
        /// </summary>
        private ExtensionEnd CreateExtensionEnd(DataItem dataItem, bool isSimple = false)
        {
            ExtensionEnd extensionEnd = new ExtensionEnd();
            this.SetBaseAttribute(extensionEnd, dataItem);
            if (isSimple)
            {
                this.AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return extensionEnd;
            }
            if (this.DecideIsFullCreatedData(dataItem.Id))
            {
                return extensionEnd;
            }
            this.FillChildItemsForProperty(extensionEnd, dataItem);
            DataProperty lowStr;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "lower", out lowStr))
            {
                int lowInt;
                // int.TryParse rejects values such as "*" or an empty string, and in that case
                // setLower is not called.
                if (int.TryParse(lowStr.Value, out lowInt))
                {
                    extensionEnd.setLower(lowInt);
                }
            }
            DataProperty typeId;
            DataItem typeItem;
            // Both the "type" property and the item it points to must exist. The type is then
            // built as a full Stereotype (isSimple is not passed), unlike most references in this
            // file.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "type", out typeId) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, typeId.Value, out typeItem))
            {
                Stereotype typeStereotype = this.CreateStereotype(typeItem);
                if (this.IsNotNullNodeElement(typeStereotype))
                {
                    extensionEnd.setType(typeStereotype);
                }
            }
            return extensionEnd;
        }
        /// <summary>
        /// CreateImage sets only the XMI id and stereotype nodes here, not the base attributes the
        /// other Create methods set. Full mode adds element data, content lines, format and
        /// location.
        /// </summary>
        private Image CreateImage(DataItem dataItem, bool isSimple = false)
        {
            Image image = new Image();
            image.setXmiId(dataItem.Id);
            this.SetStereotypeNodes(dataItem);
            if (isSimple)
            {
                this.AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return image;
            }
            if (this.DecideIsFullCreatedData(dataItem.Id))
            {
                return image;
            }
            this.FillChildItemsForElement(image, dataItem);
            DataProperty contentStr;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "content", out contentStr))
            {
                // Content is split only on "\r\n", and StringSplitOptions.None keeps empty pieces.
                // For example, "a\r\n\r\nb" adds three entries: "a", "" and "b". Text separated by
                // a bare "\n" stays one entry.
                string[] contentArrs = contentStr.Value.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                if (contentArrs != null)
                {
                    foreach (string arr in contentArrs)
                    {
                        image.addContent(arr);
                    }
                }
            }
            DataProperty format;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "format", out format))
            {
                image.setFormat(format.Value);
            }
            DataProperty location;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "location", out location))
            {
                image.setLocation(location.Value);
            }
            return image;
        }
        /// <summary>
        /// Follows the shared simple and full pattern. Full mode adds package data from
        /// FillChildItemsForPackage and then the viewpoint string.
        /// </summary>
        private Model CreateModel(DataItem dataItem, bool isSimple = false)
        {
            Model model = new Model();
            this.SetBaseAttribute(model, dataItem);
            if (isSimple)
            {
                this.AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return model;
            }
            if (this.DecideIsFullCreatedData(dataItem.Id))
            {
                return model;
            }
            this.FillChildItemsForPackage(model, dataItem);
            DataProperty viewpoint;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "viewpoint", out viewpoint))
            {
                model.setViewpoint(viewpoint.Value);
            }
            return model;
        }
        /// <summary>
        /// Dispatches by schema before building anything. Model is tested before Profile, so a
        /// schema that generalizes from both is built as a Model, and isSimple is passed through
        /// unchanged.
        /// </summary>
        private Package CreatePackage(DataItem dataItem, bool isSimple = false)
        {
            if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("Model"), false))
            {
                return this.CreateModel(dataItem, isSimple);
            }
            if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("Profile"), false))
            {
                return this.CreateProfile(dataItem, isSimple);
            }
            // Only schemas that generalize from neither Model nor Profile reach this plain Package
            // branch.
            Package package = new Package();
            this.SetBaseAttribute(package, dataItem);
            if (isSimple)
            {
                this.AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return package;
            }
            if (this.DecideIsFullCreatedData(dataItem.Id))
            {
                return package;
            }
            this.FillChildItemsForPackage(package, dataItem);
            return package;
        }
        /// <summary>
        /// Builds a PackageMerge. Its merged and receiving packages are resolved as simple packages
        /// before the mode checks, so both are set in either mode. The result is null when no
        /// merged package resolves.
        /// </summary>
        private PackageMerge CreatePackageMerge(DataItem dataItem, bool isSimple = false)
        {
            PackageMerge packageMerge = new PackageMerge();
            this.SetBaseAttribute(packageMerge, dataItem);
            string packageStr;
            DataItem packageItem;
            if (this.TryGetPropertyDataByDataSpecification(dataItem, "mergedPackage", out packageStr) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, packageStr, out packageItem))
            {
                Package packageOne = this.CreatePackage(packageItem, true);
                if (this.IsNotNullNodeElement(packageOne))
                {
                    packageMerge.setMergedPackage(packageOne);
                }
            }
            string receivePackageStr;
            DataItem receivePackageItem;
            if (this.TryGetPropertyDataByDataSpecification(dataItem, "receivingPackage", out receivePackageStr) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, receivePackageStr, out receivePackageItem))
            {
                Package packageTwo = this.CreatePackage(receivePackageItem, true);
                if (this.IsNotNullNodeElement(packageTwo))
                {
                    packageMerge.setReceivingPackage(packageTwo);
                }
            }
            // The id is recorded for simple mode only after both package references have been
            // resolved.
            if (isSimple)
            {
                this.AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                // Only the merged package is required; a missing receiving package still returns
                // the merge.
                if (packageMerge.mergedPackage == null)
                {
                    return null;
                }
                return packageMerge;
            }
            // An item already reported as fully created returns here without the merged-package
            // null check below.
            if (this.DecideIsFullCreatedData(dataItem.Id))
            {
                return packageMerge;
            }
            this.FillChildItemsForDirectedRelationship(packageMerge, dataItem);
            if (packageMerge.mergedPackage == null)
            {
                return null;
            }
            return packageMerge;
        }
        /// <summary>
        /// Builds a Profile. Full mode first fills it as a package, then walks the owned children
        /// again: ElementImport children become metaclass references and PackageImport children
        /// become metamodel references.
        /// </summary>
        private Profile CreateProfile(DataItem dataItem, bool isSimple = false)
        {
            Profile profile = new Profile();
            this.SetBaseAttribute(profile, dataItem);
            if (isSimple)
            {
                this.AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return profile;
            }
            if (this.DecideIsFullCreatedData(dataItem.Id))
            {
                return profile;
            }
            this.FillChildItemsForPackage(profile, dataItem);
            List<DataItem> children;
            // The same owner lookup already ran inside FillChildItemsForPackage, so these children
            // are enumerated a second time just for the two profile-specific reference kinds.
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out children))
            {
                foreach (DataItem child in children)
                {
                    if (CustomizationExtend.IsGeneralizationFrom(child.SchemaId, CustomizationExtend.ToSchemaId("ElementImport"), false))
                    {
                        ElementImport childItem = this.CreateElementImport(child);
                        if (this.IsNotNullNodeElement(childItem))
                        {
                            profile.addMetaclassReference(childItem);
                        }
                    }
                    if (CustomizationExtend.IsGeneralizationFrom(child.SchemaId, CustomizationExtend.ToSchemaId("PackageImport"), false))
                    {
                        PackageImport childItem = this.CreatePackageImport(child);
                        if (this.IsNotNullNodeElement(childItem))
                        {
                            profile.addMetamodelReference(childItem);
                        }
                    }
                }
            }
            return profile;
        }
        /// <summary>
        /// Builds a ProfileApplication from the appliedProfile and applyingPackage references, both
        /// built as simple objects, plus isStrict. All three are read before the mode checks.
        /// Simple mode and the final full-mode check both return null unless both references
        /// resolved.
        /// </summary>
        private ProfileApplication CreateProfileApplication(DataItem dataItem, bool isSimple = false)
        {
            ProfileApplication profileApplication = new ProfileApplication();
            this.SetBaseAttribute(profileApplication, dataItem);
            string profileStr;
            DataItem profileItem;
            if (this.TryGetPropertyDataByDataSpecification(dataItem, "appliedProfile", out profileStr) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, profileStr, out profileItem))
            {
                Profile profileInstance = this.CreateProfile(profileItem, true);
                if (this.IsNotNullNodeElement(profileInstance))
                {
                    DataExtends.QualifiedName(SingleApp.Instance().CurrentWork, profileStr);
                    profileApplication.setAppliedProfile(profileInstance);
                }
            }
            string packageStr;
            DataItem packageItem;
            if (this.TryGetPropertyDataByDataSpecification(dataItem, "applyingPackage", out packageStr) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, packageStr, out packageItem))
            {
                Package packageInstance = this.CreatePackage(packageItem, true);
                if (this.IsNotNullNodeElement(packageInstance))
                {
                    DataExtends.QualifiedName(SingleApp.Instance().CurrentWork, packageStr);
                    profileApplication.setApplyingPackage(packageInstance);
                }
            }
            DataProperty isStrStr;
            // isStrict is parsed with bool.TryParse, so any text other than a case-insensitive
            // true or false leaves it unset.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isStrict", out isStrStr))
            {
                bool isStr;
                if (bool.TryParse(isStrStr.Value, out isStr))
                {
                    profileApplication.setIsStrict(isStr);
                }
            }
            if (isSimple)
            {
                this.AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                if (profileApplication.appliedProfile == null || profileApplication.applyingPackage == null)
                {
                    return null;
                }
                return profileApplication;
            }
            // An item already reported as fully created returns here, so a result can come back
            // with a missing profile or package, which the check below would reject.
            if (this.DecideIsFullCreatedData(dataItem.Id))
            {
                return profileApplication;
            }
            this.FillChildItemsForDirectedRelationship(profileApplication, dataItem);
            if (profileApplication.appliedProfile == null || profileApplication.applyingPackage == null)
            {
                return null;
            }
            return profileApplication;
        }
        /// <summary>
        /// Builds a Stereotype. Full mode fills class data and then reads the icon, the owning
        /// profile and the semicolon-separated "Metaclass" ids.
        /// </summary>
        private Stereotype CreateStereotype(DataItem dataItem, bool isSimple = false)
        {
            Stereotype stereotype = new Stereotype();
            this.SetBaseAttribute(stereotype, dataItem);
            // Unlike the other Create methods, simple mode here returns without calling
            // AddSimpleCreateData for the id.
            if (isSimple)
            {
                return stereotype;
            }
            if (this.DecideIsFullCreatedData(dataItem.Id))
            {
                return stereotype;
            }
            this.FillChildItemsForClass(stereotype, dataItem);
            DataProperty iconStr;
            DataItem iconItem;
            // The icon is built through the full CreateImage path, while the owning profile below
            // is built in simple form.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "icon", out iconStr) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, iconStr.Value, out iconItem))
            {
                Image iconImage = this.CreateImage(iconItem);
                if (this.IsNotNullNodeElement(iconImage))
                {
                    stereotype.setIcon(iconImage);
                }
            }
            string profileStr;
            DataItem profileItem;
            if (this.TryGetPropertyDataByDataSpecification(dataItem, "profile", out profileStr) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, profileStr, out profileItem))
            {
                Profile profileInstance = this.CreateProfile(profileItem, true);
                if (this.IsNotNullNodeElement(profileInstance))
                {
                    stereotype.setProfile(profileInstance);
                }
            }
            DataProperty metaClassStr;
            // The key read here is "Metaclass", with a capital M, through TryGetDataProperty,
            // while CreateExtension reads "metaclass" through
            // TryGetPropertyDataByDataSpecification. Each resolved id becomes a full Class_, and
            // ids that do not resolve are skipped.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "Metaclass", out metaClassStr))
            {
                foreach (string mtdId in metaClassStr.Value.ToListBySplit(';'))
                {
                    DataItem mtdItem;
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, mtdId, out mtdItem))
                    {
                        Class_ mtdClass = this.CreateClass(mtdItem);
                        if (this.IsNotNullNodeElement(mtdClass))
                        {
                            stereotype.addMetaclass(mtdClass);
                        }
                    }
                }
            }
            return stereotype;
        }
        /// <summary>
        /// Adds every owned child of ownerId to pkg through CreatePackageElement, with no schema
        /// filtering. A result is added only when IsNotNullNodeElement accepts it.
        /// </summary>
        private void AddPackagedElements(Package pkg, string ownerId)
        {
            List<DataItem> children;
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, ownerId, out children))
            {
                foreach (DataItem item in children)
                {
                    // Writes index, value and id to the console for each child. IndexOf searches
                    // the list on every pass and returns the first position of an equal item.
                    Console.WriteLine($"{children.IndexOf(item)},{item.Value},{item.Id}");
                    PackageableElement packageableElementSd = this.CreatePackageElement(item);
                    if (this.IsNotNullNodeElement(packageableElementSd))
                    {
                        pkg.addPackagedElement(packageableElementSd);
                    }
                }
            }
        }
        /// <summary>
        /// Fills a package in order: namespace data, URI, owned children sorted by schema kind,
        /// pending events, nesting package, owned template signature and template bindings. The
        /// collections are only appended to, so calling it twice on one package would add the same
        /// children again.
        /// </summary>
        private void FillChildItemsForPackage(Package package, DataItem dataItem)
        {
            this.FillChildItemsForNamespace(package, dataItem);
            DataProperty uriStr;
            if (ExtendMethodService.TryGetDataProperty(dataItem, "URI", out uriStr))
            {
                package.setURI(uriStr.Value);
            }
            List<DataItem> dataitems;
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out dataitems))
            {
                // Each schema check is a separate if, so a child whose schema generalizes from
                // several kinds, for example from both PackageableElement and Package, is built
                // and added under each matching kind. Nested packages, stereotypes, types and
                // merges are built in simple form, while profile applications are built in full.
                foreach (DataItem imgd in dataitems)
                {
                    if (CustomizationExtend.IsGeneralizationFrom(imgd.SchemaId, CustomizationExtend.ToSchemaId("PackageableElement"), false))
                    {
                        PackageableElement childItem = this.CreatePackageableElement(imgd);
                        if (this.IsNotNullNodeElement(childItem))
                        {
                            package.addPackagedElement(childItem);
                        }
                    }
                    if (CustomizationExtend.IsGeneralizationFrom(imgd.SchemaId, CustomizationExtend.ToSchemaId("Package"), false))
                    {
                        Package childItem = this.CreatePackage(imgd, true);
                        if (this.IsNotNullNodeElement(childItem))
                        {
                            package.addNestedPackage(childItem);
                        }
                    }
                    if (CustomizationExtend.IsGeneralizationFrom(imgd.SchemaId, CustomizationExtend.ToSchemaId("Stereotype"), false))
                    {
                        Stereotype childItem = this.CreateStereotype(imgd, true);
                        if (this.IsNotNullNodeElement(childItem))
                        {
                            package.addOwnedStereotype(childItem);
                        }
                    }
                    if (CustomizationExtend.IsGeneralizationFrom(imgd.SchemaId, CustomizationExtend.ToSchemaId("Type"), false))
                    {
                        GARVELIO.MelveRel.UMLSyntax.CommonStructure.Type childItem = this.CreateType(imgd, true);
                        if (this.IsNotNullNodeElement(childItem))
                        {
                            package.addOwnedType(childItem);
                        }
                    }
                    if (CustomizationExtend.IsGeneralizationFrom(imgd.SchemaId, CustomizationExtend.ToSchemaId("PackageMerge"), false))
                    {
                        PackageMerge childItem = this.CreatePackageMerge(imgd, true);
                        if (this.IsNotNullNodeElement(childItem))
                        {
                            package.addPackageMerge(childItem);
                        }
                    }
                    if (CustomizationExtend.IsGeneralizationFrom(imgd.SchemaId, CustomizationExtend.ToSchemaId("ProfileApplication"), false))
                    {
                        ProfileApplication childItem = this.CreateProfileApplication(imgd);
                        if (this.IsNotNullNodeElement(childItem))
                        {
                            package.addProfileApplication(childItem);
                        }
                    }
                }
                // Events collected in the shared EventDataElements list by this point are added as
                // packaged elements of this package. The list is then cleared so no other package
                // receives them. This step runs only when the owner lookup returned children.
                if (this.EventDataElements.Count > 0)
                {
                    foreach (Event evt in this.EventDataElements)
                    {
                        if (this.IsNotNullNodeElement(evt))
                        {
                            package.addPackagedElement(evt);
                        }
                    }
                    this.EventDataElements.Clear();
                }
            }
            DataItem packageItem;
            DataProperty templateS;
            List<string> templateStrs;
            string templateStr;
            DataItem templateDoItem;
            string templateDoStr1;
            // The nesting package is built in simple form, which returns before any child filling
            // and keeps the child-to-parent reference from expanding the parent's whole contents.
            if (this.TryGetPropertyDataByDataSpecification(dataItem, "nestingPackage", out templateStr) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, templateStr, out packageItem))
            {
                Package nestingPackage = this.CreatePackage(packageItem, true);
                if (this.IsNotNullNodeElement(nestingPackage))
                {
                    package.setNestingPackage(nestingPackage);
                }
            }
            DataItem itemdata;
            // The template signature is built in full, and only when both the property and the
            // item it names exist.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "ownedTemplateSignature", out templateS) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, templateS.Value, out itemdata))
            {
                TemplateSignature templateSignature = this.CreateTemplateSignature(itemdata);
                if (this.IsNotNullNodeElement(templateSignature))
                {
                    package.setOwnedTemplateSignature(templateSignature);
                }
            }
            // The bindings value is used only when GeneralExtensionClass.IsGuids accepts it and
            // produces the id list. Each id that resolves to an item becomes one template binding,
            // and the others are skipped.
            if (this.TryGetPropertyDataByDataSpecification(dataItem, "templateBinding", out templateDoStr1) && GeneralExtensionClass.IsGuids(templateDoStr1, out templateStrs))
            {
                foreach (string doStr in templateStrs)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, doStr, out templateDoItem))
                    {
                        TemplateBinding templateBinding = this.CreateTemplateBinding(templateDoItem);
                        if (this.IsNotNullNodeElement(templateBinding))
                        {
                            package.addTemplateBinding(templateBinding);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 增加行为类
        /// </summary>
        private BehavioredClassifier CreateBehavioredClassifier(DataItem dataItem, bool isSimple = false)
        {
            // Passes the item and the isSimple flag unchanged to CreateTempBehavioredClassifier
            // and returns its result as-is.
            return this.CreateTempBehavioredClassifier(dataItem, isSimple);
        }
    }
}
