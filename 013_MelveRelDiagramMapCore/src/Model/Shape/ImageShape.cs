/*
 * A rectangle shape that displays an image and keeps its border in the image's proportions. When
 * the image changes, it scales the image to fit the screen rectangle, rebuilds the four border
 * corners from that size and tells the diagram to store the change. When exactly one corner is
 * dragged, it rewrites the drag delta so the box the drag produces keeps the image's aspect ratio.
 * The image layout is saved and restored as an integer entity named "imageLayout".
 */
using System;
using Avalonia;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia.Media;

namespace MelveRel.DiagramMap.Core.Model.Shape;

public class ImageShape : Rectangle
{
    private ImagePicLayout m_imageLayout = ImagePicLayout.Zoom;

    public ImagePicLayout ImageLayout
    {
        get => m_imageLayout;
        set
        {
            if (m_imageLayout != value)
            {
                m_imageLayout = value;
            }
        }
    }

    public ImageShape()
    {
        DefaultWidth = 100;
        DefaultHeight = 60;
        // New image shapes start without a drawn border.
        BorderPattern.IsDraw = false;
    }

    public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
    {
        base.WriteValueTo(entities, isTemplate);
        // The enum is written as its integer value, which ReadValueFrom parses back.
        entities.Add(new EntityDefinition("imageLayout", ((int) ImageLayout).ToString()));
    }

    public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
    {
        base.ReadValueFrom(entities, isTemplate);
        CommonFun.ReadValueFrom(entities, "imageLayout", ed =>
        {
            var v = 0;
            // If parsing fails, v stays 0, so the layout becomes the enum member with value 0.
            int.TryParse(ed.Value, out v);
            ImageLayout = (ImagePicLayout) v;
        }, !isTemplate);
    }

    #region ImageShape

    private IImage? m_cloneImage = null;

    protected override void ImageChanged(IImage oldImage, IImage newImage)
    {
        if (Diagram != null)
        {
            // The scale factor from GetScale is applied to the image's own size to get the new
            // border width and height.
            var s = GetScale();

            if (Image != null)
            {
                //重置大小
                var iw = Convert.ToInt32(s * Image.Size.Width);
                var ih = Convert.ToInt32(s * Image.Size.Height);
                var ps = GetScenePos(false);
                // Corners run top-left, top-right, bottom-right, bottom-left; e.g. a 400x200 image
                // at scale 0.5 gives a 200x100 box anchored at the top-left corner's position.
                ps[1] = ps[1].WithX(ps[0].X + iw);
                ps[2] = ps[2].WithX(ps[1].X);
                ps[2] = ps[2].WithY(ps[1].Y + ih);
                ps[3] = ps[3].WithY(ps[2].Y);
                AddBorderPoint(ps, false);

                ((IDiagramFun) Diagram).TriggerBusinessStore(this, false);
            }
        }
    }

    /// <summary>
    /// Both branches compute the smaller of the two fit ratios, so the image fits inside the screen
    /// rectangle. E.g. a 1600x600 image in an 800x600 rectangle gives min(0.5, 1) = 0.5, which is
    /// 800x300. A 200x100 image gives 1 / max(0.25, 0.167) = 4, which is 800x400.
    /// </summary>
    private double GetScale()
    {
        if (Image == null) return 0;

        var maxSize = GetScreenRectangle();
        double s;
        if (Image.Size.Width > maxSize.Width || Image.Size.Height > maxSize.Height)
        {
            var w = 1.0 * maxSize.Width / Image.Size.Width;
            var h = 1.0 * maxSize.Height / Image.Size.Height;
            s = Math.Min(w, h);
        }
        else
        {
            var w = 1.0 * Image.Size.Width / maxSize.Width;
            var h = 1.0 * Image.Size.Height / maxSize.Height;
            s = 1.0 / Math.Max(w, h);
        }
        return s;
    }

