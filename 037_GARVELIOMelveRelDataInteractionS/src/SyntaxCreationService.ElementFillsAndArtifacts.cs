/*
 * Builds UML syntax objects from workspace data items and fills in their references and owned
 * children. Each Create method makes a new object and sets its base attributes, then either stops
 * at a shallow copy when isSimple is true or calls the matching FillChildItemsFor method. The fill
 * methods chain to more general ones, read named properties whose values are item ids or
 * semicolon-separated id lists, and look each id up in SingleApp.Instance().CurrentWork.
 * Referenced items are built with isSimple: true, and a list kept on the instance lets each event
 * id be attached only once.
 */
using System.Collections.Generic;
using System.Reflection;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Deployments;
using GARVELIO.MelveRel.UMLSyntax.Packages;
using GARVELIO.MelveRel.UMLSyntax.Values;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using GARVELIO.MelveRel.UMLSyntax.TempClass;
using T = GARVELIO.MelveRel.UMLSyntax.CommonStructure.Type;


namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation;


/// <summary>
/// 工作區與語法的轉換
/// <para>1. 將工作區文字透過建構語法來轉換語法文字</para>
/// <para>2. 將工作區圖面透過建構語法來轉換語法文字</para>
/// <para>3. 將工作區表格透過建構語法來轉換語法文字</para>
/// <para>4. 將工作區表格與圖面拖拉互動透過建構語法來轉換語法文字</para>
/// </summary>
public partial class SyntaxCreationService
{
  #region field

  /// <summary>
  /// Events already handled, matched by XMI id against the data item id. It lives on the service
  /// instance, so it spans calls. Nothing in these methods clears it, so an event attached for one
  /// element is skipped for every later element in the same run.
  /// </summary>
  private List<Event> EventDataElements = new List<Event>();

  #endregion

  #region transform UmlItem in Element to inner Element

