using System;
using System.Linq;
using Xunit;

namespace GARVELIO.MelveRel.CommonClass.Tests;

public class TreeNodeStyleTests
{
    /// <summary>
    /// Tree nodes combine styles by OR and test them by AND (e.g. Bold | StrikeThrough, then
    /// (Style &amp; Abstract) == Abstract), so every style other than Normal must own one bit.
    /// </summary>
    [Fact]
    public void Styles_CombinedByOr_AreEachReadBackAlone()
    {
        var styles = Enum.GetValues<TreeNodeStyle>().Where(s => s != TreeNodeStyle.Normal).Distinct().ToList();

        foreach (var style in styles)
        {
            var others = styles.Where(s => s != style).Aggregate(TreeNodeStyle.Normal, (acc, s) => acc | s);
            Assert.NotEqual(style, others & style);
        }
    }
}
