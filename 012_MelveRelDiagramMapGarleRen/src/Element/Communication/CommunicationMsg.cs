using System;
using System.Linq;
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.GarleRen.Common;

namespace MelveRel.DiagramMap.GarleRen.Element.Communication
{
    /// <summary>
    /// A message of a communication diagram: a short arrow drawn beside the connector named by
    /// AttachID. Its place is kept relative to that connector, so it follows the connector when
    /// the connector moves.
    /// On an ordinary connector the arrow's middle lies ToLineDis away from the point at Percent of
    /// the connector's length (positive is on the left of the connector's direction, i.e. above a
    /// connector running left to right), and it points from the connector's source to its target,
    /// or back when IsReverse. On a self connector (CommunicationSelfMsg) the arrow is horizontal,
    /// its middle HorDis and ToLineDis away from the loop's base point, pointing right unless
    /// IsReverse.
    /// </summary>
    public class CommunicationMsg : LineMeta
    {
        /// <summary>
        /// Arrow length used when the message is not created from given points.
        /// </summary>
        private const double DefaultLength = 40;
        private double m_length = DefaultLength;
        private int m_horDis = 0;
        /// <summary>
        /// The points the end points and the texts were last laid out for.
        /// </summary>
        private Point[] m_placedPs = Array.Empty<Point>();

        /// <summary>
        /// ID of the connector the message sits beside.
        /// </summary>
        public string AttachID { get; set; }
        /// <summary>
        /// Place along the connector as a share of its length, 0 at its start and 1 at its end.
        /// </summary>
        public float Percent { get; set; }
        /// <summary>
        /// Signed distance of the arrow from the connector; for a self connector the vertical
        /// distance from the loop's base point.
        /// </summary>
        public double ToLineDis { get; set; }
        /// <summary>
        /// True when the message runs from the connector's target to its source.
        /// </summary>
        public bool IsReverse { get; set; }

        /// <summary>
        /// The message is placed only through its connector: its ends cannot be dragged, and no
        /// bends are added or split.
        /// </summary>
        public CommunicationMsg()
        {
            AllowPointMove = false;
            AllowAddPointWhenDrag = false;
            AllowSplitSegment = false;
            AllowInsertByShape = false;
            AllowSelectedMiddleMark = false;
            EndCap.CapType = LineCapType.OpenArrow;
        }

        /// <summary>
        /// Horizontal distance of the arrow's middle from the base point of a self connector.
        /// </summary>
        public void SetHorDis(int horDis)
        {
            m_horDis = horDis;
            FollowLine();
        }

        /// <summary>
        /// Attaches the message to the line with its middle at the scene point pt: on a self
        /// connector as offsets from the loop's base point, otherwise as the share of the length
        /// at the foot of pt on the nearest edge and the signed distance to that edge.
        /// </summary>
        public void SetLine(ILine line, Point pt)
        {
            if (line == null) return;
            AttachID = line.ID;
            if (line is CommunicationSelfMsg self)
            {
                var basePt = self.GetMessageBasePoint();
                m_horDis = Convert.ToInt32(pt.X - basePt.X);
                ToLineDis = pt.Y - basePt.Y;
            }
            else
            {
                var idx = line.GetNearestEdgeIndex(pt, out Point foot);
                var pts = line.GetScenePos();
                if (idx >= 0 && idx < pts.Length - 1)
                {
                    Percent = line.GetPercent(foot);
                    var dir = GetDirection(pts[idx], pts[idx + 1]);
                    // The distance is signed by the side of the edge the point lies on.
                    ToLineDis = (pt.X - foot.X) * dir.Y - (pt.Y - foot.Y) * dir.X;
                }
            }
            FollowLine();
        }

        /// <summary>
        /// While attached, the scene points are the arrow's two ends worked out from the
        /// connector, so hit tests and texts use the connector's current place.
        /// </summary>
        public override Point[] GetScenePos(bool isRealValue = false)
        {
            var pts = GetMessagePoints();
            if (pts.Length == 2) return pts;
            return base.GetScenePos(isRealValue);
        }

        public override void Draw(DrawingContext graphics, IDiagram dgm)
        {
            FollowLine();
            base.Draw(graphics, dgm);
        }

        /// <summary>
        /// Draws the arrow at its worked-out place rather than at the stored points.
        /// </summary>
        protected override void DrawLine(DrawingContext context, IDiagram dgm, Point[] scenePts)
        {
            base.DrawLine(context, dgm, GetScenePos());
        }

