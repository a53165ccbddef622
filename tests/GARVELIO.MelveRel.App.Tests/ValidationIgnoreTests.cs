/*
 * Makes one block break two validation rules at once, ignores it once through the results panel,
 * and checks that every result row for that block reads 忽略 and that the panel no longer reports
 * any result for it. It borrows the helpers of ValidationRunTests to load the studio, create
 * elements and set properties, and builds the main view model by hand, as ShowResults there does.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using MelveRel.AppFrame.UI.UniDock;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Core.Extends;
using Xunit;
using V = GARVELIO.MelveRel.App.Tests.ValidationRunTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>忽略 on the canvas sidebar of an element that fails several rules.</summary>
public class ValidationIgnoreTests
{
    [AvaloniaFact]
    public async Task Ignoring_an_element_ignores_every_rule_it_fails()
    {
        var root = await V.LoadStudioWithNewProject("Ignore");
        var main = new MainViewModel
        {
            TabContainer = new AvaDockContainerView().DataContext as IDockContainer,
            BottomTabContainer = new AvaDockContainerView().DataContext as IDockContainer,
        };
        main.Init();
        // The stub status bar must be set before ShowOperateArea opens the results area, as
        // ShowResults does.
        GlobalInterfaceController.Instance().BottomMenuOperate = new V.StatusBar();
        main.ShowOperateArea(OperateAreaType.AppResult);
        // The first ModelValidationViewModel found in the bottom container is the results panel
        // that the checks read.
        var results = (ModelValidationViewModel)main.BottomTabContainer.FindAllBaseChildForm(typeof(ModelValidationViewModel))[0];

        // An abstract block in a block that is not, final, and specialized by another block.
        var outer = V.Create("Block", root.Id);
        V.SetProperty(outer, "isAbstract", "false");
        var block = V.Create("Block", outer.Id);
        // The Generalization is created under the root and ties a second, new block to block.
        DataCreationService.GetService<IRelationalDataCreation>("Generalization".ToSchemaId()).CreateNew(root.Id, V.Create("Block", root.Id).Id, block.Id);
        // Set after the Generalization exists, so both failing states hold once the UI jobs run.
        V.SetProperty(block, "isAbstract", "true");
        V.SetProperty(block, "isFinalSpecialization", "true");
        Dispatcher.UIThread.RunJobs();
        // Exactly two result rows for block are expected before the ignore.
        Assert.Equal(2, results.ValidationSource.Items.SelectMany(g => g.Children).Count(r => r.DataId == block.Id));

        IValidationResultOperate operate = results;
        operate.IgnoreValidationResult(block);

        Assert.All(results.ValidationSource.Items.SelectMany(g => g.Children).Where(r => r.DataId == block.Id), r => Assert.Equal("忽略", r.IsIgnored));
        // After the ignore, IsExistValidationResult reports nothing for the block, even though its
        // rows are still listed.
        Assert.False(operate.IsExistValidationResult(block.Id, out _));
    }
}
