/*
 * Draws a rectangle-bounded element as a five-vertex pentagon with a pointed tip on the right when
 * FacingRight is true and on the left otherwise. BuildBorderPoints creates that outline from the
 * four scene corners, and drawing, the drag frame and connector snapping all follow it. Stereotype
 * and text rectangles from the base class move half of DefaultExtension away from the tip so that
 * text centres in the body. Enlarge runs after creation and after loading, and grows the bounds to
 * the optimal size. FacingRight is saved as "facingRight", Rotated is kept as its inverse, and
 * Rotate flips both.
 */
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using Avalonia.Media;
using System;
using System.Linq;

namespace MelveRel.DiagramMap.GarleRen.Element.Activity;

public class SendEventAction : Rectangle, IRotate
{
    protected const bool DEFAULT_FACING_RIGHT = true;

    protected const int MIN_HEIGHT = 30;

    protected const int MIN_WIDTH = 100;

    protected bool m_hasNewMainText;

    protected string? m_newMainText;

    public virtual bool FacingRight { get; protected set; } = true;

    public virtual bool Rotated { get; protected set; }

    /// <inheritdoc />
    public override void CreatedElement(IDiagram diagram)
    {
        base.CreatedElement(diagram);
        Enlarge();
    }

    /// <inheritdoc />
    protected override void DrawShape(DrawingContext context, IDiagram dgm, Point[] screenPs)
    {
        // The base passes the plain rectangle corners, so this converts them to the pentagon
        // before filling and stroking. Fill and border are each left out when their pattern turns
        // them off.
        var ps = BuildBorderPoints(screenPs);
        IBrush? brush = null;
        if (FillPattern.IsFill)
        {
            brush = FillPattern.FillBrush;
        }

        IPen? pen = null;
        if (BorderPattern.IsDraw)
        {
            pen = BorderPattern.Pen;
        }

        context.DrawPolygon(brush, pen, ps);
    }

    /// <inheritdoc />
    protected override void DrawBorder(DrawingContext context, IDiagram dgm, Point[] screenPs)
    {
        context.DrawPolygon(null, BorderPattern.Pen, screenPs);
    }

    /// <inheritdoc />
    protected override void FillShape(DrawingContext context, IDiagram dgm, Point[] screenPs)
    {
        context.DrawPolygon(FillPattern.FillBrush, BorderPattern.Pen, screenPs);
    }

    /// <inheritdoc />
    public override void DrawBorderFrameWhenIsDrag(DrawingContext graphics, IDiagram diagram, MovedElement mov,
        Point[] screenPoints)
    {
        // Converts the frame to the pentagon so that the drag outline matches the drawn shape and
        // not the bounding rectangle.
        var screenPs = BuildBorderPoints(screenPoints);
        base.DrawBorderFrameWhenIsDrag(graphics, diagram, mov, screenPs);
    }

