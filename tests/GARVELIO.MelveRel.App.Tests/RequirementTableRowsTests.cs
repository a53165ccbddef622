using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Threading;
using Dock.Avalonia.Themes.Fluent;
using GARVELIO.MelveRel.API.Commands;
using GARVELIO.MelveRel.API.Controllers;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Reqif;
using GARVELIO.MelveRel.UI.ViewModels;
using MediatR;
using MelveRel.AppFrame.Interface;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A 需求表 lists the 功能需求 and imported requirements of its scope; export/image of a closed 需求表 draws its rows.</summary>
public class RequirementTableRowsTests
{
    private static MainViewModel Main => (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;

    /// <summary>新建元素 > 需求 (编号 1) and > 功能需求 in a package, 导入 > ReqIF of two more (编号 1 and 2) into it: its 需求表 lists the four.</summary>
    [AvaloniaFact]
    public async Task A_requirement_table_lists_a_functional_requirement_and_imported_requirements_with_the_same_numbers()
    {
        var package = T.Create(await T.Start(), "包");
        var own = new[] { T.Create(package, "需求"), T.Create(package, "功能需求") };
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".reqif");
        var imported = new[] { "整车", "速度" }.Select((n, i) =>
            new ReqifDataModel { Type = "Requirement", SchemaId = "c.Requirement", dataId = Guid.NewGuid().ToString(), Name = n, ID = (i + 1).ToString(), Text = n }).ToArray();
        Assert.True(ReqifHelper.WriteRequrimentToReqif(file, imported));
        Assert.True(await ReqifService.ImportRequrimentFromReqif(file, package.Id));
        var table = T.NewView(package, T.RequirementTable);

        Main.OpenForm(table);
        Dispatcher.UIThread.RunJobs();
        var vm = (TableViewModel)Main.TabContainer.FindBaseChildForm(table.Id);
        await SimulationMenusTests.Until(() => vm.BaseTable.GetAllRows().Count == 4);

        Assert.Equal(own.Select(o => o.Id).Concat(imported.Select(o => o.dataId)).Order(), vm.BaseTable.GetAllRows().Order());
    }

    /// <summary>openApi/model/export/image of a 需求表 that is not open draws it with its rows.</summary>
    [AvaloniaFact]
    public async Task Export_image_of_a_closed_requirement_table_draws_its_rows()
    {
        // The dock's and the TreeDataGrid's themes, as App.axaml has them.
        Application.Current!.Styles.Add(new DockFluentTheme());
        Application.Current.Styles.Add(new StyleInclude(new Uri("avares://GARVELIO.MelveRel.App.Tests/")) { Source = new Uri("avares://Avalonia.Controls.TreeDataGrid/Themes/Fluent.axaml") });
        var root = await T.Start();
        var requirement = T.Create(root, "需求");
        var table = T.NewView(root, T.RequirementTable);
        Main.CloseAllView();
        var services = new ServiceCollection();
        services.AddMediatR(cfg => cfg.RegisterServicesFromAssembly(typeof(ModelController).Assembly));
        var mediator = services.BuildServiceProvider().GetRequiredService<IMediator>();

        var result = await mediator.Send(new ExportImageCommand(DataStorageService.Instance().ProjectInstance.Key, new List<string> { table.Id }, Directory.CreateTempSubdirectory("requirement-table-image-").FullName));

        Assert.Equal(1000, result.Code);
        // The table held its row and was measured when drawn (a grid without width throws on a real screen; headless bitmaps hold no pixels).
        var vm = (TableViewModel)Main.TabContainer.FindBaseChildForm(table.Id);
        Assert.Equal(new[] { requirement.Id }, vm.BaseTable.GetAllRows());
        Assert.True(vm.BaseTable.CurrentTreeDataGrid!.Bounds.Width > 0);
    }
}