        /// <summary>
        /// A message imported from points keeps the length between its first and last point.
        /// </summary>
        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);
            if (dgm?.GetValue(MDLConstDefine.Points) is Point[] pts && pts.Length >= 2)
            {
                var length = GeoToolkit.GetDistance(pts[0], pts[^1]);
                if (length > 0) m_length = length;
            }
        }

        /// <summary>
        /// When the connector was copied along with the message, the copy sits beside the copied
        /// connector.
        /// </summary>
        public override void IDChangedWhenCopyPaste(ElementIDMapping[] eles)
        {
            base.IDChangedWhenCopyPaste(eles);
            var map = eles.FirstOrDefault(s => s.OldID == AttachID);
            if (map != null) AttachID = map.NewID;
        }

        public override void LoadCompleted(IDiagram dgm)
        {
            base.LoadCompleted(dgm);
            FollowLine();
        }

        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            // The free end points are saved with their current place.
            if (!isTemplate) FollowLine();
            base.WriteValueTo(entities, isTemplate);
            if (!isTemplate)
            {
                if (!string.IsNullOrEmpty(AttachID))
                    entities.Add(new EntityDefinition("attachID", AttachID));
                entities.Add(new EntityDefinition("percent", Percent.ToString()));
                entities.Add(new EntityDefinition("toLineDis", ToLineDis.ToString()));
                entities.Add(new EntityDefinition("isReverse", IsReverse.ToString()));
                entities.Add(new EntityDefinition("horDis", m_horDis.ToString()));
                entities.Add(new EntityDefinition("msgLen", m_length.ToString()));
            }
        }

        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            CommonFun.ReadValueFrom(entities, "attachID", ed => AttachID = ed.Value, !isTemplate);
            CommonFun.ReadValueFrom(entities, "percent", ed => { float.TryParse(ed.Value, out float val); Percent = val; }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "toLineDis", ed => { double.TryParse(ed.Value, out double val); ToLineDis = val; }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "isReverse", ed => { bool.TryParse(ed.Value, out bool val); IsReverse = val; }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "horDis", ed => { int.TryParse(ed.Value, out int val); m_horDis = val; }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "msgLen", ed =>
            {
                // A missing or unusable length keeps the default.
                if (double.TryParse(ed.Value, out double val) && val > 0) m_length = val;
            }, !isTemplate);
        }

        /// <summary>
        /// Moves the stored end points to the worked-out place and lays the texts out again when
        /// that place changed, e.g. after the connector or one of its shapes moved.
        /// </summary>
        private void FollowLine()
        {
            var pts = GetMessagePoints();
            if (pts.Length != 2 || pts.IsEqual(m_placedPs)) return;
            m_placedPs = pts;
            Start.SetPoint(pts[0], true);
            End.SetPoint(pts[1], true);
            if (Diagram != null) ResetAllTextMetasBorderPoints(Diagram, false);
        }

        /// <summary>
        /// The arrow's start and end in scene coordinates, or nothing when the connector is not
        /// in the diagram.
        /// </summary>
        private Point[] GetMessagePoints()
        {
            if (Diagram == null || string.IsNullOrEmpty(AttachID)) return Array.Empty<Point>();
            // A message is placed beside a connector only, never beside another message.
            if (Diagram.GetElement(AttachID) is not ILine line || line is CommunicationMsg) return Array.Empty<Point>();
            Point center;
            Vector dir;
            if (line is CommunicationSelfMsg self)
            {
                var basePt = self.GetMessageBasePoint();
                if (basePt == ExtendClass.EmptyPoint) return Array.Empty<Point>();
                center = new Point(basePt.X + m_horDis, basePt.Y + ToLineDis);
                dir = new Vector(1, 0);
            }
            else
            {
                if (!GetPercentPlace(line.GetScenePos(), out Point foot, out dir)) return Array.Empty<Point>();
                // The normal (dir.Y, -dir.X) lies on the left of the direction, above a
                // left-to-right edge.
                center = new Point(foot.X + dir.Y * ToLineDis, foot.Y - dir.X * ToLineDis);
            }
            if (IsReverse) dir = -dir;
            var half = dir * (m_length / 2);
            return new[] { center - half, center + half };
        }

        /// <summary>
        /// The point at Percent of the polyline's length and the unit direction of the edge it
        /// lies on; Percent is kept within 0 and 1.
        /// </summary>
        private bool GetPercentPlace(Point[] pts, out Point foot, out Vector dir)
        {
            foot = ExtendClass.EmptyPoint;
            dir = default;
            if (pts.Length < 2) return false;
            var total = GeoToolkit.GetDistance(pts);
            if (total <= 0) return false;
            var rest = Math.Clamp(Percent, 0f, 1f) * total;
            for (int i = 0; i < pts.Length - 1; i++)
            {
                var v = GeoToolkit.GetDistance(pts[i], pts[i + 1]);
                if (v <= 0) continue;
                if (rest <= v || i == pts.Length - 2)
                {
                    dir = GetDirection(pts[i], pts[i + 1]);
                    foot = pts[i] + dir * Math.Min(rest, v);
                    return true;
                }
                rest -= v;
            }
            return false;
        }

        private static Vector GetDirection(Point p1, Point p2)
        {
            var v = p2 - p1;
            var length = Math.Sqrt(v.X * v.X + v.Y * v.Y);
            return length > 0 ? v / length : new Vector(1, 0);
        }
    }
}
