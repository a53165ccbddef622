/*
 * Cleans loaded element arrays, hit-tests shapes, fills in missing line attachments and runs the
 * diagram's arrange commands: edge, center and axis alignment, equal spacing and the entry points
 * for equal sizing. The public commands read the current selection from m_selections, drop ports
 * and keep only ShapeMeta and AloneText shapes. Shape moves run between BeginCommandSet and
 * EndCommandSet so they are grouped into one command set. Each alignment first finds a target
 * coordinate, then shifts every shape by its own delta and finally re-routes the lines that touch
 * the moved shapes. Redraws are queued through Invalidate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AvaloniaEdit.Document;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Model.Text;
using MelveRel.DiagramMap.Algorithm;
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using Avalonia.Layout;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Threading;
using Avalonia.Data;
using Avalonia.Controls.Documents;
using Avalonia.Markup.Xaml;
using Newtonsoft.Json;
using Object = System.Object;
using Avalonia.Platform.Storage;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Input.Raw;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using MelveRel.DiagramMap.Core.Views;

namespace MelveRel.DiagramMap.Core.Views
{
    public partial class Diagram : UserControl, IDiagram, IDiagramProperty, IDiagramFun, IDisposable
    {
        //处理脏数据，相连图形中，比如有一图形父ID不为空且不为"Canvas"，但父不存在情况，将该图形剔除
        IElement[] ProcessDirtyData(IElement[] eles)
        {
            // Collects ShapeMeta elements whose AttachID names a parent that no element in the
            // array has as its ID; "Canvas" and empty IDs count as top level. The check is one
            // level deep: if A points to a missing parent it is removed, but B attached to A is
            // kept because A is still in the input.
            List<IElement> totalResult = new List<IElement>();
            foreach (var ele in eles.Where(s =>
            {
                if (s is ShapeMeta meta)
                {
                    if ((!string.IsNullOrEmpty(meta.AttachID)) && meta.AttachID != "Canvas")
                        return true;
                }
                return false;
            }))
            {
                ShapeMeta shape = (ShapeMeta)ele;
                var resultShape = eles.FirstOrDefault(s => s.ID == shape.AttachID) as ShapeMeta;
                if (resultShape == null)
                {
                    totalResult.Add(shape);
                }
            }

            // LINQ Except is a set operation, so besides dropping the orphans it also returns each
            // remaining element only once.
            return eles.Except(totalResult).ToArray();
        }

        public List<IShape> GetHitTestAllShapeElement(Point screenPt)
        {
            List<IShape> totalResult = new List<IShape>();
            // Hit tests work in scene coordinates, so the screen point is converted first; every
            // shape is asked as if a mouse-down happened there.
            Point pt = GetScenePtByDiagramPt(screenPt);
            foreach (IShape shape in GetAllElement(false).Where(s => s is IShape))
            {
                // A non-null hit result means the point lies on the shape; all hits are gathered,
                // not just the topmost.
                if (shape.OnHitTest(this, pt, MouseState.MouseDown) != null)
                {
                    totalResult.Add(shape);
                }
            }
            // The result is ordered by ElementAreaComparer, so callers can pick the first entry as
            // the preferred hit when shapes overlap.
            totalResult.Sort(new ElementAreaComparer(true));
            return totalResult;
        }
        void ProcessLine()
        {
            List<ILine> lines = GetAllElement<ILine>(false);
            foreach (ILine line in lines)
            {
                // Lines with both ends already attached need nothing; only lines with at least one
                // loose end ask the host for connection info.
                if (line.Start.AttachElem != null && line.End.AttachElem != null)
                {
                    continue;
                }
                var IsStartEndAttachIsNull = line.Start.AttachElem == null && line.End.AttachElem == null;
                var IsStartAttachIsNull = line.Start.AttachElem == null;
                // The two flags tell the handler whether both ends or only the start are loose, so
                // it can return one or two IDs.
                string[] ids = OnGetLineConnInfo(line.ID, IsStartEndAttachIsNull, IsStartAttachIsNull);
                if (ids.IsNotEmpty())
                {
                    if (line.Start.AttachElem == null)
                    {
                        // The start takes the first ID and the end the last; with a single-element
                        // result both loose ends attach to the same element.
                        UpdateValue(line, line.Start, nameof(line.Start.AttachID), ids[0]);
                    }

                    if (line.End.AttachElem == null)
                    {
                        UpdateValue(line, line.End, nameof(line.End.AttachID), ids[ids.Length - 1]);
                    }

                    //重新计算线点
                    line.ReviseLine(line.End);
                }
            }
        }

        //刷新画布
        public void Invalidate()
        {
            // Posting at Background priority lets this be called from any thread and runs the
            // repaint after higher-priority UI work.
            Dispatcher.UIThread.Post(InvalidateVisual, DispatcherPriority.Background);
        }
        #region 图形对齐
        /// <summary>
        /// 图形对齐操作
        /// </summary>
        public void ElementAlign(Alignment align)
        {
            //过滤不属于元件类型的
            var elements = m_selections.Where(s => !(s is Port)).ToArray().GetElements<IShape>().Where(s =>
            s.AllowLayout && (s is ShapeMeta || s is AloneText)).ToList();
            // All moves from one alignment go into a single command set, which must be closed by
            // EndCommandSet before the redraw.
            BeginCommandSet();
            MapElementAlign(elements.ToArray(), align);
            EndCommandSet();
            Invalidate();
        }

        private bool AllowAligning(List<IShape> list)
        {
            // Alignment needs at least two shapes, and all of them must share one AttachID (the
            // same parent); an empty list also returns false because Distinct yields no groups.
            // Example: AttachIDs {"Canvas","Canvas"} give one group and pass, while
            // {"Canvas","G1"} give two and fail.
            if (list.Count == 1) return false;
            var groups = list.Select(s => s.AttachID).Distinct().ToArray();
            return groups.Length == 1;
        }

        void MapElementAlign(IShape[] shapeElems, Alignment align)
        {
            // The Center* values reuse the edge directions on shape centers; VerticalAlign
            // equalizes X (isHor false) and HorizontalAlign equalizes Y (isHor true). Any other
            // value leaves the shapes untouched.
            switch (align)
            {
                case Alignment.Left:
                    {
                        MoveTo(shapeElems, Alignment.Left);
                        break;
                    }
                case Alignment.Right:
                    {
                        MoveTo(shapeElems, Alignment.Right);
                        break;
                    }
                case Alignment.Top:
                    {
                        MoveTo(shapeElems, Alignment.Top);
                        break;
                    }
                case Alignment.Bottom:
                    {
                        MoveTo(shapeElems, Alignment.Bottom);
                        break;
                    }
                case Alignment.CenterLeft:
                    {
                        CenterMoveTo(shapeElems, Alignment.Left);
                        break;
                    }
                case Alignment.CenterRight:
                    {
                        CenterMoveTo(shapeElems, Alignment.Right);
                        break;
                    }
                case Alignment.CenterTop:
                    {
                        CenterMoveTo(shapeElems, Alignment.Top);
                        break;
                    }
                case Alignment.CenterBottom:
                    {
                        CenterMoveTo(shapeElems, Alignment.Bottom);
                        break;
                    }
                case Alignment.VerticalAlign:
                    {
                        VerOrHorAlign(shapeElems, false);
                        break;
                    }
                case Alignment.HorizontalAlign:
                    {
                        VerOrHorAlign(shapeElems, true);
                        break;
                    }
            }
        }
        //上下左右对齐
        void MoveTo(IShape[] shapeElems, Alignment align)
        {
            // Each connected line's current key points are written through UpdateBorderPoints
            // before any shape moves.
            SaveLinePoints(shapeElems);
            List<Point> points = new List<Point>();

            for (int i = 0; i < shapeElems.Length; i++)
            {
                // All corner points of all shapes are pooled, so the target is the extreme edge of
                // the whole selection.
                points.AddRange(shapeElems[i].GetScenePos(false));
            }
            Point pt = GetAlignPoint(points.ToArray(), align);
            for (int i = 0; i < shapeElems.Length; i++)
            {
                // Each shape is measured at its own reference corner for the chosen side. Example
                // for Left: shapes with left edges at X=10 and X=40 give pt.X=10, so the second
                // shape moves by -30 and the first stays put.
                Point scenePt = GetMovePointBy(shapeElems[i], align);
                switch (align)
                {
                    case Alignment.Left:
                        {
                            if (pt.X - scenePt.X != 0)
                            {
                                // Only the aligned axis changes; the other delta is 0. Passing
                                // true rebuilds every attached line from scratch.
                                AlignMoveElement(shapeElems[i], new Point(pt.X - scenePt.X, 0), true);
                            }
                            break;
                        }
                    case Alignment.Right:
                        {
                            if (pt.X - scenePt.X != 0)
                            {
                                AlignMoveElement(shapeElems[i], new Point(pt.X - scenePt.X, 0), true);
                            }
                            break;
                        }
                    case Alignment.Top:
                        {
                            if (pt.Y - scenePt.Y != 0)
                            {
                                AlignMoveElement(shapeElems[i], new Point(0, pt.Y - scenePt.Y), true);
                            }
                            break;
                        }
                    case Alignment.Bottom:
                        {
                            if (pt.Y - scenePt.Y != 0)
                            {
                                AlignMoveElement(shapeElems[i], new Point(0, pt.Y - scenePt.Y), true);
                            }
                            break;
                        }
                }
            }


            //需要移动线
            MoveLineWhenShapeMoving(shapeElems);
        }


        void MoveLineWhenShapeMoving(IShape[] shapeElems)
        {
            foreach (var it in shapeElems)
            {
                //先清空图形上的所有线端点位置
                it.ClearEndPointPosition();
                foreach (var itLine in it.GetLines())
                {
                    // The end of the line that sits on this shape is chosen: Start when the shape
                    // is the line's source, otherwise End.
                    var epoint = itLine.GetSourceElement() == it ? itLine.Start : itLine.End;
                    if (epoint != null)
                        itLine.RevisePoint(epoint);
                }
            }
        }

        void SaveLinePoints(IShape[] shapeElems)
        {
            // A line between two selected shapes appears in both shapes' lists, so it is
            // de-duplicated and saved once.
            List<ILine> lines = new List<ILine>();
            foreach (IShape shape in shapeElems)
            {
                foreach (var line in shape.GetLines())
                {
                    if (!lines.Contains(line))
                        lines.Add(line);
                }
            }
            foreach (var line in lines)
            {
                UpdateBorderPoints(line, line.GetKeyPoints());
            }
        }

        //上下左右中对齐
        void CenterMoveTo(IShape[] shapeElems, Alignment align)
        {
            List<Point> points = new List<Point>();
            for (int i = 0; i < shapeElems.Length; i++)
            {
                // Center alignment compares shape centers instead of corners, so Left picks the
                // smallest center X and Right the largest.
                points.Add(shapeElems[i].GetCenterPoint());
            }
            Point pt = GetAlignPoint(points.ToArray(), align);

            foreach (var shape in shapeElems)
            {
                Point scenePt = shape.GetCenterPoint();
                switch (align)
                {
                    case Alignment.Left:
                        {
                            // Example for CenterLeft: centers at X=50 and X=80 give pt.X=50, so
                            // the second shape shifts by -30 and its center lands on X=50.
                            if (pt.X - scenePt.X != 0)
                            {
                                AlignMoveElement(shape, new Point(pt.X - scenePt.X, 0), true);
                            }
                            break;
                        }
                    case Alignment.Right:
                        {
                            if (pt.X - scenePt.X != 0)
                            {
                                AlignMoveElement(shape, new Point(pt.X - scenePt.X, 0), true);
                            }
                            break;
                        }
                    case Alignment.Top:
                        {
                            if (pt.Y - scenePt.Y != 0)
                            {
                                AlignMoveElement(shape, new Point(0, pt.Y - scenePt.Y), true);
                            }
                            break;
                        }
                    case Alignment.Bottom:
                        {
                            if (pt.Y - scenePt.Y != 0)
                            {
                                AlignMoveElement(shape, new Point(0, pt.Y - scenePt.Y), true);
                            }
                            break;
                        }
                }
            }


            //需要移动线
            MoveLineWhenShapeMoving(shapeElems);
        }

        //水平或垂直对齐
        private void VerOrHorAlign(IShape[] shapeElems, bool isHor)
        {
            //第一步，求出中点
            double horCenter = 0, verCenter = 0;

            for (int i = 0; i < shapeElems.Length; i++)
            {
                var pt = shapeElems[i].GetCenterPoint();
                horCenter += pt.X;
                verCenter += pt.Y;
            }
            // The target is the mean center of the selection. Example: centers (20,10) and (60,30)
            // give (40,20), so with isHor true both shapes move only in Y, by +10 and -10.
            Point centerPt = new Point(horCenter / shapeElems.Length, verCenter / shapeElems.Length);
            foreach (var shape in shapeElems)
            {
                var pt = shape.GetCenterPoint();
                if (isHor)
                {
                    // Here inferLine is false, so only the line ends on the moved shapes are
                    // revised; the routes are rebuilt further down.
                    AlignMoveElement(shape, new Point(0, centerPt.Y - pt.Y), false);
                }
                else
                {
                    AlignMoveElement(shape, new Point(centerPt.X - pt.X, 0), false);
                }
            }

            double deltaW = 0, deltaH = 0;
            // After centering, a shape can end up left of or above the origin; the whole group is
            // then shifted back. Example: rect.X = -15 moves every shape by +15 in X.
            var rect = CommonFun.GetRect(shapeElems);
            if (rect.X < 0) deltaW = rect.X;
            if (rect.Y < 0) deltaH = rect.Y;
            if (deltaW != 0 || deltaH != 0)
            {
                foreach (var ep in shapeElems)
                {
                    ep.MoveElement(-deltaW, -deltaH);
                }
            }

            //将线与父亲子孙的线调节
            var list = new List<IShape>(shapeElems);
            // Attached descendants join the list so lines between a moved shape and its subtree
            // are re-routed as well.
            foreach (var it in shapeElems)
            {
                //子树
                foreach (var it2 in it.GetAttachAllElement(null, false))
                {
                    if (!list.Contains(it2))
                    {
                        list.Add(it2);
                    }
                }
            }

            if (isHor)
            {
                // The lines are re-routed onto facing sides before the line ends are revised for
                // the final positions.
                ReviseLineWhenHorAlign(list.ToArray());
            }
            else
            {
                ReviseLineWhenVerAlign(list.ToArray());
            }

            MoveLineWhenShapeMoving(list.ToArray());
        }

        private void ReviseLineWhenHorAlign(IShape[] shapeElems)
        {
            foreach (var shape in shapeElems)
            {
                //找出作为源图形的线
                foreach (var line in shape.GetLineWhenIsSrcElement())
                {
                    // Only lines whose source and target both lie inside the set are re-routed;
                    // lines to outside shapes keep their route.
                    var source = line.GetSourceElement() as IShape;
                    var dest = line.GetTargetElement() as IShape;
                    if (source != null && dest != null)
                    {
                        //当source和desc都在集合中时，进行计算
                        if (shapeElems.Contains(source) && shapeElems.Contains(dest))
                        {
                            Point[] srcPts = source.GetScenePos(false);
                            Point[] destPts = dest.GetScenePos(false);

                            var startPt = line.Start.GetCrossPoint(false, false);
                            var endPt = line.End.GetCrossPoint(false, false);

                            //保持左右俩对齐，端点分布列对齐
                            if (startPt.X < endPt.X)
                            {
                                SetLineEndPoint(line, 1, 3,
                                    (srcPts[2].Y - srcPts[1].Y) / 2, (destPts[3].Y - destPts[0].Y) / 2);
                            }
                            else
                            {
                                SetLineEndPoint(line, 3, 1,
                                    (srcPts[3].Y - srcPts[0].Y) / 2, (destPts[2].Y - destPts[1].Y) / 2);
                            }

                            // Routing onto fixed sides can leave straight runs of three points;
                            // those are merged afterwards.
                            DoProcessLinePoint(line);

                        }
                    }
                }
            }
        }

        private void ReviseLineWhenVerAlign(IShape[] shapeElems)
        {
            foreach (var shape in shapeElems)
            {
                //找出作为源图形的线
                foreach (var line in shape.GetLineWhenIsSrcElement())
                {
                    var source = line.GetSourceElement() as IShape;
                    var dest = line.GetTargetElement() as IShape;
                    if (source != null && dest != null)
                    {
                        //当source和desc都在集合中时，进行计算
                        if (shapeElems.Contains(source) && shapeElems.Contains(dest))
                        {
                            Point[] srcPts = source.GetScenePos(false);
                            Point[] destPts = dest.GetScenePos(false);

                            var startPt = line.Start.GetCrossPoint(false, false);
                            var endPt = line.End.GetCrossPoint(false, false);

                            //保持上下俩对齐，端点分布列对齐
                            if (startPt.Y < endPt.Y)
                            {
                                SetLineEndPoint(line, 2, 0,
                                    (srcPts[2].X - srcPts[3].X) / 2, (destPts[1].X - destPts[0].X) / 2);
                            }
                            else
                            {
                                SetLineEndPoint(line, 0, 2,
                                    (srcPts[2].X - srcPts[0].X) / 2, (destPts[2].X - destPts[3].X) / 2);
                            }

                            DoProcessLinePoint(line);

                        }
                    }
                }
            }
        }

        //当线上相邻三点同行或同列时，舍弃中间的点
        void DoProcessLinePoint(ILine line)
        {
            Point[] pts = line.GetScenePos(false);
            // Two points have no middle point to drop.
            if (pts.Length < 3) return;
            List<Point> list = new List<Point>();
            list.Add(pts[0]);
            // Each middle point is checked against its original neighbors, not against the points
            // already kept. Example: (0,0),(0,5),(0,10),(8,10) drop (0,5) because all three X
            // values are 0, and keep (0,10). The comparison uses exact equality on doubles.
            for (int i = 0; i < pts.Length - 2; i++)
            {
                //同列或者同行
                var startPt = pts[i];
                var midPt = pts[i + 1];
                var endPt = pts[i + 2];
                if ((startPt.X == midPt.X && midPt.X == endPt.X) || ((startPt.Y == midPt.Y && midPt.Y == endPt.Y)))
                {
                    continue;
                }
                else
                {
                    list.Add(midPt);
                }
            }
            list.Add(pts[pts.Length - 1]);
            // Only when a point was dropped are the two end points removed and the interior points
            // stored; the ends are presumably kept by the line's own end points.
            if (list.Count != pts.Length)
            {
                list.RemoveAt(0);
                list.RemoveAt(list.Count - 1);
                UpdateBorderPoints(line, list.ToArray());
            }
        }

        void SetLineEndPoint(ILine line, int sborderNo, int eborderNo, double sdis, double edis)
        {
            Point[] pts = line.GetScenePos(false);
            // Any existing interior points are cleared, both through UpdateBorderPoints and on the
            // line itself, so the route is rebuilt from the new border settings.
            if (pts.Length != 0)
            {
                UpdateBorderPoints(line, Array.Empty<Point>());
                line.ClearPoints(false);
            }

            // Each value is written only if it differs, so unchanged settings produce no
            // UpdateValue calls.
            if (line.Start.BorderNo != sborderNo)
                UpdateValue(line, line.Start, nameof(line.Start.BorderNo), sborderNo);
            if (line.Start.Distance != sdis)
                UpdateValue(line, line.Start, nameof(line.Start.Distance), sdis);
            if (line.End.BorderNo != eborderNo)
                UpdateValue(line, line.End, nameof(line.End.BorderNo), eborderNo);
            if (line.End.Distance != edis)
                UpdateValue(line, line.End, nameof(line.End.Distance), edis);
        }
        Point GetAlignPoint(Point[] points, Alignment align)
        {
            // With no points the result is ExtendClass.EmptyPoint; with one point, that point.
            // Callers read only the X or the Y of the result, depending on the side.
            Point pt = ExtendClass.EmptyPoint;
            if (points.Length != 0)
                pt = points[0];
            // Left and Top keep the smallest coordinate and Right and Bottom the largest; on ties
            // the earlier point stays.
            for (int i = 1; i < points.Length; i++)
            {
                switch (align)
                {
                    case Alignment.Left: //左到左
                        {
                            if (pt.X > points[i].X)
                                pt = points[i];
                            break;
                        }
                    case Alignment.Right: //右到右
                        {
                            if (pt.X < points[i].X)
                                pt = points[i];
                            break;
                        }
                    case Alignment.Top: //上到上
                        {
                            if (pt.Y > points[i].Y)
                                pt = points[i];
                            break;
                        }
                    case Alignment.Bottom: //下到下
                        {
                            if (pt.Y < points[i].Y)
                                pt = points[i];
                            break;
                        }
                }
            }
            return pt;
        }

        Point GetMovePointBy(IElement shapeElem, Alignment align)
        {
            Point[] pts = shapeElem.GetScenePos(false);
            // A reference corner only exists for a four-corner shape; anything else yields
            // ExtendClass.EmptyPoint.
            if (pts.Length != 4) return ExtendClass.EmptyPoint;
            Point pt = ExtendClass.EmptyPoint;
            switch (align)
            {
                case Alignment.Left: //左
                    {
                        // Left and Top both read corner 0, Right reads corner 1 and Bottom corner
                        // 2; only the coordinate matching the side is used.
                        pt = pts[0];
                        break;
                    }
                case Alignment.Right: //右
                    {
                        pt = pts[1];
                        break;
                    }
                case Alignment.Top:  //上
                    {
                        pt = pts[0];
                        break;
                    }
                case Alignment.Bottom: //下
                    {
                        pt = pts[2];
                        break;
                    }
            }
            return pt;
        }

        void AlignMoveElement(IShape shape, Point deltaPt, bool inferLine)
        {
            // A delta for which IsEmpty() holds skips the move and the line updates entirely.
            if (!deltaPt.IsEmpty())
            {
                //移动自身
                MoveElement(new[] { shape }, deltaPt);

                //移动子树下所有元件
                var children = shape.GetAttachAllElement(null, false);
                // The shape is added to its own attached elements so its lines are processed in
                // the same loop as those of its subtree.
                children.Add(shape);

                foreach (var it in children)
                {
                    foreach (var itLine in it.GetLines())
                    {
                        if (inferLine)  //如果是父元件，清除线上自动的线点，重新计算线两端点包括文字边框点都要重新计算
                        {
                            // Full rebuild: auto points are dropped, the route is recomputed from
                            // the End point, and the text border points are corrected without
                            // redrawing the text. The cast assumes every line implements
                            // ITextOper; a line that does not will throw InvalidCastException.
                            itLine.ClearPoints(false);
                            itLine.ReviseLine(itLine.End);
                            //重新计算文字框边框点 不重画文字，只要修正文字边框点
                            ((ITextOper)itLine).ResetAllTextMetasBorderPoints(this, true);
                        }
                        else
                        {
                            // Light update: only the end sitting on this element is moved and the
                            // rest of the route is kept.
                            var epoint = itLine.GetSourceElement() == it ? itLine.Start : itLine.End;
                            if (epoint != null)
                            {
                                itLine.RevisePoint(epoint);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region 距离相等对齐
        /// <summary>
        /// 使用水平方向等距排列
        /// </summary>
        public void MakeElementHorDistanceEqual()
        {
            MakeMapElementDistanceEqual(true);
        }

        /// <summary>
        /// 使用垂直方向等距排列
        /// </summary>
        public void MakeElementVerDistanceEqual()
        {
            MakeMapElementDistanceEqual(false);
        }

        private void MakeMapElementDistanceEqual(bool isHor)
        {
            // Unlike ElementAlign, this filter does not check AllowLayout.
            var elements = m_selections.Where(s => !(s is Port)).ToArray().GetElements<IShape>().Where(s =>
            s is ShapeMeta || s is AloneText).ToList();
            // Shapes must share one parent, and more than two are needed, since the first and last
            // stay fixed. The command set opens only after both checks, so these early exits leave
            // no set open.
            if (!AllowAligning(elements)) return;
            if (elements.Count > 2)
            {
                BeginCommandSet();
                // Shapes are sorted along the axis, so the first and last bound the free space.
                elements.Sort(new IShapeElementDistanceComparer(isHor));
                //求出第一个与最后一个边界

                var preScenePts = elements[0].GetScenePos(false);
                // The gap is measured from the first shape's far edge (corner 1 X, or corner 2 Y
                // vertically) to the last shape's near edge.
                var lastScenePts = elements[elements.Count - 1].GetScenePos(false);

                //最终的距离
                var totalDistance = isHor ? lastScenePts[0].X - preScenePts[1].X : lastScenePts[0].Y - preScenePts[2].Y;
                //除首尾元件外的元件距离总和
                double otherElesDis = 0;


                //把头尾的去掉

                for (int i = 1; i < elements.Count - 1; i++)
                {
                    var it = elements[i];
                    var size = it.Size;
                    // The widths or heights of the middle shapes take up part of that span.
                    otherElesDis += isHor ? size.Width : size.Height;
                }

                //除过首尾的每个元件所需的间距
                double dis = (totalDistance - otherElesDis) / (elements.Count - 1);
                double deltaW = 0, deltaH = 0;
                for (int i = 1; i < elements.Count - 1; i++)
                {
                    // The previous shape's position is read again on each pass, so each middle
                    // shape is placed after the one just moved; with the example the middles land
                    // at X=160 and X=270.
                    var prevPos = elements[i - 1].GetScenePos(false);
                    var curPos = elements[i].GetScenePos(false);
                    if (isHor)
                    {
                        deltaW = prevPos[1].X + dis - curPos[0].X;
                    }
                    else
                    {
                        deltaH = prevPos[2].Y + dis - curPos[1].Y;
                    }
                    // Only one of deltaW and deltaH is ever set in a call; the other stays 0, so
                    // shapes move along a single axis.
                    if (deltaW != 0 || deltaH != 0)
                        elements[i].MoveElement(deltaW, deltaH);
                }

                var shapes = new IShape[elements.Count - 2];
                // Only the middle shapes moved, so only their lines are reconnected.
                elements.CopyTo(1, shapes, 0, elements.Count - 2);

                //重连线
                MoveLineWhenShapeMoving(shapes);
                EndCommandSet();
                Invalidate();
            }
        }
        #endregion

        #region 尺寸相等
        /// <summary>
        /// 尺寸相等
        /// </summary>
        public void MakeElementSizeEqual()
        {
            // Plain size equalization ignores shape type; the public sameType overload forwards to
            // the private one.
            MakeElementSizeEqualBy(SizeEqualType.Size, false);
        }

        public void MakeSameTypeElementSizeEqual(bool sameType)
        {
            MakeElementSizeEqual(sameType);
        }
        /// <summary>
        /// 相同名称或自定义图形即进行尺寸相等
        /// </summary>
        /// <param name="sameType"></param>
        private void MakeElementSizeEqual(bool sameType)
        {
            MakeElementSizeEqualBy(SizeEqualType.Size, sameType);
        }

        /// <summary>
        /// 宽度相等
        /// </summary>
        public void MakeElementWidthEqual(bool sameType = false)
        {
            // Width and height equalization differ from the size command only in the SizeEqualType
            // they pass.
            MakeElementSizeEqualBy(SizeEqualType.Width, sameType);
        }

        /// <summary>
        /// 高度相等
        /// </summary>
        public void MakeElementHeigthEqual(bool sameType = false)
        {
            MakeElementSizeEqualBy(SizeEqualType.Height, sameType);
        }
        #endregion
    }
}
