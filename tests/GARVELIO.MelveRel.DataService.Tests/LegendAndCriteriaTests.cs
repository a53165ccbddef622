/*
 * Tests four data services. LegendService matches elements against legend items, type lists and
 * JSON criteria, and reads those criteria back for editing. LegendService also turns an adornment
 * into a diagram legend style. CallExpressionSpecDataService converts relation lines to call
 * expressions and back. ExcelHelpService writes a DataTable to a workbook and reads it back.
 * TypeTest and PropertyTest build the criteria JSON that IsMatch reads, from the same model
 * classes the condition editor uses.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend.Tests;
using MelveRel.AppFrame.Interface;
using Newtonsoft.Json;
using Xunit;

namespace GARVELIO.MelveRel.DataService.Tests;

[Collection("Singletons")]
public class LegendAndCriteriaTests
{
    /// <summary>
    /// Wraps one type-test call in a union and serializes it to JSON.
    /// </summary>
    private static string TypeTest(string typeId, bool includeSubtypes) => JsonConvert.SerializeObject(new unionExpressionSpecification
    {
        value = new List<callExpressionSpecification> { TypeCall(typeId, includeSubtypes) }
    });

    /// <summary>
    /// The arguments are THIS, the type to test, whether subtypes count, and a fourth bool left
    /// false.
    /// </summary>
    private static callExpressionSpecification TypeCall(string typeId, bool includeSubtypes) => new callExpressionSpecification
            {
                argument = new List<Argument>
                {
                    new Argument { xsitype = ArgumentType.UsingExpression, symbol = "THIS" },
                    new Argument { xsitype = ArgumentType.Class_, Values = new List<Element_> { new Element_ { xsitype = "elementExpressionSpecification", element = typeId } } },
                    new Argument { xsitype = ArgumentType.Bool_, value = includeSubtypes },
                    new Argument { xsitype = ArgumentType.Bool_, value = false },
                }
            };

    /// <summary>
    /// A property test whose condition JSON is built by string concatenation. The property name is
    /// placed after "QPROP:Element:", and the value becomes its TextValue.
    /// </summary>
    private static string PropertyTest(string property, string value) => JsonConvert.SerializeObject(new unionExpressionSpecification
    {
        value = new List<callExpressionSpecification>
        {
            new callExpressionSpecification
            {
                argument = new List<Argument>
                {
                    new Argument { xsitype = ArgumentType.UsingExpression, symbol = "THIS" },
                    new Argument { xsitype = ArgumentType.Variable_, Values = "{\"mdElement\":{\"MdElements\":[{\"PropertyID\":\"QPROP:Element:" + property + "\",\"ValueData\":[{\"TextValue\":\"" + value + "\"}]}]}}" },
                }
            }
        }
    });

    [Fact]
    public void A_legend_item_hits_its_specific_elements_and_elements_meeting_its_condition()
    {
        ModelFixture.Schemas(("lgt.Class", "Class", new string[0]), ("lgt.Block", "Block", new[] { "lgt.Class" }), ("lgt.Port", "Port", new string[0]), ("lgt.LegendItem", "LegendItem", new string[0]));
        var block = ModelFixture.Item("b1", "lgt.Block", "Engine", "business", ("status", "done"));
        var port = ModelFixture.Item("p1", "lgt.Port", "In");
        // The specific elements are a ";"-separated id list. The "x" in it is not loaded, so only
        // p1 can be hit.
        var byElements = ModelFixture.Item("li1", "lgt.LegendItem", "", "business", ("specificElements", "x;p1"));
        ModelFixture.Load(block, port, byElements);
        var legend = LegendService.Instance();

        Assert.True(legend.IsMatch(port, byElements));
        Assert.False(legend.IsMatch(block, byElements));
        // Type test: the subtype counts only when subtypes are included.
        Assert.True(legend.IsMatch(block, new List<string>(), TypeTest(block.SchemaId, false)));
        // Block is registered as a subtype of Class, but subtypes are not included, so no match.
        Assert.False(legend.IsMatch(block, new List<string>(), TypeTest("lgt.Class", false)));
        // Constrained element types alone, without a condition.
        Assert.True(legend.IsMatch(port, new List<string> { port.SchemaId }, ""));
        Assert.False(legend.IsMatch(block, new List<string> { port.SchemaId }, ""));
        // Property test: the property must hold one of the given values.
        Assert.True(legend.IsMatch(block, new List<string>(), PropertyTest("status", "done")));
        Assert.False(legend.IsMatch(block, new List<string>(), PropertyTest("status", "open")));
        // No types and no condition: nothing is hit.
        Assert.False(legend.IsMatch(block, new List<string>(), ""));
        // The condition editor reads the same tests back.
        var union = JsonConvert.DeserializeObject<unionExpressionSpecification>(PropertyTest("status", "done"));
        // The property condition is read back keyed by property name.
        Assert.Equal("done", legend.GetPropertyTestCondition(union.value[0])["status"].PropertyValue);
        var typeCondition = legend.GetElementTypeCondition(TypeCall("lgt.Port", true));
        Assert.Equal(new List<string> { "lgt.Port" }, typeCondition.ElementIdList);
        Assert.True(typeCondition.IncludeSubtypes);
    }

    [Fact]
    public void An_adornment_becomes_the_legend_style_that_diagram_elements_read()
    {
        // The adornment's hex colors, line width and dash name become the fields of a
        // UsingLegendItem JSON.
        var text = LegendService.Instance().ToUsingLegendText(new adornment { FillColor = "#FF0000", PenColor = "#0000FF", LineWidth = 3, LineStyleInfo = "Dash" });
        var use = JsonConvert.DeserializeObject<global::MelveRel.DiagramMap.Core.Common.UsingLegendItem>(text);

        Assert.Equal(Avalonia.Media.Colors.Red, use.FillColor);
        Assert.Equal(Avalonia.Media.Colors.Blue, use.PenColor);
        Assert.Equal(3, use.LineWidth);
        Assert.Equal(global::MelveRel.DiagramMap.Core.Common.LineDashStyle.Dash, use.DashStyle);
    }

    [Fact]
    public void A_relation_line_turns_into_a_criteria_expression_and_back()
    {
        ModelFixture.Schemas(("cet.Dependency", "Dependency", new string[0]));
        ModelFixture.Load();
        var service = CallExpressionSpecDataService.Instance();
        // Direction holds the text that maps to DirectionType.BiDirect below. It must come back
        // unchanged when the line is rebuilt.
        var line = new RelationLineItem { Id = "cet.Dependency", Caption = "依赖", Direction = "双向", CriterItemExpType = CriteriaItemType.Relation, LineWidth = 2 };

        var calls = service.RelationLineItem2CallExpressionDatas(new List<RelationLineItem> { line });
        Assert.Equal(ExpressionType.elementExpressionSpecification, calls[0].expression.xsitype);
        Assert.Equal("Dependency", calls[0].expression.metaclass);
        Assert.Equal(DirectionType.BiDirect, calls[0].expression.direction);
        // The names returned are the captions, and the ids come out through the out list in the
        // same order.
        Assert.Equal(new List<string> { "依赖" }, service.GetCallExpressionDataName(calls, out var ids));
        Assert.Equal(new List<string> { "cet.Dependency" }, ids);

        // Rebuilding the line keeps its id, direction and width, and sets SchemaId to the
        // customization of that id.
        var back = service.CallExpressionData2RelationLineItems(calls, new List<string>());
        Assert.Equal("cet.Dependency", back[0].Id);
        Assert.Equal(ModelFixture.Customization("cet.Dependency"), back[0].SchemaId);
        Assert.Equal("双向", back[0].Direction);
        Assert.Equal(2, back[0].LineWidth);
    }

    [Fact]
    public void A_table_exported_to_excel_reads_back_with_its_header_and_rows()
    {
        var path = Path.Combine(Path.GetTempPath(), "ex-" + Path.GetRandomFileName() + ".xlsx");
        var table = new DataTable();
        table.Columns.Add("Name");
        table.Columns.Add("Id");
        table.Rows.Add("Engine", "R-1");
        table.Rows.Add("Wheel", "R-2");
        var excel = ExcelHelpService.Instance();

        // The sheet name becomes the table's name when read back, and the column names become the
        // header row.
        Assert.True(excel.ExportDataTableToExcel(table, path, "Requirements"));
        Assert.True(excel.TryGetDataTableFromExcel(path, out var dataSet));
        var read = dataSet.Tables[0];
        Assert.Equal("Requirements", read.TableName);
        Assert.Equal(new[] { "Name", "Id" }, new[] { read.Columns[0].ColumnName, read.Columns[1].ColumnName });
        // Rows[1] is the second data row, so the header is not read in as a row.
        Assert.Equal("Wheel", read.Rows[1]["Name"]);
        // A missing file makes the read return false.
        Assert.False(excel.TryGetDataTableFromExcel(path + ".missing", out _));
    }
}
