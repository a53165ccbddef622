using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using Xunit;

// EventService, SingleApp and HistoryCommandPool are process-wide singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelveRel.AppFrame.Core.Tests;

internal static class TestSupport
{
    /// <summary>A fresh folder under the temp directory.</summary>
    public static string NewDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "appframe-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>The application's current work, as the concrete service.</summary>
    public static CurrentService Work => (CurrentService)SingleApp.Instance().CurrentWork;
}
