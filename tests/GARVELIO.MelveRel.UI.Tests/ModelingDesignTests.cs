/*
 * Tests the diagram editor view model ModelingDesignViewModel: loading a class diagram's
 * definition and toolbox, opening the diagram on a canvas through the view, opening read-only when
 * the diagram type is not defined, the font-family command's effect on a selected shape, and
 * creating a shape from the target menu of a reversed line. ClassDiagramProject() replaces the
 * diagram set and loads a project with one map set of type "md.class". It can also define a base
 * diagram and a class diagram whose toolbox has its own group, a group from the base diagram and a
 * group from an undefined diagram. The last test registers element types once, adds toolbar and
 * sidebar entries, and calls the non-public line-target handler through reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.Models;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Views;
using Xunit;

namespace GARVELIO.MelveRel.UI.Tests;

public class ModelingDesignTests
{
    /// <summary>
    /// A project holding one class diagram (map set "md.map" of the custom diagram "md.class"), whose
    /// toolbox has a group of its own and a group taken from the base diagram "md.base".
    /// </summary>
    private static MapSetModel ClassDiagramProject(bool defineDiagram = true)
    {
        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        var diagrams = new DiagramMode();
        if (defineDiagram)
        {
            // The base diagram's "common" group is expanded; the class diagram refers to it with
            // IsExpanded false.
            var baseDiagram = new DiagramObject { Id = "md.base" };
            baseDiagram.ToolBarConfiguration.ToolBarGroups.Add(new ToolBarGroup { Id = "common", Name = "公共", IsExpanded = true });
            var classDiagram = new DiagramObject { Id = "md.class", Name = "类图", BaseType = UMLDiagramType.ClassDiagram };
            classDiagram.ToolBarConfiguration.ToolBarGroups.Add(new ToolBarGroup { Id = "class", Name = "类" });
            classDiagram.ToolBarConfiguration.ToolBarGroups.Add(new ToolBarGroup { Id = "common", FromDiagram = "md.base", IsExpanded = false });
            // "md.none" is never defined, so this group is expected to be left out of the toolbox.
            classDiagram.ToolBarConfiguration.ToolBarGroups.Add(new ToolBarGroup { Id = "missing", FromDiagram = "md.none" });
            diagrams.DiagramItems.Add(baseDiagram);
            diagrams.DiagramItems.Add(classDiagram);
        }
        work.ChangeDiagram(diagrams);
        var project = ProjectFiles.Project("md");
        var map = new MapSetModel { Id = "md.map", Value = "主类图", OwnerId = "md.pkg", SchemaId = "md.class" };
        // The map set is stored in the MapModels of package "md.pkg", which is also its OwnerId.
        project.ProjectBusiness["md.pkg"].MapModels[map.Id] = map;
        SingleApp.Instance().CurrentWork.ChangeProject(project);
        return map;
    }

    [AvaloniaFact]
    public void Opening_a_class_diagram_loads_its_definition_and_toolbox()
    {
        var map = ClassDiagramProject();
        var vm = new ModelingDesignViewModel();

        vm.InitData(map, false);

        Assert.Equal("md.map", vm.ID);
        Assert.Equal("主类图", vm.Caption);
        Assert.True(vm.IsEnabled);
        Assert.Same(map, vm.CurrentMapsetModel);
        // The group taken from the base diagram keeps this diagram's expansion; a group from a
        // diagram that is not defined is left out.
        Assert.Equal(new[] { "class", "common" }, vm.ToolBarGroups.Select(o => o.Id));
        Assert.False(vm.ToolBarGroups.Single(o => o.Id == "common").IsExpanded);
    }

    [AvaloniaFact]
    public void The_view_opens_the_diagram_on_its_canvas()
    {
        var map = ClassDiagramProject();
        var vm = new ModelingDesignViewModel();
        vm.InitData(map, false);
        var view = new GARVELIO.MelveRel.UI.Views.ModelingDesignView { DataContext = vm };

        // InitUI is expected to create the canvas with the map set id as DiagramID and Normal
        // permission.
        view.InitUI();

        Assert.NotNull(vm.CurrentCanvas);
        Assert.Equal("md.map", vm.CurrentCanvas.DiagramID);
        Assert.Equal(PermissionType.Normal, vm.CurrentCanvas.PermissionType);
    }

    [AvaloniaFact]
    public void A_diagram_without_definition_opens_read_only_with_no_toolbox()
    {
        var map = ClassDiagramProject(defineDiagram: false);
        var vm = new ModelingDesignViewModel();

        // With no definition for "md.class", InitData leaves the view model disabled and
        // ToolBarGroups null, while the caption still comes from the map set.
        vm.InitData(map, true);

        Assert.Equal("主类图", vm.Caption);
        Assert.False(vm.IsEnabled);
        Assert.Null(vm.ToolBarGroups);
    }

    [AvaloniaFact]
    public void The_font_family_button_does_not_fold_the_selected_shape()
    {
        // The canvas gets read, create, update and delete permission so that a shape can be
        // created and selected on it.
        var vm = new ModelingDesignViewModel { CurrentCanvas = new Diagram { PermissionType = PermissionType.Read | PermissionType.Create | PermissionType.Update | PermissionType.Delete } };
        var shape = (BaseMetaClass)vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(null, "c", "c", typeof(BaseMetaClass), new Point(200, 150)))[0];
        // Selecting all elements selects the one shape before the command runs.
        vm.CurrentCanvas.SetSelectedAllElement();

        vm.FontFamilyCommand.Execute().Subscribe();

        Assert.True(shape.IsExtendState);
    }

    [AvaloniaFact]
    public void A_shape_picked_from_the_target_menu_of_a_reversed_sidebar_line_gets_the_line_reversed()
    {
        // ElementTypeSet is shared across tests, so the two types are registered only if
        // md.rectangle is not found yet.
        var types = CustomizationCache.ElementTypeSet;
        if (types.GetElementType("md.rectangle") == null)
        {
            types.AddElement(new ElementType("Shape", "Rectangle", "md.rectangle", typeof(Rectangle)));
            types.AddElement(new ElementType("Line", "LineMeta", "md.line", typeof(LineMeta)));
        }
        var map = ClassDiagramProject();
        var classDiagram = (DiagramObject)SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems.Single(o => o.Id == "md.class");
        var rectButton = new ToolBarButton { Id = "md.rect", Name = "矩形", MapType = "md.rectangle" };
        // Opposite is set on the line button that the sidebar and the handler use below.
        var lineButton = new ToolBarButton { Id = "md.flow", MapType = "md.line", Opposite = true };
        classDiagram.ToolBarConfiguration.ToolBarGroups[0].ToolBarButtons.AddRange(new[] { rectButton, lineButton });
        // Sidebar template: from a md.rect shape, a md.flow line may target md.rect, which gives
        // the target menu one entry.
        classDiagram.SidebarConfiguration.SidebarTemplates.Add(new SidebarTemplate { MapType = "md.rect", SidebarPathTargets = { new SidebarPathTarget { PathType = "md.flow", Targets = new List<string> { "md.rect" } } } });
        var vm = new ModelingDesignViewModel();
        vm.InitData(map, false);
        vm.CurrentCanvas = new Diagram { PermissionType = PermissionType.Read | PermissionType.Create | PermissionType.Update | PermissionType.Delete };
        new Window { Content = vm.CurrentCanvas }.Show();
        var source = vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(null, "", "", "md.rectangle", new Point(100, 100)))[0];
        // A temporary md.line from (150, 100) to (400, 100), starting just right of the source
        // shape at (100, 100).
        var tempLine = new LineMeta { TypeID = "md.line", TempPsWhenCreating = new[] { new Point(150, 100), new Point(400, 100) } };
        // currentSidebarItem is private and is set through reflection to a sidebar item whose Tag
        // is the reversed line button.
        typeof(ModelingDesignViewModel).GetField("currentSidebarItem", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(vm, new SidebarItem { Tag = lineButton });
        ContextMenu? menu = null;
        // A class handler captures the context menu opened during the call; disposing the
        // subscription removes the handler afterwards.
        using (ContextMenu.OpenedEvent.AddClassHandler<ContextMenu>((m, e) => menu = m))
        {
            // The click lands at (420, 100), away from the source shape at (100, 100), and a
            // context menu is expected to open.
            typeof(ModelingDesignViewModel).GetMethod("Canvas_TempLineTargetClicked", BindingFlags.Instance | BindingFlags.NonPublic)!
                .Invoke(vm, new object[] { source, tempLine, new Point(420, 100), false });
        }

        // Clicking the single entry is expected to create the new shape and the line.
        menu!.Items.OfType<MenuItem>().Single().RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));

        var line = vm.CurrentCanvas.GetAllElement(true).OfType<ILine>().Single();
        // The line is reversed: it starts at the new shape and ends at the source.
        Assert.NotEqual(source.ID, line.Start.AttachElem.ID);
        Assert.Equal(source.ID, line.End.AttachElem.ID);
    }
}
