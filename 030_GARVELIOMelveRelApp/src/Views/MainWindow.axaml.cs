/*
 * Hosts the main window and its lifecycle. Closing runs in two passes: the first cancels and
 * awaits closing all projects, and on a false result sets a flag and calls Close again. Closed
 * then releases remote license links with a time cap, stops services, saves the cache, clears
 * Profiles subfolders and shuts the app down.
 */
using MelveRel.AppFrame.Core;
using MelveRel.DiagramMap.Core;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Matlab;
using GARVELIO.MelveRel.ShortcutService;
using Avalonia.ReactiveUI;
using System;
using System.IO;
using System.Threading.Tasks;
using Serilog;
using GARVELIO.MelveRel.UI.Controls.Command;
using GARVELIO.MelveRel.Command.Api;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.App;

namespace GARVELIO.MelveRel.App.Views
{
    public partial class MainWindow : ReactiveWindow<MainViewModel>
    {
        /// <summary>
        /// Set once CloseAllProject has returned false, so the next Closing event is let through
        /// instead of cancelled again.
        /// </summary>
        private bool isConfirmClose = false;
        /// <summary>
        /// The operkeydown.
        /// </summary>
        bool m_operKeyDown = false;
        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();
            // The as cast leaves ViewModel null if the embedded view's DataContext is some other
            // type.
            this.ViewModel = this.mainView.DataContext as MainViewModel;
            // The menus start as the project actions leave them: no project open, not signed in.
            MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.NOT_SETUP);

            try
            {
                // A failure here is logged and swallowed, so the window still opens.
                ShortcutService.InitShort();
            }
            catch (Exception exe)
            {
                Log.Error(exe, "主窗体初始化快捷键失败");
            }
        }

        /// <summary>
        /// The window_ closed.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="EventArgs"/>.</param>
        private async void Window_Closed(object sender, EventArgs e)
        {
            if (LocalConfiger.Instance().AuthorityConfig.IsRemoteLicense)
            {
                // The release runs on a pool thread so the wait below can be bounded; int.Parse
                // throws if RemotePort is not numeric, faulting only this task.
                var releaseTask = Task.Run(() =>
                {
                    var config = LocalConfiger.Instance().AuthorityConfig;
                    if (config.IsRemoteLicense)
                    {
                        SingleApp.Instance().CurrentLisence.TryReleaseAuthLinks(
                            config.RemoteHost,
                            int.Parse(config.RemotePort));
                    }
                });

                // After 3000 ms shutdown goes on while the release may still be running.
                var completedTask = await Task.WhenAny(
                    releaseTask,
                    Task.Delay(3000));

                if (completedTask != releaseTask)
                {
                    Log.Warning("Release auth links timeout, continuing shutdown");
                }
            }
            MatlabService.Service.Close();
            ConfigurationCacheService.UpdateCacheData();

            // Each subdirectory of Profiles under the application folder is deleted recursively;
            // files directly in Profiles stay.
            var diri = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Profiles"));
            foreach (var subdir in diri.GetDirectories())
            {
                Directory.Delete(subdir.FullName, true);
            }
            await CooperatingServiceProxyer.Instance().Quit();
            // Shutdown is skipped when the lifetime is not a classic desktop one.
            var app = Avalonia.Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            app?.Shutdown(0);
        }

        private async void Window_Closing(object? sender, WindowClosingEventArgs e)
        {
            if (isConfirmClose)
            {
                e.Cancel = false;
            }
            else
            {
                // Cancel must be set before the await, because the event returns to its caller at
                // the first await; the real close comes from the second Close call.
                e.Cancel = true;

                // 触发页面窗口的相关关闭事件
                var closeResult = await GlobalInterfaceController.Instance().MainFuncOperate.CloseAllProject(false);

                if (!closeResult)
                {
                    isConfirmClose = true;
                    (sender as Window)?.Close();
                }
            }
        }

        /// <inheritdoc/>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Base handling runs first, then the key-binding library gets the same event.
            base.OnKeyDown(e);
            KeyBindingLibraryInitializer.OnKeyDown(e);
            m_operKeyDown = true;
        }
    }
}
