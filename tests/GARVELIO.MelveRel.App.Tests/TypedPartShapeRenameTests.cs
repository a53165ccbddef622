/*
 * Checks in-place renaming of a typed part property on an internal block diagram. A Wheel block
 * and a Car block are made, a rear part typed by Wheel is placed on Car's diagram, and two renames
 * are typed through the window's keyboard, checking each time the part's name, its type and the
 * number of items under the root. A single undo must then restore the name from before the second
 * rename.
 */
using Avalonia;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Threading;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.UI.DiagramModeling;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;
using V = GARVELIO.MelveRel.App.Tests.ValidationRunTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A typed property renamed on its shape keeps its type; the box opens on the name, and `name : Type` takes the existing type.</summary>
public class TypedPartShapeRenameTests
{
    /// <summary>
    /// Car's 内部模块图 with rear : Wheel: F2, `front : Wheel`, Enter, then F2, End, `2`, Enter: the part reads front, then front2,
    /// still typed by Wheel, no new block; one 撤销 takes back the second rename.
    /// </summary>
    [AvaloniaFact]
    public async Task A_typed_part_renamed_on_its_shape_keeps_its_type()
    {
        // Themes are added before the project starts so the diagram and the rename editor have
        // their styles.
        Application.Current!.Styles.Add(new Dock.Avalonia.Themes.Fluent.DockFluentTheme());
        Application.Current.Styles.Add(new StyleInclude(new Uri("avares://GARVELIO.MelveRel.App.Tests/")) { Source = new Uri("avares://AvaloniaEdit/Themes/Fluent/AvaloniaEdit.xaml") });
        var root = await T.Start();
        var wheel = T.Create(root, "模块");
        wheel.Value = "Wheel";
        var car = T.Create(root, "模块");
        var diagram = T.NewView(car, SysMLDiagramingConst.SysMLIBDDiagram);
        // The part is created directly under Car and typed by setting its type property to Wheel's
        // id.
        var part = V.Create("PartProperty", car.Id);
        part.Value = "rear";
        V.SetProperty(part, "type", wheel.Id);
        var main = GlobalInterfaceController.Instance().MainViewOperate;
        main.OpenForm(diagram);
        Dispatcher.UIThread.RunJobs();
        var vm = (ModelingDesignViewModel)main.FindCanvasFormBy(diagram.Id);
        var shape = ConnectorItemFlowTests.Drop(vm, part, new Point(250, 250));
        // The root's child count before renaming; an unchanged count shows that no new block was
        // made for the typed name.
        var items = SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(root.Id, out List<DataItem>? before) ? before!.Count : 0;
        (string, string, int) Part()
        {
            // Name, type id and root child count are read together so each step is checked with
            // one equality.
            Assert.True(SingleApp.Instance().CurrentWork.TryGetDataProperty(part, "type", out var type));
            SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(root.Id, out List<DataItem>? now);
            return (part.Value, type!.Value, now!.Count);
        }

        ShapeInPlaceRenameTests.F2(vm, shape);
        // name : Type text with an existing type name: the part is renamed to front and keeps
        // Wheel as its type.
        T.window.KeyTextInput("front : Wheel");
        T.window.KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.None);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(("front", wheel.Id, items), Part());

        ShapeInPlaceRenameTests.F2(vm, shape);
        // End moves the caret past front, so typing 2 gives front2 instead of replacing the name.
        T.window.KeyPressQwerty(PhysicalKey.End, RawInputModifiers.None);
        T.window.KeyTextInput("2");
        T.window.KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.None);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(("front2", wheel.Id, items), Part());
        // One undo must take back only the second rename, leaving front still typed by Wheel.
        WholeCommandService.Instance().Undo();
        Assert.Equal(("front", wheel.Id, items), Part());
    }
}
