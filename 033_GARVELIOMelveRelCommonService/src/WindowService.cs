/*
 * Finds a window for a view model by naming convention, sets the view model as its DataContext and
 * shows it over the desktop main window: ShowWindow as a modal dialog whose result it awaits, Show
 * non-modally. Both give up quietly, with default(T) or no window, when no loaded assembly has the
 * type or it is not a Window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using System;
using System.Threading.Tasks;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.CommonService
{
    public class WindowService : IWindowService
    {
        public async Task<T> ShowWindow<T>(ViewModelBase viewModel)
        {
            // Every "ViewModel" in the full name becomes "View", e.g.
            // "App.ViewModels.LoginViewModel" becomes "App.Views.LoginView".
            var viewName = viewModel.GetType().FullName.Replace("ViewModel", "View");
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var window = assembly.GetType(viewName);
                if (window != null)
                {
                    // Needs a public parameterless constructor; a type that is not a Window gives
                    // null through the as-cast.
                    var view = Activator.CreateInstance(window) as Window;
                    if (view is null)
                    {
                        return default(T);
                    }
                    view.DataContext = viewModel;
                    var owner = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                    return await view.ShowDialog<T>(owner);
                }
            }
            return default(T);
        }

        public void Show(ViewModelBase viewModel)
        {
            var viewName = viewModel.GetType().FullName.Replace("ViewModel", "View");
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var window = assembly.GetType(viewName);
                if (window != null)
                {
                    var view = Activator.CreateInstance(window) as Window;
                    if (view is null)
                    {
                        return;
                    }
                    view.DataContext = viewModel;
                    var owner = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                    view.Show(owner);
                    return;
                }
            }
        }
    }
}
