/*
 * Headless UI tests for the loading window. Each test points HOME at a fresh temporary folder so
 * the configuration lookup starts from known contents. StartAsync then shows a LoadingView bound
 * to a new view model and pumps the dispatcher until some other window opens, treating that window
 * as the message box and returning its text. Both tests expect the start to stop at that box, so
 * ToMainAction must never run.
 */
using System.Net;
using System.Net.Sockets;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.UI.Views;
using Xunit;

namespace MelveRel.AppFrame.UI.Tests;

public class LoadingViewTests
{
    /// <summary>A home folder of its own (with Documents), so the user's configuration folder is the test's.</summary>
    private static string NewHome()
    {
        // A new Guid folder per call keeps tests from seeing each other's configuration. Documents
        // is created so that MyDocuments resolves inside it.
        var home = Path.Combine(Path.GetTempPath(), "AppFrame.UI.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        // Clearing the XDG variables keeps inherited settings from pointing the folder lookup away
        // from the new HOME.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
        return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
    }

    /// <summary>Shows the loading window and runs the UI until a message box opens; returns the window and the box's text.</summary>
    private static async Task<(LoadingView View, bool ReachedMain, string Message)> StartAsync()
    {
        var opened = new List<Window>();
        // The class handler sees every window opened from now on, including the box that the
        // loading logic opens by itself.
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));
        var vm = new LoadingViewModel();
        bool reachedMain = false;
        vm.ToMainAction = () => reachedMain = true;
        var view = new LoadingView { DataContext = vm };
        view.Show();
        // 400 rounds of 50 ms allow about 20 seconds before the TimeoutException below.
        for (int i = 0; i < 400; i++)
        {
            Dispatcher.UIThread.RunJobs();
            // Any opened window other than the loading view counts as the message box.
            var box = opened.FirstOrDefault(w => w != view);
            if (box != null)
            {
                // The box text is the SelectableTextBlock contents joined with newlines, which is
                // why the assertions below can test its start and end separately.
                return (view, reachedMain, string.Join("\n", box.GetVisualDescendants().OfType<SelectableTextBlock>().Select(t => t.Text)));
            }
            await Task.Delay(50);
        }
        throw new TimeoutException("no message box");
    }

    [AvaloniaFact]
    public async Task The_loading_screen_shows_the_version_and_stops_the_start_without_a_licence()
    {
        NewHome();
        var (view, reachedMain, message) = await StartAsync();

        Assert.Contains(view.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "R2024b");
        Assert.Contains("未找到授权文件", message);
        Assert.False(reachedMain);
        // Progress below 100 shows that startup halted partway instead of finishing.
        Assert.True(((LoadingViewModel)view.DataContext!).Progress < 100);
    }

    [AvaloniaFact]
    public async Task A_licence_server_named_in_the_local_configuration_is_asked_and_its_refusal_offers_the_import_tool()
    {
        var folder = Path.Combine(NewHome(), "GARVELIO MelveRel");
        Directory.CreateDirectory(folder);
        // Binding to port 0 takes a free port. Stopping the listener at once leaves a port that
        // refuses connections, so the configured licence server cannot be reached.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // The file goes into the app's folder under the new documents folder. It turns on the
        // remote licence and points it at the closed port.
        File.WriteAllText(Path.Combine(folder, "LocalConfiger.xml"),
            $"<LocalConfiger><AuthorityConfig><IsRemoteLicense>true</IsRemoteLicense><RemoteHost>127.0.0.1</RemoteHost><RemotePort>{port}</RemotePort></AuthorityConfig></LocalConfiger>");

        var (_, reachedMain, message) = await StartAsync();

        // The refusal message must open with the server-licence error and close with the question
        // that offers a licence import.
        Assert.StartsWith("服务器授权错误。", message);
        Assert.EndsWith("是否导入新的授权文件？", message);
        Assert.False(reachedMain);
    }
}
