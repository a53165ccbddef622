/*
 * Tests sequence-diagram elements, and its OpenDiagram also provides the diagram for the other
 * GarleRen test classes. OpenDiagram registers the activation, invisible activation, delete
 * activation and lifeline types in the shared type set once, then shows a full-permission diagram
 * in a 1000×800 headless window and flushes pending dispatcher jobs. The tests check that a
 * message between two lifelines attaches to an activation bar on each end and stays horizontal,
 * that an imported lifeline without a location is placed right of the rightmost one, and that a
 * loop fragment renamed to a free label keeps that label.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.DiagramMap.GarleRen.Business.Sequence;
using MelveRel.DiagramMap.GarleRen.Element.Sequence;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Fragment;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.StraightMsg;
using Xunit;

namespace MelveRel.DiagramMap.GarleRen.Tests
{
    public class SequenceTests
    {
        internal static Diagram OpenDiagram()
        {
            // The bars a message creates are made from these type ids (LifelineExtensions).
            var types = CustomizationCache.ElementTypeSet;
            // All four types are added together, so checking "2415" alone keeps them from being
            // registered twice across tests.
            if (types.GetElementType("2415") == null)
            {
                types.AddElement(new ElementType("Sequence", "Activation", "2415", typeof(Activation)));
                types.AddElement(new ElementType("Sequence", "InvisibleActivation", "2434", typeof(InvisibleActivation)));
                types.AddElement(new ElementType("Sequence", "DeleteActivation", "2435", typeof(DeleteActivation)));
                types.AddElement(new ElementType("Sequence", "Lifeline", "test.lifeline", typeof(Lifeline)));
            }
            var dgm = new Diagram { PermissionType = PermissionType.Full };
            var window = new Window { Width = 1000, Height = 800, Content = dgm };
            window.Show();
            // Runs the queued dispatcher jobs from Show, so the diagram is laid out before callers
            // create elements.
            Dispatcher.UIThread.RunJobs();
            return dgm;
        }

        /// <summary>
        /// Creates a lifeline at (x,100) and returns the first created element.
        /// </summary>
        static Lifeline AddLifeline(Diagram dgm, double x)
            => (Lifeline)dgm.CreateShapeElement(new ShapeCreatingParam(null, "l", "l", typeof(Lifeline), new Point(x, 100)))[0];

        [AvaloniaFact]
        public void MessageBetweenTwoLifelinesGetsABarOnEachEnd()
        {
            var dgm = OpenDiagram();
            var a = AddLifeline(dgm, 150);
            var b = AddLifeline(dgm, 450);

            // Both ends are set on the lifelines' LineX at the same Y = 200, so the message should
            // come out horizontal.
            var param = new LineCreatingParam(null, "m", "m", typeof(HorizontalMessage), a.ID, b.ID)
            {
                StartPoint = new Point(a.LineX, 200),
                EndPoint = new Point(b.LineX, 200),
            };
            var msg = (HorizontalMessage)dgm.CreateLineElement(param)[0];

            // The message ends attach to Activation bars rather than to the lifelines, and each
            // bar's Lifeline must be the lifeline that end was drawn on.
            var src = Assert.IsAssignableFrom<Activation>(msg.Start.AttachElem);
            var trg = Assert.IsAssignableFrom<Activation>(msg.End.AttachElem);
            Assert.Same(a, src.Lifeline);
            Assert.Same(b, trg.Lifeline);
            Point[] ps = msg.GetScenePos();
            Assert.Equal(ps[0].Y, ps[^1].Y);
        }

        [AvaloniaFact]
        public void ImportedLifelineWithoutLocationGoesRightOfTheRightmostOne()
        {
            var dgm = OpenDiagram();
            var first = new LifelineParam { TypeID = "test.lifeline", Name = "a", Location = new Point(100, 40) }.CreateElement(dgm);
            var second = new LifelineParam { TypeID = "test.lifeline", Name = "b" }.CreateElement(dgm);

            Assert.NotNull(first);
            Assert.NotNull(second);
            // The second lifeline's centre is expected 128 units right of the first one's right
            // edge: if first.Right is 160, second.Center.X is 288.
            Assert.Equal(first.Right + 128, second.Center.X, 3);
        }

        [AvaloniaFact]
        public void RenamingALoopFragmentToACustomLabelKeepsTheLabel()
        {
            var dgm = OpenDiagram();
            // The diagram is registered with DiagramManager before the business updates below, as
            // the state machine tests also do.
            DiagramManager.Register(dgm);
            var frag = (Fragment)dgm.CreateShapeElement(new ShapeCreatingParam(null, "f", "f", typeof(Fragment), new Point(300, 300)))[0];
            frag.UpdataElementByBusiness(new BusinessUpdateContent((int)SeqUpateType.Seq_FragmentName,
                new PropertyItem(null, "name", "loop", OperType.Set)));
            // The name "loop" is read as a fragment keyword and sets FragmentType to Loop.
            Assert.Equal(FragmentType.Loop, frag.FragmentType);

            frag.UpdataElementByBusiness(new BusinessUpdateContent((int)SeqUpateType.Seq_FragmentName,
                new PropertyItem(null, "name", "retry", OperType.Set)));

            // "retry" is no keyword, and the custom name must stay as FragmentName.
            Assert.Equal("retry", frag.FragmentName);
        }
    }
}
