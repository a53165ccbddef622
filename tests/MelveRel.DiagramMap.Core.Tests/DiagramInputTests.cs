/*
 * Drives one Diagram control inside a headless Avalonia window, either through simulated mouse and
 * keyboard input or through direct calls to the diagram and model API. Open builds the same
 * starting point for every test: a diagram with read, create, update and delete permission in an
 * 800×600 window, holding one rectangle. Input tests turn the shape's scene rectangle into control
 * coordinates with GetDiagramRectangle and send events to the window at those points. Other tests
 * create extra elements, a table, a line, an ellipse or command groups, and check selection,
 * geometry, cascading deletes, drawn rows, text metadata, undo history and font sizes.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using Xunit;

namespace MelveRel.DiagramMap.Core.Tests
{
    public class DiagramInputTests
    {
        /// <summary>
        /// Returns the window, the diagram and the one rectangle created at scene point (200,150);
        /// each test gets a fresh window and diagram from here.
        /// </summary>
        static (Window window, Diagram dgm, IShape rect) Open()
        {
            var dgm = new Diagram { PermissionType = PermissionType.Read | PermissionType.Create | PermissionType.Update | PermissionType.Delete };
            // Zero margin and top-left alignment keep the diagram at the window's top-left corner,
            // and the tests depend on that because they pass diagram coordinates straight to the
            // window's mouse methods.
            dgm.DisMargin = new Margin(0, 0, 0, 0);
            dgm.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
            dgm.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
            var window = new Window { Width = 800, Height = 600, Content = dgm };
            window.Show();
            dgm.DisplayWidth = 700;
            dgm.DisplayHeight = 500;
            // CreateShapeElement returns a list of created elements, and the rectangle is its
            // first entry.
            var created = dgm.CreateShapeElement(new ShapeCreatingParam(null, "r", "r", typeof(Model.Shape.Rectangle), new Point(200, 150)));
            // Runs the dispatcher jobs queued by Show and by creation, so the rectangle has its
            // final geometry before a test reads it.
            Dispatcher.UIThread.RunJobs();
            return (window, dgm, (IShape)created[0]);
        }

        [AvaloniaFact]
        public void DragOverEmptySpaceFrameSelectsTheShapeInside()
        {
            var (window, dgm, rect) = Open();
            // Mouse input is in control coordinates, so the scene rectangle is converted before
            // points are picked from it.
            Rect rc = dgm.GetDiagramRectangle(rect.GetSceneRectangle());

            // The press lands 20 units above and left of the shape, on empty space, and the
            // release lands 20 units past its bottom-right corner, so the dragged frame fully
            // encloses the rectangle.
            window.MouseDown(rc.TopLeft - new Vector(20, 20), MouseButton.Left);
            window.MouseMove(rc.BottomRight + new Vector(20, 20));
            window.MouseUp(rc.BottomRight + new Vector(20, 20), MouseButton.Left);

            Assert.Contains(rect, dgm.Selections);
        }

        [AvaloniaFact]
        public void PressingOnAShapeAndDraggingMovesIt()
        {
            var (window, dgm, rect) = Open();
            Rect before = rect.GetSceneRectangle();
            Point start = dgm.GetDiagramRectangle(before).Center;

            window.MouseDown(start, MouseButton.Left);
            // The pointer moves in two steps to a final offset of (40,30), but the test checks
            // only that the top-left changed and the size stayed the same, not the exact distance
            // moved.
            window.MouseMove(start + new Vector(10, 0));
            window.MouseMove(start + new Vector(40, 30));
            window.MouseUp(start + new Vector(40, 30), MouseButton.Left);

            Rect after = rect.GetSceneRectangle();
            Assert.Equal(before.Size, after.Size);
            Assert.NotEqual(before.TopLeft, after.TopLeft);
            Assert.Contains(rect, dgm.Selections);
        }

        [AvaloniaFact]
        public void ArrowKeyMovesTheSelectionOneUnitAndEscapeLeavesCreationMode()
        {
            var (window, dgm, rect) = Open();
            dgm.SetElementSelected(rect);
            Rect before = rect.GetSceneRectangle();

            // Keyboard events reach the diagram only once it holds focus, so the arrow-key press
            // would not move anything without this call.
            dgm.Focus();
            window.KeyPress(Key.Right, RawInputModifiers.None, PhysicalKey.ArrowRight, null);
            // One press of Right moves the selected shape exactly one scene unit: for a rectangle
            // at X = 200 the new X is 201.
            Assert.Equal(before.X + 1, rect.GetSceneRectangle().X);

            // Setting a creation parameter puts the diagram into creation mode, and Escape must
            // then reset CreatingParam to null.
            dgm.CreatingParam = new CreateingParam("x", null);
            window.KeyPress(Key.Escape, RawInputModifiers.None, PhysicalKey.Escape, null);
            Assert.Null(dgm.CreatingParam);
        }

        [AvaloniaFact]
        public void DoubleClickOnAShapeWithoutEditPermissionIsReportedToTheHost()
        {
            var (window, dgm, rect) = Open();
            IElement reported = null;
            dgm.DoubleClickedElement += e => reported = e;
            Point p = dgm.GetDiagramRectangle(rect.GetSceneRectangle()).Center;

            // Two press-and-release pairs at the same point are sent back to back to form a double
            // click; the handler must receive the rectangle itself.
            window.MouseDown(p, MouseButton.Left);
            window.MouseUp(p, MouseButton.Left);
            window.MouseDown(p, MouseButton.Left);
            window.MouseUp(p, MouseButton.Left);

            Assert.Same(rect, reported);
        }

        /// <summary>
        /// On a Delete query it returns only its Companion as the cascade target; for any other
        /// operation type, or when Companion is null, it falls back to the base rectangle.
        /// </summary>
        class CascadingRectangle : Model.Shape.Rectangle
        {
            public IElement Companion;

            public override List<IElement> GetCascadeElements(IElement[] eles, MovedElement movElem, CascadeElemOperType type)
            {
                if (type == CascadeElemOperType.Delete && Companion != null) return new List<IElement> { Companion };
                return base.GetCascadeElements(eles, movElem, type);
            }
        }

        [AvaloniaFact]
        public void DeletingAShapeAlsoDeletesTheElementsItCascadesToInTurn()
        {
            var (window, dgm, rect) = Open();
            // The cascade chain is owner → middle → rect, so removing owner deletes rect only if
            // the cascade is followed a second time from middle.
            var middle = (CascadingRectangle)dgm.CreateShapeElement(new ShapeCreatingParam(null, "m", "m", typeof(CascadingRectangle), new Point(450, 150)))[0];
            var owner = (CascadingRectangle)dgm.CreateShapeElement(new ShapeCreatingParam(null, "o", "o", typeof(CascadingRectangle), new Point(450, 350)))[0];
            owner.Companion = middle;
            middle.Companion = rect;

            dgm.RemoveElement(owner);

            Assert.DoesNotContain(owner, dgm.GetAllElement());
            Assert.DoesNotContain(middle, dgm.GetAllElement());
            Assert.DoesNotContain(rect, dgm.GetAllElement());
        }

        [AvaloniaFact]
        public void TableDrawsARowLineForAFieldWithoutAValue()
        {
            var (window, dgm, rect) = Open();
            var table = (Model.Shape.DgmTable)dgm.CreateShapeElement(new ShapeCreatingParam(null, "t", "t", typeof(Model.Shape.DgmTable), new Point(300, 300)))[0];
            // Field "a" has no value and field "b" has one, so the test shows whether a valueless
            // field still gets its row line.
            table.MapTable.AddField(new TableField("a", "A"));
            table.MapTable.AddField(new TableField("b", "B") { Value = "v" });

            var drawing = new Avalonia.Media.DrawingGroup();
            using (var context = drawing.Open())
                table.Draw(context, dgm);

            // Row separators are picked out as geometry drawings whose bounds have zero height;
            // two such lines means each field, valued or not, drew one.
            var rows = drawing.Children.OfType<Avalonia.Media.GeometryDrawing>().Where(d => d.Geometry.Bounds.Height == 0);
            Assert.Equal(2, rows.Count());
        }

        [AvaloniaFact]
        public void ClearingAllStereotypesOfALineStartClearsItsStereotypeText()
        {
            var (window, dgm, rect) = Open();
            var other = (IShape)dgm.CreateShapeElement(new ShapeCreatingParam(null, "b", "b", typeof(Model.Shape.Rectangle), new Point(500, 150)))[0];
            var line = (Model.Line.LineMeta)dgm.CreateLineElement(new LineCreatingParam(null, "l", "l", typeof(Model.Line.LineMeta), rect.ID, other.ID))[0];
            // The first update sets stereotype "block" on the line start, and the second passes
            // the same two numbers with no property items, which the test treats as clearing every
            // stereotype.
            line.UpdataElementByBusiness(new BusinessUpdateContent(10, 2, new PropertyItem("", "s", "block")));

            line.UpdataElementByBusiness(new BusinessUpdateContent(10, 2));

            // Single also requires exactly one stereotype text at the start end to still exist
            // after clearing; only its text must be empty.
            var text = line.GetAllTextMeta().Single(t => t.TextType == TextMetaType.Stereotype && t.StandardPointType == StandardPointType.Start);
            Assert.True(string.IsNullOrEmpty(text.Text));
        }

        [AvaloniaFact]
        public void UndoWithAnOpenGroupOfCommandsClosesTheGroupAndUndoesIt()
        {
            var (window, dgm, rect) = Open();
            var manager = dgm.CommandManger;
            // The undo count is taken first, because Open's own shape creation may already have
            // added entries to the history.
            int undoSteps = manager.UndoCommandCount;
            manager.BeginAggregatingCommands();
            manager.AddCommand(new Core.AggregatedCommand { Diagram = dgm });

            // Undo is called while the group is still open; the expected result is the original
            // undo count plus one redo step, so the group is closed as a single step and then
            // undone.
            manager.Undo();

            Assert.Equal((undoSteps, 1), (manager.UndoCommandCount, manager.RedoCommandCount));
        }

        [AvaloniaFact]
        public void AGroupOfCommandsBegunAfterClearingAnOpenGroupEntersTheHistory()
        {
            var (window, dgm, rect) = Open();
            var manager = dgm.CommandManger;
            manager.BeginAggregatingCommands();
            // Clear runs while a group is open; the group begun next must still land in the
            // history as exactly one undo step.
            manager.Clear();

            manager.BeginAggregatingCommands();
            manager.AddCommand(new Core.AggregatedCommand { Diagram = dgm });
            manager.EndAggregatingCommands();

            Assert.Equal(1, manager.UndoCommandCount);
        }

        /// <summary>
        /// Builds a rectangle the way loaded data would, without CreateShapeElement: a 100×60
        /// border from (x,100) to (x+100,160), tagged with the diagram's ID.
        /// </summary>
        static Model.Shape.Rectangle Loaded(Diagram dgm, double x)
        {
            var shape = new Model.Shape.Rectangle { DiagramID = dgm.DiagramID };
            shape.AddBorderPoint(new[] { new Point(x, 100), new Point(x + 100, 100), new Point(x + 100, 160), new Point(x, 160) });
            return shape;
        }

        [AvaloniaFact]
        public void LoadingMoreElementsDoesNotEnlargeTheFontsOfElementsLoadedBefore()
        {
            var (window, dgm, rect) = Open();
            var first = Loaded(dgm, 400);
            dgm.AddElements(new IElement[] { first });
            // The font size is read after the first add, and the second add must leave it
            // unchanged on the element that was already there.
            double size = first.Stereotype.FontPattern.FontSize;

            dgm.AddElements(new IElement[] { Loaded(dgm, 550) });

            Assert.Equal(size, first.Stereotype.FontPattern.FontSize);
        }

        [AvaloniaFact]
        public void SettingAnEllipsesRadiiResizesItAboutItsCentre()
        {
            var (window, dgm, rect) = Open();
            var ellipse = (Model.Shape.Ellipse)dgm.CreateShapeElement(new ShapeCreatingParam(null, "e", "e", typeof(Model.Shape.Ellipse), new Point(300, 300)))[0];
            Point centre = ellipse.GetSceneRectangle().Center;

            // Radii are half-axes, so (80,50) gives a 160×100 box; with the centre at (cx,cy) the
            // expected rectangle is (cx−80, cy−50, 160, 100).
            ellipse.Radii = new Size(80, 50);

            Assert.Equal(new Rect(centre.X - 80, centre.Y - 50, 160, 100), ellipse.GetSceneRectangle());
        }

        [AvaloniaFact]
        public void AnEllipsesCentreFollowsItWhenItIsMoved()
        {
            var (window, dgm, rect) = Open();
            var ellipse = (Model.Shape.Ellipse)dgm.CreateShapeElement(new ShapeCreatingParam(null, "e", "e", typeof(Model.Shape.Ellipse), new Point(300, 300)))[0];
            Point before = ellipse.Center;

            // Every border point is shifted by (50,40) through AddBorderPoint, and Center must
            // move by that same vector.
            ellipse.AddBorderPoint(ellipse.GetScenePos().Select(p => p + new Vector(50, 40)).ToArray());

            Assert.Equal(before + new Vector(50, 40), ellipse.Center);
        }
    }
}
