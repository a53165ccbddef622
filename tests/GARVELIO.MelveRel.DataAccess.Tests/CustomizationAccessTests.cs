/*
 * Checks how a node display format is found for a customization. It uses the customization's own
 * NodeDisplayFormat if set. Otherwise it takes the format of the customization that targets the
 * nearest generalization ancestor having one. T generalizes P1, and P1 generalizes P2. P1 has no
 * customization, so "child" (targeting T, no format) takes the format of "grand" two levels up. An
 * id with no customization gives an empty string.
 */
using GARVELIO.MelveRel.Interface.DataAccess;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.DataAccess.Tests;

public class CustomizationAccessTests
{
    [Fact]
    public void Node_display_format_is_the_items_own_or_that_of_its_nearest_customized_parent()
    {
        var work = SingleApp.Instance().CurrentWork;
        var schema = new SchemaModelItem();
        schema.SchemaRelations.Add(new SchemaRelationItem { Id = "g1", SourceId = "T", TargetId = "P1", RelationType = "generalization" });
        schema.SchemaRelations.Add(new SchemaRelationItem { Id = "g2", SourceId = "P1", TargetId = "P2", RelationType = "generalization" });
        work.ChangeSchema(schema);
        var customizations = new CustomizationMode();
        customizations.Customizations.Add(new CustomizationItem { Id = "own", CustomizationTarget = new[] { "X" }, NodeDisplayFormat = "{name}" });
        customizations.Customizations.Add(new CustomizationItem { Id = "child", CustomizationTarget = new[] { "T" } });
        customizations.Customizations.Add(new CustomizationItem { Id = "grand", CustomizationTarget = new[] { "P2" }, NodeDisplayFormat = "<<{keyword}>> {name}" });
        work.ChangeCustomization(customizations);
        ICustomizationAccess access = new CustomizationAccess();

        Assert.Equal("{name}", access.GetNodeDisplayFormat("own"));
        Assert.Equal("<<{keyword}>> {name}", access.GetNodeDisplayFormat("child"));
        Assert.Equal(string.Empty, access.GetNodeDisplayFormat("not-customized"));
    }
}
