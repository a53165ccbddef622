using Avalonia;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Avalonia.Themes.Fluent;
using MelveRel.TeamServer.Tests;

[assembly: AvaloniaTestApplication(typeof(TeamJobsTestApp))]

namespace MelveRel.TeamServer.Tests;

/// <summary>The headless application that the window-showing jobs (AvaloniaFact) run in.</summary>
public class TeamJobsTestApp : Application
{
    public override void Initialize() => Styles.Add(new FluentTheme());

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TeamJobsTestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions()).UseReactiveUI();
}
