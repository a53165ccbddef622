/*
 * Tests the team collaboration client against a TeamServerHost that each test starts and disposes.
 * The tests cover login and sessions; creating, locking, submitting and reading back a team
 * project with its iterations and logs; lock conflicts between users; permission checks on
 * check-in and deletion; persistence of the store file; and the licence calls. Helper methods log
 * in, upload a project with the creator's rights, and add members with a given permission value.
 * Projects travel as gzip-compressed JSON, which ToBytes packs and ToProject unpacks with shared
 * options.
 */
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;
using MelveRel.Collaboration.Impl;
using MelveRel.Collaboration.Interface;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.Collaboration.Model;
using Xunit;

namespace MelveRel.TeamServer.Tests;

/// <summary>004's team client (CooperationProxy, CooperationBll) against the stand-in.</summary>
public class CollaborationTests : IDisposable
{
    private const string ProjectId = "prj-1";
    private const string PackageId = "pkg-1";
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own host and store.
    /// </summary>
    private readonly TeamServerHost host = new();
    private readonly ICollaborationService service;

    public CollaborationTests()
    {
        service = CooperationProxy.GetClientService(host.Address);
    }

    public void Dispose() => host.Dispose();

    [Fact]
    public async Task LogInAcceptsHeldAccountsOnly()
    {
        // A wrong password gives ResultFlag.False. The session code from a good login is accepted,
        // while an unknown code is refused when listing users.
        var refused = await service.TryLogIn("MelveRel", "admin", "wrong");
        var code = await LogIn("admin", "123456");

        Assert.Equal(ResultFlag.False, refused.Flag);
        Assert.True(await service.IsOnline(code));
        Assert.Equal(ResultFlag.False, (await service.TryGetAllUsers("not-a-session")).Flag);
        Assert.Contains((await service.TryGetAllUsers(code)).Target, u => u.AccName == "admin");
    }

    [Fact]
    public async Task CreateSubmitAndReadBackWithHistory()
    {
        var admin = await LogIn("admin", "123456");
        await service.TryCreateNewTeam(admin, new CooperationTeamModel { Name = "总体组" });
        // The shared CooperationBll is pointed at this host with admin as the current user, and
        // the single team created above becomes its space.
        var bll = (CooperationBll)CooperationProxy.GetInstance();
        bll.ServerAddress = host.Address;
        bll.CurrentUser = new UserModel { Id = admin, Account = "admin", Name = "admin" };
        bll.CollaborativeSpace = Assert.Single(await bll.GetAllTeam());

        // ErrInfo is the assertion message, so a failure shows the client's error text.
        Assert.True(await bll.CreateTeamProject(NewProject()), bll.ErrInfo);
        Assert.Contains((await service.TryGetAllProjects(admin)).Target, p => p.ObjectID == ProjectId && p.ProjectName == "卫星" && p.Recision == "1");
        Assert.True(await bll.IsHaveEditAuthority(ProjectId, PackageId), bll.ErrInfo);

        // The package is locked before the submit, and the empty lock list checked later shows
        // that no lock remains afterwards.
        Assert.True((await bll.TryLock(ProjectId, PackageId, true)).Item1, bll.ErrInfo);
        var view = new PendingDataView { ProjectId = ProjectId };
        view.AddDataItems[PackageId] = new List<DataItem> { new() { Id = "blk-1", OwnerId = PackageId, SchemaId = "Block", Value = "电源" } };
        Assert.True(await bll.SubmitTeamProject(view, new List<TreeNodeNameEntity> { new() { Id = "blk-1", Name = "电源" } }, true), bll.ErrInfo);
        Assert.True(await bll.TryMarkSpecification(ProjectId, "加电源"), bll.ErrInfo);

        var (project, names) = await bll.GetTeamProjectInstance(ProjectId, null);
        var package = project.ProjectBusiness[PackageId];
        Assert.Equal("电源", package.DataModels["blk-1"].Value);
        // The upload made iteration 1 and the submit made iteration 2, and the package version
        // reads 2 after the submit.
        Assert.Equal("2", package.Version);
        Assert.Contains(names, e => e.Id == "blk-1");
        Assert.Equal("2", Assert.Single(await bll.FindAllBusiness(ProjectId)).Version);
        Assert.Empty(await bll.FindAllLockingInfo(ProjectId));
        Assert.True(await bll.IsDataChangeByUser(ProjectId), bll.ErrInfo);

        var iterations = (await service.TryGetIterationsByProjectId(admin, ProjectId)).Target.OrderBy(i => i.IterationIndex).ToList();
        Assert.Equal(new[] { 1, 2 }, iterations.Select(i => i.IterationIndex));
        var first = await service.GetProjectInstanceByIteration(admin, iterations[0].ID);
        // Iteration 1 still holds the project as it was created, without the submitted block.
        Assert.DoesNotContain("blk-1", ToProject(first.Target.Bytes).ProjectBusiness[PackageId].DataModels.Keys);
        var logs = (await service.TryGetOperationLogs(admin, ProjectId)).Target;
        Assert.Equal("加电源", Assert.Single(logs).SubmitText);
        Assert.Equal(iterations[1].ID, logs[0].OperationID);
        Assert.True((await service.TryGetRefProjectData(admin, ProjectId)).Target.ProjectBusiness[PackageId].DataModels.ContainsKey("blk-1"));
    }

