/*
 * Tests how the data creators name a new element, through a subclass that exposes the protected
 * naming rule. Load swaps a small project into the shared current work before each test. The
 * project has two metaclasses with customizations captioned "Block" and "Part", and one package
 * "pkg" owning the given items. Each test then asks for a name and checks the caption, numbering
 * or given name that comes back.
 */
using System.Reflection;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using Xunit;

// SingleApp and the schema caches are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GARVELIO.MelveRel.DataCreation.Tests;

public class NamingTests
{
    /// <summary>Opens the protected naming rule of the creators.</summary>
    private sealed class Creation : DataCreation
    {
        /// <summary>
        /// Passes the item and the optional given name straight to GetIncrementName.
        /// </summary>
        public string Name(DataItem item, string specifiedName = "") => GetIncrementName(item, specifiedName);
    }

    /// <summary>
    /// A current work with two metaclasses (customizations captioned "Block" and "Part") and one
    /// package holding the given items.
    /// </summary>
    private static void Load(params DataItem[] items)
    {
        // The cast to CurrentService lets the reflection below read that type's non-public
        // property from this same instance.
        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        var schemas = new SchemaModelItem();
        var customizations = new CustomizationMode();
        foreach (var (id, caption) in new[] { ("naming-block", "Block"), ("naming-part", "Part") })
        {
            schemas.SchemaDatas.Add(new SchemaDataItem { Id = id, Name = caption, NameAs = caption, Properties = new List<SchemaPropertyItem>() });
            customizations.Customizations.Add(new CustomizationItem { Id = "c:" + id, Caption = caption, CustomizationTarget = new[] { id } });
        }
        work.ChangeSchema(schemas);
        work.ChangeCustomization(customizations);
        work.ChangeDiagram(new DiagramMode());
        // GeneralizationRelations is not public, so it is read by reflection and changed in place.
        // Each metaclass gets an entry holding only itself, which keeps "Block" and "Part"
        // distinct kinds in the test below.
        var relations = (Dictionary<string, HashSet<string>>)typeof(CurrentService)
            .GetProperty("GeneralizationRelations", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(work)!;
        relations["naming-block"] = new HashSet<string> { "naming-block" };
        relations["naming-part"] = new HashSet<string> { "naming-part" };

        var business = new BusinessModel { Id = "business" };
        // The package is put first and owned by "business". Item gives every other element "pkg"
        // as its owner by default.
        foreach (var item in items.Prepend(new DataItem { Id = "pkg", SchemaId = "c:naming-part", Value = "pkg", OwnerId = "business" }))
        {
            // Items are stored by id, so a repeated id replaces the earlier item.
            business.DataModels[item.Id] = item;
        }
        var project = new ProjectInstance { ProjectService = new ProjectServiceNode { Key = "project" } };
        project.ProjectBusiness[business.Id] = business;
        SingleApp.Instance().CurrentWork.ChangeProject(project);
    }

    /// <summary>
    /// The schema id gets the "c:" prefix, so items point at the customization ids that Load
    /// registers rather than at the raw schema ids.
    /// </summary>
    private static DataItem Item(string id, string schema, string value, string owner = "pkg") =>
        new DataItem { Id = id, SchemaId = "c:" + schema, Value = value, OwnerId = owner };

    [Fact]
    public void A_new_element_takes_its_caption_numbered_past_same_kind_siblings()
    {
        Load(Item("b0", "naming-block", "Block"), Item("b1", "naming-block", "Block1"), Item("x", "naming-block", "Part"));
        var creation = new Creation();

        // Same-kind siblings already hold "Block" and "Block1", so the next free number gives
        // "Block2".
        Assert.Equal("Block2", creation.Name(Item("new", "naming-block", "")));
        // A same-named sibling of another kind forces no number; a given name replaces the caption.
        Assert.Equal("Part", creation.Name(Item("new", "naming-part", "")));
        Assert.Equal("Engine", creation.Name(Item("new", "naming-block", ""), "Engine"));
        // Without a resolvable owner the item keeps its own name.
        Assert.Equal("kept", creation.Name(Item("new", "naming-block", "kept", owner: "missing")));
    }

    [Fact]
    public void A_given_name_ending_in_zero_is_kept_whole()
    {
        Load(Item("b0", "naming-block", "Block"));

        // Only "Block" exists as a sibling. The result shows that the trailing "10" of the given
        // name is neither split off nor renumbered.
        Assert.Equal("Tank10", new Creation().Name(Item("new", "naming-block", ""), "Tank10"));
    }
}
