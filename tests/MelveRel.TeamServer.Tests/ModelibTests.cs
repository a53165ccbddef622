using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.Modelib;
using Grpc.Core;
using MagicOnion.Client;
using MelveRel.Modelib.Common;
using Xunit;

namespace MelveRel.TeamServer.Tests;

/// <summary>045's model library client against the stand-in.</summary>
public class ModelibTests : IDisposable
{
    private readonly TeamServerHost host = new();

    public void Dispose() => host.Dispose();

    [Fact]
    public async Task TheLibraryClientListsWhatTheLibraryHolds()
    {
        LocalConfiger.Instance().ModelibServerConfig.IPAddress = host.Address;
        var client = CommonCommunicationService.GetClient();
        var datas = new ModelibDatas();
        datas.AccessDatas.Add(new ModelibEntity { Id = "g1", Name = "动力", LibKind = ModelibKind.SoftTextured });
        datas.AccessDatas.Add(new ModelibEntity { Id = "m1", Name = "电机", OwnerId = "g1", LibKind = ModelibKind.Model });

        Assert.Equal(ResultFlag.Success, (await client.TryLogIn("admin", "123456")).Flag);
        Assert.Equal(ResultFlag.Success, (await client.TryUpdateModelibDatas(datas)).Flag);
        var access = await client.TryAccess("", new List<string> { "00-11-22-33-44-55" });
        var listed = await client.TryGetModelibDatas();

        Assert.Equal(ResultFlag.Success, access.Flag);
        Assert.Equal(new[] { "动力", "电机" }, listed.Target.AccessDatas.Select(o => o.Name));
        Assert.Equal("g1", listed.Target.AccessDatas[1].OwnerId);
    }

    [Fact]
    public async Task AccessNeedsThePasswordAndAWhiteListedMachine()
    {
        var client = MagicOnionClient.Create<ICommunicationService>(new Channel(host.Address, ChannelCredentials.Insecure));
        var config = new ModelibAccessConfig { IsPasswordUsed = true, Password = "secret", IsWhiteMacUsed = true, WhiteMacs = new List<string> { "AA-BB-CC-DD-EE-FF" } };
        await client.TryUpdateModelibAccessConfig(config);

        Assert.Equal(ResultFlag.NotAllowed, (await client.TryAccess("other", new List<string> { "AA-BB-CC-DD-EE-FF" })).Flag);
        Assert.Equal(ResultFlag.NotAllowed, (await client.TryAccess("secret", new List<string> { "00-11-22-33-44-55" })).Flag);
        Assert.Equal(ResultFlag.Success, (await client.TryAccess("secret", new List<string> { "AA-BB-CC-DD-EE-FF" })).Flag);
    }

    [Fact]
    public async Task AnUploadedModelFileIsKeptUntilDeleted()
    {
        var client = MagicOnionClient.Create<ICommunicationService>(new Channel(host.Address, ChannelCredentials.Insecure));
        await client.TryUploadFile(new ModelibFileInfo { FileName = "m1.zip", FileData = new byte[] { 1, 2, 3 } });

        var first = await client.TryDownloadFile("m1.zip");
        var second = await client.TryDownloadFile("m1.zip");
        await client.TryDeleteFile("m1.zip");

        Assert.Equal(new byte[] { 1, 2, 3 }, first.Target.FileData);
        Assert.Equal(new byte[] { 1, 2, 3 }, second.Target.FileData);
        Assert.Equal(ResultFlag.False, (await client.TryDownloadFile("m1.zip")).Flag);
    }
}
