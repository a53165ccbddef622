/*
 * Checks how DataCreationService picks and builds creation handlers. Load fills the current work
 * with schemas, an empty customization set and diagrams. It then writes the generalization table
 * of CurrentService through reflection, so each test sets exactly which metaclass generalizes
 * which. Elements and relations get the handler of the first matching base in the service's check
 * order; diagrams get theirs from their UML base type. Handlers are cached by key and pointed at
 * the schema id of each lookup. The last three tests load a project and check where new items are
 * stored and how they are named.
 */
using System.Reflection;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataCreation.Diagraming;
using GARVELIO.MelveRel.DataCreation.NonRelational;
using GARVELIO.MelveRel.DataCreation.Relational;
using GARVELIO.MelveRel.Interface.DataCreation;
using Xunit;

namespace GARVELIO.MelveRel.DataCreation.Tests;

public class DataCreationServiceTests
{
    /// <summary>
    /// A current work whose metaclasses are named as given; each generalizes from itself and from
    /// the metaclasses listed after it. Ids carry a per-test prefix, because the generalization
    /// answers are cached process-wide by id.
    /// </summary>
    private static string Load(string prefix, (string name, string[] bases)[] metaClasses, params MetaDiagram[] diagrams)
    {
        // Cast to CurrentService, the type whose non-public GeneralizationRelations property is
        // read below.
        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        var schemas = new SchemaModelItem();
        foreach (var (name, _) in metaClasses)
        {
            // The Id carries the prefix because the cached answers are keyed by id, while Name and
            // NameAs stay bare; each schema gets an empty property list.
            schemas.SchemaDatas.Add(new SchemaDataItem { Id = prefix + name, Name = name, NameAs = name, Properties = new List<SchemaPropertyItem>() });
        }
        work.ChangeSchema(schemas);
        work.ChangeCustomization(new CustomizationMode());
        var diagramMode = new DiagramMode();
        diagramMode.DiagramItems.AddRange(diagrams);
        work.ChangeDiagram(diagramMode);
        // The table is written directly, so lookups see exactly the hierarchy given to Load.
        var relations = (Dictionary<string, HashSet<string>>)typeof(CurrentService)
            .GetProperty("GeneralizationRelations", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(work)!;
        foreach (var (name, bases) in metaClasses)
        {
            // Each metaclass maps to its bases plus itself; with prefix "nr-", FinalState maps to
            // {nr-State, nr-FinalState}.
            relations[prefix + name] = bases.Select(o => prefix + o).Append(prefix + name).ToHashSet();
        }
        return prefix;
    }

    [Fact]
    public void An_element_gets_the_creator_of_the_first_listed_base_it_generalizes_from()
    {
        var p = Load("nr-", new[]
        {
            ("State", new string[0]),
            ("FinalState", new[] { "State" }),
            ("Class", new string[0]),
            ("Node", new[] { "Class" }),
            ("Stereotype", new[] { "Class" }),
            ("Block", new string[0]),
        });

        var state = DataCreationService.GetService<INonRelationalDataCreation>(p + "FinalState");
        // FinalState generalizes State, so it gets the State handler.
        Assert.IsType<StateCreation>(state);
        // The handler's SchemaId is the id that was looked up, nr-FinalState, not the base it
        // matched.
        Assert.Equal(p + "FinalState", state.SchemaId);
        // Stereotype is tested before Class, so a stereotype does not fall into the Class handler.
        Assert.IsType<StereotypeCreation>(DataCreationService.GetService<INonRelationalDataCreation>(p + "Stereotype"));
        // Node and Class build the same handler type, cached under separate keys.
        var node = DataCreationService.GetService<INonRelationalDataCreation>(p + "Node");
        var cls = DataCreationService.GetService<INonRelationalDataCreation>(p + "Class");
        Assert.IsType<DeployedArtifactCreation>(node);
        Assert.IsType<DeployedArtifactCreation>(cls);
        Assert.NotSame(node, cls);
        // Nothing matches: the default element handler.
        Assert.IsType<NormalDataCreation>(DataCreationService.GetService<INonRelationalDataCreation>(p + "Block"));
    }

    [Fact]
    public void A_handler_is_shared_per_key_and_retargeted_by_each_lookup()
    {
        var p = Load("share-", new[] { ("State", new string[0]), ("FinalState", new[] { "State" }) });

        var first = DataCreationService.GetService<INonRelationalDataCreation>(p + "State");
        var second = DataCreationService.GetService<INonRelationalDataCreation>(p + "FinalState");

        // Both lookups resolve to the State handler and return one object.
        Assert.Same(first, second);
        // The second lookup moved the shared handler's SchemaId to FinalState, so a caller still
        // holding it from the first lookup now sees the new id.
        Assert.Equal(p + "FinalState", first.SchemaId);
    }

    [Fact]
    public void A_relation_gets_its_creator_with_association_class_ahead_of_association()
    {
        var p = Load("rel-", new[]
        {
            ("Association", new string[0]),
            ("AssociationClass", new[] { "Association" }),
            ("InstanceSpecification", new string[0]),
            ("Abstraction", new string[0]),
        });

        Assert.IsType<AssociationClassCreation>(DataCreationService.GetService<IRelationalDataCreation>(p + "AssociationClass"));
        // AssociationClass also generalizes Association, so it must be checked first to get its
        // own handler; plain Association gets AssociationCreation.
        Assert.IsType<AssociationCreation>(DataCreationService.GetService<IRelationalDataCreation>(p + "Association"));
        // A relational instance specification is a link.
        Assert.IsType<LinkCreation>(DataCreationService.GetService<IRelationalDataCreation>(p + "InstanceSpecification"));
        Assert.IsType<NormalRelationCreation>(DataCreationService.GetService<IRelationalDataCreation>(p + "Abstraction"));
    }

    [Fact]
    public void A_diagram_gets_its_creator_from_its_base_uml_diagram_type()
    {
        var activity = new DiagramObject { Id = "dg-activity", BaseType = UMLDiagramType.UMLActivityDiagram };
        var useCaseSequence = new DiagramObject { Id = "dg-ucseq", BaseType = UMLDiagramType.UMLUseCaseSequenceDiagram };
        var classDiagram = new DiagramObject { Id = "dg-class", BaseType = UMLDiagramType.ClassDiagram };
        var gantt = new DiagramGantt { Id = "dg-gantt" };
        // No metaclasses are defined here; only the diagrams are loaded, and their ids carry no
        // prefix.
        Load("dg-", new (string, string[])[0], activity, useCaseSequence, classDiagram, gantt);

        Assert.IsType<ActivityDiagramCreation>(DataCreationService.GetService<IDiagramingDataCreation>("dg-activity"));
        Assert.IsType<SequenceDiagramCreation>(DataCreationService.GetService<IDiagramingDataCreation>("dg-ucseq"));
        Assert.IsType<GanttDataCreation>(DataCreationService.GetService<IDiagramingDataCreation>("dg-gantt"));
        // A class diagram has no special handler, and an id that names no diagram also falls back
        // to the normal diagram handler instead of failing.
        Assert.IsType<NormalDiagramCreation>(DataCreationService.GetService<IDiagramingDataCreation>("dg-class"));
        Assert.IsType<NormalDiagramCreation>(DataCreationService.GetService<IDiagramingDataCreation>("not-a-diagram"));
    }

    [Fact]
    public void Creating_an_element_stores_it_under_its_owner_with_the_next_free_name()
    {
        var p = Load("new-", new[] { ("Block", new string[0]) });
        // Instances are made only of customizations; this one is captioned "Block".
        var customizations = new CustomizationMode();
        // The customization "c:new-Block" targets the Block metaclass, and CreateNew is reached
        // through the customization's id.
        customizations.Customizations.Add(new CustomizationItem { Id = "c:new-Block", Caption = "Block", CustomizationTarget = new[] { p + "Block" } });
        SingleApp.Instance().CurrentWork.ChangeCustomization(customizations);
        var business = new BusinessModel { Id = "new-business" };
        business.DataModels["new-pkg"] = new DataItem { Id = "new-pkg", SchemaId = p + "Block", Value = "pkg", OwnerId = business.Id };
        // The project gets a ProjectService with a key, and the owner item new-pkg lives in its
        // one business model.
        var project = new ProjectInstance { ProjectService = new ProjectServiceNode { Key = "new-project" } };
        project.ProjectBusiness[business.Id] = business;
        SingleApp.Instance().CurrentWork.ChangeProject(project);

        var creation = DataCreationService.GetService<INonRelationalDataCreation>("c:new-Block");
        var first = creation.CreateNew("new-pkg");
        var second = creation.CreateNew("new-pkg");

        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(second.Id, out var stored));
        Assert.Equal("new-pkg", stored.OwnerId);
        // The stored SchemaId is the customization id, not the metaclass id it targets.
        Assert.Equal("c:new-Block", stored.SchemaId);
        Assert.Equal("Block", first.Value);
        // A second item under the same owner is named Block1, a numeric suffix added once the bare
        // name Block is taken.
        Assert.Equal("Block1", second.Value);
    }

