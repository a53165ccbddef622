/*
 * Registers a headless Avalonia application with the Fluent theme and ReactiveUI, which every
 * AvaloniaFact in this assembly runs against.
 */
using Avalonia;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Avalonia.Themes.Fluent;
using GARVELIO.MelveRel.App.Tests;

[assembly: AvaloniaTestApplication(typeof(TestApp))]

namespace GARVELIO.MelveRel.App.Tests;

public class TestApp : Application
{
    public override void Initialize() => Styles.Add(new FluentTheme());

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions()).UseReactiveUI();
}
