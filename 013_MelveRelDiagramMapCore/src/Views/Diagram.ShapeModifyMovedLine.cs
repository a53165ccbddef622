/*
 * Recomputes the points of a line made of horizontal and vertical legs while one of its points is
 * dragged, writing the result into movEle.NewPoints. ModifyMovedRectangularPoint resets NewPoints
 * from OrignalPoints, dispatches by the moved index to end-point, second-point or
 * second-last-point handlers, and finally merges the route. Dragging an end snaps it to the grid
 * and keeps its leg axis-aligned. When m_moveHitTest reports another element and OnAllowConnLine
 * agrees, it also inserts detour bends 20 units beyond that element's side, pulls the end onto its
 * border and records the element in m_trgMovElem. The port second-point handlers split legs with
 * duplicated midpoints to create new bends. Every helper edits NewPoints in place, so each one
 * relies on the list still matching the route its caller just built.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using static MelveRel.DiagramMap.Core.Common.GeoToolkit;

namespace MelveRel.DiagramMap.Core.Views
{
    public partial class Diagram
    {
        /// <summary>
        /// Rebuilds NewPoints from OrignalPoints on every call, so each helper starts from the
        /// pre-drag route and deltaPt acts as the total offset from the original points rather than
        /// an increment.
        /// </summary>
        void ModifyMovedRectangularPoint(MovedElement movEle, ILine line, Avalonia.Point deltaPt)
        {
            movEle.NewPoints.Clear();
            movEle.NewPoints.AddRange(movEle.OrignalPoints);

            // A line with either end unattached takes the separate null-connection path; the
            // connected path reads both ends' attached elements.
            if (line.Start.AttachElem == null || line.End.AttachElem == null)
            {
                ModifyRectangularPointNullConn(movEle, line, deltaPt);
            }
            else
            {
                ModifyRectangularPoint(movEle, line, deltaPt);
            }

            // The helpers can leave repeated bend points (the straight-line paths insert the same
            // point twice), so the route passes through MergeRectangularLinePoint on a separate
            // list whose contents then replace NewPoints.
            Avalonia.Point[] oriRoutePts = movEle.NewPoints.ToArray();
            List<Avalonia.Point> fnlPts = new List<Avalonia.Point>(oriRoutePts);
            MergeRectangularLinePoint(fnlPts);

            movEle.NewPoints.Clear();
            movEle.NewPoints.AddRange(fnlPts);            
        }

        void ModifyRectangularPoint(MovedElement movEle, ILine line, Avalonia.Point deltaPt)
        {
            // Only the first moved point decides the case. Because the checks run in this order,
            // index 1 on a two-point route counts as the end point, and on a three-point route it
            // counts as the second point, not the second-last; the shape second-point handler
            // covers that end side itself.
            int movedIndex = movEle.MovedPoints[0].Index;
            //删除情形1：起点或终点
            if (movedIndex == 0)
            {
                //** 处理起点
                if (line.Start.AttachElem is ILine)
                {
                    // A start attached to another line has its own handler; any other attachment
                    // goes through the shape border logic below.
                    ModifyFirstPointWhenSrcIsLine(movEle, line, deltaPt);
                }
                else
                {
                    ModifyFirstPoint(movEle, line, deltaPt);
                }
            }
            else if (movedIndex == movEle.OrignalPoints.Length - 1)
            {
                //** 处理终点  
                if (line.End.AttachElem is ILine)
                {
                    ModifyLastPointWhenTrgIsLine(movEle, line, deltaPt);
                }
                else
                {
                    ModifyLastPoint(movEle, line, deltaPt);
                }
            }
            else if (movedIndex == 1)
            {
                //** 处理第二个点                
                if (line.Start.AttachElem is IPort)
                {
                    // A port source uses logic that inserts new bends instead of reading the
                    // source element's corners.
                    ModifyMovedRectangularSecordPointWhenSrcIsPort(movEle, line, deltaPt);
                }
                else
                {
                    ModifyMovedRectangularSecordPoint(movEle, line, deltaPt);
                }
            }
            else if (movedIndex == movEle.OrignalPoints.Length - 2)
            {
                //** 处理倒数第二点
                if (line.End.AttachElem is IPort)
                {
                    ModifyMovedRectangularLastSecordPointWhenTrgIsPort(movEle, line, deltaPt);
                }
                else
                {
                    ModifyMovedRectangularLastSecordPoint(movEle, line, deltaPt);
                }
            }
            else
            {
                //** 处理中间点
                ModifyMovedRectangularMiddlePoint(movEle, deltaPt);
            }
        }

        /// <summary>修改笔直线起点</summary>
        void ModifyFirstPoint(MovedElement movEle, ILine line, Avalonia.Point deltaPt)
        {
            // A route of only two scene points is one straight segment with no bend to move, so a
            // bend is created first; otherwise the original points are used as they are.
            Avalonia.Point[] ps = line.GetScenePos(false);
            if (ps.Length == 2)
            {
                ModifyMFirstPointWhenNoPoint(movEle, line, ps, deltaPt);
            }
            else
            {
                ModifyFirstPointWhenHavePoint(movEle, movEle.OrignalPoints, line, deltaPt);
            }
        }

        /// <summary>修改笔直线起点</summary>
        void ModifyMFirstPointWhenNoPoint(MovedElement movEle, ILine line, Avalonia.Point[] ps, Avalonia.Point deltaPt)
        {
            // Splits the straight segment at its midpoint, inserting the same point twice so the
            // route becomes p1, mid, mid, p2. Example: (0,0)-(100,0) is not vertical, so mid is
            // (50,0) and the list is (0,0),(50,0),(50,0),(100,0); the border logic then moves only
            // points 0 and 1, and the untouched copy at index 2 keeps the moved part joined by
            // axis-aligned legs.
            Avalonia.Point p1 = movEle.OrignalPoints[0];
            Avalonia.Point p2 = movEle.OrignalPoints[1];
            List<Avalonia.Point> tmpOrignalPoints = new List<Avalonia.Point>(4);
            tmpOrignalPoints.AddRange(movEle.OrignalPoints);
            Avalonia.Point folderPt;
            if (GeoToolkit.ValueIsEqual(p1.X, p2.X))
            {
                folderPt = new Avalonia.Point(p1.X, (p1.Y + p2.Y) / 2);
            }
            else
            {
                folderPt = new Avalonia.Point((p1.X + p2.X) / 2, p1.Y);
            }
            tmpOrignalPoints.Insert(1, folderPt);
            tmpOrignalPoints.Insert(1, folderPt);

            // NewPoints must hold the four points before the border logic runs, because that logic
            // writes NewPoints[0] and [1] and may insert after index 0.
            movEle.NewPoints.Clear();
            movEle.NewPoints.AddRange(tmpOrignalPoints);
            // The expanded array is passed as the source points, so the border logic reads the
            // inserted bend as the second point rather than the far end.
            ModifyFirstPointWhenHavePoint(movEle, tmpOrignalPoints.ToArray(), line, deltaPt);
        }


        /// <summary>修改笔直线起点</summary>
        void ModifyFirstPointWhenHavePoint(MovedElement movEle, Avalonia.Point[] oriPoints, ILine line, Avalonia.Point deltaPt)
        {
            // The current start border fixes the first leg's axis: borders 0 and 2 keep it
            // vertical (the second point shares the start's X), borders 1 and 3 keep it horizontal
            // (it shares the start's Y).
            if (line.Start.BorderNo == 0 || line.Start.BorderNo == 2)
            {
                ModifyFirstPointWhenBorderIs02(movEle, line, oriPoints, deltaPt);
            }
            else
            {
                ModifyFirstPointWhenBorderIs13(movEle, line, oriPoints, deltaPt);
            }
        }

        /// <summary>修改笔直线起点值 当起点的BorderNo==0 || == 2</summary> 
        void ModifyFirstPointWhenBorderIs02(MovedElement movEle, ILine line, Avalonia.Point[] oriPoints, Avalonia.Point deltaPt)
        {
            // Moves the start by deltaPt, snaps it with RevisePointByGridLine and slides the
            // second point sideways so the first leg stays vertical. Example: start (100,50),
            // second (100,200), delta (15,-5) give start (115,45) and, if snapping leaves that
            // unchanged, second (115,200).
            Avalonia.Point p1 = oriPoints[0];
            Avalonia.Point p2 = oriPoints[1];

            p1 = new Avalonia.Point(p1.X + deltaPt.X, p1.Y + deltaPt.Y);
            //对点1进行修正 驱动自动吸附
            p1 = RevisePointByGridLine(p1);
            p2 = new Avalonia.Point(p1.X, p2.Y);

            // With nothing under the cursor, or only the line itself, the end stays free: just the
            // first two points move and no target is recorded.
            if (m_moveHitTest == null || m_moveHitTest.Element == line)
            {
                UpdateStartTwoPoint(movEle, p1, p2);
                return;
            }

            // The border is measured on the hovered element using the moved, snapped start.
            IElement trgElem = m_moveHitTest.Element;
            int trgBN = trgElem.GetBorderNo(p1);
            //绘制非空且绘制元素与拖放元素不是相邻边 直接返回
            if (trgBN == line.Start.BorderNo)
            {
                // Landing on the same border number as the current attachment needs no new bends;
                // if the connection is allowed the start is pulled onto that border and the
                // element becomes the pending target.
                UpdateStartTwoPoint(movEle, p1, p2);
                if (AskAllowConnLine(line, trgElem, true))
                {
                    ReviseTwoPoint(movEle, trgElem, trgBN, true);
                    FormTrgMovElem(trgElem);
                }
                return;
            }
            //询问许可
            if (!AskAllowConnLine(line, trgElem, true))
            {
                // A refused connection still moves the points freely but neither snaps them to the
                // border nor records a target.
                UpdateStartTwoPoint(movEle, p1, p2);
                return;
            }
            Avalonia.Point[] ps = trgElem.GetScenePos(false);

            // Border 1 or 3 needs one extra bend; every other border number, including the other
            // of 0 and 2, needs two.
            if (trgBN == 1 || trgBN == 3)
            {
                UpdateStartPoint02To13(movEle, ps, trgBN, p1, p2);
            }
            else
            {
                UpdateStartPoint02To20(movEle, line, ps, trgBN, p1, p2);
            }
            // Bends are inserted first so that ReviseTwoPoint realigns the endpoint with its new
            // neighbour, not the old second point.
            ReviseTwoPoint(movEle, trgElem, trgBN, true);
            FormTrgMovElem(trgElem);
        }

        /// <summary>修改点 由02 修改为13模式</summary> 
        void UpdateStartPoint02To13(MovedElement movEle, Avalonia.Point[] trgPs, int borderNo, Avalonia.Point p1, Avalonia.Point p2)
        {
            // Adds one bend 20 units beyond the target's side, past trgPs[1].X for border 1 and
            // before trgPs[0].X otherwise, at the start's Y; the old second point takes that X.
            // Example: border 1, trgPs[1].X 200, start (210,50), second (210,300) give bend
            // (220,50) and second (220,300).
            Avalonia.Point folderPt = new Avalonia.Point(borderNo == 1 ? trgPs[1].X + 20 : trgPs[0].X - 20, p1.Y);
            p2 = new Avalonia.Point(folderPt.X, p2.Y);

            movEle.NewPoints[0] = p1;
            movEle.NewPoints[1] = p2;
            // Inserting at index 1 after the writes shifts the second point to index 2, giving
            // start, bend, second: a horizontal then a vertical leg.
            movEle.NewPoints.Insert(1, folderPt);
        }

        /// <summary>修改点 由02 修改为02模式</summary> 
        void UpdateStartPoint02To20(MovedElement movEle, ILine line, Avalonia.Point[] trgPs, int borderNo, Avalonia.Point p1, Avalonia.Point p2)
        {
            // The far end's cross point picks the corner to go round: the nearer of trgPs[0] and
            // trgPs[1], ties going to trgPs[0], with the vertical leg 20 units beyond it.
            Avalonia.Point trgCrossPt = line.End.GetCrossPoint();

            double xValue;
            if (GetDistance(trgPs[0], trgCrossPt) <= GetDistance(trgPs[1], trgCrossPt))
                xValue = trgPs[0].X - 20;
            else
                xValue = trgPs[1].X + 20;
            p2 = new Avalonia.Point(xValue, p2.Y);

            // Example: trgPs[0] (100,100), trgPs[1] (200,100), trgPs[2] (200,180), border 0, far
            // end at (400,50): trgPs[1] is nearer, so x is 220 and y is 80, and a start at
            // (150,100) gives start, (150,80), (220,80), (220, old second Y).
            double yValue = borderNo == 0 ? trgPs[1].Y - 20 : trgPs[2].Y + 20;
            Avalonia.Point secordPt = new Avalonia.Point(p1.X, yValue);
            Avalonia.Point folderPt = new Avalonia.Point(xValue, yValue);

            movEle.NewPoints[0] = p1;
            movEle.NewPoints[1] = p2;
            // The two inserts order the route as start, secordPt, folderPt, second point:
            // vertical, horizontal, vertical legs.
            movEle.NewPoints.Insert(1, secordPt);
            movEle.NewPoints.Insert(2, folderPt);
        }


        /// <summary>修改笔直线起点值 当起点的BorderNo==1 || == 3</summary>
        void ModifyFirstPointWhenBorderIs13(MovedElement movEle, ILine line, Avalonia.Point[] oriPoints, Avalonia.Point deltaPt)
        {
            Avalonia.Point p1 = oriPoints[0];
            Avalonia.Point p2 = oriPoints[1];
            // Mirror of the border 0/2 case with the axes swapped: the second point follows the
            // start's Y so the first leg stays horizontal.
            p1 = new Avalonia.Point(p1.X + deltaPt.X, p1.Y + deltaPt.Y);
            //对点1进行修正 驱动自动吸附
            p1 = RevisePointByGridLine(p1);

            p2 = new Avalonia.Point(p2.X, p1.Y);

            if (m_moveHitTest == null || m_moveHitTest.Element == line)
            {
                UpdateStartTwoPoint(movEle, p1, p2);
                return;
            }

            IElement trgElem = m_moveHitTest.Element;
            int trgBN = trgElem.GetBorderNo(p1);
            //绘制非空且绘制元素与拖放元素不是相邻边 直接返回
            if (trgBN == line.Start.BorderNo || trgElem is ITextMeta)
            {
                // A text element is handled like landing on the same border: no bends are added,
                // and the start is only pulled onto it if the connection is allowed and the
                // element has an EndPointPostionInfer.
                UpdateStartTwoPoint(movEle, p1, p2);
                //如果目标属性含有null值 将不更新拖放点
                if (AskAllowConnLine(line, trgElem, true) && trgElem.EndPointPostionInfer != null)
                {
                    ReviseTwoPoint(movEle, trgElem, trgBN, true);
                    FormTrgMovElem(trgElem);
                }
                return;
            }
            //询问许可
            if (!AskAllowConnLine(line, trgElem, true))
            {
                UpdateStartTwoPoint(movEle, p1, p2);
                return;
            }
            Avalonia.Point[] ps = trgElem.GetScenePos(false);

            // Border 0 or 2 adds one bend; every other border number, including the other of 1 and
            // 3, adds two.
            if (trgBN == 0 || trgBN == 2)
            {
                UpdateStartPoint13To02(movEle, ps, trgBN, p1, p2);
            }
            else
            {
                UpdateStartPoint13To31(movEle, line, ps, trgBN, p1, p2);
            }
            //额外的修正
            ReviseTwoPoint(movEle, trgElem, trgBN, true);
            FormTrgMovElem(trgElem);
        }


        /// <summary>修改点 由13 修改为02模式</summary> 
        void UpdateStartPoint13To02(MovedElement movEle, Avalonia.Point[] trgPs, int borderNo, Avalonia.Point p1, Avalonia.Point p2)
        {
            // One bend at Y 20 less than trgPs[1].Y for border 0, or 20 more than trgPs[2].Y
            // otherwise, straight out from the start; the old second point takes that Y. Example:
            // border 2, trgPs[2].Y 180, start (50,120), second (300,120) give bend (50,200) and
            // second (300,200).
            Avalonia.Point folderPt = new Avalonia.Point(p1.X, borderNo == 0 ? trgPs[1].Y - 20 : trgPs[2].Y + 20);
            p2 = new Avalonia.Point(p2.X, folderPt.Y);

            movEle.NewPoints[0] = p1;
            movEle.NewPoints[1] = p2;
            movEle.NewPoints.Insert(1, folderPt);
        }

        /// <summary>修改点 由13 修改为31模式</summary> 
        void UpdateStartPoint13To31(MovedElement movEle, ILine line, Avalonia.Point[] trgPs, int borderNo, Avalonia.Point p1, Avalonia.Point p2)
        {
            // The nearer of trgPs[0] and trgPs[3] to the far end's cross point, ties to trgPs[0],
            // sets the horizontal detour 20 units beyond that corner's Y.
            Avalonia.Point trgCrossPt = line.End.GetCrossPoint();

            double yValue;
            if (GetDistance(trgPs[0], trgCrossPt) <= GetDistance(trgPs[3], trgCrossPt))
                yValue = trgPs[0].Y - 20;
            else
                yValue = trgPs[3].Y + 20;
            p2 = new Avalonia.Point(p2.X, yValue);

            // The vertical leg sits 20 units beyond the target side on X, so the route becomes
            // start, (x, start Y), (x, y), second.
            double xValue = borderNo == 1 ? trgPs[1].X + 20 : trgPs[0].X - 20;
            Avalonia.Point secordPt = new Avalonia.Point(xValue, p1.Y);
            Avalonia.Point folderPt = new Avalonia.Point(xValue, yValue);

            movEle.NewPoints[0] = p1;
            movEle.NewPoints[1] = p2;
            movEle.NewPoints.Insert(1, secordPt);
            movEle.NewPoints.Insert(2, folderPt);
        }

        /// <summary>修改起点的头两个点</summary>
        void UpdateStartTwoPoint(MovedElement movEle, Avalonia.Point p1, Avalonia.Point p2, bool modifyFirstPt = true)
        {
            // With modifyFirstPt false the same values go to the last two slots, so the end-point
            // code reuses this method with p1 as the second-last point and p2 as the end.
            if (modifyFirstPt)
            {
                movEle.NewPoints[0] = p1;
                movEle.NewPoints[1] = p2;
            }
            else
            {
                movEle.NewPoints[movEle.NewPoints.Count - 2] = p1;
                movEle.NewPoints[movEle.NewPoints.Count - 1] = p2;
            }
        }

        /// <summary>询问是否建立连接线</summary> 
        bool AskAllowConnLine(ILine line, IElement trgElem, bool movEpIsStart)
        {
            // Re-attaching to the element that end already holds is accepted without calling
            // OnAllowConnLine.
            IElement elem = movEpIsStart ? line.Start.AttachElem : line.End.AttachElem;
            if (elem == trgElem) return true;

            // The handler sees the prospective pair: the target replaces whichever end moves, the
            // other end keeps its attachment, and ExtendClass.EmptyPoint is passed as the point
            // argument.
            IElement start, end;
            if (movEpIsStart)
            {
                start = trgElem;
                end = line.End.AttachElem;
            }
            else
            {
                start = line.Start.AttachElem;
                end = trgElem;
            }


            return OnAllowConnLine(start, end, line, ExtendClass.EmptyPoint, movEpIsStart);
        }

        /// <summary>构造drgMovElem</summary> 
        void FormTrgMovElem(IElement ele)
        {
            // Only the latest target is kept; each call replaces m_trgMovElem.
            MovedElement drgMovElem = new MovedElement(ele);
            m_trgMovElem = drgMovElem;
        }

        /// <summary>修改终点</summary> 
        void ModifyLastPoint(MovedElement movEle, ILine line, Avalonia.Point deltaPt)
        {
            // Same straight-line handling as the start, followed by RemoveCrossSegment with true,
            // which the start path does not call.
            Avalonia.Point[] ps = line.GetScenePos(false);
            if (ps.Length == 2)
            {
                ModifyLastPointWhenNoPoint(movEle, line, ps, deltaPt);
            }
            else
            {
                ModifyLastPointWhenHavePoint(movEle, movEle.OrignalPoints, line, deltaPt);
            }
            RemoveCrossSegment(movEle, true);
        }

        /// <summary>修改终点</summary>  
        void ModifyLastPointWhenNoPoint(MovedElement movEle, ILine line, Avalonia.Point[] ps, Avalonia.Point deltaPt)
        {
            // Called only when the scene route has two points, so OrignalPoints[0] and [1] are
            // both ends; the bend pair goes in at index 1 as for the start, and the end logic then
            // edits only the last two points.
            Avalonia.Point p1 = movEle.OrignalPoints[0];
            Avalonia.Point p2 = movEle.OrignalPoints[1];
            List<Avalonia.Point> tmpOrignalPoints = new List<Avalonia.Point>(4);
            tmpOrignalPoints.AddRange(movEle.OrignalPoints);
            Avalonia.Point folderPt;
            if (GeoToolkit.ValueIsEqual(p1.X, p2.X))
            {
                folderPt = new Avalonia.Point(p1.X, (p1.Y + p2.Y) / 2);
            }
            else
            {
                folderPt = new Avalonia.Point((p1.X + p2.X) / 2, p1.Y);
            }
            tmpOrignalPoints.Insert(1, folderPt);
            tmpOrignalPoints.Insert(1, folderPt);

            movEle.NewPoints.Clear();
            movEle.NewPoints.AddRange(tmpOrignalPoints);
            ModifyLastPointWhenHavePoint(movEle, tmpOrignalPoints.ToArray(), line, deltaPt);
        }

        /// <summary>修改终点值 为起点BorderNo==0 || ==2</summary> 
        void ModifyLastPointWhenHavePoint(MovedElement movEle, Avalonia.Point[] oriPoints, ILine line, Avalonia.Point deltaPt)
        {
            // The end's current border fixes the last leg's axis: 0 and 2 keep it vertical, 1 and
            // 3 keep it horizontal.
            if (line.End.BorderNo == 0 || line.End.BorderNo == 2)
            {
                ModifyLastPointWhenBorderIs02(movEle, line, oriPoints, deltaPt);
            }
            else
            {
                ModifyLastPointWhenBorderIs13(movEle, line, oriPoints, deltaPt);
            }
        }

        /// <summary>修改终点值 为起点BorderNo==0 || ==2</summary> 
        void ModifyLastPointWhenBorderIs02(MovedElement movEle, ILine line, Avalonia.Point[] oriPoints, Avalonia.Point deltaPt)
        {
            // Mirror of the start case on the last two points: the end moves by deltaPt and is
            // snapped, and the second-last point follows its X.
            Avalonia.Point p1 = oriPoints[oriPoints.Length - 2];
            Avalonia.Point p2 = oriPoints[oriPoints.Length - 1];

            //计算修改后的值
            p2 = new Avalonia.Point(p2.X + deltaPt.X, p2.Y + deltaPt.Y);
            //对点2进行修正 驱动自动吸附
            p2 = RevisePointByGridLine(p2);

            p1 = new Avalonia.Point(p2.X, p1.Y);


            if (m_moveHitTest == null || m_moveHitTest.Element == line)
            {
                UpdateStartTwoPoint(movEle, p1, p2, false);
                return;
            }
            IElement trgElem = m_moveHitTest.Element;
            // The border is measured with the moved end, and every write passes false so it lands
            // on the last two slots.
            int trgBN = trgElem.GetBorderNo(p2);
            //绘制非空且绘制元素与拖放元素不是相邻边 直接返回
            if (trgBN == line.End.BorderNo)
            {
                UpdateStartTwoPoint(movEle, p1, p2, false);
                if (AskAllowConnLine(line, trgElem, false))
                {
                    ReviseTwoPoint(movEle, trgElem, trgBN, false);
                    FormTrgMovElem(trgElem);
                }
                return;
            }
            //询问许可
            if (!AskAllowConnLine(line, trgElem, false))
            {
                UpdateStartTwoPoint(movEle, p1, p2, false);
                return;
            }
            Avalonia.Point[] ps = trgElem.GetScenePos(false);

            // Same split as the start: border 1 or 3 adds one bend, any other number two.
            if (trgBN == 1 || trgBN == 3)
            {
                UpdateEndPoint02To13(movEle, ps, trgBN, p1, p2);
            }
            else
            {
                UpdateEndPoint02To20(movEle, line, ps, trgBN, p1, p2);
            }
            ReviseTwoPoint(movEle, trgElem, trgBN, false);
            FormTrgMovElem(trgElem);
        }

        /// <summary>修改点 由02 修改为13模式</summary> 
        void UpdateEndPoint02To13(MovedElement movEle, Avalonia.Point[] trgPs, int borderNo, Avalonia.Point p1, Avalonia.Point p2)
        {
            // Bend 20 units beyond the target side on X at the end's Y; the old second-last point
            // takes that X. Example: border 3, trgPs[0].X 100, end (90,40), second-last (90,250)
            // give bend (80,40) and second-last (80,250).
            Avalonia.Point folderPt = new Avalonia.Point(borderNo == 1 ? trgPs[1].X + 20 : trgPs[0].X - 20, p2.Y);
            p1 = new Avalonia.Point(folderPt.X, p1.Y);

            movEle.NewPoints[movEle.NewPoints.Count - 2] = p1;
            movEle.NewPoints[movEle.NewPoints.Count - 1] = p2;
            // Inserting at Count - 1 places the bend just before the end point.
            movEle.NewPoints.Insert(movEle.NewPoints.Count - 1, folderPt);
        }

        /// <summary>修改点 由02 修改为02模式</summary> 
        void UpdateEndPoint02To20(MovedElement movEle, ILine line, Avalonia.Point[] trgPs, int borderNo, Avalonia.Point p1, Avalonia.Point p2)
        {
            // The detour corner is chosen relative to the start's cross point, the end opposite
            // the one being dragged.
            Avalonia.Point trgCrossPt = line.Start.GetCrossPoint();

            double xValue;
            if (GetDistance(trgPs[0], trgCrossPt) <= GetDistance(trgPs[1], trgCrossPt))
                xValue = trgPs[0].X - 20;
            else
                xValue = trgPs[1].X + 20;
            p1 = new Avalonia.Point(xValue, p1.Y);

            double yValue = borderNo == 0 ? trgPs[1].Y - 20 : trgPs[2].Y + 20;
            Avalonia.Point folderPt = new Avalonia.Point(xValue, yValue);
            Avalonia.Point secordPt = new Avalonia.Point(p2.X, yValue);

            movEle.NewPoints[movEle.NewPoints.Count - 2] = p1;
            movEle.NewPoints[movEle.NewPoints.Count - 1] = p2;
            // Both inserts target Count - 1, so folderPt goes in first and secordPt after it,
            // giving second-last, folderPt, secordPt, end: vertical, horizontal, vertical legs.
            movEle.NewPoints.Insert(movEle.NewPoints.Count - 1, folderPt);
            movEle.NewPoints.Insert(movEle.NewPoints.Count - 1, secordPt);

        }

        /// <summary>修改终点值 为起点BorderNo==1 || ==3</summary>
        void ModifyLastPointWhenBorderIs13(MovedElement movEle, ILine line, Avalonia.Point[] oriPoints, Avalonia.Point deltaPt)
        {
            // Horizontal variant for the end: the second-last point follows the end's Y.
            Avalonia.Point p1 = oriPoints[oriPoints.Length - 2];
            Avalonia.Point p2 = oriPoints[oriPoints.Length - 1];
            p2 = new Avalonia.Point(p2.X + deltaPt.X, p2.Y + deltaPt.Y);
            //对点2进行修正 驱动自动吸附
            p2 = RevisePointByGridLine(p2);

            p1 = new Avalonia.Point(p1.X, p2.Y);

            if (m_moveHitTest == null || m_moveHitTest.Element == line)
            {
                UpdateStartTwoPoint(movEle, p1, p2, false);
                return;
            }
            IElement trgElem = m_moveHitTest.Element;
            int trgBN = trgElem.GetBorderNo(p2);
            //绘制非空且绘制元素与拖放元素不是相邻边 直接返回
            if (trgBN == line.End.BorderNo)
            {
                UpdateStartTwoPoint(movEle, p1, p2, false);
                if (AskAllowConnLine(line, trgElem, false))
                {
                    ReviseTwoPoint(movEle, trgElem, trgBN, false);
                    FormTrgMovElem(trgElem);
                }
                return;
            }
            //询问许可
            if (!AskAllowConnLine(line, trgElem, false))
            {
                UpdateStartTwoPoint(movEle, p1, p2, false);
                return;
            }
            Avalonia.Point[] ps = trgElem.GetScenePos(false);

            if (trgBN == 0 || trgBN == 2)
            {
                UpdateEndPoint13To02(movEle, ps, trgBN, p1, p2);
            }
            else
            {
                UpdateEndPoint13To31(movEle, line, ps, trgBN, p1, p2);
            }
            //额外的修正
            ReviseTwoPoint(movEle, trgElem, trgBN, false);
            FormTrgMovElem(trgElem);
        }

        /// <summary>修改点 由13 修改为02模式</summary> 
        void UpdateEndPoint13To02(MovedElement movEle, Avalonia.Point[] trgPs, int borderNo, Avalonia.Point p1, Avalonia.Point p2)
        {
            // The bend lies at Y 20 less than trgPs[0].Y for border 0 or 20 more than trgPs[3].Y
            // otherwise, straight out from the end, and the second-last point takes that Y.
            Avalonia.Point folderPt = new Avalonia.Point(p2.X, borderNo == 0 ? trgPs[0].Y - 20 : trgPs[3].Y + 20);
            p1 = new Avalonia.Point(p1.X, folderPt.Y);

            movEle.NewPoints[movEle.NewPoints.Count - 2] = p1;
            movEle.NewPoints[movEle.NewPoints.Count - 1] = p2;
            movEle.NewPoints.Insert(movEle.NewPoints.Count - 1, folderPt);
        }

        /// <summary>修改点 由13 修改为31模式</summary> 
        void UpdateEndPoint13To31(MovedElement movEle, ILine line, Avalonia.Point[] trgPs, int borderNo, Avalonia.Point p1, Avalonia.Point p2)
        {
            // The nearer of trgPs[0] and trgPs[3] to the start's cross point sets the horizontal
            // detour level; the route ends second-last, (x, y), (x, end Y), end.
            Avalonia.Point trgCrossPt = line.Start.GetCrossPoint();

            double yValue;
            if (GetDistance(trgPs[0], trgCrossPt) <= GetDistance(trgPs[3], trgCrossPt))
                yValue = trgPs[0].Y - 20;
            else
                yValue = trgPs[3].Y + 20;
            p1 = new Avalonia.Point(p1.X, yValue);

            double xValue = borderNo == 1 ? trgPs[1].X + 20 : trgPs[0].X - 20;
            Avalonia.Point folderPt = new Avalonia.Point(xValue, yValue);
            Avalonia.Point secordPt = new Avalonia.Point(xValue, p2.Y);

            movEle.NewPoints[movEle.NewPoints.Count - 2] = p1;
            movEle.NewPoints[movEle.NewPoints.Count - 1] = p2;
            movEle.NewPoints.Insert(movEle.NewPoints.Count - 1, folderPt);
            movEle.NewPoints.Insert(movEle.NewPoints.Count - 1, secordPt);
        }


        /// <summary>修正2个边框相连点</summary> 
        void ReviseTwoPoint(MovedElement movEle, IElement shape, int borderNo, bool isStart)
        {
            // 文本框无需处理
            if (shape is ITextMeta) return;

            // Text elements get no border snapping. Otherwise the endpoint is moved onto the
            // border by the shape's RectangularInfer and its neighbour is realigned so the leg
            // stays axis-aligned; the start side edits indices 0 and 1, the end side the last two.
            if (isStart)
            {
                Avalonia.Point p1 = shape.EndPointPostionInfer.RectangularInfer.GetRevisePoint(movEle.NewPoints[0], borderNo);
                movEle.NewPoints[0] = p1;
                Avalonia.Point p2 = movEle.NewPoints[1];
                Avalonia.Point p3 = ReviseSecordPoint(borderNo, p2, p1);
                movEle.NewPoints[1] = p3;
            }
            else
            {
                Avalonia.Point p1 = shape.EndPointPostionInfer.RectangularInfer.GetRevisePoint(movEle.NewPoints[movEle.NewPoints.Count - 1], borderNo);
                movEle.NewPoints[movEle.NewPoints.Count - 1] = p1;
                Avalonia.Point p2 = movEle.NewPoints[movEle.NewPoints.Count - 2];
                Avalonia.Point p3 = ReviseSecordPoint(borderNo, p2, p1);
                movEle.NewPoints[movEle.NewPoints.Count - 2] = p3;
            }
        }

        /// <summary>根据边框重新计算次点</summary> 
        Avalonia.Point ReviseSecordPoint(int borderNo, Avalonia.Point secPt, Avalonia.Point standardPt)
        {
            // Borders 0 and 2 give the neighbour the endpoint's X (vertical leg), 1 and 3 its Y
            // (horizontal leg); any other number leaves it unchanged. Example: border 1, endpoint
            // (200,60), neighbour (220,50) gives (220,60).
            switch (borderNo)
            {
                case 0:
                case 2:
                    return new Avalonia.Point(standardPt.X, secPt.Y);
                case 1:
                case 3:
                    return new Avalonia.Point(secPt.X, standardPt.Y);
                default:
                    return secPt;
            }
        }

        void ModifyMovedRectangularSecordPoint(MovedElement movEle, ILine line, Avalonia.Point deltaPt)
        {
            // Returns without edits for a non-shape source or an unattached start, leaving
            // NewPoints as the original route.
            if (line.GetSourceElement() is not IShape) return;

            if (line.Start.AttachElem == null) return;

            Avalonia.Point p1 = movEle.OrignalPoints[0];
            Avalonia.Point p2 = movEle.OrignalPoints[1];
            Avalonia.Point p3 = movEle.OrignalPoints[2];

            Avalonia.Point[] scenePs = line.Start.AttachElem.GetScenePos(false);

            // The first leg's axis, compared with a tolerance of 1, picks the variant; the start
            // shape's corner points are handed to it.
            if (GeoToolkit.ValueIsEqual(p1.X, p2.X, 1))
            {
                ModifyMovedRectangularSecordPointWhenVer(movEle, deltaPt, scenePs, p1, p2, p3);
            }
            else
            {
                ModifyMovedRectangularSecordPointWhenHor(movEle, deltaPt, scenePs, p1, p2, p3);
            }

            // In a three-point route the dragged point is also the second-last, which the
            // dispatcher never routes separately, so the end side is adjusted here too.
            scenePs = line.GetScenePos(false);
            if (scenePs.Length == 3)
                ModifyMovedRectangularLastSecordPoint(movEle, line, deltaPt);

            // The source border is read again from the new start, since the edits may have moved
            // it, and the start is snapped back onto that border.
            int srcBN = line.Start.AttachElem.GetBorderNo(movEle.NewPoints[0]);
            ReviseTwoPoint(movEle, line.Start.AttachElem, srcBN, true);

            // RemoveCrossSegment runs with false here, while the end path passes true.
            RemoveCrossSegment(movEle, false);
        }


        /// <summary>修改第二点 比如port第一段是纵向的</summary>  
        void ModifyMovedRectangularSecordPointWhenSrcIsPort1(MovedElement movEle, ILine line, Avalonia.Point deltaPt)
        {
            // Returns with no edits unless the source is a port.
            IPort srcPort;
            if (line.GetSourceElement() is not IPort port)
                return;
            srcPort = port;

            Avalonia.Point[] scenePs = line.GetScenePos(false);


            Avalonia.Point p1 = movEle.OrignalPoints[0];
            Avalonia.Point p2 = movEle.OrignalPoints[1];
            Avalonia.Point p3 = movEle.OrignalPoints[2];
            //端头是纵向的
            if (GeoToolkit.ValueIsEqual(p1.X, p2.X))
            {
                //首次绘制时修改 为了简化 默认为横向
                if (movEle.OrignalPoints.Length == movEle.NewPoints.Count)
                {
                    // Splits the first leg with a duplicated midpoint, but only while NewPoints
                    // still has the original count, so a route is split once.
                    Avalonia.Point folderPt1 = new Avalonia.Point(p1.X, (p1.Y + p2.Y) / 2);
                    Avalonia.Point folderPt2 = folderPt1;
                    movEle.NewPoints.Insert(1, folderPt1);
                    movEle.NewPoints.Insert(2, folderPt2);
                }

                //重新计算2
                p2 = new Avalonia.Point(p2.X + deltaPt.X, p2.Y + deltaPt.Y);
                //重新计算3
                p3 = new Avalonia.Point(p3.X, p2.Y);
                // Example: p1 (0,0), p2 (0,100), p3 (50,100), delta (30,10): the bend pair is
                // (0,50), p2 becomes (30,110), p3 (50,110) and index 2 (30,50), so the route runs
                // (0,0),(0,50),(30,50),(30,110),(50,110) with alternating legs.
                movEle.NewPoints[2] = new Avalonia.Point(p2.X, movEle.NewPoints[2].Y);

            }
            else
            //横行的
            {
                //首次绘制时修改
                if (movEle.OrignalPoints.Length == movEle.NewPoints.Count)
                {
                    Avalonia.Point folderPt1 = new Avalonia.Point((p1.X + p2.X) / 2, p1.Y);
                    Avalonia.Point folderPt2 = folderPt1;
                    movEle.NewPoints.Insert(1, folderPt1);
                    movEle.NewPoints.Insert(2, folderPt2);
                }
                //重新计算2
                p2 = new Avalonia.Point(p2.X + deltaPt.X, p2.Y + deltaPt.Y);
                //重新计算3
                p3 = new Avalonia.Point(p2.X, p3.Y);
                // Horizontal case: index 2 keeps its X and takes the moved second point's Y, and
                // p3 follows the moved X.
                movEle.NewPoints[2] = new Avalonia.Point(movEle.NewPoints[2].X, p2.Y);
            }

            // After the two inserts, indices 3 and 4 hold the old second and third points.
            movEle.NewPoints[3] = p2;
            movEle.NewPoints[4] = p3;
        }

        /// <summary>修改第二点 比如port第一段是纵向的</summary>  
        void ModifyMovedRectangularSecordPointWhenSrcIsPort(MovedElement movEle, ILine line, Avalonia.Point deltaPt)
        {
            IPort srcPort;
            if (line.GetSourceElement() is not IPort port)
                return;
            srcPort = port;

            // The first leg's axis, compared with ValueIsEqual's default tolerance, decides
            // whether the new bends are laid out vertically or horizontally.
            Avalonia.Point p1 = movEle.OrignalPoints[0];
            Avalonia.Point p2 = movEle.OrignalPoints[1];
            //端头是纵向的
            if (GeoToolkit.ValueIsEqual(p1.X, p2.X))
            {
                ReviseOrAddPointWhenPortLineIsVer(movEle, line, deltaPt);
            }
            else
            //横行的
            {
                ReviseOrAddPointWhenPortLineIsHor(movEle, line, deltaPt);
            }
        }

        /// <summary>修正 或增加点</summary> 
        void ReviseOrAddPointWhenPortLineIsVer(MovedElement movEle, ILine line, Avalonia.Point deltaPt)
        {
            // Splits the first leg with a duplicated midpoint, and on a three-point route the last
            // leg too, then moves the old second point.
            Avalonia.Point p1 = movEle.OrignalPoints[0];
            Avalonia.Point p2 = movEle.OrignalPoints[1];
            Avalonia.Point p3 = movEle.OrignalPoints[2];
            Avalonia.Point[] scenePs = line.GetScenePos(false);
            // 当为折线时
            if (movEle.OrignalPoints.Length == movEle.NewPoints.Count)
            {
                // Example on a three-point route: p1 (0,0), p2 (0,100), p3 (80,100) give pairs
                // (0,50) and (40,100), so NewPoints becomes
                // (0,0),(0,50),(0,50),(0,100),(40,100),(40,100),(80,100).
                Avalonia.Point folderPt = new Avalonia.Point(p1.X, (p1.Y + p2.Y) / 2);
                Avalonia.Point secordPt = folderPt;
                movEle.NewPoints.Insert(1, folderPt);
                movEle.NewPoints.Insert(2, secordPt);

                if (scenePs.Length == 3)
                {
                    folderPt = new Avalonia.Point((p2.X + p3.X) / 2, p3.Y);
                    secordPt = folderPt;
                    movEle.NewPoints.Insert(4, folderPt);
                    movEle.NewPoints.Insert(5, secordPt);
                }

            }
            // 计算p2点
            p2 = new Avalonia.Point(p2.X + deltaPt.X, p2.Y + deltaPt.Y);
            //对点2进行修正 驱动自动吸附
            p2 = RevisePointByGridLine(p2);
            // 当p2接近底线时   取消设置临近边功能
            double value1, value2;
            // Each coordinate within 5 units of the original second point snaps back to it.
            // Example: a snapped p2 of (20,103) becomes (20,100).
            value1 = Math.Abs(p2.X - movEle.OrignalPoints[1].X) <= 5 ? movEle.OrignalPoints[1].X : p2.X;
            value2 = Math.Abs(p2.Y - movEle.OrignalPoints[1].Y) <= 5 ? movEle.OrignalPoints[1].Y : p2.Y;
            p2 = new Avalonia.Point(value1, value2);

            // 计算p3点
            p3 = new Avalonia.Point(p3.X, p2.Y);

            // 变更3 4点
            movEle.NewPoints[2] = new Avalonia.Point(p2.X, movEle.NewPoints[2].Y);
            // Continuing the example with p2 (20,100): index 2 becomes (20,50), index 3 (20,100),
            // and on the three-point route index 4 (40,100), the copy of the last-leg bend taking
            // p2's Y; on longer routes index 4 is the old third point moved to p2's Y.
            movEle.NewPoints[3] = p2;
            if (scenePs.Length == 3)
                movEle.NewPoints[4] = new Avalonia.Point(movEle.NewPoints[4].X, p2.Y);
            else
                movEle.NewPoints[4] = p3;

            // 恢复默认值
            if (p2 == movEle.OrignalPoints[1])
            {
                // A drag that ends exactly on the original second point discards every inserted
                // bend and restores the original route.
                movEle.NewPoints.Clear();
                movEle.NewPoints.AddRange(movEle.OrignalPoints);
            }
        }
    }
}
