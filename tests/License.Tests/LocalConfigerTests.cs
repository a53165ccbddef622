/*
 * Round-trips licence settings through LocalConfiger's file in the sandbox home. ReadConfig
 * replaces the object that Instance() returns, and an unreadable file yields defaults. The file is
 * deleted and read again at the end, so later tests start from defaults.
 */
using Xunit;

namespace License.Tests;

public class LocalConfigerTests
{
    [Fact]
    public void Licence_settings_survive_save_and_load_and_a_broken_file_gives_defaults()
    {
        var file = Sandbox.ConfigFile;
        Assert.StartsWith(Sandbox.Home, file);

        var config = LocalConfiger.Instance();
        config.AuthorityConfig.IsRemoteLicense = true;
        config.AuthorityConfig.RemoteHost = "licence-host";
        config.AuthorityConfig.RemotePort = "5000";
        config.WriteConfig();

        // Cleared before reading, so a true value can only come from the file.
        config.AuthorityConfig.IsRemoteLicense = false;
        config.ReadConfig();
        var read = LocalConfiger.Instance();
        Assert.NotSame(config, read);
        Assert.True(read.AuthorityConfig.IsRemoteLicense);
        Assert.Equal("licence-host", read.AuthorityConfig.RemoteHost);
        Assert.Equal("5000", read.AuthorityConfig.RemotePort);

        File.WriteAllText(file, "<LocalConfiger><broken");
        read.ReadConfig();
        Assert.False(LocalConfiger.Instance().AuthorityConfig.IsRemoteLicense);
        Assert.True(LocalConfiger.Instance().IsChinese);
        File.Delete(file);
        LocalConfiger.Instance().ReadConfig();
    }
}