    [Fact]
    public async Task AnotherUsersLockBlocksLockingCheckInAndRemoval()
    {
        var admin = await LogIn("admin", "123456");
        await CreateTeamProject(admin);
        // bob gets permission value 15, the same value the creator gets, so only admin's lock
        // stands in his way.
        var bob = await AddMember(admin, "bob", 15);
        await service.TryLockData(admin, ProjectId, PackageId, true);

        // Locking blk-0, a child of the package that admin has locked, is refused and names admin
        // as the holder.
        var lockChild = await service.TryLockData(bob, ProjectId, "blk-0", false);
        var view = new PendingDataView { ProjectId = ProjectId };
        view.AddDataItems[PackageId] = new List<DataItem> { new() { Id = "blk-9", OwnerId = PackageId } };
        var checkIn = await service.TryCheckInPackageData(bob, view, false, null);
        var remove = await service.CheckCanRemove(bob, ProjectId, PackageId);

        Assert.Equal(ResultFlag.False, lockChild.Flag);
        Assert.Equal("admin", lockChild.MsgValue);
        Assert.Equal(ResultFlag.False, checkIn.Flag);
        Assert.Equal(ResultFlag.False, remove.Flag);
        await service.TryReleaseAllLockDatas(admin, ProjectId);
        // Once admin releases all locks, the same check-in by bob succeeds.
        Assert.Equal(ResultFlag.Success, (await service.TryCheckInPackageData(bob, view, false, null)).Flag);
    }

    [Fact]
    public async Task CheckInAndDeletionNeedTheirPermissionBits()
    {
        var admin = await LogIn("admin", "123456");
        await CreateTeamProject(admin);
        // With permission value 1, carol can read package data but can neither check in nor delete
        // the project.
        var viewer = await AddMember(admin, "carol", 1);

        var view = new PendingDataView { ProjectId = ProjectId };
        view.AddDataItems[PackageId] = new List<DataItem> { new() { Id = "blk-2", OwnerId = PackageId } };
        Assert.Equal(ResultFlag.Success, (await service.TryGetPackageDatas(viewer, ProjectId)).Flag);
        Assert.Equal(ResultFlag.False, (await service.TryCheckInPackageData(viewer, view, false, null)).Flag);
        Assert.Equal(ResultFlag.False, (await service.TryDeleteProject(viewer, ProjectId)).Flag);

        Assert.Equal(ResultFlag.Success, (await service.TryDeleteProject(admin, ProjectId)).Flag);
        Assert.Contains((await service.TryGetAllDeletedProjects(admin)).Target, p => p.ObjectID == ProjectId);
        Assert.DoesNotContain((await service.TryGetAllProjects(admin)).Target, p => p.ObjectID == ProjectId);
    }

    [Fact]
    public async Task TheStoreKeepsWhatWasSentAcrossARestart()
    {
        var admin = await LogIn("admin", "123456");
        await CreateTeamProject(admin);

        // Loads a second store from the host's file, so the assertions see only what was written
        // to disk.
        var reloaded = TeamStore.Load(host.Store.FileName);

        Assert.Contains(reloaded.Projects, p => p.Model.ObjectID == ProjectId && ToProject(p.Bytes).ProjectBusiness.ContainsKey(PackageId));
        Assert.Contains(reloaded.Permissions, p => p.ProjectID == ProjectId && p.Account == "admin" && p.PermissionType == 15);
    }

