using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace License.Tests;

/// <summary>
/// LocalConfiger keeps its file under the user's Documents folder; the tests point HOME at a
/// fresh folder so that they never touch the real settings.
/// </summary>
internal static class Sandbox
{
    public static readonly string Home = Init();

    private static string Init()
    {
        var home = Path.Combine(Path.GetTempPath(), "License.Tests", Guid.NewGuid().ToString("N"));
        // The Documents folder counts only when it exists.
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
        return home;
    }

    public static string ConfigFile
    {
        get
        {
            _ = Home;
            return Path.Combine(LocalConfiger.LocalConfigPath, "LocalConfiger.xml");
        }
    }
}
