// Part of the team server's stand-in (the MagicOnion team/model-library servers that these machines
// lack): everything the server holds, kept in memory and written as JSON to one file after each change.
using MelveRel.AppFrame.Core;
using MelveRel.Collaboration.Model;
using ModelibAccessConfig = MelveRel.Modelib.Common.ModelibAccessConfig;
using ModelibDatas = MelveRel.Modelib.Common.ModelibDatas;
using Newtonsoft.Json;

namespace MelveRel.TeamServer;

/// <summary>A team project: its record, its content (the client's gzip'd JSON) and its tree node names.</summary>
public class StoredProject
{
    public CooperationProjectModel Model { get; set; } = new();
    public byte[] Bytes { get; set; } = Array.Empty<byte>();
    public List<TreeNodeNameEntity> NameEntities { get; set; } = new();
}

/// <summary>One iteration of a project and the project's content as it was then.</summary>
public class StoredIteration
{
    public CooperationIterationModel Model { get; set; } = new();
    public byte[] Bytes { get; set; } = Array.Empty<byte>();
}

public class TeamStore
{
    private static readonly JsonSerializerSettings Settings = new() { ObjectCreationHandling = ObjectCreationHandling.Replace, Formatting = Formatting.Indented };

    [JsonIgnore]
    public string FileName { get; private set; } = "";

    public List<CooperationUserModel> Users { get; set; } = new();
    public List<CooperationTeamModel> Teams { get; set; } = new();
    public List<CooperationTeamUserRelationModel> TeamUsers { get; set; } = new();
    public List<CooperationDepartmentModel> Departments { get; set; } = new();
    public List<CooperationRoleModel> Roles { get; set; } = new();
    public List<StoredProject> Projects { get; set; } = new();
    public List<CooperationPermissionModel> Permissions { get; set; } = new();
    public List<CooperationPackagePermissionModel> PackagePermissions { get; set; } = new();
    public List<CooperationDataLockModel> Locks { get; set; } = new();
    public List<CooperationOperationLogModel> OperationLogs { get; set; } = new();
    public List<CooperationBranchModel> Branches { get; set; } = new();
    public List<CooperationRevisionModel> Revisions { get; set; } = new();
    public List<StoredIteration> Iterations { get; set; } = new();
    public List<CooperationNoteModel> Notes { get; set; } = new();
    public List<CooperationProjectReferFileModel> ReferFiles { get; set; } = new();
    public ModelibAccessConfig ModelibAccess { get; set; } = new();
    public ModelibDatas ModelibDatas { get; set; } = new();
    public Dictionary<string, byte[]> ModelibFiles { get; set; } = new();

    /// <summary>
    /// Reads the store from path; a missing file gives a new store holding one account,
    /// "admin" with the clients' default password "123456", that may create projects.
    /// </summary>
    public static TeamStore Load(string path)
    {
        TeamStore store;
        if (File.Exists(path))
        {
            store = JsonConvert.DeserializeObject<TeamStore>(File.ReadAllText(path), Settings) ?? new TeamStore();
        }
        else
        {
            store = new TeamStore();
            store.Users.Add(new CooperationUserModel
            {
                ID = Guid.NewGuid().ToString(),
                AccName = "admin",
                Name = "admin",
                Password = StringUtils.Encryting("123456"),
                CreateProjectFlag = true,
                Creator = "admin",
            });
        }
        store.FileName = path;
        return store;
    }

    /// <summary>Writes the store (both handlers save it, hence the lock).</summary>
    public void Save()
    {
        lock (this)
        {
            var temp = FileName + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(this, Settings));
            File.Move(temp, FileName, true);
        }
    }
}
