/*
 * Headless Avalonia application for the UI tests. The assembly attribute makes the test runner
 * build it through BuildAvaloniaApp, which runs Avalonia headless with ReactiveUI, and Initialize
 * adds the Fluent theme.
 */
using Avalonia;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Avalonia.Themes.Fluent;
using GARVELIO.MelveRel.UI.Tests;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(TestApp))]
// SingleApp, DataStorageService and the other services are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GARVELIO.MelveRel.UI.Tests;

public class TestApp : Application
{
    public override void Initialize() => Styles.Add(new FluentTheme());

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions()).UseReactiveUI();
}