    [Fact]
    public async Task LicenceCallsAlwaysRefuse()
    {
        var licence = new LisenceService(string.Empty);
        // The port is the part of the host address after the colon.
        var port = int.Parse(host.Address.Split(':')[1]);

        var validated = await licence.TryRemotingValidating("127.0.0.1", port);
        var applied = await licence.TryApplyAuthLink("127.0.0.1", port, "MelveRel");

        Assert.Equal(AuthResultFlag.Error, validated.Flag);
        Assert.Equal(AuthResultFlag.Error, applied.Flag);
        Assert.Contains("licence", applied.MsgValue);
    }

    /// <summary>
    /// Fails the test unless login succeeds, and returns the session code carried in MsgValue.
    /// </summary>
    private async Task<string> LogIn(string account, string password)
    {
        var result = await service.TryLogIn("MelveRel", account, password);
        Assert.Equal(ResultFlag.Success, result.Flag);
        return result.MsgValue;
    }

    private static ProjectInstance NewProject()
    {
        var project = new ProjectInstance { Key = ProjectId, ProjectService = new ProjectServiceNode { Key = ProjectId, ProjectName = "卫星" } };
        project.ProjectBusiness[PackageId] = new BusinessModel { Id = PackageId, OwnerId = ProjectId, SchemaId = "Package", Value = "结构" };
        project.ProjectBusiness[PackageId].DataModels["blk-0"] = new DataItem { Id = "blk-0", OwnerId = PackageId, SchemaId = "Block", Value = "舱体" };
        return project;
    }

    /// <summary>What CooperationBll.SaveNewTeamProject sends: the packed project, then the creator's full rights.</summary>
    private async Task CreateTeamProject(string userCode)
    {
        var team = (await service.TryCreateNewTeam(userCode, new CooperationTeamModel { Name = "总体组" })).Target;
        var uploaded = await service.TryUploadProjectInstance(userCode, ToBytes(NewProject()), team.ID, new List<TreeNodeNameEntity>(), new AdditionalInfo());
        Assert.Equal(ResultFlag.Success, uploaded.Flag);
        // DataID is the project id, so the permission covers the whole project. It always goes to
        // the admin account, whatever userCode is passed.
        var permission = new CooperationPermissionModel { CollaborativeSpace = team.ID, ProjectID = ProjectId, DataID = ProjectId, Account = "admin", PermissionType = 15, Owner = "admin" };
        Assert.Equal(ResultFlag.Success, (await service.BatchExecutePermission(userCode, new() { permission }, null, null)).Flag);
    }

    private async Task<string> AddMember(string adminCode, string account, int permissionType)
    {
        // The stored password goes through StringUtils.Encryting, while LogIn sends it as typed.
        var user = new CooperationUserModel { AccName = account, Name = account, Password = StringUtils.Encryting("123456") };
        Assert.Equal(ResultFlag.Success, (await service.TryCreateNewUser(adminCode, user)).Flag);
        var permission = new CooperationPermissionModel { ProjectID = ProjectId, DataID = ProjectId, Account = account, PermissionType = permissionType, Owner = "admin" };
        Assert.Equal(ResultFlag.Success, (await service.BatchExecutePermission(adminCode, new() { permission }, null, null)).Flag);
        return await LogIn(account, "123456");
    }

    /// <summary>
    /// ToBytes and ToProject share these options. WhenWritingDefault leaves members holding default
    /// values out of the JSON.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = false, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault };

    private static byte[] ToBytes(ProjectInstance project)
    {
        using var output = new MemoryStream();
        // The inner using closes the gzip stream before ToArray runs, so its final block is
        // flushed into output.
        using (var zip = new GZipStream(output, CompressionMode.Compress))
            zip.Write(JsonSerializer.SerializeToUtf8Bytes(project, Options));
        return output.ToArray();
    }

    private static ProjectInstance ToProject(byte[] bytes)
    {
        using var zip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress);
        return JsonSerializer.Deserialize<ProjectInstance>(zip, Options)!;
    }
}
