/*
 * Builds a communication message line and, for a two-point message, places it relative to the line
 * it is attached to. After the base class creates the line, the message is forced to verhor and
 * given AttachID. Its midpoint is projected onto the nearest edge of the attached line to get a
 * percentage along it. On a self message it takes its direction from the X order of its points and
 * positions itself with SetLine. On any other line it compares edge and message angles for
 * direction and stores a signed distance from the edge.
 */
using MelveRel.DiagramMap.GarleRen.Element.Communication;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;
using Avalonia;
using System;

namespace MelveRel.DiagramMap.GarleRen.Business.Import
{
    public class DCommuMessageParam : BaseLineParam<CommunicationMsg>
    {
        /// <summary>
        /// 附着点ID
        /// </summary>
        public string AttachID { get; set; }
        public override CommunicationMsg CreateElement(IDiagram dgm)
        {
            var msgline = base.CreateElement(dgm);

            if (msgline is not null)
            {
                msgline.LineType = LineType.verhor;
                msgline.AttachID = AttachID;
                // Placement runs only for exactly two points; other counts keep the base placement
                // and only have their text borders reset.
                if (Points.Length == 2)
                {
                    var x = (Points[0].X + Points[1].X) / 2;
                    var y = (Points[0].Y + Points[1].Y) / 2;
                    var pt = new Point(x, y);
                    // If AttachID names a missing element or something that is not a line, the
                    // cast gives null and placement is skipped.
                    if (AttachID != null)
                    {
                        var attachLine = dgm.GetElement(AttachID) as ILine;
                        if (attachLine is not null)
                        {
                            Point pt1 = default;
                            var idx = attachLine.GetNearestEdgeIndex(pt, out pt1);
                            msgline.Percent = attachLine.GetPercent(pt1);
                            if (attachLine is CommunicationSelfMsg)
                            {
                                // Reverse unless the points run left to right: (100,0) to (40,0)
                                // gives IsReverse true, and equal X values also give true.
                                msgline.IsReverse = !(Points[0].X < Points[1].X);
                                msgline.SetLine(attachLine, pt);
                            }
                            else
                            {
                                msgline.IsReverse = !IsSameDirection(attachLine, idx);
                                var dis = pt.GetDistance(pt1);
                                msgline.ToLineDis = GetDisistance(attachLine, idx, pt1, dis);
                            }
                        }
                    }
                }
             
                msgline.ResetAllTextMetasBorderPoints(dgm,true);
            }

            return msgline;
        }

        /// <summary>
        /// Compares the angle of the attached edge from index to index+1 with the angle from the
        /// first to the second message point, using exact equality.
        /// </summary>
        private bool IsSameDirection(ILine line, int index)
        {
            var pts = line.GetScenePos();
            var pt = pts[index];
            var pt1 = pts[index + 1];
            var angle = GeoToolkit.Angle(pt, pt1);
            var angle1 = GeoToolkit.Angle(Points[0], Points[1]);
            return angle==angle1;
        }
        /// <summary>
        /// Returns dis when the message midpoint lies on or above the edge, meaning its Y is
        /// smaller or equal, and -dis when it lies below. For a sloped edge the midpoint is first
        /// rotated about the foot point verPt by the negative edge angle in degrees, so the test is
        /// made in the edge's own frame. On a horizontal edge at Y 100, a midpoint at Y 80 keeps
        /// dis positive.
        /// </summary>
        private double GetDisistance(ILine line, int index, Point verPt, double dis)
        {
            var pts = line.GetScenePos();
            var pt = pts[index];
            var pt1 = pts[index + 1];
            var x = (Points[0].X + Points[1].X) / 2;
            var y = (Points[0].Y + Points[1].Y) / 2;
            var pt2 = new Point(x, y);
            var angle = GeoToolkit.Angle(pt, pt1);
            if (angle!=0)
            {
                var newAngle = GeoToolkit.RadiansToDegrees(angle);
                pt2 = GeoToolkit.RotatePoint(verPt, -newAngle, pt2);
            }
            if (pt2.Y <= verPt.Y) return dis;
            return -dis;
        }
        /// <summary>
        /// Offsets are measured from the attached line's horizontal center and first Y, using the
        /// point at msg.Percent. Index 0 puts the message half its width left of that point, index
        /// 1 puts it 10 units above with no horizontal shift, and index 2 puts it half its width
        /// right. Other indices leave both offsets at zero, and the horizontal value is rounded to
        /// an int.
        /// </summary>
        private void SetSelfeMsgParam(ILine attachLine, CommunicationMsg msg, int idx)
        {
            var pts = attachLine.GetScenePos();
            var x = (pts[0].X + pts[^1].X) / 2;
            var y = pts[0].Y;
            var width = Math.Abs(Points[0].X - Points[1].X);
            var hor = 0.0;
            var ver = 0.0;
            var pt = attachLine.GetPercentPoint(msg.Percent);
            if (idx == 0)
            {
                //下
                hor = pt.X - width / 2 - x;
                ver = pt.Y - y;
            }
            else if (idx == 1)
            {
                hor = 0;
                ver = pt.Y - 10 - y;
            }
            else if (idx == 2)
            {
                //上
                hor = pt.X + width / 2 - x;
                ver = pt.Y - y;
            }
            msg.SetHorDis(Convert.ToInt32(hor));
            msg.ToLineDis = ver;
            msg.IsReverse = !(Points[0].X < Points[1].X);
        }

        /// <summary>
        /// Returning true lets messages be created when their source and target elements do not
        /// exist.
        /// </summary>
        protected override bool AllowSrcAndTrgIsNull()
        {
            //交互概览图需求
            return true;
        }
    }
}
