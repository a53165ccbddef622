/*
 * Tests conditional nodes and the associated-module line on a diagram from
 * SequenceTests.OpenDiagram. NewConditionalNode registers the clause region type once, because the
 * type set is shared, and then creates a node at (300,300). The tests check that clauses survive a
 * save and load through EntityDefinition.Collection, and that an else clause stays last when more
 * clauses are added. They also check that an action's stored text id restores a text's update type
 * when loading completes, and that creating an associated-module line adds a module element.
 */
using System.Linq;
using Avalonia;
using Avalonia.Headless.XUnit;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.GarleRen.Element.Activity;
using MelveRel.DiagramMap.GarleRen.Element.BDD;
using Xunit;

namespace MelveRel.DiagramMap.GarleRen.Tests
{
    public class ConditionalNodeAndAssociationTests
    {
        /// <summary>A conditional node on a new diagram, with the clause region type registered.</summary>
        static (MelveRel.DiagramMap.Core.Views.Diagram, ConditionalNode) NewConditionalNode()
        {
            var dgm = SequenceTests.OpenDiagram();
            var types = CustomizationCache.ElementTypeSet;
            if (types.GetElementType("2300") == null)
                types.AddElement(new ElementType("Activity", "ClauseRegion", "2300", typeof(ClauseRegion)));
            var node = (ConditionalNode)dgm.CreateShapeElement(new ShapeCreatingParam(null, "c", "c", typeof(ConditionalNode), new Point(300, 300)))[0];
            return (dgm, node);
        }

        [AvaloniaFact]
        public void SavedConditionalNodeLoadsItsClauses()
        {
            var (dgm, node) = NewConditionalNode();
            Assert.NotNull(node.CreateClause("b1"));
            var saved = new EntityDefinition.Collection();
            // Save and load: the node writes its values to a collection, and a fresh node made by
            // CreateElement reads them back, so the clause must come from the saved data alone.
            node.WriteValueTo(saved);

            var loaded = (ConditionalNode)dgm.CreateElement(typeof(ConditionalNode))!;
            loaded.ReadValueFrom(saved);

            // Exactly one clause must be loaded, and it must carry business id "b1".
            Assert.Equal("b1", Assert.Single(loaded.Clauses).BusinessId);
        }

        [AvaloniaFact]
        public void ClauseAddedAfterTheElseClauseKeepsTheElseRegionLast()
        {
            var (dgm, node) = NewConditionalNode();
            // The else clause is created first so that the next ordinary clause has to be inserted
            // in front of it rather than appended.
            Assert.NotNull(node.CreateElseClause("e"));

            Assert.NotNull(node.CreateClause("b1"));

            // The new clause's test and body regions must come before the else region, and
            // LastRegion must be the else clause's first region.
            Assert.Equal(new[] { ClauseRegionType.Test, ClauseRegionType.Body, ClauseRegionType.Else },
                node.Regions.Select(r => ((ClauseRegion)r!).RegionType));
            Assert.Same(node.ElseClause.ClauseRegions[0], node.LastRegion);
        }

        [AvaloniaFact]
        public void LoadedActionTagsTheBodyTextNamedByItsStoredTextId()
        {
            var dgm = SequenceTests.OpenDiagram();
            var action = (OpaqueAction)dgm.CreateShapeElement(new ShapeCreatingParam(null, "a", "a", typeof(OpaqueAction), new Point(300, 300)))[0];
            // The body text is found by its update type id and then reset to 0, so only the stored
            // textId entry added below can set it back.
            var body = action.GetAllTextMeta().Single(t => t.UpdateTypeID == 524304);
            body.UpdateTypeID = 0;
            var saved = new EntityDefinition.Collection();
            action.WriteValueTo(saved);
            // Adds a textId entry holding the body text's ID next to the values the action wrote
            // itself.
            saved.Add(new EntityDefinition("textId", body.ID));

            action.ReadValueFrom(saved);
            // LoadCompleted runs after ReadValueFrom, and the test expects the text named by
            // textId to carry 524304 again afterwards.
            action.LoadCompleted(dgm);

            Assert.Equal(524304, body.UpdateTypeID);
        }

        [AvaloniaFact]
        public void CreatingAnAssociatedModuleLineAddsTheModule()
        {
            var dgm = SequenceTests.OpenDiagram();
            var types = CustomizationCache.ElementTypeSet;
            // The two types are always added together, so checking one of them is enough to avoid
            // registering either a second time.
            if (types.GetElementType("10060") == null)
            {
                types.AddElement(new ElementType("BDD", "Module", "10060", typeof(Rectangle)));
                types.AddElement(new ElementType("BDD", "ModuleRelation", "10622", typeof(LineMeta)));
            }
            var a = dgm.CreateShapeElement(new ShapeCreatingParam(null, "a", "a", typeof(Rectangle), new Point(100, 200)))[0];
            var b = dgm.CreateShapeElement(new ShapeCreatingParam(null, "b", "b", typeof(Rectangle), new Point(500, 200)))[0];

            dgm.CreateLineElement(new LineCreatingParam(null, "l", "l", typeof(AssociatedModuleLine), a.ID, b.ID));

            // Only the line is created directly, so exactly one element of type "10060" must
            // appear as a result of its creation.
            Assert.Single(dgm.GetAllElement(false), e => e.TypeID == "10060");
        }
    }
}
