using Avalonia;
using Avalonia.Headless;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.ReactiveUI;
using Avalonia.Themes.Fluent;
using MelveRel.TeamServer.Tests;

[assembly: AvaloniaTestApplication(typeof(TeamJobsTestApp))]

namespace MelveRel.TeamServer.Tests;

/// <summary>The headless application that the window-showing jobs (AvaloniaFact) run in.</summary>
public class TeamJobsTestApp : Application
{
    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
        // The data grids of 004's dialogs draw with their own theme, as the studio's App.axaml includes it.
        Styles.Add(new StyleInclude(new Uri("avares://MelveRel.TeamServer.Tests/")) { Source = new Uri("avares://Avalonia.Controls.DataGrid/Themes/Fluent.xaml") });
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TeamJobsTestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions()).UseReactiveUI();
}
