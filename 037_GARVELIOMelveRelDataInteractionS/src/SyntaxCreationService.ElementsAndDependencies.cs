/*
 * Builds UML syntax objects from the current work's data items for abstractions, comments,
 * constraints, dependencies, directed relationships, elements, element imports and multiplicity
 * elements. Each factory tests the item's schema against a fixed sequence of base schemas and
 * hands off to the first more specific factory that matches. When none matches, it builds its own
 * object. In simple mode the item id is registered through AddSimpleCreateData and only light
 * children are filled. In full mode, a true result from DecideIsFullCreatedData returns the object
 * before any children are filled. TEMP wrapper types carry the real result in Tag and its runtime
 * type name in DataType.
 */
using System.Text.Json;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.DataInteraction.SyntaxCreation;
using GARVELIO.MelveRel.UMLSyntax;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.TempClass;
using GARVELIO.MelveRel.UMLSyntax.UseCases;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation;

public partial class SyntaxCreationService
{
	#region Private Method


    /// <summary>
    /// Manifestation and Realization are tested before a plain Abstraction is built, so a schema
    /// that generalizes from either never reaches the code below.
    /// </summary>
    private Abstraction CreateAbstraction(DataItem dataItem, bool isSimple = false)
    {
        if (dataItem.SchemaId.IsGeneralizationFrom("Manifestation".ToSchemaId(), false, false))
        {
            return CreateManifestation(dataItem, isSimple);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("Realization".ToSchemaId(), false, false))
        {
            return CreateRealization(dataItem, isSimple);
        }

        Abstraction abstraction = new Abstraction();
        SetBaseAttribute(abstraction, dataItem);

        // The id is registered before the simple children are filled, so it is already recorded
        // while SimpleFillChildItemsForDependency runs.
        if (isSimple)
        {
            AddSimpleCreateData(dataItem.Id);
        }

        if (isSimple)
        {
            SimpleFillChildItemsForDependency(abstraction, dataItem);
            
            // In simple mode an abstraction that ends up without a client or a supplier is
            // discarded, and the caller gets null.
            if (abstraction.client == null || abstraction.supplier == null)
            {
                return null;
            }
            return abstraction;
        }

        // This early return hands back an abstraction with only its base attributes set, and it
        // skips the client and supplier check below.
        if (DecideIsFullCreatedData(dataItem.Id))
        {
            return abstraction;
        }

        FillChildItemsForAbstraction(abstraction, dataItem);

        // The full path applies the same rule as the simple one: a client and a supplier are both
        // required, or the result is null.
        if (abstraction.client == null || abstraction.supplier == null)
        {
            return null;
        }

        return abstraction;
    }

