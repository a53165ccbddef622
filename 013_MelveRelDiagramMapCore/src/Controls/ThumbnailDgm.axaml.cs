/*
 * Shows a scaled-down image of a diagram with a blue rectangle marking the part the diagram
 * currently shows, and lets the user drag that rectangle or its corners to pan and zoom the
 * diagram. Binding attaches a Diagram and asks it to draw a thumbnail. The diagram's image then
 * arrives through SetImage, which fits it to the control and records m_ratio, the factor from
 * diagram coordinates to thumbnail coordinates. Pointer press snapshots the rectangle and the
 * press point, pointer moves reshape m_screenRect from that snapshot, and release reports the new
 * top-left (divided back by m_ratio) and zoom through ScreeRectangleChanged. Corner drags keep the
 * rectangle's aspect ratio, stay inside the thumbnail and never shrink below the size that the
 * maximum zoom level allows.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Views;
using Avalonia.Markup.Xaml;

namespace MelveRel.DiagramMap.Core.Controls;

public partial class ThumbnailDgm : UserControl
{
    private Diagram m_dgm = null;

    /// <summary>
    /// Raised with the view's new top-left in diagram coordinates, rounded to integers, and a zoom
    /// level; subscribers are added by Binding and by the Diagram setter.
    /// </summary>
    private event ChangeScreenRectangle ScreeRectangleChanged;
    private Diagram Diagram
    {
        get
        {
            return m_dgm;
        }
        // Assigning also subscribes the new diagram's ThumbMapLocationAndZoomChanged handler, so
        // each assignment adds one more subscription.
        set
        {
            m_dgm = value;
            ScreeRectangleChanged += m_dgm.ThumbMapLocationAndZoomChanged;
        }
    }
    private Bitmap m_thumbnailImage = null;
    /// <summary>
    /// Half-size used for the corner hit boxes and for the square of the optimal-zoom button.
    /// </summary>
    int m_radius = 3;
    /// <summary>
    /// Bounds of the optimal-zoom button; set as a side effect of DrawRectangle, so it is only
    /// hit-testable after a render.
    /// </summary>
    private Rect m_optimalRect = ExtendClass.EmptyRect;
    /// <summary>
    /// Current view rectangle in thumbnail pixels; drawn by Render and changed live while dragging.
    /// </summary>
    private Rect m_screenRect = ExtendClass.EmptyRect;
    /// <summary>
    /// Copy of m_screenRect taken at pointer press; every drag computation starts from it, so
    /// deltas are totals since the press, not per-move steps.
    /// </summary>
    private Rect m_innerScreenRect = ExtendClass.EmptyRect;
    /// <summary>
    /// Screen rectangle as passed to SetImage, in diagram units.
    /// </summary>
    private Rect m_standardScreen = ExtendClass.EmptyRect;
    /// <summary>
    /// m_standardScreen multiplied by the diagram zoom at SetImage time; preferred over
    /// m_standardScreen when not empty.
    /// </summary>
    private Rect m_initialStandardScreen = ExtendClass.EmptyRect;
    /// <summary>
    /// Canvas outline scaled into thumbnail pixels, drawn in light grey over the image.
    /// </summary>
    private Rect m_canvasRc = ExtendClass.EmptyRect;
    private Pen m_canvasPen = new Pen(Colors.LightGray.ToUInt32(), 1);

    private Rect m_maxRect = ExtendClass.EmptyRect;
    private Point m_downPoint = ExtendClass.EmptyPoint;
    private ThumbnailHitTest m_downHitTest = null;
    private ThumbnailHitTest m_moveHitTest = null;
    private double m_ratio = 0;
    private MouseButton m_mouseButton = MouseButton.None;
    /// <summary>
    /// While true, SetImage ignores new images so a redraw cannot overwrite the rectangle being
    /// dragged.
    /// </summary>
    private bool m_isDragging = false;
    //--------------------------------------------------------------
    public ThumbnailDgm()
    {
        InitializeComponent(true);
    }

    /// <summary>
    /// Draws the thumbnail at its own pixel size from the origin, then the view rectangle with its
    /// handles, then the canvas outline; nothing is drawn until SetImage has produced a thumbnail.
    /// </summary>
    public override void Render(DrawingContext context)
    {
        base.Render(context);
        if (m_thumbnailImage != null)
        {
            try
            {
                var r = new Rect(0, 0, m_thumbnailImage.Size.Width, m_thumbnailImage.Size.Height);
                context.DrawImage(m_thumbnailImage, r);
                DrawRectangle(context, m_screenRect);
                context.DrawRectangle(m_canvasPen, m_canvasRc);
            }
            catch (Exception)
            {
            }
        }
    }

    private void DrawBack(DrawingContext context, IImage img)
    {
        context.DrawRectangle(Common.Pens.Black, new Rect(0, 0, Width, Height));
    }
    /// <summary>
    /// Draws the view rectangle, its four corner handles and the optimal-zoom button, and stores
    /// that button's bounds in m_optimalRect for hit-testing.
    /// </summary>
    private void DrawRectangle(DrawingContext context, Rect screenRect)
    {
        if (screenRect == ExtendClass.EmptyRect || m_thumbnailImage == null) return;

        var pen = new Pen(Colors.Blue.ToUInt32(), 1);
        // An edge lying exactly on the image edge is pulled in by 2 pixels so its stroke is not
        // clipped.
        if (screenRect.Right == m_thumbnailImage.Size.Width) screenRect = screenRect.WithWidth(screenRect.Width - 2);
        if (screenRect.Bottom == m_thumbnailImage.Size.Height) screenRect = screenRect.WithHeight(screenRect.Height - 2);
        context.DrawRectangle(pen, screenRect);
        var leftTopRc = GeoToolkit.GetRectBy(screenRect.TopLeft, 2);
        var rightTopRc = GeoToolkit.GetRectBy(screenRect.TopRight, 2);
        var rightBottomRc = GeoToolkit.GetRectBy(screenRect.BottomRight, 2);
        var leftBottomRc = GeoToolkit.GetRectBy(screenRect.BottomLeft, 2);

        context.FillRectangle(Brushes.Blue, leftTopRc);
        context.FillRectangle(Brushes.Blue, rightTopRc);
        context.FillRectangle(Brushes.Blue, rightBottomRc);
        context.FillRectangle(Brushes.Blue, leftBottomRc);

        // The button is a 2*m_radius square centred on the bottom edge at 75% of the width; for
        // X=10, Width=40 its centre is x=40, so it spans x 37 to 43.
        m_optimalRect = new Rect(screenRect.X + Convert.ToInt32(screenRect.Width * 0.75) - m_radius, screenRect.Bottom -
        m_radius, 2 * m_radius, 2 * m_radius);
        var rc = m_optimalRect;
        context.FillRectangle(Brushes.White, rc);
        context.DrawRectangle(pen, rc);
    }
    //--------------------------------------------------------------
    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        Focus();
        m_downPoint = e.GetPosition(this);
        m_mouseButton = e.GetMouseButton(this);
        if (m_mouseButton == MouseButton.Left)
        {
            m_downHitTest = OnHitTest(m_downPoint.X, m_downPoint.Y);

            if (m_downHitTest != null)
            {
                // Snapshot used as the fixed base of every move until release.
                m_innerScreenRect = m_screenRect;
                m_isDragging = true;
                if (m_downHitTest.Code == ThumbnailHitTestCode.OptimalRect) m_dgm.OptimalRange();//最佳缩放级别
            }
        }
    }

    /// <summary>
    /// While the left button stays down after a press on a handle, the total offset from the press
    /// point either pans the rectangle or resizes it from a corner; the diagram is not told until
    /// release.
    /// </summary>
    protected override void OnPointerMoved(PointerEventArgs e)
    {
        var point = e.GetPosition(this);
        var leftPressed = e.GetCurrentPoint(this).Properties.IsLeftButtonPressed;
        SetMouseState(leftPressed, point);
        if (m_downHitTest != null & leftPressed)
        {
            var deltaX = (point.X - m_downPoint.X);
            var deltaY = (point.Y - m_downPoint.Y);

            if (deltaX == 0 && deltaY == 0) return;

            if (m_downHitTest.Code == ThumbnailHitTestCode.MainRect)
            {
                MoveMainRect(deltaX, deltaY, false);
            }
            else
            {
                MovePoint(m_downHitTest.Code, deltaX, deltaY);
            }
        }
    }
    //--------------------------------------------------------------
    private void SetMouseState(bool leftPressed, Point movPt)
    {
        if (!leftPressed)
        {
            m_moveHitTest = OnHitTest(movPt.X, movPt.Y);
            if (m_moveHitTest != null)
                Cursor = m_moveHitTest.HoverCursor;
            else Cursor = Common.Cursors.Default;
        }
        else
        {
            if (m_downHitTest != null)
            {
                Cursor = m_downHitTest.HoverCursor;
            }
            else Cursor = Common.Cursors.Default;
        }
    }

    /// <summary>
    /// Offsets the press-time rectangle and clamps it inside the thumbnail, then optionally reports
    /// its top-left with the diagram's current zoom level.
    /// </summary>
    private void MoveMainRect(double deltaX, double deltaY, bool notifyCanvas = true)
    {
        if (m_dgm == null || m_dgm.IsDisposing) return;
        if (deltaX == 0 && deltaY == 0) return;

        var rc = m_innerScreenRect;
        rc = rc.WithX(rc.X + deltaX);
        rc = rc.WithY(rc.Y + deltaY);

        if (rc.X < 0) rc = rc.WithX(0);
        if (rc.Right > m_thumbnailImage.Size.Width)
            rc = rc.WithX(m_thumbnailImage.Size.Width - rc.Width);

        if (rc.Y < 0) rc = rc.WithY(0);
        else if (rc.Bottom > m_thumbnailImage.Size.Height)
              rc = rc.WithY(m_thumbnailImage.Size.Height - rc.Height);

        // If the rectangle is taller than the thumbnail, the bottom clamp makes Y negative; this
        // puts the top back at 0.
        if (rc.Y < 0) rc = rc.WithY(0);

        m_screenRect = rc;

        if (notifyCanvas) NotifyCanvasModifyLocation(rc.TopLeft, m_dgm.ZoomLevel);
        InvalidateVisual();
    }

    private void NotifyCanvasModifyLocation(Point pt, double zoomLevel)
    {
        if (ScreeRectangleChanged != null && m_dgm != null && !m_dgm.IsDisposing)
        {
            var pos = GetScreenCoordinate(pt.X, pt.Y);
            ScreeRectangleChanged(Convert.ToInt32(pos.X), Convert.ToInt32(pos.Y), zoomLevel);
        }
    }

    /// <summary>
    /// Thumbnail to diagram coordinates: with m_ratio 0.25, the point (30, 15) becomes (120, 60).
    /// </summary>
    private Point GetScreenCoordinate(double x, double y)
    {
        var z = GetCanvasZoom();
        return new Point(1 * x / m_ratio,
                1 * y / m_ratio);
    }

    /// <summary>
    /// Zoom implied by the rectangle width: a standard width of 800 with m_ratio 0.25 is 200
    /// thumbnail pixels, so a 100-pixel-wide rectangle means zoom 2; a narrower rectangle gives a
    /// higher zoom.
    /// </summary>
    private double GetCanvasZoom()
    {
        if (m_initialStandardScreen == ExtendClass.EmptyRect)
        {
            return m_standardScreen.Width * m_ratio / m_screenRect.Width;
        }
        else return m_initialStandardScreen.Width * m_ratio / m_screenRect.Width;
    }

    /// <summary>
    /// Resizes from the corner grabbed at press and shows the result; the corner helpers all start
    /// from m_innerScreenRect and the slope of its diagonal.
    /// </summary>
    private void MovePoint(ThumbnailHitTestCode code, double deltaX, double deltaY)
    {
        var ptSlopeAndIntercept = GetSlopAndIntercept();
        var slope = ptSlopeAndIntercept.X;
        var intercept = ptSlopeAndIntercept.Y;

        Rect rc = ExtendClass.EmptyRect;
        if (m_downHitTest == null) return;
        if (m_downHitTest.Code == ThumbnailHitTestCode.LeftTopPt)
        {
            rc = MoveLeftTop(slope, intercept, deltaX, deltaY);
        }
        else if (m_downHitTest.Code == ThumbnailHitTestCode.RightTopPt)
        {
            rc = MoveRightTop(slope, deltaX, deltaY);
        }
        else if (m_downHitTest.Code == ThumbnailHitTestCode.RightBottomPt)
        {
            rc = MoveRightBottom(slope, intercept, deltaX, deltaY);
        }
        else if (m_downHitTest.Code == ThumbnailHitTestCode.LeftBottomPt)
        {
            rc = MoveLeftBottom(slope, deltaX, deltaY);
        }
        else return;
        
        if (rc != ExtendClass.EmptyRect)
        {
            m_screenRect = rc;
                InvalidateVisual();
        }
    }

    /// <summary>
    /// Slope and intercept of the line through the press-time rectangle's top-left and
    /// bottom-right; slope is height/width, so (10,20,40,20) gives k=0.5 and b=15.
    /// </summary>
    private Point GetSlopAndIntercept()
    {
        var rc = m_innerScreenRect;
        var pt1 = new Point(rc.X, rc.Y);
        var pt2 = new Point(rc.Right, rc.Bottom);
        var slope = (pt2.Y - pt1.Y) / (pt2.X - pt1.X);
        var intercept = pt1.Y - slope * pt1.X;
        return new Point(slope, intercept);
    }

    /// <summary>
    /// Moves the top-left corner along the diagonal y = kx + b while bottom-right stays fixed,
    /// which keeps the aspect ratio. For (10,20,40,20) with dx=-4, dy=5, dx is the smaller signed
    /// delta, so x=6, y=0.5*6+15=18, giving (6,18,44,22).
    /// </summary>
    private Rect MoveLeftTop(double k, double b, double deltaX, double deltaY)
    {
        double deltaWidth = 0, deltaHeight = 0;
        var rc = m_innerScreenRect;
        // The smaller signed delta drives the move and the other coordinate is derived from the
        // line.
        if (deltaX < deltaY)
        {
            deltaWidth = deltaX;
            var tmpX = rc.X + deltaWidth;
            deltaHeight = k * tmpX + b - rc.Y;
        }
        else
        {
            deltaHeight = deltaY;
            var tmpY = rc.Y + deltaHeight;
            deltaWidth = (tmpY - b) / k - rc.X;
        }
        var pt = GetConstraintDeltaXYWhenMoveLeftTop(rc, k, b, deltaWidth, deltaHeight);
        rc = new Rect(rc.X + pt.X, rc.Y + pt.Y, rc.Width - pt.X, rc.Height - pt.Y);
        // Below the minimum size, the rectangle is set to that size while keeping the bottom-right
        // corner fixed.
        var size = GetSizeWhenZoomMaxLevel();
        if (rc.Width < size.Width || rc.Height < size.Height)
        {
            rc = new Rect(rc.Right - size.Width, rc.Bottom - size.Height, size.Width, size.Height);
        }
        return rc;
    }

    /// <summary>
    /// Minimum rectangle size in thumbnail pixels: the standard screen divided by the maximum zoom
    /// (the Height of GetZoomMinMaxValue) and scaled by m_ratio; empty when no diagram is bound.
    /// </summary>
    private Size GetSizeWhenZoomMaxLevel()
    {
        if (m_dgm == null) return ExtendClass.EmptySize;
        var zoom = Diagram.GetZoomMinMaxValue();
        var maxZoomLevel = zoom.Height;
        var rc = m_initialStandardScreen != ExtendClass.EmptyRect ? m_initialStandardScreen : m_standardScreen;
        var width = rc.Width / maxZoomLevel * m_ratio;
        var height = rc.Height / maxZoomLevel * m_ratio;
        return new Size(width, height);
    }

    /// <summary>
    /// If the new corner would leave the thumbnail on the left, x is set to 0 and y to b, the
    /// diagonal's value there. Otherwise, past the top, y is set to 0 and x to -b/k; both keep the
    /// corner on the diagonal.
    /// </summary>
    private Point GetConstraintDeltaXYWhenMoveLeftTop(Rect rc, double k, double b, double deltaWidth, double deltaHeight)
    {
        if (rc.X + deltaWidth < 0)
        {
            deltaWidth = -rc.X;
            var y = b;
            deltaHeight = y - rc.Y;
        }
        else if (rc.Y + deltaHeight < 0)
        {
            deltaHeight = -rc.Y;
            var x = -b / k;
            deltaWidth = x - rc.X;
        }
        return new Point(deltaWidth, deltaHeight);
    }

    /// <summary>
    /// Moves the top-right corner while bottom-left stays fixed; the algebra makes the height
    /// change equal k times the width change, so the aspect ratio holds. The delta with the larger
    /// absolute value drives.
    /// </summary>
    private Rect MoveRightTop(double k, double deltaX, double deltaY)
    {
        double deltaWidth, deltaHeight;
        var rc = m_innerScreenRect;
        if (Math.Abs(deltaX) < Math.Abs(deltaY))
        {
            deltaWidth = deltaX;
            var x1 = rc.Right-deltaWidth;
            var y2 = rc.Bottom-k*x1;
            var b1 = k*rc.X+y2;
            deltaHeight=rc.Y- b1;
        }
        else
        {
            deltaHeight = deltaY;
            var x = rc.Y+deltaHeight;
            var b1 =x-k*rc.X;
            var x2 = (rc.Bottom-b1)/k;
            deltaWidth = x2-rc.Right;    
        }

        // The top edge moves by pt.Y and the width grows by pt.X, so the bottom-left corner stays
        // in place.
        var pt = GetConstraintDeltaXYWhenMoveRightTop(rc, k, deltaWidth, deltaHeight);
        rc = new Rect(rc.X, rc.Y + pt.Y,
                            rc.Width + pt.X, rc.Height - pt.Y);
        // Below the minimum size, the bottom-left corner is kept fixed.
        var size = GetSizeWhenZoomMaxLevel();
        if (rc.Width < size.Width || rc.Height < size.Height)
        {
            rc = new Rect(rc.X, rc.Bottom - size.Height,
                            size.Width, size.Height);
        }
        return rc;
    }

    /// <summary>
    /// Caps the corner at the thumbnail's right edge or its top, recomputing the other delta so the
    /// height change is still k times the width change.
    /// </summary>
    private Point GetConstraintDeltaXYWhenMoveRightTop(Rect rc, double k, double deltaX, double deltaY)
    {
        if (rc.Right + deltaX > m_thumbnailImage.Size.Width)
        {
            deltaX = m_thumbnailImage.Size.Width - rc.Right;
            var y = rc.Bottom - k * m_thumbnailImage.Size.Width;
            var b = k* rc.X + y;
            deltaY = b - rc.Y;
        }
        else if (rc.Y + deltaY < 0)
        {
            deltaY = -rc.Y;
            var b = -k * rc.X;
            var y = rc.Bottom;
            var x = (y - b)/k;
            deltaX = x - rc.Right;
        }
        return new Point(deltaX, deltaY);
    }

    /// <summary>
    /// Moves the bottom-right corner along the diagonal while top-left stays fixed; for
    /// (10,20,40,20), dx=6, dy=10 gives a width change of 6 and a height change of 3, so the result
    /// is (10,20,46,23).
    /// </summary>
    private Rect MoveRightBottom(double k, double b, double deltaX, double deltaY)
    {
        double deltaWidth = 0, deltaHeight = 0;
        var rc = m_innerScreenRect;
        if (deltaX < deltaY)
        {
            deltaWidth = deltaX;
            var tmpX = rc.Right - deltaWidth;
            deltaHeight = rc.Bottom - (k * tmpX + b);
        }
        else
        {
            deltaHeight = deltaY;
            var tmpY = rc.Bottom - deltaHeight;
            deltaWidth = rc.Right - (tmpY - b) / k;
        }
        // No movement along the line returns the press-time rectangle unchanged.
        if (deltaWidth == 0 && deltaHeight == 0) return m_innerScreenRect;
        var pt = GetConstraintDeltaXYWhenMoveRightBottom(rc, k, b, deltaWidth, deltaHeight);
        rc = rc.WithWidth(rc.Width + pt.X);
        rc = rc.WithHeight(rc.Height + pt.Y);

        var size = GetSizeWhenZoomMaxLevel();
        if (rc.Width < size.Width || rc.Height < size.Height)
        {
            rc = rc.WithWidth(size.Width);
            rc = rc.WithHeight(size.Height);
        }
        return rc;
    }

    /// <summary>
    /// Caps the corner at the thumbnail's right or bottom edge, taking the other coordinate from
    /// the diagonal y = kx + b.
    /// </summary>
    private Point GetConstraintDeltaXYWhenMoveRightBottom(Rect rc, double k, double b, double deltaWidth, double deltaHeight)
    {
        if (rc.Right + deltaWidth > m_thumbnailImage.Size.Width)
        {
            deltaWidth = m_thumbnailImage.Size.Width - rc.Right;
            var tmpX = m_thumbnailImage.Size.Width;
            var tmpY = k * tmpX + b;
            deltaHeight = tmpY - rc.Bottom;
        }
        else if (rc.Bottom + deltaHeight > m_thumbnailImage.Size.Height)
        {
            deltaHeight = m_thumbnailImage.Size.Height - rc.Bottom;
            var tmpY = m_thumbnailImage.Size.Height;
            var tmpX = (tmpY - b) / k;
            deltaWidth = tmpX - rc.Right;
        }
        return new Point(deltaWidth, deltaHeight);
    }

    /// <summary>
    /// Moves the bottom-left corner while top-right stays fixed; the height change is minus k times
    /// the width change, which keeps the aspect ratio. The delta with the larger absolute value
    /// drives.
    /// </summary>
    private Rect MoveLeftBottom(double k, double deltaX, double deltaY)
    {
        double deltaWidth = 0, deltaHeight = 0;
        var rc = m_innerScreenRect;
        if (Math.Abs(deltaX) < Math.Abs(deltaY))
        {
            deltaWidth = deltaX;
            var tmpX = rc.X + deltaWidth;
            var tmpY = rc.Y - k * tmpX;
            var tmpY1 = k * rc.Right + tmpY;
            deltaHeight = tmpY1 - rc.Bottom;
        }
        else
        {
            deltaHeight = deltaY;
            var tmpY = rc.Bottom + deltaHeight;
            var tmpY1 = tmpY - k * rc.Right;
            var tmpX = (rc.Y - tmpY1) / k;
            deltaWidth = tmpX - rc.X;
        }
        var pt = GetConstraintDeltaXYWhenMoveLeftBottom(rc, k, deltaWidth, deltaHeight);
        rc = new Rect(rc.X + pt.X, rc.Y, rc.Width - pt.X, rc.Height + pt.Y);

        var size = GetSizeWhenZoomMaxLevel();
        if (rc.Width < size.Width || rc.Height < size.Height)
        {
            // Below the minimum size, the top-right corner is kept fixed.
            rc = new Rect(rc.Right - size.Width, rc.Y, size.Width, size.Height);
        }
        return rc;
    }

    /// <summary>
    /// Caps the corner at the thumbnail's left edge or its bottom, recomputing the other delta to
    /// keep the same proportion.
    /// </summary>
    private Point GetConstraintDeltaXYWhenMoveLeftBottom(Rect rc, double k, double deltaX, double deltaY)
    {
        if (rc.X + deltaX < 0)
        {
            deltaX = -rc.X;
            var tmpY = rc.Y;
            var y1 = tmpY;
            tmpY = k * rc.Right + y1;
            deltaY = tmpY - rc.Bottom;
        }
        else if (rc.Bottom + deltaY > m_thumbnailImage.Size.Height)
        {
            deltaY = m_thumbnailImage.Size.Height - rc.Bottom;
            var tmpX = rc.Right;
            var tmpY = m_thumbnailImage.Size.Height;
            var b = tmpY - k * tmpX;
            tmpX = (rc.Y - b) / k;
            deltaX = tmpX - rc.X;
        }
        return new Point(deltaX, deltaY);
    }
    //--------------------------------------------------------------
    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        if (m_downHitTest != null)
        {
            var movPt = e.GetPosition(this);
            var deltaX = (movPt.X - m_downPoint.X);
            var deltaY = (movPt.Y - m_downPoint.Y);
            // This condition guards the whole if/else-if chain below.
            if (deltaX != 0 || deltaY != 0)
            if (m_downHitTest.Code == ThumbnailHitTestCode.LeftTopPt || m_downHitTest.Code == ThumbnailHitTestCode.RightTopPt
                                || m_downHitTest.Code == ThumbnailHitTestCode.RightBottomPt || m_downHitTest.Code == ThumbnailHitTestCode.LeftBottomPt)
            {
                if (m_screenRect != m_innerScreenRect)
                {
                    NotifyCanvasModifyLocation(m_screenRect.TopLeft, GetCanvasZoom());
                }
            }
            else if (m_downHitTest.Code == ThumbnailHitTestCode.MainRect)
            {
                MoveMainRect(deltaX, deltaY);
            }
        }
        m_downPoint = ExtendClass.EmptyPoint;
        m_downHitTest = null;
        m_moveHitTest = null;
        m_mouseButton = MouseButton.None;
        m_isDragging = false;
    }
    //--------------------------------------------------------------
    protected override void OnSizeChanged(SizeChangedEventArgs e)
    {
        if (m_dgm != null)
        {
            m_dgm.DrawThumbnail();
        }
        InvalidateVisual();
    }
    //--------------------------------------------------------------
    private ThumbnailHitTest OnHitTest(double x, double y)
    {
        var pt = new Point(x, y);
        if (m_optimalRect.Contains(pt))
        {
            return new ThumbnailHitTest(pt, ThumbnailHitTestCode.OptimalRect, Common.Cursors.Hand);
        }

        var pts = GeoToolkit.GetPoints(m_screenRect);


        if (GeoToolkit.GetRectBy(pts[0], m_radius).Contains(pt))
        {
            return new ThumbnailHitTest(pt, ThumbnailHitTestCode.LeftTopPt, Common.Cursors.Cross);
        }
        else if (GeoToolkit.GetRectBy(pts[1], m_radius).Contains(pt))
        {
            return new ThumbnailHitTest(pt, ThumbnailHitTestCode.RightTopPt, Common.Cursors.Cross);
        }
        else if (GeoToolkit.GetRectBy(pts[2], m_radius).Contains(pt))
        {
            return new ThumbnailHitTest(pt, ThumbnailHitTestCode.RightBottomPt, Common.Cursors.Cross);
        }
        else if (GeoToolkit.GetRectBy(pts[3], m_radius).Contains(pt))
        {
            return new ThumbnailHitTest(pt, ThumbnailHitTestCode.LeftBottomPt, Common.Cursors.Cross);
        }
        else if (m_screenRect.Contains(pt))
        {
            return new ThumbnailHitTest(pt, ThumbnailHitTestCode.MainRect, Common.Cursors.SizeAll);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Fits the diagram image into the control and rescales the screen and canvas rectangles by the
    /// resulting m_ratio. The passed image is disposed here, so callers must not use it afterwards,
    /// and the previous thumbnail is disposed once the new one exists.
    /// </summary>
    public void SetImage(Bitmap image, Rect oriScreenRc, Rect canvasRc)
    {
        if (image == null || m_dgm == null || m_dgm.IsDisposing) return;
        if (m_isDragging) return;

        var oldThumbnail = m_thumbnailImage;
        // GetThumbnail recomputes m_ratio, so every rectangle scaled below must come after this
        // call.
        m_thumbnailImage = GetThumbnail(image);
        if (oldThumbnail != null) oldThumbnail.Dispose();
        if (m_thumbnailImage == null) return;
        m_maxRect = new Rect(0, 0, image.Size.Width * m_ratio, image.Size.Height * m_ratio);
        if (image != null)
        {
            image.Dispose();
            image = null;
        }
        m_standardScreen = oriScreenRc;
        if (m_dgm != null && m_dgm.ZoomLevel > 0)
        {
            var zoom = m_dgm.ZoomLevel;
            m_initialStandardScreen = new Rect(oriScreenRc.X * zoom, oriScreenRc.Y * zoom, oriScreenRc.Width * zoom, oriScreenRc.Height * zoom);
        }
        else m_initialStandardScreen = oriScreenRc;
        var zoomRc = oriScreenRc;
        Rect screenRect = new Rect(zoomRc.X * m_ratio,
                                    zoomRc.Y * m_ratio,
                                    zoomRc.Width * m_ratio,
                                    zoomRc.Height * m_ratio);
        m_canvasRc = new Rect(canvasRc.X * m_ratio,
                                canvasRc.Y * m_ratio, 
                                canvasRc.Width * m_ratio, 
                                canvasRc.Height * m_ratio);
        m_screenRect = screenRect;
        InvalidateVisual();
    }

    /// <summary>
    /// Renders the image into a new bitmap of the fitted size; null when either side rounds to zero
    /// or less.
    /// </summary>
    private Bitmap GetThumbnail(IImage image)
    {
        var thumbnailSize = GetThumbnailSize((Bitmap)image);
        if (thumbnailSize.Width <= 0 || thumbnailSize.Height <= 0) return null;

        var thumbnailRc = new Rect(0, 0, thumbnailSize.Width, thumbnailSize.Height);
        var targetBitmap = new RenderTargetBitmap(new PixelSize((int)thumbnailRc.Width, (int)thumbnailRc.Height));
        using (var thumbnailDc = targetBitmap.CreateDrawingContext())
        {
            thumbnailDc.DrawImage(image, thumbnailRc);
        }
        return targetBitmap;
    }

    /// <summary>
    /// Uniform fit into the control: for a 200x150 control and an 800x400 image, the width ratio is
    /// 0.25 and the height ratio 0.375, so m_ratio=0.25 and the size is 200x100. Stores m_ratio as
    /// a side effect.
    /// </summary>
    private Size GetThumbnailSize(IImage image)
    {
        var imgWidth = image.Size.Width;
        var imgHeight = image.Size.Height;
        var wRatio = 1 * Width / imgWidth;
        var hRatio = 1 * Height / imgHeight;
        m_ratio = Math.Min(wRatio, hRatio);
        return new Size(Convert.ToInt32(1 * imgWidth * m_ratio),
            Convert.ToInt32(1 * imgHeight * m_ratio));
    }

    /// <summary>
    /// Removes the diagram's handler and, when it is the bound diagram, clears the back-reference
    /// and frees the thumbnail. The geometry and ratio are reset whichever diagram is passed.
    /// </summary>
    internal void UnBinding(Diagram dgm)
    {
        if (dgm != null) ScreeRectangleChanged -= dgm.ThumbMapLocationAndZoomChanged;

        if (m_dgm == dgm)
        {
            if (m_dgm != null)
            {
                m_dgm.ThumbnailDgm = null;
                m_dgm = null;
            }
            if (m_thumbnailImage != null) m_thumbnailImage.Dispose();
            m_thumbnailImage = null;
            this.InvalidateVisual();
        }

        m_screenRect = ExtendClass.EmptyRect;
        m_optimalRect = ExtendClass.EmptyRect;
        m_ratio = 0;
        m_standardScreen = ExtendClass.EmptyRect;//默认标准显示区域
        m_initialStandardScreen = ExtendClass.EmptyRect;
    }

    /// <summary>
    /// Unbinds any other current diagram first, then links both ways, subscribes the handler and
    /// asks for a thumbnail; a null or disposing diagram leaves the control unbound.
    /// </summary>
    public void Binding(Diagram dgm)
    {
        if (dgm != m_dgm && m_dgm != null) UnBinding(m_dgm);

        if (dgm != null && !dgm.IsDisposing)
        {
            m_dgm = dgm;
            m_dgm.ThumbnailDgm = this;
            ScreeRectangleChanged += m_dgm.ThumbMapLocationAndZoomChanged;
            m_dgm.DrawThumbnail();
        }
    }
}

/// <summary>
/// Result of a hit test: the point tested, which part of the thumbnail was hit, and the cursor
/// shown while hovering over or dragging that part.
/// </summary>
public class ThumbnailHitTest
{
    public readonly Point Point;
    public ThumbnailHitTestCode Code;
    public Cursor HoverCursor { get; set; }
    public ThumbnailHitTest(Point point, ThumbnailHitTestCode code, Cursor csHover)
    {
        Point = point;
        Code = code;
        HoverCursor = csHover;
    }
}
