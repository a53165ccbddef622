using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.UI.DiagramModeling;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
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
            var baseDiagram = new DiagramObject { Id = "md.base" };
            baseDiagram.ToolBarConfiguration.ToolBarGroups.Add(new ToolBarGroup { Id = "common", Name = "公共", IsExpanded = true });
            var classDiagram = new DiagramObject { Id = "md.class", Name = "类图", BaseType = UMLDiagramType.ClassDiagram };
            classDiagram.ToolBarConfiguration.ToolBarGroups.Add(new ToolBarGroup { Id = "class", Name = "类" });
            classDiagram.ToolBarConfiguration.ToolBarGroups.Add(new ToolBarGroup { Id = "common", FromDiagram = "md.base", IsExpanded = false });
            classDiagram.ToolBarConfiguration.ToolBarGroups.Add(new ToolBarGroup { Id = "missing", FromDiagram = "md.none" });
            diagrams.DiagramItems.Add(baseDiagram);
            diagrams.DiagramItems.Add(classDiagram);
        }
        work.ChangeDiagram(diagrams);
        var project = ProjectFiles.Project("md");
        var map = new MapSetModel { Id = "md.map", Value = "主类图", OwnerId = "md.pkg", SchemaId = "md.class" };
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

        vm.InitData(map, true);

        Assert.Equal("主类图", vm.Caption);
        Assert.False(vm.IsEnabled);
        Assert.Null(vm.ToolBarGroups);
    }

    [AvaloniaFact]
    public void The_font_family_button_does_not_fold_the_selected_shape()
    {
        var vm = new ModelingDesignViewModel { CurrentCanvas = new Diagram { PermissionType = PermissionType.Read | PermissionType.Create | PermissionType.Update | PermissionType.Delete } };
        var shape = (BaseMetaClass)vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(null, "c", "c", typeof(BaseMetaClass), new Point(200, 150)))[0];
        vm.CurrentCanvas.SetSelectedAllElement();

        vm.FontFamilyCommand.Execute().Subscribe();

        Assert.True(shape.IsExtendState);
    }
}
