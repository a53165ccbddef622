using System.IO;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.UI.Tests;

/// <summary>
/// Small projects for the tests: a project with one package (business model) holding the given
/// items, and the same written as a project archive the way a new project is written.
/// </summary>
internal static class ProjectFiles
{
    public static string NewDirectory()
    {
        var dir = Path.Combine(Path.GetTempPath(), "ui-" + Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static ProjectInstance Project(string key, params DataItem[] items)
    {
        var project = new ProjectInstance { Key = key, ProjectService = new ProjectServiceNode { Key = key, ProjectName = key } };
        var package = new BusinessModel { Id = key + ".pkg", OwnerId = key, Value = "Package" };
        foreach (var item in items)
        {
            package.DataModels[item.Id] = item;
        }
        project.ProjectBusiness[package.Id] = package;
        return project;
    }

    public static DataItem Item(string id, string value, string ownerId, params (string SchemaId, string Value)[] properties)
    {
        var item = new DataItem { Id = id, Value = value, OwnerId = ownerId, SchemaId = "Class" };
        foreach (var property in properties)
        {
            item.DataProperties.Add(new DataProperty { Id = id + "." + property.SchemaId, OwnerId = id, SchemaId = property.SchemaId, Value = property.Value });
        }
        return item;
    }

    /// <summary>
    /// Writes the project as an archive (its .bin packed into NAME.garvelio), as CreateNewProject does.
    /// </summary>
    public static string Archive(ProjectInstance project, string dir, string name)
    {
        var binDir = Path.Combine(dir, "~" + name);
        Directory.CreateDirectory(binDir);
        var bin = Path.Combine(binDir, project.ProjectService.Key + ".bin");
        ProjectExtends.SaveBinProject(project, bin);
        var archive = Path.Combine(dir, name + Global.Suffix);
        FileOperationService.Instance().CompressModzip(bin, archive);
        return archive;
    }

    /// <summary>
    /// The title image that the project dialogs load from the working directory.
    /// </summary>
    public static void TitleImage(string fileName)
    {
        var path = Path.Combine(Directory.GetCurrentDirectory(), "Images", "Assets", fileName);
        if (!File.Exists(path))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllBytes(path, System.Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));
        }
    }
}