    private Comment CreateComment(DataItem dataItem, bool isSimple = false)
    {
        // Unlike the other factories here, a comment gets only its XMI id rather than
        // SetBaseAttribute, plus the stereotype handling done in SetStereotypeNodes.
        Comment comment = new Comment();

        comment.setXmiId(dataItem.Id);

        SetStereotypeNodes(dataItem);

        if (isSimple)
        {
            AddSimpleCreateData(dataItem.Id);
        }

        if (isSimple)
        {
            // Simple comments carry no annotated elements and no body text; both are filled only
            // on the full path.
            return comment;
        }

        if (DecideIsFullCreatedData(dataItem.Id))
        {
            return comment;
        }

        FillChildItemsForElement(comment, dataItem);

        DataProperty dataProperty;
        if (dataItem.TryGetDataProperty("annotatedElement", out dataProperty))
        {
            // The annotatedElement property holds ids separated by ';'. For example, "a;b" looks
            // up "a" and then "b", and any id not found in the current work is skipped.
            var idList = dataProperty.Value.ToListBySplit(';');

            foreach (var id in idList)
            {
                DataItem realDataItem;
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out realDataItem))
                {
                    // CreateElement is called without isSimple, so each annotated element is built
                    // on the full path before it is attached.
                    Element elementById = CreateElement(realDataItem);

                    // Elements rejected by IsNotNullNodeElement are left off the comment rather
                    // than added as empty entries.
                    if (IsNotNullNodeElement(elementById))
                    {
                        comment.addAnnotatedElement(elementById);
                    }
                }
            }
        }

        DataProperty dataProperty2;
        if (dataItem.TryGetDataProperty("body", out dataProperty2))
        {
            // Splitting only on "\r\n" with StringSplitOptions.None keeps blank lines.
            // "x\r\n\r\ny" gives "x", "", "y", while text separated only by "\n" stays a single
            // body entry.
            var valueSplitList = dataProperty2.Value.Split(new string[]{ "\r\n" }, StringSplitOptions.None);

            if (valueSplitList != null)
            {
                foreach (var item in valueSplitList)
                {
                    comment.addBody(item);
                }
            }
        }

        return comment;
    }

    private Constraint CreateConstraint(DataItem dataItem, bool isSimple = false)
    {
        if (dataItem.SchemaId.IsGeneralizationFrom("IntervalConstraint".ToSchemaId(), false, false))
        {
            return CreateIntervalConstraint(dataItem, isSimple);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("InteractionConstraint".ToSchemaId(), false, false))
        {
            return CreateInteractionConstraint(dataItem, isSimple);
        }

        // IntervalConstraint and InteractionConstraint have already been routed away, so only
        // other constraint schemas are built here.
        Constraint constraint = new Constraint();
        SetBaseAttribute(constraint, dataItem);
        // SimpleChildItemsForConstraint runs before the isSimple branch, so its children are
        // filled on both the simple and the full path.
        SimpleChildItemsForConstraint(constraint, dataItem);

        if (isSimple)
        {
            AddSimpleCreateData(dataItem.Id);
        }

        if (isSimple)
        {
            return constraint;
        }

        if (DecideIsFullCreatedData(dataItem.Id))
        {
            return constraint;
        }

        // No required-end check follows, so a constraint built here is never turned into null.
        FillChildItemsForConstraint(constraint, dataItem);

        return constraint;
    }

    private Dependency CreateDependency(DataItem dataItem, bool isSimple = false)
    {
        // Deployment, Abstraction and Usage are routed away first. Abstraction items then pass
        // through CreateAbstraction's own Manifestation and Realization tests.
        if (dataItem.SchemaId.IsGeneralizationFrom("Deployment".ToSchemaId(), false, false))
        {
            return CreateDeployment(dataItem, isSimple);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("Abstraction".ToSchemaId(), false, false))
        {
            return CreateAbstraction(dataItem, isSimple);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("Usage".ToSchemaId(), false, false))
        {
            return CreateUsage(dataItem, isSimple);
        }

        Dependency dependency = new Dependency();
        SetBaseAttribute(dependency, dataItem);

        if (isSimple)
        {
            AddSimpleCreateData(dataItem.Id);
        }

        if (isSimple)
        {
            // In simple mode only SimpleFillChildItemsForDependency runs, and the result is kept
            // only when both client and supplier are set.
            SimpleFillChildItemsForDependency(dependency, dataItem);
            
            if (dependency.client == null || dependency.supplier == null)
            {
                return null;
            }
            return dependency;
        }

        if (DecideIsFullCreatedData(dataItem.Id))
        {
            return dependency;
        }

        // Full filling uses FillChildItemsForDependency; CreateAbstraction uses
        // FillChildItemsForAbstraction instead.
        FillChildItemsForDependency(dependency, dataItem);

        if (dependency.client == null || dependency.supplier == null)
        {
            return null;
        }
        return dependency;
    }

    // {Extend，Include，ProtocolConformance，PackageMerge，ProfileApplication，InformationFlow，Dependency，TemplateBinding，ElementImport，PackageImport}
    private DirectedRelationship CreateDirectedRelationship(DataItem dataItem, bool isSimple = false)
    {
        // The tests run in sequence and the first match wins, so a schema that generalizes from
        // several listed bases takes the earliest branch.
        if (dataItem.SchemaId.IsGeneralizationFrom("Extend".ToSchemaId(), false, false))
        {
            return CreateExtend(dataItem, isSimple);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("Include".ToSchemaId(), false, false))
        {
            return CreateInclude(dataItem, isSimple);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("ProtocolConformance".ToSchemaId(), false, false))
        {
            return CreateProtocolConformance(dataItem, isSimple);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("PackageMerge".ToSchemaId(), false, false))
        {
            return CreatePackageMerge(dataItem, isSimple);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("ProfileApplication".ToSchemaId(), false, false))
        {
            return CreateProfileApplication(dataItem, isSimple);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("InformationFlow".ToSchemaId(), false, false))
        {
            // InformationFlow and Dependency items are wrapped in a TEMPDirectedRelationship,
            // which is returned where a DirectedRelationship is expected.
            return CreateTempDirectedRelationship(dataItem, isSimple);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("Dependency".ToSchemaId(), false, false))
        {
            return CreateTempDirectedRelationship(dataItem, isSimple);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("ElementImport".ToSchemaId(), false, false))
        {
            return CreateElementImport(dataItem, isSimple);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("PackageImport".ToSchemaId(), false, false))
        {
            return CreatePackageImport(dataItem, isSimple);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("TemplateBinding".ToSchemaId(), false, false))
        {
            return CreateTemplateBinding(dataItem, isSimple);
        }

        // Anything not matched above is built as a Generalization, with the isSimple value the
        // caller passed in.
        return CreateGeneralization(dataItem, isSimple);
    }

    private TEMPDirectedRelationship CreateTempDirectedRelationship(DataItem dataItem, bool isSimple = false)
    {
        // The wrapper stores the built object in Tag and its type name in DataType rather than
        // exposing the object directly.
        TEMPDirectedRelationship temp = new TEMPDirectedRelationship();

        // InformationFlow is tested before Dependency, so a schema matching both is built as an
        // information flow. If neither matches, Tag is not assigned here.
        if (dataItem.SchemaId.IsGeneralizationFrom("InformationFlow".ToSchemaId(), false, false))
        {
            temp.Tag = CreateInformationFlow(dataItem, isSimple);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom("Dependency".ToSchemaId(), false, false))
        {
            temp.Tag = CreateDependency(dataItem, isSimple);
        }

        object realDateNotArray;
        // When TryGetRealDataAndType succeeds, its output replaces Tag, and DataType is then taken
        // from that replacement.
        if (TryGetRealDataAndType(temp.Tag, out realDateNotArray))
        {
            temp.Tag = realDateNotArray;
        }

        // DataType is the runtime type name of the final Tag, or null when Tag is null. For
        // example, a Tag holding a Dependency gives "Dependency".
        temp.DataType = temp.Tag?.GetType().Name;
        return temp;
    }
    
    private Element CreateElement(DataItem dataItem, bool isSimple = false)
    {
        // The first matching schema wins. Broad bases such as NamedElement are tested before
        // Relationship and the template kinds, so a schema generalizing from NamedElement never
        // reaches those later branches.
        if (dataItem.SchemaId.IsGeneralizationFrom("ExceptionHandler".ToSchemaId(), false, false))
        {
            return CreateExceptionHandler(dataItem, isSimple);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("Image".ToSchemaId(), false, false))
        {
            return CreateImage(dataItem, isSimple);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("Comment".ToSchemaId(), false, false))
        {
            return CreateComment(dataItem, isSimple);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("MultiplicityElement".ToSchemaId(), false, false))
        {
            return CreateMultiplicityElement(dataItem, isSimple);
        }


        if (dataItem.SchemaId.IsGeneralizationFrom("NamedElement".ToSchemaId(), false, false))
        {
            return CreateNamedElement(dataItem, isSimple);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("ParameterableElement".ToSchemaId(), false, false))
        {
            return CreateParameterableElement(dataItem, isSimple);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("Relationship".ToSchemaId(), false, false))
        {
            return CreateRelationship(dataItem, isSimple);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("TemplateableElement".ToSchemaId(), false, false))
        {
            return CreateTemplateableElement(dataItem, isSimple);
        }
        
        if (dataItem.SchemaId.IsGeneralizationFrom("TemplateParameter".ToSchemaId(), false, false))
        {
            return CreateTemplateParameter(dataItem, isSimple);
        }


        if (dataItem.SchemaId.IsGeneralizationFrom("TemplateParameterSubstitution".ToSchemaId(), false, false))
        {
            return CreateTemplateParameterSubstitution(dataItem, isSimple);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("TemplateSignature".ToSchemaId(), false, false))
        {
            return CreateTemplateSignature(dataItem, isSimple);
        }


        if (dataItem.SchemaId.IsGeneralizationFrom("Slot".ToSchemaId(), false, false))
        {
            return CreateSlot(dataItem, isSimple);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("Clause".ToSchemaId(), false, false))
        {
            return CreateClause(dataItem, isSimple);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("LinkEndData".ToSchemaId(), false, false))
        {
            return CreateLinkEndData(dataItem, isSimple);
        }

        if (dataItem.SchemaId.IsGeneralizationFrom("QualifierValue".ToSchemaId(), false, false))
        {
            return CreateQualifierValue(dataItem, isSimple);
        }

        // Any schema that matched none of the tests above is built as a tagged value, with the
        // caller's isSimple.
        return CreateTaggedValue(dataItem, isSimple);
    }

    private ElementImport CreateElementImport(DataItem dataItem, bool isSimple = false)
    {
        ElementImport elementImport = new ElementImport();

        SetBaseAttribute(elementImport, dataItem);

        string elementId;
        // The imported element is resolved through TryGetPropertyDataByDataSpecification and the
        // current work, then built in simple mode whatever the caller's mode is.
        if (TryGetPropertyDataByDataSpecification(dataItem, "importedElement", out elementId))
        {
            DataItem realItem;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(elementId, out realItem))
            {
                PackageableElement packageableElementById = CreatePackageableElement(realItem, true);

                if (packageableElementById != null)
                {
                    elementImport.setImportedElement(packageableElementById);
                }
            }
        }

        string namespaceId;
        if (TryGetPropertyDataByDataSpecification(dataItem, "importingNamespace", out namespaceId))
        {
            DataItem realItem;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(namespaceId, out realItem))
            {
                // The importing namespace is also built in simple mode and is attached only if
                // IsNotNullNodeElement accepts it.
                TEMPNamespace tempNamespaceById = CreateTempNamespace(realItem, true);

                if (IsNotNullNodeElement(tempNamespaceById))
                {
                    elementImport.setImportingNamespace(tempNamespaceById);
                }
            }
        }

        // Visibility and alias are set before the mode checks, so simple and full element imports
        // both carry them.
        elementImport.setVisibility(GetVisibilityKindBy(dataItem));

        DataProperty aliasDataProperty;
        if (dataItem.TryGetDataProperty("alias", out aliasDataProperty))
        {
            elementImport.setAlias(aliasDataProperty.Value);
        }

        if (isSimple)
        {
            AddSimpleCreateData(dataItem.Id);
        }

        if (isSimple)
        {
            // Without an imported element the import is dropped and null is returned, while a
            // missing importing namespace is tolerated.
            if (elementImport.importedElement == null)
            {
                return null;
            }
            return elementImport;
        }

        // This early return skips the importedElement check, so the import may come back without
        // an imported element.
        if (DecideIsFullCreatedData(dataItem.Id))
        {
            return elementImport;
        }

        FillChildItemsForDirectedRelationship(elementImport, dataItem);

        if (elementImport.importedElement == null)
        {
            return null;
        }
        return elementImport;
    }

    private MultiplicityElement CreateMultiplicityElement(DataItem dataItem, bool isSimple = false)
    {
        // The TEMPMultiplicityElement wrapper is returned where a MultiplicityElement is expected;
        // the real object is in its Tag.
        return CreateTempMultiplicityElement(dataItem, isSimple);
    }

    private TEMPMultiplicityElement CreateTempMultiplicityElement(DataItem dataItem, bool isSimple = false)
    {
        TEMPMultiplicityElement temp = new TEMPMultiplicityElement();

        // The schema tests run from Variable to StructuralFeature, and the first match decides
        // which factory fills Tag.
        if (dataItem.SchemaId.IsGeneralizationFrom("Variable".ToSchemaId(), false, false))
        {
            temp.Tag = CreateVariable(dataItem, isSimple);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom("ConnectorEnd".ToSchemaId(), false, false))
        {
            temp.Tag = CreateConnectorEnd(dataItem, isSimple);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom("Parameter".ToSchemaId(), false, false))
        {
            temp.Tag = CreateParameter(dataItem, isSimple);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom("StructuralFeature".ToSchemaId(), false, false))
        {
            temp.Tag = CreateStructuralFeature(dataItem, isSimple);
        }
        else
        {
            // Any other schema is built as a pin with isSimple fixed to false, whatever mode the
            // caller asked for.
            temp.Tag = CreatePin(dataItem, false);
        }

        object realDateNotArray;
        // As in CreateTempDirectedRelationship, a successful TryGetRealDataAndType replaces Tag
        // before DataType is recorded.
        if (TryGetRealDataAndType(temp.Tag, out realDateNotArray))
        {
            temp.Tag = realDateNotArray;
        }

        temp.DataType = temp.Tag?.GetType().Name;
        return temp;
    }
	#endregion
}
