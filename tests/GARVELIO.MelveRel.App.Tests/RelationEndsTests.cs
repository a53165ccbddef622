using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A relation's end rows in the property panel.</summary>
public class RelationEndsTests
{
    /// <summary>The item shown in the property panel (PropertyOperate, as the main view registers it); its row of the property.</summary>
    private static GridEditor Row(DataItem data, string key)
    {
        var panel = (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
        ((IPropertyOperate)panel).ShowProperty(data);
        Dispatcher.UIThread.RunJobs();
        return Assert.Single(panel.PropertyTab.DataSource.Cast<GridEditor>(), r => r.Key == key);
    }

    /// <summary>
    /// A 满足 Block1 → Req1 (made as 新建出向关系 makes it) shows its ends in its client/supplier rows, also after
    /// reopening; Block2 picked in the client row moves the relation's source to Block2.
    /// </summary>
    [AvaloniaFact]
    public async Task The_client_and_supplier_rows_of_a_satisfy_show_its_ends_and_a_picked_client_moves_the_source()
    {
        var root = await ValidationRunTests.LoadStudioWithNewProject("Ends");
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        ProductTreeServiceProxyer.RemoveSubscriber("Diagram");
        var window = new Window { Content = new GARVELIO.MelveRel.App.Views.MainView(), Width = 1400, Height = 900 };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        string Shown(DataItem data, string key)
        {
            var row = Row(data, key);
            return Assert.Single(row.GetDisplayValue(row.Value)).DataId;
        }
        var (block1, block2, requirement) = (ValidationRunTests.Create("Block", root.Id), ValidationRunTests.Create("Block", root.Id), ValidationRunTests.Create("Requirement", root.Id));
        var satisfy = DataCreationService.GetService<IRelationalDataCreation>("c.Satisfy").CreateNew(root.Id, block1.Id, requirement.Id);

        Assert.Equal((block1.Id, requirement.Id), (Shown(satisfy, "client"), Shown(satisfy, "supplier")));
        var client = Row(satisfy, "client");
        var picker = new ListyleSingleSelectEditorViewModel();
        picker.InitData(client.MainData, client.Key, client.SchemaProperty.Control);
        Assert.Contains(picker.ListDataSource, n => n.DataId == block2.Id);
        // The picker's choice, as the row's "…" sets it.
        client.Value = block2.Id;
        Assert.Equal(block2.Id, satisfy.SourceId);

        Assert.True(DataStorageService.Instance().SaveProjectData(true));
        var path = DataStorageService.Instance().ProjectInstance.ProjectService.FilePath;
        DataStorageService.Instance().CloseProject();
        Assert.True(DataStorageService.Instance().OpenProject(path));
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(satisfy.Id, out var reopened));
        Assert.Equal((block2.Id, requirement.Id), (Shown(reopened!, "client"), Shown(reopened!, "supplier")));
        window.Close();
    }

    /// <summary>A 依赖 drawn between two blocks of a BDD: the block picked in its supplier row is where the line's end goes.</summary>
    [AvaloniaFact]
    public async Task A_supplier_picked_for_a_drawn_dependency_moves_the_line_s_end_to_it()
    {
        var vm = await DiagramKindsTests.OpenNewDiagram("8ae70f22-58f5-41b8-baa8-f21e09c39781");
        IElement Block(int x) => DiagramKindsTests.Draw(vm, "模块", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(x, 150))))[0];
        var (a, b, c) = (Block(150), Block(450), Block(750));
        var line = (ILine)DiagramKindsTests.Connect(vm, "依赖", a, b);
        Assert.True(line.TryGetDataItem(out DataItem dependency));
        Assert.True(c.TryGetDataItem(out DataItem block3));

        Row(dependency, "supplier").Value = block3.Id;
        Assert.Equal(block3.Id, dependency.TargetId);
        Assert.Equal(c.ID, line.End.AttachID);
    }
}
