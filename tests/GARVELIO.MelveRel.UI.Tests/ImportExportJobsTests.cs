/*
 * Tests jobs against the shipped resources: generating a Word document from the shipped template
 * "模型说明文档", reading that template in the template configuration window, and saving a Matlab path
 * in tool integration so that a reload keeps it. SatelliteProject() initializes services, runs
 * CurrentService's non-public InitCache, creates a SysML project "卫星" with two blocks, and returns
 * its archive path. Each caller unlocks that archive in finally. The tool-integration test
 * replaces CommonServiceProvider's provider with one whose file picker returns a fixed path, then
 * resets the saved entry and the provider afterwards.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UI.ConfigCustomTemplate.ViewModels;
using GARVELIO.MelveRel.UI.ConfigCustomTemplate.Views;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GARVELIO.MelveRel.UI.Tests;

public class ImportExportJobsTests
{
    /// <summary>
    /// A new project "卫星" holding two blocks, on the shipped metamodel loaded as the studio loads it
    /// (AppLoadingViewModel.InitCache); the caller unlocks the archive it returns.
    /// </summary>
    private static string SatelliteProject()
    {
        SingleApp.Instance().InitalizeService();
        // InitCache is non-public, so it is invoked through reflection on the current work.
        typeof(CurrentService).GetMethod("InitCache", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(SingleApp.Instance().CurrentWork, null);
        var dir = ProjectFiles.NewDirectory();
        // CreateNewProject must return true; the project's ProjectService.Key is then read from
        // CurrentWork as the root owner.
        Assert.True(DataStorageService.Instance().CreateNewProject("卫星", dir, ProjectPerspective.SysML));
        var work = SingleApp.Instance().CurrentWork;
        string root = work.ProjectMode.ProjectService.Key;
        foreach (var name in new[] { "电源分系统", "姿控分系统" })
        {
            // Each block is created under the root and added to storage under the same root, so
            // both are elements that the template can list.
            var block = DataExtends.CreateInstance(work, "Block".ToSchemaId(), root);
            block.Value = name;
            DataStorageService.Instance().AddNewData(block, root);
        }
        // The archive is the project name plus Global.Suffix inside the project directory.
        return Path.Combine(dir, "卫星" + Global.Suffix);
    }

    [AvaloniaFact]
    public async Task The_shipped_word_template_writes_the_project_name_and_lists_the_models_elements()
    {
        string archive = SatelliteProject();
        try
        {
            var vm = new GenerateDocumentViewModel();
            vm.InitData();
            // The shipped template is matched by its display name, not by path.
            vm.SelectTemplateData = vm.TreeTemplateDataSource.Single().SubNodes.Single(o => o.Name == "模型说明文档");
            vm.GeneralDocInfoData.DocName = "卫星说明";
            vm.GeneralDocInfoData.DocPath = ProjectFiles.NewDirectory();

            Assert.True(await vm.GenerateDocumentAsync());

            using var doc = WordprocessingDocument.Open(Path.Combine(vm.GeneralDocInfoData.DocPath, "卫星说明.docx"), false);
            var text = string.Join("\n", doc.MainDocumentPart!.Document.Body!.Elements<Paragraph>().Select(p => p.InnerText));
            // The paragraph right after the heading "1 工程" must contain the project name. First
            // throws if no paragraph follows that heading.
            Assert.Contains("卫星", text.Split('\n').SkipWhile(o => o != "1 工程").Skip(1).First());
            Assert.Contains("电源分系统", text);
            Assert.Contains("姿控分系统", text);
        }
        finally
        {
            FileOperationService.Instance().UnLockFile(archive);
        }
    }

    [AvaloniaFact]
    public void A_heading_of_a_template_read_in_the_template_window_opens_its_rule_fields()
    {
        string archive = SatelliteProject();
        try
        {
            string copy = Path.Combine(ProjectFiles.NewDirectory(), "报告.docx");
            // The template window reads a copy of the shipped template rather than the shipped
            // file itself.
            File.Copy(Path.Combine(GenerateDocumentViewModel.TemplateDirectory, "模型说明文档.docx"), copy);
            var vm = new ConfigCustomTemplateViewModel { TemplateOperType = Word.DocTemplate.TemplateOperateType.Add, TemplateDocPath = copy };
            var view = new ConfigCustomTemplateView(vm);
            view.Show();
            // Execute returns an observable and Subscribe starts it; RunJobs lets the UI process
            // what reading queued.
            vm.ReadTemplateCommand.Execute().Subscribe();
            Dispatcher.UIThread.RunJobs();
            var tree = view.GetVisualDescendants().OfType<TreeView>().Single();
            var tabs = view.GetVisualDescendants().OfType<TabControl>().Single();

            // Selecting the heading node "2模型元素" in the tree is expected to enable the tab
            // control.
            tree.SelectedItem = vm.TreeTemplateDataSource.Single(o => o.Name == "2模型元素");
            Dispatcher.UIThread.RunJobs();

            Assert.True(tabs.IsEffectivelyEnabled);
            view.Close();
        }
        finally
        {
            FileOperationService.Instance().UnLockFile(archive);
        }
    }

    /// <summary>The file picker of the test: it returns the given path.</summary>
    private class PickedFile(string path) : IFileOperateService
    {
        public Task<string> SaveFileAsync(string defaultFileName, string filter) => Task.FromResult(path);
        public Task<string> OpenFileAsync(string title, string filter) => Task.FromResult(path);
        public Task<string> OpenFileAsync(string title, string filter, string startLocalPath) => Task.FromResult(path);
        public Task<string> OpenFolderDialogAsync() => Task.FromResult(path);
    }

    [AvaloniaFact]
    public void A_matlab_path_picked_in_tool_integration_is_still_integrated_after_a_restart()
    {
        var services = new ServiceCollection();
        services.AddSingleton<IFileOperateService>(new PickedFile("/opt/matlab/bin/matlab.exe"));
        // ServiceProvider is set through reflection to a provider that holds only PickedFile;
        // CommonServiceProvider.InitService in finally builds the provider again.
        typeof(CommonServiceProvider).GetProperty(nameof(CommonServiceProvider.ServiceProvider))!.SetValue(null, services.BuildServiceProvider());
        ToolIntegrationService.Instance().InitIntegrationData();
        var settings = new ToolIntegrationViewModel();
        settings.InitDataSource();
        var view = new UI.Views.ToolIntegrationView(settings);
        var matlab = settings.Integrations.Single(o => o.ToolName == "Matlab");
        try
        {
            var button = new Button { DataContext = matlab };
            // Button_Click is non-public; it is called with a button whose DataContext is the
            // Matlab entry.
            typeof(UI.Views.ToolIntegrationView).GetMethod("Button_Click", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(view, new object[] { button, new RoutedEventArgs() });
            Dispatcher.UIThread.RunJobs();

            // The next start reads the saved settings again.
            ToolIntegrationService.Instance().InitIntegrationData();
            var reopened = new ToolIntegrationViewModel();
            reopened.InitDataSource();
            var saved = reopened.Integrations.Single(o => o.ToolName == "Matlab");
            // The reloaded entry shows "已集成" and the path the picker returned.
            Assert.Equal("已集成", saved.IsIntegration);
            Assert.Equal("/opt/matlab/bin/matlab.exe", saved.Path);
        }
        finally
        {
            // The saved Matlab entry is reset to no path and "未集成" and saved again, so the setting
            // does not carry into later runs.
            var entity = ToolIntegrationService.Instance().IntegrationView.IntegrationEntities.Single(o => o.ToolName == "Matlab");
            entity.Path = null;
            entity.IsIntegration = "未集成";
            ToolIntegrationService.Instance().SaveIntergrationData();
            CommonServiceProvider.InitService();
        }
    }
}
