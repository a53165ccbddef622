/*
 * Configures the headless Avalonia application that the Avalonia test attribute runs these tests
 * under, and runs the tests one at a time.
 */
using Avalonia;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Avalonia.Themes.Fluent;
using GARVELIO.MelveRel.Tree.Tests;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(TestApp))]
// SingleApp and the tree service proxy are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GARVELIO.MelveRel.Tree.Tests;

public class TestApp : Application
{
    /// <summary>
    /// The theme supplies control templates, which the view tests need in order to find parts in
    /// the visual tree.
    /// </summary>
    public override void Initialize() => Styles.Add(new FluentTheme());

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions()).UseReactiveUI();
}
