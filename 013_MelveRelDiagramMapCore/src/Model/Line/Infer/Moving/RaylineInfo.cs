/*
 * Holds one candidate connector route as the current ray, the crossing point, and the other side's
 * ray, out-line, parallel line and opposite line. GetPoints turns these into a polyline that runs
 * from the current ray's start through the crossing point and then back along the other side's
 * lines in reverse order. It can optionally move the first bend to the middle of the first
 * segment.
 */
using Avalonia;
using MelveRel.DiagramMap.Core.Common;
using System.Collections.Generic;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Moving
{
    /// <summary>
    /// 根据 射线关系 判断的踩页线
    /// </summary>
    public class RaylineInfo
    {
        /// <summary>
        /// 交叉点
        /// </summary>
        public Avalonia.Point CrossPoint { get; private set; }
        public Common.RayLine OtherRayline { get; private set; }
        public Common.RayLine OtherOutline { get; private set; }
        public Common.RayLine OtherParaline { get; private set; }
        public Common.RayLine OtherOppsiteline { get; private set; }
        public RayLine CurrRayline { get; private set; }
        public RaylineInfo(
            RayLine currRayline,
                RayLine otherRayline,
                RayLine outLine,
                RayLine paraLine,
                RayLine oppsiteLine,
                Point cpt)
        {
            CurrRayline = currRayline;
            OtherRayline = otherRayline;
            OtherOutline = outLine;
            OtherParaline = paraLine;
            OtherOppsiteline = oppsiteLine;
            CrossPoint = cpt;
        }

        /// <summary>
        /// 获取点
        /// </summary>
        /// <param name="isRevise"></param>
        /// <returns></returns>
        public List<Avalonia.Point> GetPoints(bool isRevise = false, bool srcIsPort = false)
        {
            // Start points are added in the order current ray, crossing point, opposite, parallel,
            // out-line, other ray. Any null or Empty line, or an empty crossing point, is left
            // out, so the list holds zero to six points.
            List<Point> pointlist = new List<Avalonia.Point>();
            if (CurrRayline != null && CurrRayline != RayLine.Empty) pointlist.Add(CurrRayline.StartPoint);
            if (CrossPoint != ExtendClass.EmptyPoint) pointlist.Add(CrossPoint);
            if (OtherOppsiteline != null && OtherOppsiteline != RayLine.Empty) pointlist.Add(OtherOppsiteline.StartPoint);
            if (OtherParaline != null && OtherParaline != RayLine.Empty) pointlist.Add(OtherParaline.StartPoint);
            if (OtherOutline != null && OtherOutline != RayLine.Empty) pointlist.Add(OtherOutline.StartPoint);
            if (OtherRayline != null && OtherRayline != RayLine.Empty) pointlist.Add(OtherRayline.StartPoint);

            // With more than three points, points 1 and 2 slide to halfway along the first
            // segment. A vertical first segment moves them to the Y midpoint. A horizontal one
            // moves them to the X midpoint, except when srcIsPort is set, which leaves them
            // unchanged. For example, (10,0), (10,100), (50,100) becomes (10,0), (10,50), (50,50).
            if (isRevise && pointlist.Count > 3)
            {
                //修正为比较好的一条直线
                var setframept = pointlist[0];
                var otherframept = pointlist[1];
                var backpoint = pointlist[2];
                if (setframept.X == otherframept.X)
                {
                    var itval = (setframept.Y + otherframept.Y) / 2;
                    otherframept = new Point(otherframept.X, itval);
                    backpoint = new Point(backpoint.X, itval);
                }
                else
                {
                    if (!srcIsPort)
                    {
                        var itval = (setframept.X + otherframept.X) / 2;
                        otherframept = new Point(itval, otherframept.Y);
                        backpoint = new Point(itval, backpoint.Y);
                    }
                }
                pointlist[1] = otherframept;
                pointlist[2] = backpoint;
            }
            return pointlist;
        }

    }

}
