/*
 * Starts the desktop or single-view app and wires global exception logging. On desktop, a loading
 * window is shown first, and its view model later calls back to start the backend API, open the
 * main window and open any project files passed on the command line. Once the main window has
 * loaded, the tab strips get a custom theme and scroll buttons that show only when tabs overflow.
 * On exit the backend is stopped off the UI thread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelveRel.AppFrame.UI.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Dock.Avalonia.Controls;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using Serilog;
using SkiaSharp;
using GARVELIO.MelveRel.API;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.App.Views;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.App;

public class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
        // Asks Skia for an installed font that can draw this Chinese character and makes it the
        // global chart typeface, so Chinese chart text gets a font that can draw it.
        var typeface = SKFontManager.Default.MatchCharacter('汉');
        LiveCharts.Configure(config => { config.HasGlobalSKTypeface(typeface); });
    }

    // 滚动条拦截方法
    private void OnScrollBarPointerPressed(object sender, PointerPressedEventArgs e)
    {
        if (e.Source is ScrollBar)
            e.Handled = true; // 拦截滚动条
    }


    public override void OnFrameworkInitializationCompleted()
    {
        // The handlers are attached before any window is built, so failures during startup are
        // logged too.
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        Dispatcher.UIThread.UnhandledException += UIThread_UnhandledException;


        try
        {
            var iAppLifetime = ApplicationLifetime;
            if (iAppLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                // The loading window is shown before the callback is assigned; the main UI only
                // appears when the view model invokes the callback.
                var load = new LoadingView { DataContext = new AppLoadingViewModel() };
                desktop.MainWindow = load;
                load.Show();
                ((AppLoadingViewModel)load.DataContext).ToMainAction = () =>
                {
                    // The backend API is started before the main window and the automatic project
                    // open, so both can use it.
                    ApiBootstrap.Start();
                    // The main window is assigned and shown before the loading window closes, so
                    // the lifetime always has an open main window and does not shut down at that
                    // point.
                    desktop.MainWindow = new MainWindow();
                    desktop.MainWindow.Show();
                    this.AutoOpenProject();
                    load.Close();
                    desktop.Exit += Desktop_Exit;
                    
                    // Tab strips exist in the visual tree only after templates are applied, so the
                    // lookup waits for Loaded; strips created after this single pass are not
                    // reached by it.
                    desktop.MainWindow.Loaded += async (s, e) =>
                    {
                        ApplyCustomThemeAndVisibility(desktop.MainWindow); // 注入+判断
                    };
                };
            }
            else if (iAppLifetime is ISingleViewApplicationLifetime singleViewPlatform)
            {
                singleViewPlatform.MainView = new MainView
                {
                    DataContext = new MainViewModel()
                };
            }

            // If anything above throws, the exception is logged as fatal and this base call is
            // skipped.
            base.OnFrameworkInitializationCompleted();
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "FrameworkInitializationCompleted");
        }
    }
    
    private void ApplyCustomThemeAndVisibility(Control root)
    {
        // 1. 在视觉树中查找所有 DocumentTabStrip
        // 2. 为它们设置自定义样式
        // 3. 设置按钮的显示/隐藏逻辑
        
        // 预加载您的自定义样式
        var customTheme = Resources.TryGetResource("CustomDocumentTabStripTheme", null, out var theme) 
            ? theme as ControlTheme 
            : null;
        
        // 查找所有 DocumentTabStrip
        var tabStrips = root.GetVisualDescendants()
            .OfType<DocumentTabStrip>()
            .ToList();
        
        foreach (var tabStrip in tabStrips)
        {
            // 如果有自定义主题则应用
            if (customTheme != null)
            {
                tabStrip.Theme = customTheme;
            }
            
            // 设置按钮的显示/隐藏逻辑
            SetupButtonVisibility(tabStrip);
        }
    }
    
    private void SetupButtonVisibility(DocumentTabStrip tabStrip)
    {
        var scrollViewer = tabStrip.GetVisualDescendants().OfType<ScrollViewer>().FirstOrDefault();
        if (scrollViewer == null) return;
        
        var buttons = tabStrip.GetVisualDescendants().OfType<Button>().ToList();
        // Assumes the first two buttons in the template are the left and right scroll buttons;
        // with fewer than three buttons the strip is left unchanged.
        if (buttons.Count < 3) return;
        
        var leftButton = buttons[0];
        var rightButton = buttons[1];
        var buttonPanel = leftButton.Parent as Panel;
        
        Action updateVisibility = () =>
        {
            // Example: a tab extent of 800 in a 600-wide viewport shows the buttons; at 600 or
            // less they are hidden.
            var hasOverflow = scrollViewer.Extent.Width > scrollViewer.Viewport.Width;
            
            if (buttonPanel != null)
                buttonPanel.IsVisible = hasOverflow;
            leftButton.IsVisible = hasOverflow;
            rightButton.IsVisible = hasOverflow;
        };
        
        // Both layout events re-check overflow, because adding, closing or resizing tabs changes
        // the extent.
        scrollViewer.LayoutUpdated += (s2, e2) => updateVisibility();
        tabStrip.LayoutUpdated += (s2, e2) => updateVisibility();
        // Sets the starting state at once instead of waiting for the next layout pass.
        updateVisibility();
    }

    private void Desktop_Exit(object? sender, ControlledApplicationLifetimeExitEventArgs e)
    {
        // 异步停止后端服务，避免阻塞UI线程
        Task.Run(ApiBootstrap.StopAsync);
        
    }
    
    private void UIThread_UnhandledException(object? sender, DispatcherUnhandledExceptionEventArgs e)
    {
        Log.Error(e.Exception, "UI线程未处理的异常");
        // Marking the exception handled keeps the app running after a UI-thread exception.
        e.Handled = true;
    }

    private void TaskScheduler_UnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
    {
        Log.Error(e.Exception, "未观察到的任务异常");
        // SetObserved stops the unobserved exception from being escalated any further.
        e.SetObserved();
    }

    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // Log 未处理的异常
        Log.Error(e.ExceptionObject as Exception, "未处理的异常");
        if (e.IsTerminating)
        {
            // Project data is saved only when the runtime is about to terminate.
            DataStorageService.Instance().SaveProjectData();
        }
    }

    private async void AutoOpenProject()
    {
        // The first element is the program path, so it is opened only if it also ends with the
        // extension.
        var args = Environment.GetCommandLineArgs();
        foreach (var t in args)
        {
            // The match is case-sensitive, and every matching argument is opened in turn, each
            // after the one before has finished.
            if (t.Trim().EndsWith(".garvelio"))
            {
                await GlobalInterfaceController.Instance().MainFuncOperate.OpenProject(t.Trim());
            }
        }
    }
}
