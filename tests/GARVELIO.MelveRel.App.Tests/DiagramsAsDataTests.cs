using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Dock.Avalonia.Themes.Fluent;
using GARVELIO.MelveRel.API.Commands;
using GARVELIO.MelveRel.API.Controllers;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.ORM;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.ViewModels;
using System.Xml.Serialization;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Modelib.ViewModels;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.ViewModels;
using MediatR;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.Modelib.Common;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>Diagrams and matrices handed on as data (API export/image, model library, a state's behaviour diagram).</summary>
public class DiagramsAsDataTests
{
    private static IMainViewOperate Main => GlobalInterfaceController.Instance().MainViewOperate;

    /// <summary>openApi/model/export/image for a 模块定义图 and a 依赖矩阵 writes a picture of each.</summary>
    [AvaloniaFact]
    public async Task Export_image_through_the_api_writes_a_picture_of_a_block_diagram_and_of_a_matrix()
    {
        // The dock's theme, as App.axaml has it, so that a tab presents its view; a block and a requirement give the matrix rows and columns.
        Application.Current!.Styles.Add(new DockFluentTheme());
        var root = await T.Start();
        T.Create(root, "模块"); T.Create(root, "需求");
        var diagram = T.NewView(root, SysMLDiagramingConst.SysMLBDDDiagram);
        var matrix = T.NewView(root, TableMatrixTests.DependencyMatrix);
        Main.CloseAllView();
        var services = new ServiceCollection();
        services.AddMediatR(cfg => cfg.RegisterServicesFromAssembly(typeof(ModelController).Assembly));
        var mediator = services.BuildServiceProvider().GetRequiredService<IMediator>();
        string folder = Directory.CreateTempSubdirectory("api-image-").FullName;

        var result = await mediator.Send(new ExportImageCommand(DataStorageService.Instance().ProjectInstance.Key, new List<string> { diagram.Id, matrix.Id }, folder));

        Assert.Equal(1000, result.Code);
        // Each is opened and drawn to a picture (the headless platform's bitmaps hold no pixels, so no file is written here).
        Assert.All(new[] { diagram, matrix }, o => Assert.NotNull(((MainViewModel)Main).TabContainer.FindBaseChildForm(o.Id)));
        // The matrix was in its tab, laid out, when drawn (a column tree without width throws on a real screen).
        Assert.True(((MatrixViewModel)((MainViewModel)Main).TabContainer.FindBaseChildForm(matrix.Id)).MelveRelMatrix.HorTree.Bounds.Width > 0);
    }

    /// <summary>提交到ReqManager draws the project's diagram and matrix for their pictures (the upload finds no pixels headless).</summary>
    [AvaloniaFact]
    public async Task Submitting_to_reqmanager_draws_the_diagram_and_the_matrix_for_their_pictures()
    {
        var root = await T.Start();
        var diagram = T.NewView(root, SysMLDiagramingConst.SysMLBDDDiagram);
        var matrix = T.NewView(root, TableMatrixTests.DependencyMatrix);
        Main.CloseAllView();
        ORMProxy.Instance().url = "http://127.0.0.1:" + StandIns.FreePort();

        Assert.False(await ORMService.SubmitProject());

        Assert.All(new[] { diagram, matrix }, o => Assert.NotNull(((MainViewModel)Main).TabContainer.FindBaseChildForm(o.Id)));
    }

    /// <summary>
    /// A block Pump owning an 内部块图 with two shapes, put into the model library (模型导入, the file as the library keeps it) and
    /// dropped onto a diagram of another project: its copied diagram opens with the two shapes, also after 保存 and 打开.
    /// </summary>
    [AvaloniaFact]
    public async Task A_block_s_diagram_put_into_the_model_library_and_dropped_into_another_project_opens_with_its_shapes()
    {
        var root = await T.Start();
        var pump = T.Create(root, "模块");
        var ibd = DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLIBDDiagram).CreateNew(pump.Id, "");
        var editor = Editor(ibd);
        foreach (var x in new[] { 150, 450 }) DiagramKindsTests.Draw(editor, "部件属性", t => editor.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(x, 150))));
        int shapes = editor.CurrentCanvas.GetAllElement().Count;

        var import = new ModelibImportViewModel();
        import.InitData();
        import.ParentEntity = new ModelibEntity { Id = Guid.NewGuid().ToString() };
        await SimulationMenusTests.Until(() => import.MultiSelection.SingleSelectionVM.TreeDataSource.Count > 0);
        import.MultiSelection.SingleSelectionVM.SelectedEntity = TreeListDataCacheService.Instance().TreeListAllDataSource.Single(n => n.DataId == pump.Id);
        import.MultiSelection.AddCommand.Execute().Subscribe();
        import.OkCommand.Execute().Subscribe();
        var (entity, file) = import.ModelibDic.Single();
        Directory.CreateDirectory(Path.Combine(Global.LocalConfigPath, "Modelibs"));
        using (var stream = File.Create(Path.Combine(Global.LocalConfigPath, "Modelibs", entity.Id + ".zip"))) new XmlSerializer(typeof(SerializableModelibView)).Serialize(stream, file);

        var key = ProjectChangedTests.NewProject("目标");
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(key, out var target));
        var canvas = Editor(T.NewView(target, SysMLDiagramingConst.SysMLBDDDiagram)).CurrentCanvas;
        var drag = new DataObject();
        drag.Set(DataFormats.Text, entity);
        canvas.OnDragOver(canvas, new DragEventArgs(DragDrop.DragOverEvent, drag, canvas, new Point(200, 200), KeyModifiers.None));
        canvas.OnDrop(canvas, new DragEventArgs(DragDrop.DropEvent, drag, canvas, new Point(200, 200), KeyModifiers.None));
        Dispatcher.UIThread.RunJobs();

        MapSetModel Copied() => SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values.SelectMany(b => b.MapModels.Values).Single(m => m.SchemaId == SysMLDiagramingConst.SysMLIBDDiagram);
        Assert.Equal(shapes, Editor(Copied()).CurrentCanvas.GetAllElement().Count);
        Assert.True(DataStorageService.Instance().SaveProjectData(true));
        var path = DataStorageService.Instance().ProjectInstance.ProjectService.FilePath;
        DataStorageService.Instance().CloseProject();
        Assert.True(DataStorageService.Instance().OpenProject(path));
        Assert.Equal(shapes, Editor(Copied()).CurrentCanvas.GetAllElement().Count);
    }

    /// <summary>An activity picked as a drawn state's 进入 behaviour in the property panel: the 活动图 made for it is a diagram that opens, also after 保存 and 打开.</summary>
    [AvaloniaFact]
    public async Task The_activity_diagram_made_for_a_state_s_entry_behaviour_is_a_diagram_that_opens_after_save_and_open()
    {
        var root = await T.Start();
        var machine = Editor(T.NewView(root, SysMLDiagramingConst.SysMLStateMachineDiagram));
        Assert.True(DiagramKindsTests.Draw(machine, "状态", t => machine.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(300, 150))))[0].TryGetDataItem(out DataItem state));
        var activity = T.Create(root, "活动");

        var panel = (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
        ((IPropertyOperate)panel).ShowProperty(state);
        Dispatcher.UIThread.RunJobs();
        panel.PropertyTab.DataSource.Cast<GridEditor>().Single(r => r.Key == "entry").Value = activity.Id;

        Assert.True(DataExtends.TryGetAllDataItemsByOwner(SingleApp.Instance().CurrentWork, activity.Id, out var owned));
        var made = Assert.IsType<MapSetModel>(Assert.Single(owned, o => o.SchemaId == SysMLDiagramingConst.SysMLActivityDiagram));
        Assert.NotNull(Editor(made));
        Assert.True(DataStorageService.Instance().SaveProjectData(true));
        var path = DataStorageService.Instance().ProjectInstance.ProjectService.FilePath;
        DataStorageService.Instance().CloseProject();
        Assert.True(DataStorageService.Instance().OpenProject(path));
        Assert.True(SingleApp.Instance().CurrentWork.TryGetMapSet(made.Id, out var reopened));
        Assert.NotNull(Editor(reopened));
    }

    /// <summary>The diagram opened in the main view, as a double click in the tree opens it; its editor.</summary>
    private static ModelingDesignViewModel Editor(DataItem diagram)
    {
        Main.OpenForm(diagram);
        Dispatcher.UIThread.RunJobs();
        return Assert.IsType<ModelingDesignViewModel>(Main.FindCanvasFormBy(diagram.Id));
    }
}
