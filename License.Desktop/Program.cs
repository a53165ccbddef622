/*
 * Starts the Avalonia desktop app with platform detection, the WithFont_SourceHanSansCN font,
 * trace logging and ReactiveUI.
 */
using Avalonia;
using Avalonia.ReactiveUI;

namespace License.Desktop;

internal static class Program
{
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithFont_SourceHanSansCN()
            .LogToTrace()
            .UseReactiveUI();
}
