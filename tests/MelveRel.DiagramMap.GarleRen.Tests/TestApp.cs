/*
 * Registers TestApp as the headless Avalonia application that every AvaloniaFact in this assembly
 * runs on, with the Fluent theme loaded.
 */
using Avalonia;
using Avalonia.Headless;
using Avalonia.Themes.Fluent;
using MelveRel.DiagramMap.GarleRen.Tests;

[assembly: AvaloniaTestApplication(typeof(TestApp))]

namespace MelveRel.DiagramMap.GarleRen.Tests;

public class TestApp : Application
{
    public override void Initialize() => Styles.Add(new FluentTheme());

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
