/*
 * Runs a full MainWindow headless with HOME pointed at a fresh temp folder, so settings and
 * projects land there. NewProject loads the metamodel, creates a SysML project, registers it and
 * rebinds the views, then returns the project's .bin path. Each test deletes that file first, so
 * its reappearance shows a save ran: once through the menu's SaveCommand and once through the
 * Ctrl+S gesture. The first test also checks that closing the project returns to the welcome page
 * and that closing the window writes LocalConfiger.xml.
 */
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Dock.Model.Avalonia.Controls;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.App.Views;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.ShortcutService;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

public class MainWindowSharedPartsTests
{
    /// <summary>A home folder of its own, so LocalConfiger.xml and the project folders are the test's.</summary>
    private static string NewHome()
    {
        // A Guid-named folder under the temp path keeps runs apart, and Documents is created
        // inside it beforehand.
        var home = Path.Combine(Path.GetTempPath(), "App.Tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        // The XDG variables are cleared so that lookups honouring them use HOME-based defaults
        // instead of values inherited by the test process.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
        return home;
    }

    /// <summary>A new project as 文件 > 新建 leaves it: created, registered in the switch list, the views bound.</summary>
    private static string NewProject(string home)
    {
        // A name of p plus eight hex characters, e.g. p3f9a1c2b, so projects from different tests
        // do not collide.
        var name = "p" + Guid.NewGuid().ToString("N").Substring(0, 8);
        // The shipped metamodel, loaded as the loading steps do (AppLoadingViewModel.InitCache).
        global::MelveRel.AppFrame.Core.SingleApp.Instance().InitalizeService();
        // InitCache is non-public, so it is invoked by reflection on the current work. If
        // GetMethod finds no such method it returns null, and the ! lets the call throw.
        typeof(global::MelveRel.AppFrame.Core.ResourceService.CurrentService).GetMethod("InitCache", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!
            .Invoke(global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork, null);
        Assert.True(DataStorageService.Instance().CreateNewProject(name, home, ProjectPerspective.SysML));
        SwitchProjectsService.Instance().AddProject();
        GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(true);
        // The saved file is WorkDir/Key.bin, the path the tests watch for.
        return Path.Combine(DataStorageService.Instance().ProjectInstance.ProjectService.WorkDir,
            DataStorageService.Instance().ProjectInstance.ProjectService.Key + ".bin");
    }

    [AvaloniaFact]
    public async Task In_a_fresh_session_a_new_project_saves_closes_to_the_welcome_page_and_closing_the_window_writes_the_settings()
    {
        var home = NewHome();
        var window = new MainWindow();
        window.Show();
        // Runs queued UI jobs so the view model and docks are set up before they are read.
        Dispatcher.UIThread.RunJobs();
        var vm = window.ViewModel!;

        // The welcome page has its registered view as the content Dock draws, and its caption; the
        // results panel is there, folded.
        var welcome = Assert.Single(vm.TabContainer.FindAllBaseChildForm(typeof(WelcomeViewModel)));
        Assert.Equal("欢迎页", welcome.Caption);
        // The welcome form is cast to a Dock Document so its Content can be checked to be the
        // registered view.
        Assert.IsType<WelcomeView>(((Document)welcome).Content);
        Assert.Single(vm.BottomTabContainer.FindAllBaseChildForm(typeof(ModelValidationViewModel)));
        Assert.False(vm.IsBottomPanelVisible);

        var bin = NewProject(home);
        // Deleting the file before saving means File.Exists afterwards passes only if the save
        // wrote it again.
        File.Delete(bin);
        var menu = (MenuViewModel)window.GetVisualDescendants().OfType<MenuView>().Single().DataContext!;

        // 保存 and 关闭 as the menu runs them.
        menu.SaveCommand.Execute().Subscribe();
        Assert.True(File.Exists(bin));
        menu.CloseCommand.Execute().Subscribe();
        Dispatcher.UIThread.RunJobs();
        Assert.Null(DataStorageService.Instance().ProjectInstance);
        Assert.Single(vm.TabContainer.FindAllBaseChildForm(typeof(WelcomeViewModel)));
        // With no project open, the title is the bare product name.
        Assert.Equal(MainViewModel.ProductName, vm.Title);

        var settings = Path.Combine(Global.LocalConfigPath, "LocalConfiger.xml");
        // The settings file is removed first, so the final assertion shows that closing the window
        // wrote it.
        File.Delete(settings);
        window.Close();
        // Polls up to 100 times, 20 ms apart (about 2 s), running UI jobs on each pass, because
        // the window may not hide at once.
        for (int i = 0; i < 100 && window.IsVisible; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        Assert.False(window.IsVisible);
        Assert.True(File.Exists(settings));
    }

    [AvaloniaFact]
    public async Task The_shipped_shortcut_file_binds_the_project_commands_and_Ctrl_S_in_the_main_window_saves()
    {
        var home = NewHome();
        var window = new MainWindow();
        window.Show();

        // The 快捷键 page lists what Key.json beside the program binds.
        Assert.Contains(KeyBindingLibraryInitializer.KeyEntities, k => k.Command == "保存工程" && k.Key == "Ctrl+S");
        Assert.Equal("Ctrl+C", KeyBindingManager.GetKeyGesture("复制")?.ToString());

        var bin = NewProject(home);
        File.Delete(bin);
        // Ctrl+S is sent as a physical key on a QWERTY layout, so it reaches the save command
        // through the window's key bindings.
        window.KeyPressQwerty(PhysicalKey.S, RawInputModifiers.Control);
        Assert.True(File.Exists(bin));

        // Closes the project so it does not stay current for the tests that follow.
        await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true);
    }
}