  /// <summary>
  /// Base fill that every Element-level chain ends in. It sorts the item's children into comments,
  /// events and other owned elements. It then sets the owner and sync element, the tagged value and
  /// the applied stereotypes, and ends by exporting the item's hyperlink. A dataItem that is not a
  /// DataProperty throws InvalidCastException at the cast.
  /// </summary>
  private void FillChildItemsForElement(Element element, DataItem dataItem)
  {
    // Children are the items in the current work whose owner is this item's id. If the lookup
    // fails, the owner, sync and stereotype steps below still run.
    if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).Id,
          out var dataItems))
    {
      // The branches are checked in order, so a schema that generalizes from both Comment and
      // Event is handled only as a comment.
      foreach (var data in dataItems)
      {
        // OwnedComment
        if (((DataProperty)data).SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Comment")))
        {
          element.addOwnedComment(CreateComment(data));
        }
        else if (((DataProperty)data).SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Event")))
        {
          // The event is built before the duplicate check, so CreateEvent runs even for ids that
          // end up skipped.
          var evnetElement = CreateEvent(data);
          if (!EventDataElements.Exists(o => o.getXmiId() == ((DataProperty)data).Id))
          {
            // addEvent is found by name on the runtime type. Element types without a public method
            // of that name get no event attached.
            var addMethod = element.GetType().GetMethod("addEvent");
            if (addMethod != null)
            {
              var parameters = new object[] { evnetElement };
              addMethod.Invoke(element, parameters);
            }

            // The event is recorded whether or not it was attached.
            EventDataElements.Add(evnetElement);
          }
        }
        else
        {
          // Any child that is neither a comment nor an event is built shallow and becomes an owned
          // element. This includes template bindings and named members that later fills also
          // collect.
          var childElement = CreateElement(data, isSimple: true);
          if (IsNotNullNodeElement(childElement))
          {
            element.addOwnedElement(childElement);
          }
        }
      }
    }

    // OwnerId
    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).OwnerId,
          out var ownerDataItem))
    {
      // The owner is built shallow. A full build could fill the owner's children again, and this
      // element is one of them.
      var owner = CreateElement(ownerDataItem, isSimple: true);
      if (IsNotNullNodeElement(owner))
      {
        element.setOwner(owner);
      }
    }

    // Sync Element
    if (ExtendMethodService.TryGetDataProperty(dataItem,
          "Sync Element", out var syncElementData) &&
        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, syncElementData.Value, out var syncElementDataItem))
    {
      var syncElement = CreateElement(syncElementDataItem, isSimple: true);
      if (IsNotNullNodeElement(syncElement))
      {
        element.setSyncElement(syncElement);
      }
    }

    // Tagged Value
    if (ExtendMethodService.TryGetDataProperty(dataItem,
          "Tagged Value", out var taggedValueData))
    {
      // The tagged value is stored as the raw property string, with no lookup or parsing.
      element.setTaggedValue(taggedValueData.Value);
    }

    // Applied Stereotype
    if (ExtendMethodService.TryGetDataProperty(dataItem,
          "Applied Stereotype", out var appliedStereotypeData))
    {
      // The property holds ids separated by ';'. For example, "a;b" gives two lookups, and an id
      // that is not found in the current work is skipped without error.
      var headIds = appliedStereotypeData.Value.ToListBySplit(';');
      foreach (var headId in headIds)
      {
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, headId, out var appliedStereotypeDataItem))
        {
          var item = CreateStereotype(appliedStereotypeDataItem, isSimple: true);
          if (IsNotNullNodeElement(item))
          {
            element.addAppliedStereotype(item);
          }
        }
      }
    }

    // Hyperlink
    ExportDataItemActiveHyperlink(dataItem);
  }

  #endregion

  #region transform Element to inner Element

  /// <summary>
  /// Type adds only the package reference on top of the PackageableElement fill.
  /// </summary>
  private void FillChildItemsForType(T type, DataItem dataItem)
  {
    FillChildItemsForPackageableElement(type, dataItem);

    // Package
    if (TryGetPropertyDataByDataSpecification(dataItem, "package", out var packageableElementData) &&
        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, packageableElementData,
          out var packageableElementDataItem))
    {
      // The package is read through the data specification, which gives the id string directly. It
      // is built shallow.
      var packageableElement = CreatePackage(packageableElementDataItem, isSimple: true);
      if (IsNotNullNodeElement(packageableElement))
      {
        type.setPackage(packageableElement);
      }
    }
  }

  #endregion

  #region transform NamedElement to inner Element

  /// <summary>
  /// Resolves the "type" id to a shallow type after the NamedElement fill. If the property is
  /// missing or the id is unknown, the element keeps no type.
  /// </summary>
  private void FillChildItemsForTypedElement(TypedElement element, DataItem dataItem)
  {
    FillChildItemsForNamedElement(element, dataItem);

    // Type
    if (ExtendMethodService.TryGetDataProperty(dataItem, "type",
          out var typeData) &&
        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, typeData.Value, out var typeDataItem))
    {
      var type = CreateType(typeDataItem, isSimple: true);
      if (IsNotNullNodeElement(type))
      {
        element.setType(type);
      }
    }
  }

  #endregion

  #region transform Element to inner Element

  /// <summary>
  /// Reads the multiplicity flags and bounds after the Element fill. A value that fails to parse
  /// leaves that setting untouched rather than defaulting it.
  /// </summary>
  private void FillChildItemsForMultiplicityElement(MultiplicityElement multiplicity, DataItem dataItem)
  {
    FillChildItemsForElement(multiplicity, dataItem);

    // isOrdered
    if (ExtendMethodService.TryGetDataProperty(dataItem, "isOrdered",
          out var isOrderedData) &&
        bool.TryParse(isOrderedData.Value, out var isOrdered))
    {
      // bool.TryParse accepts "true" or "True" but not "1", so a value of "1" leaves isOrdered
      // unset.
      multiplicity.setIsOrdered(isOrdered);
    }

    // isUnique
    if (ExtendMethodService.TryGetDataProperty(dataItem, "isUnique",
          out var isUniquedData) &&
        bool.TryParse(isUniquedData.Value, out var isUnique))
    {
      multiplicity.setIsUnique(isUnique);
    }

    // lower
    if (ExtendMethodService.TryGetDataProperty(dataItem, "lower",
          out var lowerData) &&
        int.TryParse(lowerData.Value, out var lower))
    {
      // The integer and specification bounds are set independently. For example, lower "1" sets 1,
      // and upper "*" fails int.TryParse, so setUpper is skipped while upperValue can still be set
      // from its own property.
      multiplicity.setLower(lower);
    }

    // lowerValue
    if (ExtendMethodService.TryGetDataProperty(dataItem, "lowerValue",
          out var lowerValueData) &&
        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, lowerValueData.Value, out var lowerValueDataItem))
    {
      // Value specifications are built without isSimple, so each one is built in full.
      var lowerValue = CreateValueSpecification(lowerValueDataItem);
      if (IsNotNullNodeElement(lowerValue))
      {
        multiplicity.setLowerValue(lowerValue);
      }
    }

    // upper
    if (ExtendMethodService.TryGetDataProperty(dataItem, "upper",
          out var upperData) &&
        int.TryParse(upperData.Value, out var upper))
    {
      multiplicity.setUpper(upper);
    }

    // upperValue
    if (ExtendMethodService.TryGetDataProperty(dataItem, "upperValue",
          out var upperValueData) &&
        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, upperValueData.Value, out var upperValueDataItem))
    {
      var upperValue = CreateValueSpecification(upperValueDataItem);
      if (IsNotNullNodeElement(upperValue))
      {
        multiplicity.setUpperValue(upperValue);
      }
    }
  }

  #endregion

  #region transform Element to inner Element

  /// <summary>
  /// Namespace fill: it collects imports, imported members and members from id lists, owned members
  /// and rules from child items, and package imports. Each list is handled the same way, with the
  /// ids split on ';', unknown ids skipped and rejected elements dropped.
  /// </summary>
  private void FillChildItemsForNamespace(Namespace space, DataItem dataItem)
  {
    FillChildItemsForNamedElement(space, dataItem);

    // ElementImport
    if (TryGetPropertyDataByDataSpecification(dataItem, "elementImport", out var elementImportData))
    {
      var headIds = elementImportData.ToListBySplit(';');
      foreach (var headId in headIds)
      {
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, headId, out var headIdItem))
        {
          var item = CreateElementImport(headIdItem, isSimple: true);
          if (IsNotNullNodeElement(item))
          {
            space.addElementImport(item);
          }
        }
      }
    }

    // ImportedMember
    if (TryGetPropertyDataByDataSpecification(dataItem, "importedMember", out var importedMemberData))
    {
      var headIds = importedMemberData.ToListBySplit(';');
      foreach (var headId in headIds)
      {
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, headId, out var headIdItem))
        {
          var item = CreatePackageableElement(headIdItem, isSimple: true);
          if (IsNotNullNodeElement(item))
          {
            space.addImportedMember(item);
          }
        }
      }
    }

    // Member
    if (TryGetPropertyDataByDataSpecification(dataItem, "member", out var memberData))
    {
      var headIds = memberData.ToListBySplit(';');
      foreach (var headId in headIds)
      {
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, headId, out var headIdItem))
        {
          var item = CreateNamedElement(headIdItem, isSimple: true);
          if (IsNotNullNodeElement(item))
          {
            space.addMember(item);
          }
        }
      }
    }

    // These are the same child items that FillChildItemsForElement has already walked through the
    // NamedElement chain, so named children are also attached as owned elements.
    if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).Id,
          out var dataItems))
    {
      foreach (var data in dataItems)
      {
        if (((DataProperty)data).SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("NamedElement")))
        {
          var item = CreateNamedElement(data, isSimple: true);
          if (IsNotNullNodeElement(item))
          {
            space.addOwnedMember(item);
          }
        }

        // This is a separate if, not an else. A child whose schema generalizes from both
        // NamedElement and Constraint is created twice and added both as an owned member and as an
        // owned rule.
        if (((DataProperty)data).SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Constraint")))
        {
          var item = CreateConstraint(data, isSimple: true);
          if (IsNotNullNodeElement(item))
          {
            space.addOwnedRule(item);
          }
        }
      }
    }

    // PackageImport        
    if (TryGetPropertyDataByDataSpecification(dataItem, "packageImport", out var packageImportData))
    {
      var headIds = packageImportData.ToListBySplit(';');
      foreach (var headId in headIds)
      {
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, headId, out var headIdItem))
        {
          var item = CreatePackageImport(headIdItem, isSimple: true);
          if (IsNotNullNodeElement(item))
          {
            space.addPackageImport(item);
          }
        }
      }
    }
  }

  #endregion

  #region transform Element to inner Element

  /// <summary>
  /// The full dependency fill runs the PackageableElement chain, then resolves a single client id
  /// and a single supplier id to shallow named elements.
  /// </summary>
  private void FillChildItemsForDependency(Dependency dependency, DataItem dataItem)
  {
    FillChildItemsForPackageableElement(dependency, dataItem);

    // Client
    if (TryGetPropertyDataByDataSpecification(dataItem, "client", out var clientData) &&
        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, clientData, out var clientDataItem))
    {
      var client = CreateNamedElement(clientDataItem, isSimple: true);
      if (IsNotNullNodeElement(client))
      {
        dependency.setClient(client);
      }
    }

    // Supplier
    if (TryGetPropertyDataByDataSpecification(dataItem, "supplier", out var supplierData) &&
        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, supplierData, out var supplierDataItem))
    {
      var supplier = CreateNamedElement(supplierDataItem, isSimple: true);
      if (IsNotNullNodeElement(supplier))
      {
        dependency.setSupplier(supplier);
      }
    }
  }

  /// <summary>
  /// Same client and supplier resolution, but without the PackageableElement chain. Shallow callers
  /// use it so that the ends exist without filling comments, children or the owner.
  /// </summary>
  private void SimpleFillChildItemsForDependency(Dependency dependency, DataItem dataItem)
  {
    // Client
    if (TryGetPropertyDataByDataSpecification(dataItem, "client", out var clientData) &&
        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, clientData, out var clientDataItem))
    {
      var client = CreateNamedElement(clientDataItem, isSimple: true);
      if (IsNotNullNodeElement(client))
      {
        dependency.setClient(client);
      }
    }

    // Supplier
    if (TryGetPropertyDataByDataSpecification(dataItem, "supplier", out var supplierData) &&
        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, supplierData, out var supplierDataItem))
    {
      var supplier = CreateNamedElement(supplierDataItem, isSimple: true);
      if (IsNotNullNodeElement(supplier))
      {
        dependency.setSupplier(supplier);
      }
    }
  }

  #endregion

  #region transform Dependency in Element to inner Element

  /// <summary>
  /// Abstraction calls the PackageableElement fill rather than the Dependency fill, and repeats the
  /// client and supplier steps itself. Mapping is read from the raw data property and built in full
  /// as an opaque expression.
  /// </summary>
  private void FillChildItemsForAbstraction(Abstraction abstraction, DataItem dataItem)
  {
    FillChildItemsForPackageableElement(abstraction, dataItem);

    // Mapping
    if (ExtendMethodService.TryGetDataProperty(dataItem, "mapping",
          out var mappingData) &&
        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, mappingData.Value, out var mappingDataItem))
    {
      var mapping = CreateOpaqueExpression(mappingDataItem);
      if (IsNotNullNodeElement(mapping))
      {
        abstraction.setMapping(mapping);
      }
    }

    // Client
    if (TryGetPropertyDataByDataSpecification(dataItem, "client", out var clientData) &&
        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, clientData, out var clientDataItem))
    {
      var client = CreateNamedElement(clientDataItem, isSimple: true);
      if (IsNotNullNodeElement(client))
      {
        abstraction.setClient(client);
      }
    }

    // Supplier
    if (TryGetPropertyDataByDataSpecification(dataItem, "supplier", out var supplierData) &&
        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, supplierData, out var supplierDataItem))
    {
      var supplier = CreateNamedElement(supplierDataItem, isSimple: true);
      if (IsNotNullNodeElement(supplier))
      {
        abstraction.setSupplier(supplier);
      }
    }
  }

  #endregion

  #region transform Element to inner Element

  /// <summary>
  /// Adds the related elements from a ';'-separated id list after the Element fill. Each found id
  /// is built as a shallow generic element.
  /// </summary>
  private void FillChildItemsForRelationship(Relationship relationship, DataItem dataItem)
  {
    // Element
    FillChildItemsForElement(relationship, dataItem);

    // RelatedElement
    if (TryGetPropertyDataByDataSpecification(dataItem, "relatedElement", out var relatedElementData))
    {
      var headIds = relatedElementData.ToListBySplit(';');
      foreach (var headId in headIds)
      {
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, headId, out var headIdItem))
        {
          var item = CreateElement(headIdItem, isSimple: true);
          if (IsNotNullNodeElement(item))
          {
            relationship.addRelatedElement(item);
          }
        }
      }
    }
  }

  #endregion

  #region transform Elements in tihs file to the other Elements

  /// <summary>
  /// Both template parameter references are single ids resolved to shallow template parameters. A
  /// missing property or an unknown id leaves that reference unset.
  /// </summary>
  private void FillChildItemsForParameterableElement(ParameterableElement parameterable, DataItem dataItem)
  {
    FillChildItemsForElement(parameterable, dataItem);

    // OwningTemplateParameter
    if (TryGetPropertyDataByDataSpecification(dataItem, "owningTemplateParameter", out var otpData) &&
        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, otpData, out var otpDataItem))
    {
      var owningTemplateParameter = CreateTemplateParameter(otpDataItem, isSimple: true);
      if (IsNotNullNodeElement(owningTemplateParameter))
      {
        parameterable.setOwningTemplateParameter(owningTemplateParameter);
      }
    }

    // TemplateParameter
    if (TryGetPropertyDataByDataSpecification(dataItem, "templateParameter", out var tpData) &&
        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, tpData, out var tpDataItem))
    {
      var templateParameter = CreateTemplateParameter(tpDataItem, isSimple: true);
      if (IsNotNullNodeElement(templateParameter))
      {
        parameterable.setTemplateParameter(templateParameter);
      }
    }
  }

  #endregion

  #region transform Element to inner Element

  /// <summary>
  /// Adds the template signature and template bindings after the Element fill. Binding children
  /// were already added as owned elements by that fill, so here they are built a second time.
  /// </summary>
  private void FillChildItemsForTemplateableElement(TemplateableElement element, DataItem dataItem)
  {
    FillChildItemsForElement(element, dataItem);

    // OwnedTemplateSignature
    if (ExtendMethodService.TryGetDataProperty(dataItem,
          "ownedTemplateSignature", out var otsData) &&
        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, otsData.Value, out var otsDataItem))
    {
      var ownedTemplateSignature = CreateTemplateSignature(otsDataItem, isSimple: true);
      if (IsNotNullNodeElement(ownedTemplateSignature))
      {
        element.setOwnedTemplateSignature(ownedTemplateSignature);
      }
    }

    if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).Id,
          out var dataItems))
    {
      foreach (var data in dataItems)
      {
        if (((DataProperty)data).SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TemplateBinding")))
        {
          var item = CreateTemplateBinding(data, isSimple: true);
          if (IsNotNullNodeElement(item))
          {
            element.addTemplateBinding(item);
          }
        }
      }
    }
  }

  #endregion

  #region transform PackageableElement in this file to Instance

  /// <summary>
  /// Deployment specifications are handed off to their own builder first. Everything else becomes a
  /// plain Artifact.
  /// </summary>
  private Artifact CreateArtifact(DataItem dataItem, bool isSimple = false)
  {
    if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom(
          CustomizationExtend.ToSchemaId("DeploymentSpecification")))
    {
      return CreateDeploymentSpecification(dataItem, isSimple);
    }

    var result = new Artifact();
    SetBaseAttribute(result, dataItem);

    // A shallow build records the id through AddSimpleCreateData and returns with only the base
    // attributes set.
    if (isSimple)
    {
      AddSimpleCreateData(((DataProperty)dataItem).Id);
    }

    if (isSimple)
    {
      return result;
    }

    // When DecideIsFullCreatedData reports true for this id, the bare object is returned and no
    // children are filled.
    if (DecideIsFullCreatedData(((DataProperty)dataItem).Id))
    {
      return result;
    }

    //Owned的元素
    FillChildItemsForArtifact(result, dataItem);

    return result;
  }

  /// <summary>
  /// Both the shallow and the full path return null when memberEnd is an empty list. If memberEnd
  /// is null, `?.Count == 0` is false and the object is returned.
  /// </summary>
  private CommunicationPath CreateCommunicationPath(DataItem dataItem, bool isSimple = false)
  {
    var result = new CommunicationPath();
    SetBaseAttribute(result, dataItem);

    if (isSimple)
    {
      AddSimpleCreateData(((DataProperty)dataItem).Id);
    }

    if (isSimple)
    {
      // Shallow builds use the simple association fill, so the null check on the member ends still
      // applies to them.
      SimpleFillChildItemsForAssociation(result, dataItem);
      if (result.memberEnd?.Count == 0)
      {
        return null;
      }

      return result;
    }

    if (DecideIsFullCreatedData(((DataProperty)dataItem).Id))
    {
      return result;
    }

    FillChildItemsForAssociation(result, dataItem);
    if (result.memberEnd?.Count == 0)
    {
      return null;
    }

    return result;
  }
  /// <summary>
  /// Returns the temporary wrapper as a DeployedArtifact. This relies on TEMPDeployedArtifact being
  /// usable as that type.
  /// </summary>
  private DeployedArtifact CreateDeployedArtifact(DataItem dataItem, bool isSimple = false)
  {
    return CreateTempDeployedArtifact(dataItem, isSimple);
  }
  /// <summary>
  /// The wrapper holds the built element in Tag. Instance specifications are built as such, and any
  /// other item as an artifact.
  /// </summary>
  private TEMPDeployedArtifact CreateTempDeployedArtifact(DataItem dataItem, bool isSimple = false)
  {
    var result = new TEMPDeployedArtifact();
    if (((DataProperty)dataItem).SchemaId.IsGeneralizationFrom(
          CustomizationExtend.ToSchemaId("InstanceSpecification")))
    {
      result.Tag = CreateInstanceSpecification(dataItem, isSimple);
    }
    else
    {
      result.Tag = CreateArtifact(dataItem, isSimple);
    }

    // If TryGetRealDataAndType succeeds, Tag is replaced with the object it gives back.
    if (TryGetRealDataAndType(result.Tag, out var tagData))
    {
      result.Tag = tagData;
    }

    // DataType records the runtime type name of the final Tag, or null when Tag is null.
    result.DataType = result.Tag?.GetType().Name;
    return result;
  }

  /// <summary>
  /// A deployment is rejected (null) unless both client and supplier resolve. Full builds also add
  /// configurations, a deployed artifact and a location.
  /// </summary>
  private Deployment CreateDeployment(DataItem dataItem, bool isSimple = false)
  {
    var result = new Deployment();
    SetBaseAttribute(result, dataItem);

    if (isSimple)
    {
      AddSimpleCreateData(((DataProperty)dataItem).Id);
    }


    if (isSimple)
    {
      // Shallow builds fill only the client and supplier, so the null check costs no full graph
      // build.
      SimpleFillChildItemsForDependency(result, dataItem);
      if (result.client == null || result.supplier == null)
      {
        return null;
      }

      return result;
    }


    // This early return skips the client and supplier check below, so a deployment already marked
    // as fully created is returned even without its ends.
    if (DecideIsFullCreatedData(((DataProperty)dataItem).Id))
    {
      return result;
    }


    FillChildItemsForDependency(result, dataItem);

    if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).Id,
          out var dataItems))
    {
      foreach (var data in dataItems)
      {
        if (((DataProperty)data).SchemaId.IsGeneralizationFrom(
              CustomizationExtend.ToSchemaId("DeploymentSpecification")))
        {
          // Configurations are built without isSimple, so each deployment specification is filled
          // in full.
          var item = CreateDeploymentSpecification(data);
          if (IsNotNullNodeElement(item))
          {
            result.addConfiguration(item);
          }
        }
      }
    }

    // The deployed artifact comes back wrapped in a TEMPDeployedArtifact built shallow, with its
    // Tag resolved as in CreateTempDeployedArtifact.
    if (TryGetPropertyDataByDataSpecification(dataItem, "deployedArtifact", out var dAData) &&
        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dAData, out var dADataItem))
    {
      var deployedArtifact = CreateDeployedArtifact(dADataItem, isSimple: true);
      if (IsNotNullNodeElement(deployedArtifact))
      {
        result.setDeployedArtifact(deployedArtifact);
      }
    }

    if (TryGetPropertyDataByDataSpecification(dataItem, "location", out var locationData) &&
        DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, locationData, out var locationDataItem))
    {
      // The location is resolved through the deployment target builder, even though the local
      // variable is named deployedArtifact.
      var deployedArtifact = CreateDeploymentTarget(locationDataItem, isSimple: true);
      if (IsNotNullNodeElement(deployedArtifact))
      {
        result.setLocation(deployedArtifact);
      }
    }

    // The final null check happens after every fill, so children are built even for a deployment
    // that is then dropped.
    if (result.client == null || result.supplier == null)
    {
      return null;
    }

    return result;
  }
  #endregion
}
