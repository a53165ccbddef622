/*
 * Tests the dependency matrix view and its presentation mode. OpenProject() writes and reloads an
 * empty node-order file, installs schemas, a matrix customization and a DiagramMatrix entry, and
 * marks the matrix metaclass as a Diagram through CurrentService's non-public
 * GeneralizationRelations. It then loads a project with three classes, one dependency and a matrix
 * item whose scope, element types and JSON criteria are data properties. OpenMatrix() initializes
 * MatrixViewModel with that item, shows its view in an 800×600 window, builds the UI and drains
 * the dispatcher. The tests read rows, columns and cells, change the show type and direction,
 * clear the criteria, and present the matrix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.UI.Presentation.ViewModels;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using MelveRel.Controls.Matrix.Models;
using Newtonsoft.Json;
using Xunit;

namespace GARVELIO.MelveRel.UI.Tests;

public class MatrixTests
{
    /// <summary>
    /// Schema id of the three classes and of both the row and the column element types.
    /// </summary>
    private const string ClassSchema = "mx-Class";

    /// <summary>
    /// An open project: package "pkg" with classes A, B, C and a dependency A→B; the matrix takes
    /// classes in "pkg" as rows and columns and the dependency as its criterion.
    /// </summary>
    private static DataItem OpenProject()
    {
        // The node order (Configer/default.nog) that the row and column sort reads; empty here.
        var order = (NodeOrderFileResourceService)SingleApp.Instance().ResourceManager.NodeOrderFileResourceService;
        Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "Configer"));
        // The Configer folder is created first so that WriteTo has a directory for default.nog;
        // InitalizeService then reads the file back.
        order.WriteTo(new OrderMode { NodeOrderModes = new List<NodeOrderMode>() }, Path.Combine(AppContext.BaseDirectory, "Configer", "default.nog"));
        order.InitalizeService();

        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        var schemas = new SchemaModelItem();
        schemas.SchemaDatas.Add(new SchemaDataItem { Id = ClassSchema, Name = "Class", NameAs = "Class", Properties = new List<SchemaPropertyItem>() });
        // The matrix's own type: a diagram whose custom diagram is a matrix.
        schemas.SchemaDatas.Add(new SchemaDataItem { Id = "mx-Diagram", Name = "Diagram", NameAs = "Diagram", Properties = new List<SchemaPropertyItem>() });
        schemas.SchemaDatas.Add(new SchemaDataItem { Id = "mx-MatrixMeta", Name = "Matrix", NameAs = "Matrix", Origin = (int)SchemaOrigin.Standard, Properties = new List<SchemaPropertyItem>() });
        work.ChangeSchema(schemas);
        var customizations = new CustomizationMode();
        customizations.Customizations.Add(new CustomizationItem { Id = "mx-Matrix", Caption = "Matrix", CustomizationTarget = new[] { "mx-MatrixMeta" } });
        work.ChangeCustomization(customizations);
        var diagrams = new DiagramMode();
        // The DiagramMatrix entry has the same id "mx-Matrix" as the customization above.
        diagrams.DiagramItems.Add(new DiagramMatrix { Id = "mx-Matrix", MetaType = "DiagramMatrix" });
        work.ChangeDiagram(diagrams);
        var generalizations = (Dictionary<string, HashSet<string>>)typeof(CurrentService)
            .GetProperty("GeneralizationRelations", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(work)!;
        // The set holds the metaclass itself as well as mx-Diagram.
        generalizations["mx-MatrixMeta"] = new HashSet<string> { "mx-MatrixMeta", "mx-Diagram" };

        // One criterion: the type "mx-Dependency" applied from source to target. It is stored as
        // JSON in the matrix's dependencyCriteria property.
        var criteria = new List<RelationLineItem> { new RelationLineItem { Id = "mx-Dependency", Caption = "依赖", Direction = "源到目标", ClassicName = "关系", IsApply = true } };
        var matrix = new DataItem { Id = "matrix", Value = "Matrix", OwnerId = "pkg", SchemaId = "mx-Matrix" };
        foreach (var (name, value) in new[] { ("rowScope", "pkg"), ("columnScope", "pkg"), ("rowElementType", ClassSchema), ("columnElementType", ClassSchema), ("dependencyCriteria", JsonConvert.SerializeObject(criteria)) })
        {
            // Each property id is the matrix id plus the property name, and SchemaId carries the
            // name itself.
            matrix.DataProperties.Add(new DataProperty { Id = "matrix." + name, OwnerId = "matrix", SchemaId = name, Value = value });
        }
        // Dependency AB runs from A to B, so of the nine cells only row A, column B holds a
        // relation.
        work.ChangeProject(ProjectFiles.Project("p",
            new DataItem { Id = "pkg", Value = "Pkg", OwnerId = "p", SchemaId = "mx-Package" },
            new DataItem { Id = "A", Value = "A", OwnerId = "pkg", SchemaId = ClassSchema },
            new DataItem { Id = "B", Value = "B", OwnerId = "pkg", SchemaId = ClassSchema },
            new DataItem { Id = "C", Value = "C", OwnerId = "pkg", SchemaId = ClassSchema },
            new DataItem { Id = "AB", Value = "ab", OwnerId = "pkg", SchemaId = "mx-Dependency", SourceId = "A", TargetId = "B" },
            matrix));
        // 程序载入时建立的图标表
        GARVELIO.MelveRel.DataService.ImageProvider.Instance().InitData();
        return matrix;
    }

    private static (MatrixViewModel Vm, MatrixView View) OpenMatrix()
    {
        var matrix = OpenProject();
        var vm = new MatrixViewModel();
        vm.InitData(matrix, false);
        var view = new MatrixView { DataContext = vm };
        var window = new Window { Content = view, Width = 800, Height = 600 };
        window.Show();
        view.InitUI();
        Dispatcher.UIThread.RunJobs();
        return (vm, view);
    }

    /// <summary>
    /// Ids drops virtual nodes and sorts the ids, so the assertions depend neither on display order
    /// nor on virtual nodes.
    /// </summary>
    private static string[] Ids(MatrixTreeNode[] nodes) =>
        nodes.Where(o => !o.IsVirtualNode).Select(o => o.ID).OrderBy(o => o).ToArray();

    [AvaloniaFact]
    public void A_matrix_shows_the_relation_between_two_elements_in_their_cell()
    {
        var (vm, _) = OpenMatrix();
        var control = vm.MelveRelMatrix;
        var row = control.GetVerNodes().Single(o => o.ID == "A");
        var col = control.GetHorNodes().Single(o => o.ID == "B");

        Assert.Equal(new[] { "A", "B", "C" }, Ids(control.GetVerNodes()));
        Assert.Equal(new[] { "A", "B", "C" }, Ids(control.GetHorNodes()));
        // The dependency is the only relation, and its RelationName is the criterion's Caption
        // "依赖".
        var relation = Assert.Single(control.GetAllDataRelation());
        Assert.Equal(("AB", "A", "B", "依赖"), (relation.ID, relation.SrcID, relation.TrgID, relation.RelationName));
        Assert.Equal(new[] { "AB" }, control.GetSelectedCellRelations(row, col).Select(o => o.ID));
        // Row C and column B share no relation, so their cell is empty.
        Assert.Empty(control.GetSelectedCellRelations(control.GetVerNodes().Single(o => o.ID == "C"), col));
    }

    [AvaloniaFact]
    public void Showing_only_the_specified_endpoints_keeps_the_rows_and_columns_a_relation_joins_whichever_end_each_is()
    {
        var (vm, _) = OpenMatrix();
        // Show type 1 = only the specified endpoints; direction 0 = row to column; then the refresh
        // that a changed matrix setting triggers.
        vm.SelectShowTypeIndex = 1;
        vm.SelectDirectionIndex = 0;
        ((GARVELIO.MelveRel.Interface.ITableMatrixOperate)vm).RefreshDatas();
        // RunJobs lets the refresh finish before the nodes are read.
        Dispatcher.UIThread.RunJobs();

        // A → B joins row A with column B and row B with column A; C has no relation.
        Assert.Equal(new[] { "A", "B" }, Ids(vm.MelveRelMatrix.GetVerNodes()));
        Assert.Equal(new[] { "A", "B" }, Ids(vm.MelveRelMatrix.GetHorNodes()));
    }

    [AvaloniaFact]
    public void A_matrix_whose_dependency_criteria_were_cleared_shows_no_criteria()
    {
        var (vm, _) = OpenMatrix();
        // What choosing no criteria stores: an empty string serialized as JSON.
        SingleApp.Instance().CurrentWork.TryGetDataItem("matrix", out DataItem matrix);
        // The stored value is the JSON string literal of an empty string, not an empty list.
        matrix.DataProperties.Single(o => o.SchemaId == "dependencyCriteria").Value = JsonConvert.SerializeObject(string.Empty);

        ((GARVELIO.MelveRel.Interface.ITableMatrixOperate)vm).RefreshCondition("dependencyCriteria");

        // After the refresh RelationData is the empty string.
        Assert.Equal("", vm.RelationData);
    }

    [AvaloniaFact]
    public void Presenting_a_matrix_opens_it_without_its_header_and_toolbar()
    {
        var matrix = OpenProject();
        var vm = new PresentationViewModel();
        var window = new PresentationView(vm);
        // The window is shown before InitData, so the matrix is opened in a tab container that is
        // already displayed.
        window.Show();

        vm.InitData(matrix);
        Dispatcher.UIThread.RunJobs();

        // Exactly one child form is opened, and it is a MatrixViewModel.
        var shown = Assert.IsType<MatrixViewModel>(Assert.Single(vm.TabContainer.FindAllBaseChildForm()));
        Assert.Equal("Matrix", shown.Caption);
        Assert.False(shown.IsVisibleHead);
        Assert.False(shown.IsVisibleToolBar);
    }
}
