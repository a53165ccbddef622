using System.Linq;
using Avalonia;
using Avalonia.Headless.XUnit;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.GarleRen.Element.Activity;
using Xunit;

namespace MelveRel.DiagramMap.GarleRen.Tests
{
    public class Issue177GarleRenTests
    {
        [AvaloniaFact]
        public void SavedConditionalNodeLoadsItsClauses()
        {
            var dgm = SequenceTests.OpenDiagram();
            var types = CustomizationCache.ElementTypeSet;
            if (types.GetElementType("2300") == null)
                types.AddElement(new ElementType("Activity", "ClauseRegion", "2300", typeof(ClauseRegion)));
            var node = (ConditionalNode)dgm.CreateShapeElement(new ShapeCreatingParam(null, "c", "c", typeof(ConditionalNode), new Point(300, 300)))[0];
            Assert.NotNull(node.CreateClause("b1"));
            var saved = new EntityDefinition.Collection();
            node.WriteValueTo(saved);

            var loaded = (ConditionalNode)dgm.CreateElement(typeof(ConditionalNode))!;
            loaded.ReadValueFrom(saved);

            Assert.Equal("b1", Assert.Single(loaded.Clauses).BusinessId);
        }

    }
}
