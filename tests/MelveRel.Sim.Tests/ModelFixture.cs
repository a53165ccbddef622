using System.Reflection;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;

// SingleApp, the scheduler and the hub are process-wide.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MelveRel.Sim.Tests;

/// <summary>
/// Puts a small model into the current work of the single app instance: metaclasses with their
/// customizations, and one business model holding the given items.
/// </summary>
internal static class ModelFixture
{
    public static string Customization(string schemaId) => "c:" + schemaId;

    /// <summary>
    /// Points the home folder (and so the Documents folder that the local config and the
    /// simulation files live in) at a scratch folder, so tests never touch the user's files.
    /// </summary>
    public static void UseScratchHome()
    {
        var home = Path.Combine(Path.GetTempPath(), "melverel-sim-tests");
        Directory.CreateDirectory(home);
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
    }

    /// <summary>Each metaclass generalizes only from itself; ids are the names with a prefix.</summary>
    public static void Schemas(string prefix, params string[] names)
    {
        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        var model = new SchemaModelItem();
        var customizations = new CustomizationMode();
        foreach (var name in names)
        {
            model.SchemaDatas.Add(new SchemaDataItem { Id = prefix + name, Name = name, NameAs = name, Properties = new List<SchemaPropertyItem>() });
            customizations.Customizations.Add(new CustomizationItem { Id = Customization(prefix + name), CustomizationTarget = new[] { prefix + name } });
        }
        work.ChangeSchema(model);
        work.ChangeCustomization(customizations);
        work.ChangeDiagram(new DiagramMode());
        var relations = (Dictionary<string, HashSet<string>>)typeof(CurrentService)
            .GetProperty("GeneralizationRelations", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(work)!;
        foreach (var name in names)
            relations[prefix + name] = new HashSet<string> { prefix + name };
    }

    public static void Load(params DataItem[] items)
    {
        var business = new BusinessModel { Id = "business" };
        foreach (var item in items)
            business.DataModels[item.Id] = item;
        var project = new ProjectInstance { ProjectService = new ProjectServiceNode { Key = "sim-project", ProjectName = "SimProject" } };
        project.ProjectBusiness[business.Id] = business;
        SingleApp.Instance().CurrentWork.ChangeProject(project);
    }

    public static DataItem Item(string id, string schemaId, string value, string ownerId, string sourceId = null, string targetId = null)
        => new DataItem { Id = id, SchemaId = Customization(schemaId), Value = value, OwnerId = ownerId, SourceId = sourceId, TargetId = targetId };
}
