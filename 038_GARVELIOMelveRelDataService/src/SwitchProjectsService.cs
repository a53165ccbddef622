using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.DataService;

/// <summary>
/// The projects open at the same time, by project key; ProjectKey names the one being worked on.
/// </summary>
public partial class SwitchProjectsService
{
    private static SwitchProjectsService _instance;

    public static SwitchProjectsService Instance()
    {
        if (_instance == null)
        {
            _instance = new SwitchProjectsService();
        }
        return _instance;
    }

    public Dictionary<string, SwitchProjectsEntity> DictionaryProjects { get; } = new Dictionary<string, SwitchProjectsEntity>();

    public string ProjectKey { get; private set; } = string.Empty;

    public SwitchProjectsEntity CurrentProject
    {
        get
        {
            return !string.IsNullOrEmpty(ProjectKey) && DictionaryProjects.TryGetValue(ProjectKey, out var entity) ? entity : null;
        }
    }

    /// <summary>
    /// Registers the project that DataStorageService holds now and makes it the current one.
    /// </summary>
    public void AddProject()
    {
        var storage = DataStorageService.Instance();
        var instance = storage.ProjectInstance;
        if (instance?.ProjectService == null)
        {
            return;
        }
        var key = instance.ProjectService.Key;
        if (!DictionaryProjects.TryGetValue(key, out var entity))
        {
            entity = new SwitchProjectsEntity();
            DictionaryProjects[key] = entity;
        }
        entity.Caption = instance.ProjectService.ProjectName;
        entity.modzipPath = storage.ModzipPath;
        entity.MDLFileName = storage.ModFileName;
        entity.ProjectInstance = instance;
        ProjectKey = key;
    }

    /// <summary>
    /// Drops the current project; no project is current afterwards.
    /// </summary>
    public void RemoveProject()
    {
        if (!string.IsNullOrEmpty(ProjectKey))
        {
            DictionaryProjects.Remove(ProjectKey);
        }
        ProjectKey = string.Empty;
    }

    /// <summary>
    /// Drops the project opened from this archive.
    /// </summary>
    public void RemoveProject(string modzipPath)
    {
        var key = FindKeyByPath(modzipPath);
        if (key != null)
        {
            DictionaryProjects.Remove(key);
            if (key == ProjectKey)
            {
                ProjectKey = string.Empty;
            }
        }
    }

    /// <summary>
    /// The project already open from this archive, or null.
    /// </summary>
    public ProjectInstance GetExistProjectByPath(string path)
    {
        var key = FindKeyByPath(path);
        return key == null ? null : DictionaryProjects[key].ProjectInstance;
    }

    /// <summary>
    /// True when a project is open from this archive; that project becomes the current one.
    /// </summary>
    public bool IsExistProjectByPath(string path)
    {
        var key = FindKeyByPath(path);
        if (key == null)
        {
            return false;
        }
        ProjectKey = key;
        return true;
    }

    /// <summary>
    /// Makes the project with this key current and hands it to DataStorageService.
    /// </summary>
    public bool ActivatedProject(string key)
    {
        if (string.IsNullOrEmpty(key) || !DictionaryProjects.ContainsKey(key))
        {
            return false;
        }
        ProjectKey = key;
        return DataStorageService.Instance().ChangeProject();
    }

    private string FindKeyByPath(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        return DictionaryProjects.FirstOrDefault(o => string.Equals(o.Value.modzipPath, path, StringComparison.OrdinalIgnoreCase)).Key;
    }
}
