/*
 * Loads the application's XAML, then builds the root view with a new MainViewModel: a MainWindow
 * under a desktop lifetime, or a MainView under a single-view lifetime.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using License.ViewModels;
using License.Views;

namespace License;

public class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MainWindow
            {
                DataContext = new MainViewModel(),
            };
        }
        else if (ApplicationLifetime is ISingleViewApplicationLifetime singleView)
        {
            singleView.MainView = new MainView
            {
                DataContext = new MainViewModel(),
            };
        }

        // Under any other lifetime neither branch matches, so no root view is set.
        base.OnFrameworkInitializationCompleted();
    }
}
