using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.UI.DiagramModeling;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.GarleRen.Element.UI;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A shape drawn onto another attaches to it; a 下拉框 takes the items typed in its items row.</summary>
public class ControlAttachAndComboItemsTests
{
    /// <summary>The toolbox button clicked, then a click of the mouse on the canvas at a scene point: the shape the canvas made there.</summary>
    private static IElement Place(ModelingDesignViewModel vm, string caption, Point scene)
    {
        var canvas = vm.CurrentCanvas;
        var window = (Window)canvas.GetVisualRoot()!;
        var before = canvas.GetAllElement().Select(e => e.ID).ToHashSet();
        DiagramKindsTests.Draw(vm, caption, _ => Array.Empty<IElement>());
        var at = canvas.TranslatePoint(canvas.GetDiagramPtByScenePt(scene), window)!.Value;
        window.MouseMove(at);
        AvaloniaHeadlessPlatform.ForceRenderTimerTick();
        Dispatcher.UIThread.RunJobs();
        window.MouseDown(at, MouseButton.Left);
        window.MouseUp(at, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
        return Assert.Single(canvas.GetAllElement(), e => e is IShape and not ITextMeta && !before.Contains(e.ID));
    }

    [AvaloniaFact]
    public async Task A_check_box_drawn_inside_a_frame_is_attached_to_the_frame()
    {
        var vm = await DiagramKindsTests.OpenNewDiagram(OtherDiagramingConst.UIDiagram);
        var frame = Place(vm, "框架", new Point(300, 250));

        var box = (IShape)Place(vm, "复选框", frame.GetSceneRectangle().Center);

        Assert.Equal(frame.ID, box.AttachID);
    }

    [AvaloniaFact]
    public async Task A_combo_box_takes_the_items_typed_in_its_items_row()
    {
        var vm = await DiagramKindsTests.OpenNewDiagram(OtherDiagramingConst.UIDiagram);
        var combo = (SimComboBox)Place(vm, "下拉框", new Point(300, 250));

        // The drawn 下拉框 is focused, so the panel shows its rows; two lines typed in the items row's box, which then loses the focus.
        var panel = (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
        var row = Assert.IsType<MultilineTextInputEditor>(Assert.Single(panel.PropertyTab.DataSource.Cast<GridEditor>(), r => r.Key == "items"));
        var box = ((Grid)row.EditControl).Children.OfType<TextBox>().Single();
        box.Text = "Low" + box.NewLine + "High";
        box.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(InputElement.LostFocusEvent));
        Dispatcher.UIThread.RunJobs();

        Assert.Equal(new[] { "Low", "High" }, combo.Items);
    }
}
