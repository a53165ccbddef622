using Avalonia;
using Avalonia.ReactiveUI;

namespace GARVELIO.MelveRel.App.Desktop;

internal static class Program
{
    // The command-line arguments go on to the desktop lifetime; App.AutoOpenProject opens each
    // *.garvelio file among them once the main window is up.
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithFont_SourceHanSansCN()
            .LogToTrace()
            .UseReactiveUI();
}
