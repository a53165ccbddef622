/*
 * Sets up the headless application for this assembly's AvaloniaFact tests: TestApp applies the
 * Fluent theme and runs on the headless platform with ReactiveUI.
 */
using Avalonia;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Avalonia.Themes.Fluent;
using GARVELIO.MelveRel.Property.Tests;

[assembly: AvaloniaTestApplication(typeof(TestApp))]

namespace GARVELIO.MelveRel.Property.Tests;

public class TestApp : Application
{
    public override void Initialize() => Styles.Add(new FluentTheme());

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions()).UseReactiveUI();
}
