/*
 * Makes TestApp the headless Avalonia application for this assembly's UI tests. It adds the Fluent
 * theme for control templates and ReactiveUI for the view models' commands.
 */
using Avalonia;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Avalonia.Themes.Fluent;
using MelveRel.AppFrame.UI.Tests;

[assembly: AvaloniaTestApplication(typeof(TestApp))]

namespace MelveRel.AppFrame.UI.Tests;

public class TestApp : Application
{
    public override void Initialize() => Styles.Add(new FluentTheme());

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions()).UseReactiveUI();
}