    public override Point CorrectMovedDeltaPoint(IDiagram dgm, MovedElement movEle, Point deltaPoint)
    {
        var point = base.CorrectMovedDeltaPoint(dgm, movEle, deltaPoint);
        if (Image == null) return point;
        //只拖动单个点
        if (movEle.MovedPoints.Count == 1)
        {
            var ps = GetScenePos(false);
            switch (movEle.MovedPoints[0].Index)
            {
                case 0:
                    return CorrectMovedDeltaPointWhenDragPoint(movEle, ps, point,
                        (w, h) =>
                        {
                            // Dragging the top-left corner moves the left and top edges, so the
                            // delta is the current size minus the target size.
                            var x = ps[1].X - ps[0].X - w;
                            var y = ps[2].Y - ps[1].Y - h;
                            return new Point(x, y);
                        });
                case 1:
                    return CorrectMovedDeltaPointWhenDragPoint(movEle, ps, point,
                        (w, h) =>
                        {
                            // Dragging a right or bottom edge corner needs the opposite sign: the
                            // target size minus the current size.
                            var x = w - (ps[1].X - ps[0].X);
                            var y = ps[2].Y - ps[1].Y - h;
                            return new Point(x, y);
                        });
                case 2:
                    return CorrectMovedDeltaPointWhenDragPoint(movEle, ps, point,
                        (w, h) =>
                        {
                            var x = w - (ps[1].X - ps[0].X);
                            var y = h - (ps[2].Y - ps[1].Y);
                            return new Point(x, y);
                        });
                case 3:
                    return CorrectMovedDeltaPointWhenDragPoint(movEle, ps, point,
                        (w, h) =>
                        {
                            var x = ps[1].X - ps[0].X - w;
                            var y = h - (ps[2].Y - ps[1].Y);
                            return new Point(x, y);
                        });
            }
        }

        return point;
    }

    private Point CorrectMovedDeltaPointWhenDragPoint(MovedElement movEle, Point[] ps, Point deltaPt,
        Func<int, int, Point> func)
    {
        if (movEle.MovedPoints.Count != 1) return deltaPt;
        // mps holds the corners as they would be after the uncorrected drag, and these give the
        // box that the image is fitted into.
        var mps = GeoToolkit.GetPoints(ps, movEle.MovedPoints[0].Index, deltaPt);
        int select;
        // select tells how s must be applied: 1 means multiply, 2 means divide.
        var s = GetScale(mps, out select);
        int w = 0, h = 0;
        if (select == 1)
        {
            if (Image != null)
            {
                w = Convert.ToInt32(Image.Size.Width * s);
                h = Convert.ToInt32(Image.Size.Height * s);
            }
        }
        else
        {
            if (Image != null)
            {
                w = Convert.ToInt32(Image.Size.Width / s);
                h = Convert.ToInt32(Image.Size.Height / s);
            }
        }

        return func(w, h);
    }

    /// <summary>
    /// Fits the image to the dragged box. E.g. a 600x300 image in a 300x300 box shrinks by min(0.5,
    /// 1) = 0.5 to 300x150. A 100x50 image there gets s = max(1/3, 1/6) = 1/3, and dividing gives
    /// 300x150.
    /// </summary>
    private double GetScale(Point[] ps, out int select)
    {
        select = 0;
        if (Image == null) return 0;

        var mw = ps[1].X - ps[0].X;
        var mh = ps[2].Y - ps[1].Y;

        double s;
        if (Image.Size.Width > mw || Image.Size.Height > mh)
        {
            var w = 1.0 * mw / Image.Size.Width;
            var h = 1.0 * mh / Image.Size.Height;
            s = Math.Min(w, h);
            select = 1;
        }
        else
        {
            var w = 1.0 * Image.Size.Width / mw;
            var h = 1.0 * Image.Size.Height / mh;
            s = Math.Max(w, h);
            select = 2;
        }

        return s;
    }

    public override void CreatedElement(IDiagram dgm)
    {
        base.CreatedElement(dgm);
        // Image shapes show no text label, and their stereotype shows only the shape image.
        if (TextMeta != null)
        {
            TextMeta.Visible = false;
        }

        Stereotype.VisibleStyle = StereotypeVisibleStyle.OnlyShapeImage;
    }

    protected override void BorderPointChanged(Point[] oldPs, Point[] newPs)
    {
        // SVG images use the base border handling, while other images only go through
        // ConvertImageSize.
        if (ExistSvgImage())
            base.BorderPointChanged(oldPs, newPs);
        else
            ConvertImageSize();
    }

    private void ConvertImageSize()
    {
        if (Image == null)
            return;

        var rt = GetSceneRectangle();
        rt = new Rect(rt.X + 1, rt.Y + 1, rt.Width - 1, rt.Height - 1); //有一像素差的问题

        if (m_cloneImage != null)
        {
            m_cloneImage = null;
        }

        // After this call, m_cloneImage refers to the current Image.
        m_cloneImage = Image;
    }

    public override void LoadCompleted(IDiagram dgm)
    {
        base.LoadCompleted(dgm);

        // The stereotype style is set again after loading because the loaded values are read in
        // first.
        Stereotype.VisibleStyle = StereotypeVisibleStyle.OnlyShapeImage;
    }

    #endregion
}
