using System.Reflection;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using Xunit;


namespace GARVELIO.MelveRel.DataService.Tests;

/// <summary>
/// (Same fixture as in GARVELIO.MelveRel.Extend.Tests.)
/// Puts a small model into the current work of the single app instance: metaclasses (schemas)
/// with their generalizations, and one business model holding the given items.
/// </summary>
internal static class ModelFixture
{
    /// <summary>
    /// The id of the customization of a metaclass, which ToSchemaId gives for the metaclass name.
    /// </summary>
    public static string Customization(string schemaId) => "c:" + schemaId;

    /// <summary>
    /// Sets the schemas; each is (id, name, ids of the schemas it derives from). Ids must be unique
    /// across tests, since the generalization verdicts are cached process-wide.
    /// </summary>
    public static void Schemas(params (string Id, string Name, string[] Parents)[] schemas)
    {
        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        var model = new SchemaModelItem();
        foreach (var schema in schemas)
        {
            model.SchemaDatas.Add(new SchemaDataItem { Id = schema.Id, Name = schema.Name, NameAs = schema.Name, Properties = new List<SchemaPropertyItem>() });
        }
        work.ChangeSchema(model);
        // Each metaclass has its customization, as in a project; items and lookups use its id.
        var customizations = new CustomizationMode();
        foreach (var schema in schemas)
        {
            customizations.Customizations.Add(new CustomizationItem { Id = Customization(schema.Id), CustomizationTarget = new[] { schema.Id } });
        }
        work.ChangeCustomization(customizations);
        work.ChangeDiagram(new DiagramMode());
        // The generalization sets are normally built while a project is loaded.
        var relations = (Dictionary<string, HashSet<string>>)typeof(CurrentService)
            .GetProperty("GeneralizationRelations", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(work)!;
        foreach (var schema in schemas)
        {
            relations[schema.Id] = new HashSet<string>(schema.Parents.Append(schema.Id));
        }
    }

    public static BusinessModel Load(params DataItem[] items)
    {
        var business = new BusinessModel { Id = "business" };
        foreach (var item in items)
        {
            business.DataModels[item.Id] = item;
        }
        var project = new ProjectInstance { ProjectService = new ProjectServiceNode { Key = "project" } };
        project.ProjectBusiness[business.Id] = business;
        SingleApp.Instance().CurrentWork.ChangeProject(project);
        return business;
    }

    /// <summary>
    /// An item of the given metaclass (its SchemaId is the metaclass's customization id) with
    /// properties whose schema ids are their names, e.g. ("body", "x > 0").
    /// </summary>
    public static DataItem Item(string id, string schemaId, string value = "", string ownerId = "business", params (string Name, string Value)[] properties)
    {
        var item = new DataItem { Id = id, SchemaId = Customization(schemaId), Value = value, OwnerId = ownerId };
        foreach (var property in properties)
        {
            item.DataProperties.Add(new DataProperty { Id = id + "." + property.Name, OwnerId = id, SchemaId = property.Name, Value = property.Value });
        }
        return item;
    }
}
