/*
 * Builds a display format of literal and key areas and checks that the expression parser singleton
 * fills the keys from a dictionary. The result comes both as plain text and as a styled body
 * parsed back from JSON.
 */
using GARVELIO.MelveRel.ConfigurationCache.ExpressionParser;
using Xunit;

namespace GARVELIO.MelveRel.Extend.Tests;

public class ExpressionParserServiceTests
{
    private static TextParser Format()
    {
        var format = new TextParser();
        format.Areas.Add(new TextArea("[", false));
        // Key areas are variables; their text names the dictionary entry whose value replaces
        // them.
        format.Areas.Add(new TextArea("id", false) { AreaType = AreaType.Key });
        format.Areas.Add(new TextArea("] ", false));
        format.Areas.Add(new TextArea("name", true) { AreaType = AreaType.Key, IsBold = true });
        return format;
    }

    [Fact]
    public void Display_formats_are_filled_with_the_property_values()
    {
        var service = ExpressionParserService.Instance();
        var format = Format();
        var values = new Dictionary<string, string> { ["id"] = "R1", ["name"] = "A&B" };

        // Only the two key areas count as variables, in format order.
        Assert.Equal(new[] { "id", "name" }, service.GetVariables(format).Select(o => o.Text));
        Assert.Equal("[R1] A&B", service.ConvertToSimpleString(format, values));
        // A variable with no value shows nothing.
        Assert.Equal("[] A&B", service.ConvertToSimpleString(format, new Dictionary<string, string> { ["name"] = "A&B" }));

        // The styled form keeps each area's style and leaves the format itself as it was.
        var styled = TextParser.ToBody(service.ConvertToJsonString(format, values))!;
        Assert.Equal("[R1] A&B", styled.Text);
        // Index 3 is the name area, whose bold style carries into the filled body.
        Assert.True(styled.Areas[3].IsBold);
        // The given format still holds the key text, so conversion does not write values into it.
        Assert.Equal("name", format.Areas[3].Text);
    }
}
