/*
 * Checks that Configuration reads the settings file beside the program and writes updates back to
 * it, and that the string encryption helpers round-trip text. Configuration is used only through
 * static members, so the settings test restores the shipped file and reloads it in finally.
 */
using MelveRel.AppFrame.Interface;
using Xunit;

namespace MelveRel.AppFrame.Core.Tests;

public class SettingsTests
{
    [Fact]
    public void The_settings_file_beside_the_program_is_read_and_updates_are_written_back_to_it()
    {
        var file = Path.Combine(SydevikEnvironment.BaseDirectory, "appsettings.config");
        var shipped = File.ReadAllText(file);
        try
        {
            Configuration.Init();
            Assert.Equal("R2024b", Configuration.AppSettings["Version"]);
            Assert.Equal("", Configuration.AppSettings["localConfiguratorPath"]);
            // An absent key reads as null, while a key present with an empty value reads as an
            // empty string.
            Assert.Null(Configuration.AppSettings["SimConductorURL"]);

            Assert.True(Configuration.UpdateAppSettings("localConfiguratorPath", "/data/models"));
            // Updating a key that is not in the file still succeeds and adds it.
            Assert.True(Configuration.UpdateAppSettings("SimConductorURL", "http://sim:8080/"));
            Assert.Equal("/data/models", Configuration.AppSettings["localConfiguratorPath"]);

            // Reloading from disk shows that both updates were written to the file.
            Configuration.Init();
            Assert.Equal("/data/models", Configuration.AppSettings["localConfiguratorPath"]);
            Assert.Equal("http://sim:8080/", Configuration.AppSettings["SimConductorURL"]);
            Assert.Equal("R2024b", Configuration.AppSettings["Version"]);
        }
        finally
        {
            File.WriteAllText(file, shipped);
            Configuration.Init();
        }
    }

    [Fact]
    public void A_stored_password_reads_back_only_under_its_own_key_and_always_stores_the_same()
    {
        var stored = StringUtils.Encryting("密码 p@ss");
        Assert.NotEqual("密码 p@ss", stored);
        // Encrypting the same text twice gives the same stored string.
        Assert.Equal(stored, StringUtils.Encryting("密码 p@ss"));
        Assert.Equal("密码 p@ss", StringUtils.Decrypting(stored));
        Assert.Equal("密码 p@ss", StringUtils.Decrypting(StringUtils.Encryting("密码 p@ss", "team"), "team"));
        // A different key gives a different stored string for the same text.
        Assert.NotEqual(stored, StringUtils.Encryting("密码 p@ss", "team"));
        Assert.Equal("", StringUtils.Decrypting(""));
    }
}
