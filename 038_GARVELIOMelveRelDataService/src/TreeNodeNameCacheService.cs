using System.Collections.Generic;
using System.IO;
using MelveRel.AppFrame.Core;
using Newtonsoft.Json;

namespace GARVELIO.MelveRel.DataService;

/// <summary>
/// Tree node names (node id -> shown name) of the current project, kept in a JSON file in the
/// project's working folder so that they travel inside the project archive.
/// </summary>
public class TreeNodeNameCacheService
{
    private const string FileName = "TreeNodeName.json";
    private static TreeNodeNameCacheService _instance;

    public static TreeNodeNameCacheService Instance()
    {
        if (_instance == null)
        {
            _instance = new TreeNodeNameCacheService();
        }
        return _instance;
    }

    public Dictionary<string, string> DictionaryNode { get; set; } = new Dictionary<string, string>();

    private static string CachePath()
    {
        var workDir = SingleApp.Instance().CurrentWork?.ProjectMode?.ProjectService?.WorkDir;
        return string.IsNullOrEmpty(workDir) ? null : Path.Combine(workDir, FileName);
    }

    /// <summary>
    /// Loads the names saved with the current project; without a saved file the cache is empty.
    /// </summary>
    public void InitDataSource()
    {
        DictionaryNode = new Dictionary<string, string>();
        var path = CachePath();
        if (path != null && File.Exists(path))
        {
            DictionaryNode = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// Writes the names into the current project's working folder.
    /// </summary>
    public void SaveTreeNodeName()
    {
        var path = CachePath();
        if (path != null && Directory.Exists(Path.GetDirectoryName(path)))
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(DictionaryNode ?? new Dictionary<string, string>()));
        }
    }
}
