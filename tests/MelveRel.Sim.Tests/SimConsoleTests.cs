/*
 * Tests the console view model's output. Each line reaches the view through LogOutputAction as a
 * tuple of text, message kind, link text and link target. Plain text keeps its text, a log entity
 * is formatted from its level, item, element, expected value and current value, and an entity with
 * no data item is dropped. The bool converter is also checked: true and false in any case come
 * back lower-cased, and other text passes through unchanged.
 */
using System.Globalization;
using MelveRel.AppFrame.Interface;
using MelveRel.Sim.DataService.DataDefinition;
using MelveRel.Sim.Interfaces.Models;
using MelveRel.Sim.UserControls.ViewModels;
using Xunit;

namespace MelveRel.Sim.Tests;

public class SimConsoleTests
{
    /// <summary>
    /// Replaces LogOutputAction so that lines written afterwards are added to the returned list.
    /// </summary>
    static List<(string content, MsgType type, string uriText, string uri)> Capture(UcConsoleViewModel vm)
    {
        var lines = new List<(string, MsgType, string, string)>();
        vm.LogOutputAction = line => lines.Add(line);
        return lines;
    }

    [Fact]
    public void WriteLine_without_time_passes_text_and_kind_to_the_view()
    {
        var vm = new UcConsoleViewModel();
        var lines = Capture(vm);

        vm.WriteLine("仿真开始", MsgType.MSG, false);

        var line = Assert.Single(lines);
        Assert.Equal("仿真开始", line.content);
        // The kind written is MSG, but the view receives Information.
        Assert.Equal(MsgType.Information, line.type);
    }

    [Fact]
    public void Warning_entry_is_formatted_with_level_expected_value_and_item_link()
    {
        var vm = new UcConsoleViewModel();
        var lines = Capture(vm);
        var entity = new LogMessageEntity
        {
            DataItem = new DataItem { Id = "id-1", Value = "Car" },
            LogResultType = MsgType.Warn,
            Constraint = LogMessageEntity.ConstraintType.属性,
            ElementName = "质量",
            ExpectedValue = "10",
            CurrentValueOrError = "空"
        };

        vm.WriteLine(entity);

        var line = Assert.Single(lines);
        Assert.Equal("[警告]：Car的属性 [质量] 应该为 [10] ，当前为 [空] ", line.content);
        // The data item's value becomes the link text and its id becomes the link target.
        Assert.Equal(("Car", "id-1"), (line.uriText, line.uri));
    }

    [Fact]
    public void Entry_without_data_item_is_dropped()
    {
        var vm = new UcConsoleViewModel();
        var lines = Capture(vm);

        vm.WriteLine(new LogMessageEntity { LogResultType = MsgType.ERROR });

        Assert.Empty(lines);
    }

    [Theory]
    [InlineData("True", "true")]
    [InlineData(" FALSE", "false")]
    [InlineData("maybe", "maybe")]
    public void Boolean_values_match_the_lower_case_combo_items(string value, string shown)
    {
        var converter = new CaseInsensitiveBoolConverter();

        Assert.Equal(shown, converter.Convert(value, typeof(object), null, CultureInfo.InvariantCulture));
    }
}
