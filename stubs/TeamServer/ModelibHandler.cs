// Part of the team server's stand-in: the model library server's calls (ICommunicationService) that
// 045's model library client makes. The library's items, access rules and model files are kept in the
// TeamStore; its administrators are the accounts the store holds.
using MelveRel.AppFrame.Core;
using MelveRel.Modelib.Common;

namespace MelveRel.TeamServer;

public class ModelibHandler
{
    private readonly TeamStore store;

    public ModelibHandler(TeamStore store)
    {
        this.store = store;
    }

    public CooperationResult TryLogIn(string userName, string password)
    {
        var user = store.Users.Find(u => u.AccName == userName?.Trim());
        return user != null && user.Password == StringUtils.Encryting(password) ? Ok() : No("账号或密码错误");
    }

    public CooperationResult<ModelibAccessConfig> TryGetModelibServerAccessConfig() => Ok(store.ModelibAccess);

    public CooperationResult<ModelibDatas> TryGetModelibDatas() => Ok(store.ModelibDatas);

    public CooperationResult TryUpdateModelibAccessConfig(ModelibAccessConfig config)
    {
        store.ModelibAccess = config ?? new ModelibAccessConfig();
        return Saved();
    }

    public CooperationResult TryUpdateModelibDatas(ModelibDatas datas)
    {
        store.ModelibDatas = datas ?? new ModelibDatas();
        return Saved();
    }

    /// <summary>
    /// Access to the library: the password (as the client keeps it) when the library asks for one,
    /// and one of this machine's addresses on the white list when the library keeps one.
    /// </summary>
    public CooperationResult TryAccess(string password, List<string> macs)
    {
        var config = store.ModelibAccess;
        if (config.IsPasswordUsed && password != config.Password)
            return Refused("访问密码错误");
        if (config.IsWhiteMacUsed && config.WhiteMacs?.Count > 0 && !(macs ?? new()).Any(mac => config.WhiteMacs?.Contains(mac) == true))
            return Refused("本机不在模型库的白名单中");
        return Ok();
    }

    public CooperationResult TryDeleteFile(string fileName)
    {
        if (!store.ModelibFiles.Remove(fileName))
            return No($"文件[{fileName}]不存在");
        return Saved();
    }

    public CooperationResult TryUploadFile(ModelibFileInfo data)
    {
        if (string.IsNullOrEmpty(data?.FileName))
            return No("文件名不能为空");
        store.ModelibFiles[data.FileName] = data.FileData ?? Array.Empty<byte>();
        return Saved();
    }

    /// <summary>A file stays on the server until the library's manager deletes it (TryDeleteFile), so every user can download it.</summary>
    public CooperationResult<ModelibFileInfo> TryDownloadFile(string fileName)
    {
        if (!store.ModelibFiles.TryGetValue(fileName, out var bytes))
            return new CooperationResult<ModelibFileInfo> { Flag = ResultFlag.False, MsgValue = $"文件[{fileName}]不存在" };
        return Ok(new ModelibFileInfo { FileName = fileName, FileData = bytes });
    }

    private CooperationResult Saved()
    {
        store.Save();
        return Ok();
    }

    private static CooperationResult Ok() => new() { Flag = ResultFlag.Success };
    private static CooperationResult No(string message) => new() { Flag = ResultFlag.False, MsgValue = message };
    /// <summary>The client takes only NotAllowed as a refused access.</summary>
    private static CooperationResult Refused(string message) => new() { Flag = ResultFlag.NotAllowed, MsgValue = message };
    private static CooperationResult<T> Ok<T>(T target) where T : class, new() => new() { Flag = ResultFlag.Success, Target = target };
}
