/*
 * Applies business updates to a State on a registered diagram and checks their effect on its texts
 * and regions. Entry behaviour texts are matched by business id: an Add with a new id adds a text,
 * an Add with an existing id changes that text, and a Delete removes it. Region updates add
 * regions by business id, and deleting one must renumber the regions after it.
 */
using System.Linq;
using Avalonia;
using Avalonia.Headless.XUnit;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.GarleRen.Element.StateMachine;
using Xunit;

namespace MelveRel.DiagramMap.GarleRen.Tests
{
    public class StateMachineTests
    {
        [AvaloniaFact]
        public void EntryBehaviourUpdateAddsTextToTheStateAndDeleteRemovesIt()
        {
            var dgm = SequenceTests.OpenDiagram();
            DiagramManager.Register(dgm);
            var state = (State)dgm.CreateShapeElement(new ShapeCreatingParam(null, "S1", "S1", typeof(State), new Point(300, 200)))[0];
            // The count before the update is kept, so the checks allow for whatever texts a new
            // State already has.
            int textsBefore = state.GetAllTextMeta().Count;

            state.UpdataElementByBusiness(new BusinessUpdateContent((int)StateUpdateType.ST_EntryBehavior,
                new PropertyItem("b1", "entry", "entry / open", OperType.Add)));

            // The text added for business id "b1" must be the only one with that id and must carry
            // the entry-behaviour update type.
            var entry = Assert.Single(state.GetAllTextMeta(), t => t.BusinessID == "b1");
            Assert.Equal((int)StateUpdateType.ST_EntryBehavior, entry.UpdateTypeID);
            Assert.Equal(textsBefore + 1, state.GetAllTextMeta().Count);

            // Add on an entry that already exists changes its text instead of adding another one.
            state.UpdataElementByBusiness(new BusinessUpdateContent((int)StateUpdateType.ST_EntryBehavior,
                new PropertyItem("b1", "entry", "entry / close", OperType.Add)));
            Assert.Equal(textsBefore + 1, state.GetAllTextMeta().Count);
            Assert.Contains("close", state.GetAllTextMeta().Single(t => t.BusinessID == "b1").Text);

            state.UpdataElementByBusiness(new BusinessUpdateContent((int)StateUpdateType.ST_EntryBehavior,
                new PropertyItem("b1", OperType.Delete)));
            // A Delete needs only the business id, with no text, to remove the entry.
            Assert.DoesNotContain(state.GetAllTextMeta(), t => t.BusinessID == "b1");
        }

        [AvaloniaFact]
        public void DeletingTheMiddleRegionRenumbersTheRegionsAfterIt()
        {
            var dgm = SequenceTests.OpenDiagram();
            DiagramManager.Register(dgm);
            var types = CustomizationCache.ElementTypeSet;
            // The Region type is registered once in the shared type set before any region is
            // added.
            if (types.GetElementType("2400") == null)
                types.AddElement(new ElementType("StateMachine", "Region", "2400", typeof(Region)));
            var state = (State)dgm.CreateShapeElement(new ShapeCreatingParam(null, "S1", "S1", typeof(State), new Point(300, 200)))[0];
            foreach (var id in new[] { "r1", "r2", "r3" })
                state.UpdataElementByBusiness(new BusinessUpdateContent((int)StateUpdateType.ST_Region, new PropertyItem(id, OperType.Add)));

            state.UpdataElementByBusiness(new BusinessUpdateContent((int)StateUpdateType.ST_Region, new PropertyItem("r2", OperType.Delete)));

            // Indices start at 0: r1 = 0, r2 = 1, r3 = 2, and after r2 is deleted r3 must move
            // down to 1.
            Assert.Equal(1, state.GetRegionByBusinessId("r3")!.RegionIndex);
        }
    }
}
