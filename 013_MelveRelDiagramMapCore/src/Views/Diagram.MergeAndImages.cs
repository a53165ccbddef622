/*
 * Handles merging diagram element lists, exporting the diagram as bitmaps, and a set of layout and
 * editing helpers on the same control. The merge helpers work on an ancestor element list: they
 * drop entries that are missing from the other list and swap in the other list's version of
 * entries whose properties differ, as decided by ElementEqual. The image methods all render the
 * control into a RenderTargetBitmap. Around each render they set DrawType and temporarily change
 * shared state such as the zoom level, the scroll offset, the grid flag and the canvas border,
 * then restore it. The line helpers rewrite endpoint BorderNo, Distance and AttachID through
 * UpdateValue and then update the line's intermediate points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Point = Avalonia.Point;
using Size = Avalonia.Size;

namespace MelveRel.DiagramMap.Core.Views
{
    public partial class Diagram : UserControl, IDiagram, IDiagramProperty, IDiagramFun, IDisposable
    {
        //用于dgm合并，调整删除的元素
        private  void AdjustDeleted(List<IElement> ancestorElems, List<IElement> otherElem)
        {
            // IDs present in the ancestor but not in the other list count as deleted. Except
            // yields distinct IDs, so when IDs repeat only the first matching ancestor entry is
            // looked up and removed per ID.
            var deleted = ancestorElems.Select(s => s.ID).Except(otherElem.Select(s => s.ID)).ToArray();
            for (int i = 0; i < deleted.Length; i++)
            {
                string id = deleted[i];
                IElement deleteElem = null;
                var ele = ancestorElems.FirstOrDefault(s => s.ID == id);
                // A text meta attached to another element is not passed to the callback itself;
                // its host element is passed instead, so the decision is made about the owner.
                // Only the text meta is removed from the list.
                if(ele is ITextMeta meta && !string.IsNullOrEmpty(meta.AttachID))
                {
                    deleteElem = ancestorElems.FirstOrDefault(s => s.ID == meta.AttachID);
                }

                bool canDelete = true;
                // With no callback registered, every deleted element is removed. A false return
                // from the callback keeps the ancestor entry.
                if(DeletedElemWhenMerge != null)
                {
                    var opEle = deleteElem == null ? ele : deleteElem;
                    if(opEle != null) canDelete = DeletedElemWhenMerge(opEle);
                }
                if (canDelete && ele != null)
                {
                    ancestorElems.Remove(ele);
                }
            }
        }

        //用于dgm合并，调整更新的元素
        private void AdjustUpdate(List<IElement> ancestorElems, List<IElement> otherElem)
        {
            // Only IDs that exist in both lists are candidates for an update.
            var updateEles = ancestorElems.Select(s => s.ID).Intersect(otherElem.Select(s => s.ID)).ToArray();
            for (int i = 0; i < updateEles.Length; i++)
            {
                string id = updateEles[i];
                var ancestorEle = ancestorElems.FirstOrDefault(s => s.ID == id);
                var otherEle = otherElem.FirstOrDefault(s => s.ID == id);
                if (ancestorEle != null && otherEle != null)
                {
                    bool res = ElementEqual(ancestorEle, otherEle);
                    if (!res)
                    {
                        // The changed entry is replaced at the same index, so the ancestor list
                        // keeps its order. The other list's object instance is placed into it.
                        int index = ancestorElems.IndexOf(ancestorEle);
                        if (index > -1)
                            ancestorElems[index] = otherEle;
                    }
                }
            }

        }
        /// <summary>
        /// 判断元素是否发生变化
        /// </summary>
        public bool ElementEqual(IElement ele1, IElement ele2)
        {
            // The checks short-circuit on the first difference. Type-specific pattern checks run
            // only when both elements implement the same interface.
            if(ele1.TypeID != ele2.TypeID)
                return false;

            if(ele1.Name != ele2.Name)
                return false;

            if(ele1.Text != ele2.Text)
                return false;

            // The two position arrays are compared point by point.
            if (!ele1.GetScenePos(false).SequenceEqual(ele2.GetScenePos(false)))
                return false;

            // Lines compare only their line pattern and routing type here. Positions were already
            // compared above.
            if (ele1 is ILine e1 && ele2 is ILine e2 && !Equal(e1, e2))
                return false;

            if (ele1 is IShape s1 && ele2 is IShape s2 && !Equal(s1, s2))
                return false;

            if (ele1 is ITextMeta m1 && ele2 is ITextMeta m2 && !Equal(m1, m2))
                return false;

            return true;
        }

        private bool Equal(ILine line1, ILine line2)
        {
            if (line1.LinePattern.LineWidth != line2.LinePattern.LineWidth)
                return false;

            if (line1.LinePattern.LineColor != line2.LinePattern.LineColor)
                return false;

            if (line1.LinePattern.DashStyle != line2.LinePattern.DashStyle)
                return false;

            if (line1.LinePattern.UsingLegend != line2.LinePattern.UsingLegend)
                return false;

            if (line1.LineType != line2.LineType)
                return false;

            return true;
        }

        /// <summary>
        /// Shapes compare border style and fill. Size and location come from the scene position
        /// check in ElementEqual.
        /// </summary>
        private bool Equal(IShape shape1, IShape shape2)
        {
            if (shape1.BorderPattern.LineWidth != shape2.BorderPattern.LineWidth)
                return false;

            if (shape1.BorderPattern.LineColor != shape2.BorderPattern.LineColor)
                return false;

            if (shape1.BorderPattern.DashStyle != shape2.BorderPattern.DashStyle)
                return false;

            if (shape1.BorderPattern.UsingLegend != shape2.BorderPattern.UsingLegend)
                return false;           

            if (shape1.FillPattern.IsFill != shape2.FillPattern.IsFill)
                return false;

            if (shape1.FillPattern.FillColor1 != shape2.FillPattern.FillColor1)
                return false;

            if (shape1.FillPattern.FillColor2 != shape2.FillPattern.FillColor2)
                return false;

            if (shape1.FillPattern.FillMode != shape2.FillPattern.FillMode)
                return false;

            if (shape1.FillPattern.UsingLegend != shape2.FillPattern.UsingLegend)
                return false;

            return true;
        }

        private bool Equal(ITextMeta text1, ITextMeta text2)
        {
            if (text1.FontPattern.FontColor != text2.FontPattern.FontColor)
                return false;

            if (text1.FontPattern.FontStyle != text2.FontPattern.FontStyle)
                return false;

            if (text1.FontPattern.FontSize != text2.FontPattern.FontSize)
                return false;

            if (text1.FontPattern.FontName != text2.FontPattern.FontName)
                return false;

            if (text1.FontPattern.UsingLegend != text2.FontPattern.UsingLegend)
                return false;

            return true;
        }

        public IImage CopyToImage(string fileName = null)
        {
            return CopyToImage(true, fileName);
        }
 
        /// <summary>
        /// The zoom level is forced to 1 while sizing and rendering when resetScale is true, and
        /// restored afterwards. Example: ToLeft 20, ToTop 20, content 500x300 at zoom 1 gives a
        /// 540x340 bitmap.
        /// </summary>
        public IImage CopyToImage(bool resetScale = true, string fileName=null)
        {
            DrawType = DrawType.Image;
            double temp = ZoomLevel;
            if (resetScale) m_zoomLevel = 1;
            var sourceSize = GetImageSize();
            // Convert.ToInt32 rounds to the nearest integer, with ties going to the even value,
            // instead of truncating.
            var width = Convert.ToInt32(DisMargin.ToLeft * 2 + sourceSize.Width * ZoomLevel);
            var height = Convert.ToInt32(DisMargin.ToTop * 2 + sourceSize.Height * ZoomLevel);

            // When ports sit on border 0 or 3, the crop rectangle is widened to the whole bitmap,
            // so a saved file keeps the margins.
            if (IsExistPortBorder0Or3())
            {
                sourceSize = sourceSize.WithWidth(width);
                sourceSize = sourceSize.WithHeight(height);
            }
            var canvasSize = new PixelSize(width, height);
            var bmp = new RenderTargetBitmap(canvasSize);
            var graphics = bmp.CreateDrawingContext();
            this.Render(graphics);

            
            graphics.Dispose();

            if (resetScale) m_zoomLevel = temp;

            // Only the file gets the cropped image. The returned bitmap is the full uncropped
            // render.
            if (!string.IsNullOrEmpty(fileName)) {
                var newBmp = CutCanvasImage(bmp, sourceSize);
                newBmp.Save(fileName);
                newBmp.Dispose();
            }
            DrawType = DrawType.None;
            return bmp;
        }
        /// <summary>
        /// The result is never smaller than the display area. Example: elements spanning X 50 with
        /// width 400 on a 300-wide display give width 400, or 450 (Right) when the port case
        /// applies, because then the extent is measured from the origin.
        /// </summary>
        private Rect GetImageSize()
        {
            var sourceSize = ElementExtend.GetRectangle(GetAllElement(true).ToArray());
            double width, height;
            if (IsExistPortBorder0Or3())
            {
                width = Math.Max(sourceSize.Right, DisplayWidth);
                height = Math.Max(sourceSize.Bottom, DisplayHeight);
            }
            else
            {
                width = Math.Max(sourceSize.Width, DisplayWidth);
                height = Math.Max(sourceSize.Height, DisplayHeight);
            }
            return new Rect(sourceSize.X, sourceSize.Y, width, height);
        }
        /// <summary>
        /// True only when the canvas has an attached Port whose BorderNo is 0 or 3.
        /// </summary>
        private bool IsExistPortBorder0Or3()
        {
            return Canvas != null&& Canvas.GetAttachAllElement().FirstOrDefault(s => s is Model.Shape.Port port && (port.BorderNo == 0|| port.BorderNo == 3)) != null;
        }
        /// <summary>
        /// A crop rectangle with a negative origin is used as the source unchanged. Otherwise the
        /// source starts at the margin offset and is one pixel larger each way. The PixelSize cast
        /// truncates fractional sizes.
        /// </summary>
        private RenderTargetBitmap CutCanvasImage(IImage oriImage, Rect rc)
        {
            Rect rc2;
            if (rc.X < 0 || rc.Y < 0)
                rc2 = rc;
            else
                rc2 = new Rect(DisMargin.ToLeft, DisMargin.ToTop, rc.Width + 1, rc.Height + 1);

            var canvasSize = new PixelSize((int)rc2.Width, (int)rc2.Height);
            var visibleBitmap = new RenderTargetBitmap(canvasSize);
            var drawingContext = visibleBitmap.CreateDrawingContext();
            drawingContext.DrawImage(oriImage, new Rect(0, 0, rc2.Width, rc2.Height), rc2);
            drawingContext.Dispose();

            return visibleBitmap;
        }

        public IImage CopyToImage(int width,int height)
        {
      

            // A zero in either dimension falls back to 300x300 for both dimensions.
            if (width == 0 || height == 0)
            {
                width = 300;
                height = 300;
            }

            // Resolves to the bool overload, so the diagram is rendered at zoom 1 and then scaled.
            var oriImage = this.CopyToImage(true);

            return CopyToImage(oriImage, width, height);
        }

        /// <summary>
        /// Returns the same instance when the size already matches. Otherwise the whole source is
        /// stretched into the target, so the aspect ratio is not preserved.
        /// </summary>
        public IImage CopyToImage(IImage origImage,int width, int height)
        {
            ///下面的代码是拷贝缩放图像
            if (origImage == null) return null;
            if (origImage.Size.Width == width && origImage.Size.Height == height) return origImage;

            var canvasSize = new PixelSize(width,height);
            var bmp = new RenderTargetBitmap(canvasSize);
            var graphics = bmp.CreateDrawingContext();
            Rect srcRc = new Rect(0, 0, origImage.Size.Width, origImage.Size.Height);
            Rect destRc = new Rect(0, 0, width, height);
            graphics.DrawImage(origImage, destRc, srcRc);
            graphics.Dispose();

            return bmp;
        }

        private IImage CopyOverViewDgm()
        {
            if (Canvas == null)
                return null;

            DrawType = DrawType.Thumbnail;

            double cpyDisplayWidth = DisplayWidth;
            double cpyDisplayHeight = DisplayHeight;
            var cpyDisMargin = DisMargin;

            // bln is true when some shape is attached directly to the canvas. In that case the
            // bitmap is sized from element bounds; otherwise the margins are zeroed and the
            // display size is used.
            bool bln = GetAllElement(false).FirstOrDefault(s => s is IShape shape && shape.AttachID == Canvas.ID) != null;
            if (bln)
            {
                IElement[] allElem = GetAllElement(false).ToArray();
                var rc = CommonFun.GetRect(allElem);
                rc = GetDiagramRectangle(rc);
                // Both branches grow the width by the absolute value of X, and the height likewise
                // by Y. Example: X = -10 and width 200 give 210. Five pixels of padding are added
                // afterwards.
                if (rc.X > 0)
                    rc = rc.WithWidth(rc.Width + rc.X);
                else
                    rc = rc.WithWidth(rc.Width - rc.X);

                if (rc.Y > 0)
                    rc = rc.WithHeight(rc.Height + rc.Y);
                else
                    rc = rc.WithHeight(rc.Height - rc.Y);

                cpyDisplayWidth = rc.Width + 5;
                cpyDisplayHeight = rc.Height + 5;
            }
            else
            {
                DisMargin  = new Margin(0, 0, 0, 0);
            }

            var canvasSize = new PixelSize((int)cpyDisplayWidth, (int)cpyDisplayHeight);
            var bmp = new RenderTargetBitmap(canvasSize);
            var graphics = bmp.CreateDrawingContext();

            

            // Offset, zoom and grid flag are saved here so they can be restored after the render.
            var point = View == null ? Vector.Zero : View.Offset;
            var cpyZoomLevel = ZoomLevel;
            var showGrid = m_showGrid;
            m_showGrid = false;

            // The selection is cleared so selection decoration does not appear in the overview
            // image.
            var selectEle = Selection;
            if (selectEle != null)
                ((Model.BaseElement)selectEle).Selected = false;

            // The canvas border is drawn only when the canvas has attached elements, and it uses a
            // light gray color for the render.
            Canvas.BorderPattern.IsDraw = Canvas.GetAttachElement(false).Count > 0;
            if(Canvas.TextMeta != null) Canvas.TextMeta.Visible = false;
            var color = Canvas.BorderPattern.LineColor;
            if (Canvas.BorderPattern.IsDraw)
                Canvas.BorderPattern.LineColor = Color.FromRgb(203, 203, 203);
            // Business notifications are switched off while SetZoom and Render run, and switched
            // back on right after.
            TriggerBusinessNotify = false;

            SetZoom(1);
            Render(graphics);
            graphics.Dispose();
            SetZoom(cpyZoomLevel);

            TriggerBusinessNotify = true;
            Canvas.BorderPattern.IsDraw = true;
            if (Canvas.TextMeta != null) Canvas.TextMeta.Visible = true;
            if (Canvas.BorderPattern.IsDraw)
                Canvas.BorderPattern.LineColor = color;

            // The margin was zeroed only in the non-bln branch, so it is restored only there.
            if(!bln) DisMargin = cpyDisMargin;

            if (View != null) View.Offset = point;
            m_showGrid = showGrid;
            DrawType = DrawType.None;
            return bmp;
        }

        private Bitmap CopyThumbnailDgm()
        {

            DrawType = DrawType.Thumbnail;
            // The bitmap covers the display area plus all four margins at zoom 1.
            var width = DisplayWidth + DisMargin.ToLeft + DisMargin.ToRight;
            var height = DisplayHeight + DisMargin.ToTop + DisMargin.ToBottom;

            double x = 0;
            double y = 0;
            // A scroll offset that is not ExtendClass.EmptyPoint is saved, and a non-zero one is
            // reset to the origin for the render, so the thumbnail starts at the top-left of the
            // diagram.
            if (View != null && View.Offset != ExtendClass.EmptyPoint)
            {
                x = View.Offset.X;
                y = View.Offset.Y;
            }
            var tempZoom = ZoomLevel;
            TriggerBusinessNotify = false;
            // Unlike CopyOverViewDgm, this writes the zoom field directly instead of calling
            // SetZoom.
            m_zoomLevel = 1;
            if (View != null && (x != 0 || y != 0))
            {
                View.Offset = new Vector(0, 0);
            }
            var bmp = new RenderTargetBitmap(new PixelSize(width, height));
            using (var graphics = bmp.CreateDrawingContext())
            {
                Render(graphics);
            }
            m_zoomLevel = tempZoom;
            TriggerBusinessNotify = true;
            if (View != null && (x != 0 || y != 0))
            {
                View.Offset = new Vector(x, y);
            }
            DrawType = DrawType.None;
            return bmp;
        }

        public void SetShapeLocation(IShape shape, PositionAllType type, Point deltaPt)
        {
            // Shapes attached to another element are not repositioned.
            if (!string.IsNullOrEmpty(shape.AttachID)) return;

            // The scene points are read as sp[0] top-left, sp[1] giving the right edge and sp[2]
            // the bottom edge.
            var sp = shape.GetScenePos(false);
            var eWidth = sp[1].X - sp[0].X;
            var eHeight = sp[2].Y - sp[0].Y;
            double dx = 0, dy = 0;
            // Each case computes the move that places the shape's box at that spot in the display
            // area. Example: Center with DisplayWidth 800, width 100 and left edge 50 gives dx =
            // 400 - 50 - 50 = 300, so the new left is 350 and the center is 400. An unlisted value
            // leaves dx and dy at 0, so only deltaPt applies.
            switch (type)
            {
                case PositionAllType.Center:
                    dx = DisplayWidth / 2 - eWidth / 2 - sp[0].X;
                    dy = DisplayHeight / 2 - eHeight / 2 - sp[0].Y;
                    break;
                case PositionAllType.Left:
                    dx = 0 - sp[0].X;
                    dy = DisplayHeight / 2 - eHeight / 2 - sp[0].Y;
                    break;
                case PositionAllType.LeftTop:
                    dx = 0 - sp[0].X;
                    dy = 0 - sp[0].Y;
                    break;
                case PositionAllType.LeftBottom:
                    dx = 0 - sp[0].X;
                    dy = DisplayHeight - eHeight - sp[0].Y;
                    break;
                case PositionAllType.Top:
                    dx = DisplayWidth / 2 - eWidth / 2 - sp[0].X;
                    dy = 0 - sp[0].Y;
                    break;
                case PositionAllType.Bottom:
                    dx = DisplayWidth / 2 - eWidth / 2 - sp[0].X;
                    dy = DisplayHeight - eHeight - sp[0].Y;
                    break;
                case PositionAllType.RightTop:
                    dx = DisplayWidth - eWidth - sp[0].X;
                    dy = 0 - sp[0].Y;
                    break;
                case PositionAllType.Right:
                    dx = DisplayWidth - eWidth - sp[0].X;
                    dy = DisplayHeight / 2 - eHeight / 2 - sp[0].Y;
                    break;
                case PositionAllType.RightBottom:
                    dx = DisplayWidth - eWidth - sp[0].X;
                    dy = DisplayHeight - eHeight - sp[0].Y;
                    break;
            }
            // The static edge setting is zeroed only around MoveElement and then restored, because
            // it is shared by all diagrams.
            var temp = ConstantDefine.Ele_To_Dgm_Right_Bottom_Edge;
            ConstantDefine.Ele_To_Dgm_Right_Bottom_Edge = 0;
            shape.MoveElement(dx + deltaPt.X, dy + deltaPt.Y);
            ConstantDefine.Ele_To_Dgm_Right_Bottom_Edge = temp;
            base.InvalidateVisual();
        }

        /// <summary>
        /// Only rectangular lines ending on a shape, with at least two route points, are revised.
        /// </summary>
        public void ReviseLine(ILine newCreateLine, IElement src, IElement trg, Point[] tempPs)
        {
            if (newCreateLine.LineType != LineType.Rectangular) return;
            if (!(trg is IShape)) return;

            if (tempPs.Length < 2) return;

            var sourcePoint = tempPs[0];
            var trgPoint = tempPs[tempPs.Length - 1];
            ProcessEndPoint(newCreateLine.Start, sourcePoint, src);

            // With more than two points, the end is anchored using the last bend instead of the
            // final point. Example: for p0 to p3, the start uses p0 on src, the end uses p2 on
            // trg, and the border points are p1 and p2.
            if (tempPs.Length > 2)
            {
                trgPoint = tempPs[tempPs.Length - 2];
            }

            ProcessEndPoint(newCreateLine.End, trgPoint, trg);

            List<Point> tmp = new List<Point>();
            for (int i = 1; i < tempPs.Length - 1; i++)
            {
                tmp.Add(tempPs[i]);
            }
            UpdateBorderPoints(newCreateLine, tmp.ToArray());
        }
        private void ProcessEndPoint(IEndPoint ep, Point point, IElement connElem)
        {
            // The point is mapped to a border number of the connected element and to a distance
            // along that border; both are written in one UpdateValue call.
            var borderNo = connElem.GetBorderNo(point);
            var distance = connElem.GetPointDistance(borderNo, point);
            UpdateValue(ep.Line, ep, new[] { "BorderNo", "Distance" }, new object[] { borderNo, distance }, false);
        }

        public void CreateEndPointPort(ILine line, string srcTypeID, string trgTypeID)
        {
            var srcElem = line.GetSourceElement();
            var trgElem = line.GetTargetElement();
            // Both ends must be connected before port shapes are created.
            if (srcElem == null || trgElem == null) return;

            // The port creations and border updates are grouped between BeginCommandSet and
            // EndCommandSet.
            BeginCommandSet();
            if(!string.IsNullOrEmpty(srcTypeID))
                CreatElement(srcTypeID, line.Start);

            if(!string.IsNullOrEmpty(trgTypeID))
                CreatElement(trgTypeID, line.End);


            var ps = line.GetScenePos(false);
            if (ps.Length > 1)
            {
                // The non-short-circuit | makes sure both endpoints are revised, even when the
                // first one already changed.
                bool updateBorder = ReviseEndPoint(ps, line.Start);
                bool updateBorder2 = ReviseEndPoint(ps, line.End);
                if (updateBorder | updateBorder2)
                {
                    UpdateBorderPoints(line, ps);
                }
            }
            EndCommandSet();
            Invalidate();
        }
        /// <summary>
        /// On border 0 or 2, the segment next to the endpoint is made vertical by copying X; on
        /// other borders it is made horizontal by copying Y. IsInput selects the first segment or
        /// the last one. Example: border 0, input, ps[0] = (100,50) and ps[1] = (120,80) give ps[1]
        /// = (100,80). The ps array is modified in place, and at least two points are required.
        /// </summary>
        private bool ReviseEndPoint(Point[] ps, IEndPoint ep)
        {
            bool updateBorder = false;
            if (ep.BorderNo == 0 || ep.BorderNo == 2)
            {
                if (ep.IsInput)
                {
                    if (ps[0].X != ps[1].X)
                    {
                        ps[1] = ps[1].WithX(ps[0].X);
                        updateBorder = true;
                    }
                }
                else
                {
                    if (ps[ps.Length - 1].X != ps[ps.Length - 2].X)
                    {
                        ps[ps.Length - 2] = ps[ps.Length - 2].WithX(ps[ps.Length - 1].X);
                        updateBorder = true;
                    }
                }
            }
            else
            {
                if (ep.IsInput)
                {
                    if (ps[0].Y != ps[1].Y)
                    {
                        ps[1] = ps[1].WithY(ps[0].Y);
                        updateBorder = true;
                    }
                }
                else
                {
                    if (ps[ps.Length - 1].Y != ps[ps.Length - 2].Y)
                    {
                        ps[ps.Length - 2] = ps[ps.Length - 2].WithY(ps[ps.Length - 1].Y);
                        updateBorder = true;
                    }
                }
            }
            return updateBorder;
        }
        private void CreatElement(string createElemTypeID, IEndPoint ep)
        {
            var pt = ep.GetCrossPoint(false);
            var borderNo = ep.BorderNo;
            var shapeCp = new ShapeCreatingParam(null, null, null, createElemTypeID, pt);
            // The new shape is attached to the element the endpoint currently connects to.
            shapeCp.AttachID = ep.AttachID;
            var elems = CreateShapeElement(shapeCp);
            // If no shape is created, the endpoint stays unchanged.
            if (elems.IsEmpty()) return;

            var shape = (IShape)elems[0];
            var sceneRect = shape.GetSceneRectangle();
            double distance;

            // The endpoint is re-attached to the new shape halfway along its border, so the line
            // meets the middle of that side. Example: a new shape of width 20 on border 0 gives a
            // Distance of 10.
            if (borderNo == 0 || borderNo == 2) distance = sceneRect.Width / 2;
            else distance = sceneRect.Height / 2;

            UpdateValue(ep.Line, ep, new[] { "AttachID", "Distance" }, new object[] { shape.ID, distance }, false);
            ((ITextOper)shape).ResetAllTextMetasBorderPoints(this, true);
        }

        /// <summary>
        /// Removes every ShapeMeta and AloneText that is not the given shape or attached to it,
        /// leaving elements of other types in place. Shapes that are themselves attached are
        /// ignored.
        /// </summary>
        public void DeleteElementOutOfRange(IShape shape)
        {
            if (!string.IsNullOrEmpty(shape.AttachID)) return;

            var attachElems = shape.GetAttachAllElement();
            attachElems.Add(shape);
            var otherShapes = new List<IShape>();

            var shapes = GetAllElement(false).Where(s => s is Model.Shape.ShapeMeta || (s is Model.Text.AloneText));
            foreach (IShape item in shapes)
            {
                if (!attachElems.Contains(item))
                {
                    otherShapes.Add((IShape)item);
                }
            }
            this.RemoveElement(otherShapes.ToArray());
            base.InvalidateVisual();

        }
                
    }
}
