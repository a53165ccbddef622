/*
 * A headless Avalonia application for the UI tests: the assembly attribute names it,
 * BuildAvaloniaApp picks the headless platform, and Initialize adds the Fluent theme.
 */
using Avalonia;
using Avalonia.Headless;
using Avalonia.Themes.Fluent;
using License.Tests;

[assembly: AvaloniaTestApplication(typeof(TestApp))]

namespace License.Tests;

public class TestApp : Application
{
    public override void Initialize() => Styles.Add(new FluentTheme());

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
