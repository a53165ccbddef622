using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using MelveRel.Controls.Matrix.Models;
using Newtonsoft.Json;
using Xunit;

namespace GARVELIO.MelveRel.UI.Tests;

public class MatrixTests
{
    private const string ClassSchema = "mx-Class";

    /// <summary>
    /// An open project: package "pkg" with classes A, B, C and a dependency A→B; the matrix takes
    /// classes in "pkg" as rows and columns and the dependency as its criterion.
    /// </summary>
    private static (MatrixViewModel Vm, MatrixView View) OpenMatrix(int showType = -1, int direction = -1)
    {
        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        var schemas = new SchemaModelItem();
        schemas.SchemaDatas.Add(new SchemaDataItem { Id = ClassSchema, Name = "Class", NameAs = "Class", Properties = new List<SchemaPropertyItem>() });
        work.ChangeSchema(schemas);
        work.ChangeCustomization(new CustomizationMode());
        work.ChangeDiagram(new DiagramMode());

        var criteria = new List<RelationLineItem> { new RelationLineItem { Id = "mx-Dependency", Caption = "依赖", Direction = "源到目标", ClassicName = "关系", IsApply = true } };
        var matrix = new DataItem { Id = "matrix", Value = "Matrix", OwnerId = "pkg", SchemaId = "mx-Matrix" };
        foreach (var (name, value) in new[] { ("rowScope", "pkg"), ("columnScope", "pkg"), ("rowElementType", ClassSchema), ("columnElementType", ClassSchema), ("dependencyCriteria", JsonConvert.SerializeObject(criteria)) })
        {
            matrix.DataProperties.Add(new DataProperty { Id = "matrix." + name, OwnerId = "matrix", SchemaId = name, Value = value });
        }
        work.ChangeProject(ProjectFiles.Project("p",
            new DataItem { Id = "pkg", Value = "Pkg", OwnerId = "p", SchemaId = "mx-Package" },
            new DataItem { Id = "A", Value = "A", OwnerId = "pkg", SchemaId = ClassSchema },
            new DataItem { Id = "B", Value = "B", OwnerId = "pkg", SchemaId = ClassSchema },
            new DataItem { Id = "C", Value = "C", OwnerId = "pkg", SchemaId = ClassSchema },
            new DataItem { Id = "AB", Value = "ab", OwnerId = "pkg", SchemaId = "mx-Dependency", SourceId = "A", TargetId = "B" },
            matrix));

        var vm = new MatrixViewModel { SelectShowTypeIndex = showType, SelectDirectionIndex = direction };
        vm.InitData(matrix, false);
        var view = new MatrixView { DataContext = vm };
        var window = new Window { Content = view, Width = 800, Height = 600 };
        window.Show();
        view.InitUI();
        Dispatcher.UIThread.RunJobs();
        return (vm, view);
    }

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
        var relation = Assert.Single(control.GetAllDataRelation());
        Assert.Equal(("AB", "A", "B", "依赖"), (relation.ID, relation.SrcID, relation.TrgID, relation.RelationName));
        Assert.Equal(new[] { "AB" }, control.GetSelectedCellRelations(row, col).Select(o => o.ID));
        Assert.Empty(control.GetSelectedCellRelations(control.GetVerNodes().Single(o => o.ID == "C"), col));
    }

    [AvaloniaFact]
    public void Showing_only_the_specified_endpoints_keeps_the_sources_as_rows_and_the_targets_as_columns()
    {
        // Show type 1 = only the specified endpoints; direction 0 = row to column.
        var (vm, _) = OpenMatrix(showType: 1, direction: 0);

        Assert.Equal(new[] { "A" }, Ids(vm.MelveRelMatrix.GetVerNodes()));
        Assert.Equal(new[] { "B" }, Ids(vm.MelveRelMatrix.GetHorNodes()));
    }
}