    [Fact]
    public void Creating_a_diagram_names_it_after_its_owner_and_stores_it_there()
    {
        // The diagram's caption is not used as the name; new diagrams are named after the owner
        // item.
        var diagram = new DiagramObject { Id = "mk-diagram", Caption = "Block Definition Diagram", BaseType = UMLDiagramType.ClassDiagram };
        var p = Load("mk-", new[] { ("Block", new string[0]) }, diagram);
        var customizations = new CustomizationMode();
        customizations.Customizations.Add(new CustomizationItem { Id = "c:mk-Block", Caption = "Block", CustomizationTarget = new[] { p + "Block" } });
        SingleApp.Instance().CurrentWork.ChangeCustomization(customizations);
        var business = new BusinessModel { Id = "mk-business" };
        business.DataModels["mk-engine"] = new DataItem { Id = "mk-engine", SchemaId = "c:mk-Block", Value = "Engine", OwnerId = business.Id };
        var project = new ProjectInstance { ProjectService = new ProjectServiceNode { Key = "mk-project" } };
        project.ProjectBusiness[business.Id] = business;
        SingleApp.Instance().CurrentWork.ChangeProject(project);

        var creation = DataCreationService.GetService<IDiagramingDataCreation>("mk-diagram");
        var first = creation.CreateNew("mk-engine");
        var second = creation.CreateNew("mk-engine");

        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(second.Id, out var stored));
        Assert.Equal("mk-engine", stored.OwnerId);
        // A created diagram item stores the diagram definition id as its SchemaId and its owner
        // item as OwnerId.
        Assert.Equal("mk-diagram", stored.SchemaId);
        Assert.Equal("Engine", first.Value);
        // The owner's Value gives the names: Engine first, then Engine1 under the same owner.
        Assert.Equal("Engine1", second.Value);
    }

    [Fact]
    public void An_association_class_made_by_a_tool_button_without_extra_stereotypes_is_stored()
    {
        var p = Load("acb-", new[] { ("Block", new string[0]), ("Association", new string[0]), ("AssociationClass", new[] { "Association" }) });
        var customizations = new CustomizationMode();
        customizations.Customizations.Add(new CustomizationItem { Id = "c:acb-AssociationClass", Caption = "AssociationClass", CustomizationTarget = new[] { p + "AssociationClass" } });
        SingleApp.Instance().CurrentWork.ChangeCustomization(customizations);
        var business = new BusinessModel { Id = "acb-business" };
        // All three items use the Block metaclass; A and B sit inside acb-pkg, which serves as the
        // first argument to CreateNewByToolbutton.
        business.DataModels["acb-pkg"] = new DataItem { Id = "acb-pkg", SchemaId = p + "Block", Value = "pkg", OwnerId = business.Id };
        business.DataModels["acb-a"] = new DataItem { Id = "acb-a", SchemaId = p + "Block", Value = "A", OwnerId = "acb-pkg" };
        business.DataModels["acb-b"] = new DataItem { Id = "acb-b", SchemaId = p + "Block", Value = "B", OwnerId = "acb-pkg" };
        var project = new ProjectInstance { ProjectService = new ProjectServiceNode { Key = "acb-project" } };
        project.ProjectBusiness[business.Id] = business;
        SingleApp.Instance().CurrentWork.ChangeProject(project);

        // No extra stereotypes: the params array is empty, not null.
        var created = DataCreationService.GetService<IRelationalDataCreation>("c:acb-AssociationClass")
            .CreateNewByToolbutton("acb-pkg", "acb-a", "acb-b", new ToolBarButton());

        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(created.Id, out var stored));
        // The stored relation takes the customization id as schema and the two given items as
        // source and target.
        Assert.Equal(("c:acb-AssociationClass", "acb-a", "acb-b"), (stored.SchemaId, stored.SourceId, stored.TargetId));
    }
}
