using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GARVELIO.MelveRel.CommonClass.Tests;

/// <summary>
/// Points the user's home (and so the Documents folder the local config lives in) at a scratch
/// folder, so the tests never touch the real user's settings.
/// </summary>
internal static class TestHome
{
    private static readonly string home = Path.Combine(Path.GetTempPath(), "melverel-tests-" + Guid.NewGuid().ToString("N"));

    static TestHome()
    {
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            try { Directory.Delete(home, true); } catch (IOException) { }
        };
    }

    public static void Use()
    {
        Directory.CreateDirectory(home);
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
    }

    public static string Home => home;
}
