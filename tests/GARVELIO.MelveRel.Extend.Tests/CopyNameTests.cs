/*
 * Checks how a pasted item's copy name is chosen against sibling items under the same owner in the
 * fixture's current work.
 */
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.Extend.Tests;

public class CopyNameTests
{
    [Fact]
    public void A_pasted_copy_keeps_a_free_name_and_otherwise_takes_the_first_free_number()
    {
        ModelFixture.Schemas(("cpn.Block", "Block", new string[0]), ("cpn.Port", "Port", new string[0]));
        var copy = ModelFixture.Item("copy", "cpn.Block", "Pump", "pkg");
        var business = ModelFixture.Load(
            ModelFixture.Item("pkg", "cpn.Block", "Pkg"),
            ModelFixture.Item("b0", "cpn.Block", "Pump", "pkg"),
            ModelFixture.Item("b1", "cpn.Block", "Pump1", "pkg"),
            ModelFixture.Item("p", "cpn.Port", "Valve", "pkg"),
            copy);

        // Pump and Pump1 are already taken under pkg by blocks, so the first free number is 2.
        Assert.Equal("Pump2", copy.GetCopyName());

        // Same name under another schema does not clash; the copy itself is not counted.
        copy.Value = "Valve";
        Assert.Equal("Valve", copy.GetCopyName());
    }
}
