/*
 * Tests for the relation map, table, matrix views and the part selection of the create-instance
 * dialog. OpenProject seeds the shared work with two schemas, each with a customization whose id
 * is "c:" plus the schema id. It also puts a fresh diagram mode and project "p" in place, with
 * every item in the one package "p.pkg". Tests add their own items, such as a map, a table or
 * parts, through the extra parameter. Private members of the view models and views are reached by
 * reflection, so renaming them breaks these tests. The relation tests rely on the links A→B, C→A
 * and A→D among the seeded items.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.GarleRen.Business;
using MelveRel.DiagramMap.GarleRen.Element.Relation;
using Xunit;

namespace GARVELIO.MelveRel.UI.Tests;

public class RelationMapTableAndPartTests
{
    /// <summary>
    /// Schema id of the row type A, B and C. The part tests use "c:" plus these ids, the matching
    /// customization ids, as item schema ids.
    /// </summary>
    private const string ClassSchema = "rt-Class";
    private const string PropertySchema = "rt-Property";

    /// <summary>
    /// An open project: package item "pkg" holding classes A, B, C, a link A→B and a link C→A,
    /// and D (of the map's own schema) linked from A.
    /// </summary>
    private static void OpenProject(params DataItem[] extra)
    {
        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        var schemas = new SchemaModelItem();
        var customizations = new CustomizationMode();
        foreach (var (id, name) in new[] { (ClassSchema, "Class"), (PropertySchema, "Property") })
        {
            schemas.SchemaDatas.Add(new SchemaDataItem { Id = id, Name = name, NameAs = name, Properties = new List<SchemaPropertyItem>() });
            // Each customization targets its own schema. Its id "c:" + schema id is what parts and
            // property types refer to below.
            customizations.Customizations.Add(new CustomizationItem { Id = "c:" + id, Caption = name, CustomizationTarget = new[] { id } });
        }
        work.ChangeSchema(schemas);
        work.ChangeCustomization(customizations);
        // Replacing the diagram mode with an empty one keeps diagram state from an earlier test in
        // the shared work out of this one.
        work.ChangeDiagram(new DiagramMode());

        // "pkg" is an item owning the others, distinct from the package "p.pkg" that
        // ProjectFiles.Project creates. The three dependency items carry SourceId and TargetId.
        var items = new List<DataItem>
        {
            new DataItem { Id = "pkg", Value = "Pkg", OwnerId = "p", SchemaId = "rt-Package" },
            new DataItem { Id = "A", Value = "A", OwnerId = "pkg", SchemaId = ClassSchema },
            new DataItem { Id = "B", Value = "B", OwnerId = "pkg", SchemaId = ClassSchema },
            new DataItem { Id = "C", Value = "C", OwnerId = "pkg", SchemaId = ClassSchema },
            new DataItem { Id = "D", Value = "D", OwnerId = "pkg", SchemaId = "rt-Map" },
            new DataItem { Id = "AB", Value = "ab", OwnerId = "pkg", SchemaId = "rt-Dependency", SourceId = "A", TargetId = "B" },
            new DataItem { Id = "CA", Value = "ca", OwnerId = "pkg", SchemaId = "rt-Dependency", SourceId = "C", TargetId = "A" },
            new DataItem { Id = "AD", Value = "ad", OwnerId = "pkg", SchemaId = "rt-Dependency", SourceId = "A", TargetId = "D" },
        };
        items.AddRange(extra);
        // Every item, the extras included, lands in the single package of project "p".
        work.ChangeProject(ProjectFiles.Project("p", items.ToArray()));
    }

    /// <summary>
    /// Searches every package of the open project. Single throws when the id is absent or present
    /// twice.
    /// </summary>
    private static DataItem Item(string id) =>
        SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values.SelectMany(o => o.DataModels.Values).Single(o => o.Id == id);

    /// <summary>
    /// Builds a map whose context element is A and runs the private relation build for A with one
    /// rt-Dependency line in the given direction. It returns the ids of A's direct children,
    /// sorted.
    /// </summary>
    private static List<string> RelatedTo(string direction)
    {
        var map = new DataItem { Id = "map", Value = "Map", OwnerId = "pkg", SchemaId = "rt-Map" };
        map.DataProperties.Add(new DataProperty { Id = "map.ctx", OwnerId = "map", SchemaId = "contextElement", Value = "A" });
        OpenProject(map);
        var vm = new RelationMapViewModel();
        vm.InitData(map, false);
        var relations = new List<RelationLineItem> { new RelationLineItem { Id = "rt-Dependency", Caption = "依赖", Direction = direction } };
        // D is in the range and linked from A, yet the first direction yields only B. D, which has
        // the map schema "rt-Map", is therefore left out of the result.
        var range = new[] { "A", "B", "C", "D" }.Select(Item).ToList();

        // LoadDataSource starts every build with an empty legend list.
        typeof(RelationMapViewModel).GetField("_actualRelationLinePatterns", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(vm, new List<RelationLinePattern>());
        var build = typeof(RelationMapViewModel).GetMethod("GetRelationItem", BindingFlags.Instance | BindingFlags.NonPublic)!;
        // The arguments are root item A, the candidate range, the integer 1, the chosen relation
        // lines and two empty relation line lists.
        var root = (RelationItem)build.Invoke(vm, new object[] { Item("A"), range, 1, relations, new List<RelationLineItem>(), new List<RelationLineItem>() })!;

        // Sorting makes the assertions independent of the order in which children are added.
        return root.Items.Cast<RelationItem>().Select(o => o.BusinessID).OrderBy(o => o).ToList();
    }

    [AvaloniaFact]
    public void A_relation_map_follows_the_links_of_the_context_element_in_the_chosen_direction()
    {
        // With A as the context element: the first direction follows A→B (A→D is left out), the
        // second follows C→A back to C, and the third gives both.
        Assert.Equal(new[] { "B" }, RelatedTo("源到目标"));
        Assert.Equal(new[] { "C" }, RelatedTo("目标到源"));
        Assert.Equal(new[] { "B", "C" }, RelatedTo("双向"));
    }

    [AvaloniaFact]
    public void A_table_lists_the_elements_of_its_row_type_inside_its_scope()
    {
        var table = new DataItem { Id = "table", Value = "Table", OwnerId = "pkg", SchemaId = "rt-Table" };
        table.DataProperties.Add(new DataProperty { Id = "table.scope", OwnerId = "table", SchemaId = "scope", Value = "pkg" });
        // The row type is the class schema, so only A, B and C qualify among the items under
        // "pkg".
        table.DataProperties.Add(new DataProperty { Id = "table.type", OwnerId = "table", SchemaId = "rowElementType", Value = ClassSchema });
        OpenProject(table);
        var vm = new TableViewModel();
        vm.InitData(table, false);
        var operate = (ITableMatrixOperate)vm;
        // Each stored condition is loaded by name before the table is refreshed.
        operate.RefreshCondition("scope");
        operate.RefreshCondition("rowElementType");

        vm.RefreshTableData();

        // The map item D, the "rt-Dependency" link items and the table itself have other schemas
        // and are not rows.
        Assert.Equal(new[] { "A", "B", "C" }, vm.BaseTable.GetAllRows().OrderBy(o => o));
    }

    [AvaloniaFact]
    public void A_relation_map_whose_stored_criterion_is_not_json_refreshes_without_criteria()
    {
        var map = new DataItem { Id = "map", Value = "Map", OwnerId = "pkg", SchemaId = "rt-Map" };
        map.DataProperties.Add(new DataProperty { Id = "map.ctx", OwnerId = "map", SchemaId = "contextElement", Value = "A" });
        // The stored criterion is a semicolon list, not JSON. The refresh must cope with it and
        // leave the relation data empty.
        map.DataProperties.Add(new DataProperty { Id = "map.rc", OwnerId = "map", SchemaId = "relationCriterion", Value = "rt-Dependency;rt-Usage" });
        OpenProject(map);
        var vm = new RelationMapViewModel();
        vm.InitData(map, false);

        ((ITableMatrixOperate)vm).RefreshCondition("relationCriterion");

        Assert.True(string.IsNullOrEmpty(vm.RelationData));
    }

    [AvaloniaFact]
    public void Moving_a_row_up_or_down_with_no_row_selected_changes_nothing()
    {
        var table = new DataItem { Id = "table", Value = "Table", OwnerId = "pkg", SchemaId = "rt-Table" };
        table.DataProperties.Add(new DataProperty { Id = "table.scope", OwnerId = "table", SchemaId = "scope", Value = "pkg" });
        table.DataProperties.Add(new DataProperty { Id = "table.type", OwnerId = "table", SchemaId = "rowElementType", Value = ClassSchema });
        OpenProject(table);
        var vm = new TableViewModel();
        vm.InitData(table, false);
        ((ITableMatrixOperate)vm).RefreshCondition("scope");
        ((ITableMatrixOperate)vm).RefreshCondition("rowElementType");
        vm.RefreshTableData();
        // The rows are captured before the moves, then compared element by element afterwards.
        var rows = vm.BaseTable.GetAllRows().ToList();

        foreach (var move in new[] { "MoveUp", "MoveDown" })
        {
            // MoveUp and MoveDown run with no row selected and must leave the row order as it was.
            typeof(TableViewModel).GetMethod(move, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(vm, null);
        }

        Assert.Equal(rows, vm.BaseTable.GetAllRows());
    }

    [AvaloniaFact]
    public void Plain_text_dragged_over_a_matrix_table_or_relation_map_field_is_refused()
    {
        // The data carries only text, none of the element data these fields accept.
        var data = new DataObject();
        data.Set(DataFormats.Text, "plain text");
        foreach (var (view, handler) in new (Control, string)[]
        {
            (new MatrixView(), "btnRowElementType_DragEnter"),
            (new TableView(), "btnElementType_DragEnter"),
            (new RelationMapView(), "btnContext_DragEnter"),
        })
        {
            // DragEffects starts at Copy, so the assertion sees the handler actually set None.
            var e = new DragEventArgs(DragDrop.DragEnterEvent, data, view, new Point(), KeyModifiers.None) { DragEffects = DragDropEffects.Copy };

            // Each private DragEnter handler is invoked with the view as sender.
            view.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(view, new object?[] { view, e });

            Assert.Equal(DragDropEffects.None, e.DragEffects);
        }
    }

    [AvaloniaFact]
    public void The_part_tree_of_a_new_instance_gives_a_multi_valued_part_one_slot_per_value()
    {
        var wheels = new DataItem { Id = "wheels", Value = "wheels", OwnerId = "A", SchemaId = "c:" + PropertySchema };
        // A multiplicity of "4" should give the wheels part four slots. The body part below, with
        // "1", should get none.
        wheels.DataProperties.Add(new DataProperty { Id = "wheels.m", OwnerId = "wheels", SchemaId = "multiplicity", Value = "4" });
        var body = new DataItem { Id = "body", Value = "body", OwnerId = "A", SchemaId = "c:" + PropertySchema };
        body.DataProperties.Add(new DataProperty { Id = "body.m", OwnerId = "body", SchemaId = "multiplicity", Value = "1" });
        OpenProject(wheels, body);
        var vm = new GARVELIO.MelveRel.UI.CreateInstance.ViewModels.UcSelectPartViewModel();

        vm.InitPartsData(Item("A"));

        var nodes = vm.TreeNodeEntitys;
        var wheelsNode = nodes.Single(o => o.DataId == "wheels");
        // Child nodes point to their parent through Pid. The wheels node gets [1] to [4], while
        // the body node, with multiplicity 1, gets no children.
        Assert.Equal(new[] { "[1]", "[2]", "[3]", "[4]" }, nodes.Where(o => o.Pid == wheelsNode.Id).Select(o => o.Name));
        var bodyNode = nodes.Single(o => o.DataId == "body");
        Assert.DoesNotContain(nodes, o => o.Pid == bodyNode.Id);
    }

    [AvaloniaFact]
    public void A_part_typed_by_its_own_class_is_listed_without_being_expanded_again()
    {
        var node = new DataItem { Id = "node", Value = "Node", OwnerId = "pkg", SchemaId = "c:" + ClassSchema };
        var part = new DataItem { Id = "part", Value = "part", OwnerId = "A", SchemaId = "c:" + PropertySchema };
        part.DataProperties.Add(new DataProperty { Id = "part.t", OwnerId = "part", SchemaId = "type", Value = "node" });
        var next = new DataItem { Id = "next", Value = "next", OwnerId = "node", SchemaId = "c:" + PropertySchema };
        // "next" is owned by node and typed by node, so expanding it again would recurse into node
        // without end.
        next.DataProperties.Add(new DataProperty { Id = "next.t", OwnerId = "next", SchemaId = "type", Value = "node" });
        OpenProject(node, part, next);
        var vm = new GARVELIO.MelveRel.UI.CreateInstance.ViewModels.UcSelectPartViewModel();

        vm.InitPartsData(Item("A"));

        // "next" appears exactly once: under "part" it is listed, but node is not expanded a
        // second time beneath it.
        Assert.Single(vm.TreeNodeEntitys, o => o.DataId == "next");
    }

    [AvaloniaFact]
    public void Choosing_a_property_type_checks_the_parts_of_that_type()
    {
        var body = new DataItem { Id = "body", Value = "body", OwnerId = "A", SchemaId = "c:" + PropertySchema };
        OpenProject(body);
        var vm = new GARVELIO.MelveRel.UI.CreateInstance.ViewModels.UcSelectPartViewModel();
        vm.InitPartsData(Item("A"));
        // Everything is unchecked first, so the check on "body" can only come from choosing the
        // type.
        vm.CheckedAllPropertyEntityNode(false);

        // The chosen type's DataId equals body's schema id "c:rt-Property".
        vm.SelectedPropertyTypeEntity = vm.PropertyTypeDataSource.Single(o => o.DataId == "c:" + PropertySchema);

        Assert.Contains("body", vm.SelectedPropertyIds);
    }
}