    /// <inheritdoc />
    public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.ShowAll, double cwidth = 0)
    {
        // With the stereotype removed or shown only as standard, sizing is left to the base.
        // Otherwise the size is built from the stereotype, main text, constraint and tag value
        // blocks.
        if ((Stereotype.VisibleStyle == StereotypeVisibleStyle.Removed) || (Stereotype.VisibleStyle == StereotypeVisibleStyle.StandardOnly))
        {
            return base.GetOptimalSize(type, cwidth);
        }

        var asre = GetSizeOfStereotypeAndMainText(true);
        var csz = GetConstraintAndTagValueSize(Diagram!);

        var width = Math.Max(asre.Width, csz.Width);
        var height = asre.Height + csz.Height;

        // The tip takes up Extension pixels that text can't use. For example, a text width of 60
        // gives 60 + 24 = 84, which is then raised to MIN_WIDTH 100, and a height of 20 is raised
        // to MIN_HEIGHT 30.
        width += Extension;
        width = Math.Max(MIN_WIDTH, width);
        height = Math.Max(MIN_HEIGHT, height);
        return new Size(width, height);
    }

    /// <inheritdoc />
    public override Rect GetTextMetaRectangle(IDiagram diagram, ITextMeta textElem)
    {
        if (textElem.IsMainText)
        {
            var rect = base.GetTextMetaRectangle(diagram, textElem);
            // The main text shifts by DefaultExtension/2 only for the icon, icon-and-text and
            // default stereotype styles. For the other styles the base rectangle is used as it is.
            if ((Stereotype.VisibleStyle == StereotypeVisibleStyle.IconOnly || Stereotype.VisibleStyle == StereotypeVisibleStyle.IconAndText)
                || Stereotype.VisibleStyle == StereotypeVisibleStyle.Default)
            {
                if (FacingRight)
                {
                    rect = rect.WithX(rect.X - DefaultExtension/2);
                } else
                {
                    rect = rect.WithX(rect.X + DefaultExtension / 2);
                }
            }
            return rect;
        } else
        {
            // Other texts move only when facing right: the full DefaultExtension to the left,
            // clamped to the left edge. For example, X 105 with the left edge at 100 gives 81,
            // which is clamped to 100.
            var rect = base.GetTextMetaRectangle(diagram, textElem);
            if (FacingRight)
            {
                var ps = this.GetScenePos();
                //revise text position
                rect = rect.WithX(rect.X - DefaultExtension);
                if (rect.X < ps[0].X)
                {
                    rect = rect.WithX(ps[0].X);
                }
            }

            return rect;
        }
    }

    /// <inheritdoc />
    public override void LoadCompleted(IDiagram dgm)
    {
        base.LoadCompleted(dgm);
        Enlarge();
    }

    /// <inheritdoc />
    protected override Rect GetStereotypeIconRectangle(Point[] scenePoints)
    {
        var iconBound = base.GetStereotypeIconRectangle(scenePoints);
        if (FacingRight)
        {
            // Only a right-facing shape moves the icon. A left-facing shape keeps the base icon
            // position.
            return ReviseStereotypeAndMainTextRectangle(iconBound);
        } else
        {
            return iconBound;
        }
    }

    /// <inheritdoc />
    protected override Rect GetStereotypeTextRectWhenIconText(IDiagram diagram, Point[] scenePoints)
    {
        var rect = base.GetStereotypeTextRectWhenIconText(diagram, scenePoints);
        return ReviseStereotypeAndMainTextRectangle(rect);
    }

    /// <inheritdoc />
    protected override Rect GetStereotypeTextRectWhenTextOnly(IDiagram diagram, Point[] scenePoints)
    {
        var rect = base.GetStereotypeTextRectWhenTextOnly(diagram, scenePoints);
        return ReviseStereotypeAndMainTextRectangle(rect);
    }

    /// <inheritdoc />
    public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
    {
        base.ReadValueFrom(entities, isTemplate);
        // Text that doesn't parse as a bool leaves FacingRight at its current value. The third
        // argument is the inverse of isTemplate.
        entities.ReadValueFrom("facingRight", ed =>
        {
            if (bool.TryParse(ed.Value, out var v))
            {
                FacingRight = v;
            }
        }, isTemplate != true);

        // Derived after reading so that Rotated stays the inverse of FacingRight. Only FacingRight
        // is written out.
        Rotated = !FacingRight;
    }

    /// <inheritdoc />
    public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
    {
        base.WriteValueTo(entities, isTemplate);
        entities.Write("facingRight", FacingRight);
    }

    /// <inheritdoc />
    public void Rotate()
    {
        // FacingRight flips directly, while Rotated goes through the diagram. Text rectangles
        // depend on FacingRight, so every text meta then has its border points reset. Diagram must
        // not be null.
        FacingRight = !FacingRight;
        Diagram!.UpdateValue(this, nameof(Rotated), !Rotated);
        ResetAllTextMetasBorderPoints(Diagram, true);
    }

    /// <summary>
    /// The nominal tip depth. Text offsets and GetPointCorrection use it even when a subclass
    /// overrides Extension.
    /// </summary>
    protected virtual int DefaultExtension { get; } = 24;

    protected virtual int Extension => DefaultExtension;

    /// <summary>
    /// Expects corners in the order top-left, top-right, bottom-right, bottom-left, as the width
    /// and height arithmetic in Enlarge assumes. Facing right, the two right corners move in by
    /// Extension and the tip sits at the middle height of the right edge. Facing left, the left
    /// corners move in and the tip is the last vertex, at the middle height of the left edge.
    /// </summary>
    protected virtual Point[] BuildBorderPoints(Point[] originalPoints)
    {
        var ps = new Point[5];
        if (FacingRight)
        {
            ps[0] = originalPoints[0];
            ps[1] = originalPoints[1];
            ps[1] = ps[1].WithX(ps[1].X - Extension);
            ps[2] = new Point(originalPoints[1].X, (originalPoints[1].Y + originalPoints[2].Y) / 2);
            ps[3] = originalPoints[2];
            ps[3] = ps[3].WithX(ps[3].X - Extension);
            ps[4] = originalPoints[3];
        }
        else
        {
            ps[0] = originalPoints[0];
            ps[0] = ps[0].WithX(ps[0].X + Extension);
            ps[1] = originalPoints[1];
            ps[2] = originalPoints[2];
            ps[3] = originalPoints[3];
            ps[3] = ps[3].WithX(ps[3].X + Extension);
            ps[4] = new Point(originalPoints[0].X, (originalPoints[0].Y + originalPoints[3].Y) / 2);
        }

        return ps;
    }

    /// <summary>
    /// Null or hidden main text adds nothing to the sizes computed from it.
    /// </summary>
    protected virtual Size CalculateMainTextSize(ITextMeta? mainText)
    {
        if (mainText != null && mainText.Visible)
        {
            return mainText.CalculateTextSize();
        } else return ExtendClass.EmptySize;
    }

    /// <summary>
    /// Only grows the shape and never shrinks it. It does nothing unless AutoResize is on.
    /// </summary>
    protected virtual void Enlarge()
    {
        if (!AutoResize)
        {
            return;
        }

        var pts = this.GetScenePos();
        var width = pts[1].X - pts[0].X;
        var height = pts[2].Y - pts[1].Y;

        var optSize = GetOptimalSize();
        var stereotypeAndMainTextWidth = GetWidthStereotypeAndMainText();
        if (stereotypeAndMainTextWidth > 0)
        {
            // Adds a 2-pixel margin plus the tip depth. For example, a text width of 90 gives 90 +
            // 2 + 24 = 116, and against a width of 100 the right corners move right by 16.
            stereotypeAndMainTextWidth += 2 + Extension;
        }

        stereotypeAndMainTextWidth = Math.Max(stereotypeAndMainTextWidth, optSize.Width);

        var heightExtent = Math.Max(pts[2].Y - pts[1].Y, optSize.Height);
        if (stereotypeAndMainTextWidth > width || heightExtent > height)
        {
            if (stereotypeAndMainTextWidth > width)
            {
                var extent = stereotypeAndMainTextWidth - width;
                pts[1] = new Point(pts[1].X + extent, pts[1].Y);
                // Both right corners move together so that the right edge stays vertical. When the
                // height grows, the two bottom corners also share the same new Y.
                pts[2] = new Point(pts[1].X, pts[2].Y);
            }

            if (heightExtent > height)
            {
                var extent = heightExtent - height;
                pts[2] = new Point(pts[2].X, pts[2].Y + extent);
                pts[3] = new Point(pts[3].X, pts[2].Y);
            }
            Diagram!.UpdateBorderPoints(this, pts);
        }
    }

    /// <summary>
    /// Places the main text below the stereotype block, with a 2-pixel gap when a stereotype is
    /// shown and 1 pixel when none is.
    /// </summary>
    protected virtual double GetMainTextTop()
    {
        var stereotypeSize = GetStereotypeSize();
        var textTop = Top + stereotypeSize.Height;
        if (stereotypeSize.Height > 0)
        {
            textTop += 2;
        }
        else
        {
            textTop += 1;
        }

        return textTop;
    }
	
	protected virtual Size GetStereotypeSize()
	{
		var stereotypeSize = GetOptimalStereotypeSize();
        // Trims one pixel from each dimension when both are positive, and otherwise treats the
        // stereotype as absent.
        if (stereotypeSize.Width > 0 && stereotypeSize.Height > 0)
        {
            var w = stereotypeSize.Width - 1;
            var h = stereotypeSize.Height - 1;
            stereotypeSize = new Size(w, h) ;
        }
        else
        {
            stereotypeSize = ExtendClass.EmptySize;
        }

        //Icon
        if (!stereotypeSize.IsEmpty())
        {
            // When an icon with area is shown, its width is added beside the text, with one
            // separator pixel if there is text, and the height becomes the larger of the two. For
            // example, 40x16 text with a 16x16 icon gives 57x16.
            var rect = GetStereotypeIconRectangle(this.GetScenePos());
            if (rect.Width > 0 && rect.Height > 0)
            {
                var w = stereotypeSize.Width;
                var h = stereotypeSize.Height;
                if (w > 0)
                {
                    w += 1;
                }

                w += rect.Width;
                h = Math.Max(stereotypeSize.Height, rect.Height);
                stereotypeSize = new Size(w, h);
            }
        }
	
		return stereotypeSize;
	}
	
	protected virtual Size GetSizeOfStereotypeAndMainText(bool includeMargin)
	{
		var stereotypeSize = GetStereotypeSize();
        var mainTextSize = ExtendClass.EmptySize;
        //MainText
        var mainText = TextMeta;
        mainTextSize = CalculateMainTextSize(mainText);

        double stereotypeMainTextWidth = 0;
        double stereotypeMainTextHeight = 0;
        stereotypeMainTextWidth = Math.Max(stereotypeSize.Width, mainTextSize.Width);
        // The blocks stack with a 1-pixel gap only when both have height. For example, a 57x16
        // stereotype with 80x14 text gives 80x31, and the margin makes it 82x33.
        if (stereotypeSize.Height > 0 && mainTextSize.Height > 0)
        {
            stereotypeMainTextHeight = stereotypeSize.Height + 1 + mainTextSize.Height;
        } else
        {
            stereotypeMainTextHeight = mainTextSize.Height + stereotypeSize.Height;
        }

        if (includeMargin && ((stereotypeMainTextWidth != 0) || (stereotypeMainTextHeight != 0)))
        {
            stereotypeMainTextWidth += 2;
            stereotypeMainTextHeight += 2;
        }

        return new Size(stereotypeMainTextWidth, stereotypeMainTextHeight);
    }

    protected virtual double GetWidthStereotypeAndMainText()
    {
        var stereotypeSize = GetStereotypeSize();

        //MainText
        var mainText = TextMeta;
        var mainTextSize = CalculateMainTextSize(mainText);
        return Math.Max(stereotypeSize.Width, mainTextSize.Width);
    }

    /// <summary>
    /// Moves the rectangle by half of DefaultExtension (12) to the left when facing right and to
    /// the right when facing left. The size does not change.
    /// </summary>
    protected virtual Rect ReviseStereotypeAndMainTextRectangle(Rect originalRect)
    {
        var leftTop = originalRect.TopLeft;
        if (FacingRight)
        {
            leftTop = leftTop.WithX(leftTop.X - DefaultExtension / 2);
        } else
        {
            leftTop = leftTop.WithX(leftTop.X + DefaultExtension/2);
        }

        return new Rect(leftTop, originalRect.Size);
    }

    /// <inheritdoc />
    public override Point GetPointCorrection(ILine line, IEndPoint ep, Point crossPt)
    {
        // Borders 0 and 2, and the side without the tip (3 when facing right, 1 when facing left),
        // are straight, so the crossing point is kept.
        var isStraightBorder = ep.BorderNo switch
        {
            0 or 2 => true,
            _ => false,
        };
        if (isStraightBorder) return crossPt;
        if (FacingRight && ep.BorderNo == 3) return crossPt;
        else if (!FacingRight && ep.BorderNo == 1) return crossPt;

        // This rebuilds a five-point outline with the tip as an extra vertex. It moves the corner
        // by DefaultExtension, not Extension, so subclasses that override Extension can have a
        // correction outline that differs from the drawn one.
        var ps = this.GetScenePos();
        var listp = ps.ToList();
        if (FacingRight)
        {
            var midPoint = new Point(ps[1].X, (ps[1].Y + ps[2].Y) / 2);
            listp[1] = new Point(listp[1].X - DefaultExtension, listp[1].Y);
            listp[2] = new Point(listp[1].X, listp[2].Y);
            listp.Insert(2, midPoint);
        } else
        {
            var midPoint = new Point(ps[0].X, (ps[1].Y + ps[2].Y) / 2);
            listp[0] = new Point(listp[0].X - DefaultExtension, listp[0].Y);
            listp[3] = new Point(listp[0].X, listp[3].Y);
            listp.Add(midPoint);
        }

        ps = listp.ToArray();

        Point p0;
        Point p1;
        Point p2;
        Point np0;
        Point np1;
        if (FacingRight)
        {
            // A horizontal probe at crossPt.Y runs from just past the tip to just inside the cut
            // corner. It is tested first against the edge from the corner to the tip, then against
            // the edge from the tip to the other corner.
            p0 = ps[1];
            p1 = ps[2];
            p2 = ps[3];
            np0 = new Point(p1.X + 1, crossPt.Y);
            np1 = new Point(p0.X - 1, np0.Y);
        } else
        {
            p0 = ps[0];
            p1 = ps[4];
            p2 = ps[3];
            np0 = new Point(crossPt.X - 1, crossPt.Y);
            np1 = new Point(p1.X + 1, np0.Y);
        }

        var pt = GeoToolkit.LineSegmentIntersectsWithLineSegment(np0, np1, p0, p1);
        if (pt.IsEmpty())
        {
            pt = GeoToolkit.LineSegmentIntersectsWithLineSegment(np0, np1, p1, p2);
        }

        // If neither edge is hit, the original crossing point is returned.
        return pt == ExtendClass.EmptyPoint ? crossPt : pt;
    }
}
