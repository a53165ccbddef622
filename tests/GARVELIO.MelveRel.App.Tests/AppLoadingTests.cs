/*
 * Opens the studio's loading view in a fresh home folder, then polls the UI dispatcher until some
 * other window opens. That window must carry the missing-licence text, while loading stops at
 * progress 50, never calls ToMainAction and leaves the service provider unchanged. NewHome must
 * run before loading so the configuration lookups land in the temporary folder.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MelveRel.AppFrame.UI.Views;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.DataService;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

public class AppLoadingTests
{
    /// <summary>A home folder of its own (with Documents), so the user's configuration folder is the test's.</summary>
    private static void NewHome()
    {
        var home = Path.Combine(Path.GetTempPath(), "App.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        // The XDG variables are cleared so the folders .NET derives on Unix come from HOME alone.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
    }

    [AvaloniaFact]
    public async Task The_studio_loading_stops_at_the_licence_message_before_any_of_its_own_steps()
    {
        NewHome();
        // Captured before loading starts so the final Assert.Same shows the loading never replaced
        // the provider.
        var services = CommonServiceProvider.ServiceProvider;
        var opened = new List<Window>();
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));
        // As App.OnFrameworkInitializationCompleted starts the studio on the desktop.
        var vm = new AppLoadingViewModel();
        bool reachedMain = false;
        vm.ToMainAction = () => reachedMain = true;
        var load = new LoadingView { DataContext = vm };
        load.Show();

        Window? box = null;
        // Runs at most 400 rounds, with a 50 ms wait after each empty round (about 20 seconds in
        // all), running queued UI jobs each time. The first opened window that is not the loading
        // view is taken as the message box.
        for (int i = 0; i < 400 && box == null; i++)
        {
            Dispatcher.UIThread.RunJobs();
            box = opened.FirstOrDefault(w => w != load);
            if (box == null) await Task.Delay(50);
        }

        Assert.NotNull(box);
        // Joins the text of every selectable text block in the box, so the licence message is
        // found wherever it sits in the layout.
        var message = string.Join("\n", box!.GetVisualDescendants().OfType<SelectableTextBlock>().Select(t => t.Text));
        Assert.Contains("未找到授权文件", message);
        Assert.False(reachedMain);
        Assert.Equal(50, vm.Progress);
        // The studio's own steps (services, resources, caches) never ran.
        Assert.Same(services, CommonServiceProvider.ServiceProvider);
    }
}
