using Avalonia;

namespace MelveRel.DiagramMap.Svg.Common
{
    /// <summary>
    /// A segment from Start to End; its kind is fixed at construction, while the points and arc
    /// settings stay settable.
    /// </summary>
    public class SegmentInfo
    {
        public Point Start { get; set; }
        public Point End { get; set; }

        public SegmentType SegmentType { get; private set; }
        /// <summary>
        /// 角度参数, 用于SegmentType == Angle 的场景
        /// </summary>
        public AngleParam AngleParam { get; set; }
        public SegmentInfo(Point start, Point end, SegmentType segmentType)
        {
            this.Start = start;
            this.End = end;
            this.SegmentType = segmentType;
        }
        public override string ToString()
        {
            // Gives the kind name followed by both points joined by "---".
            return this.SegmentType.ToString() + string.Format("{0}---{1}", this.Start, this.End);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            // Null or any non-SegmentInfo object yields false rather than throwing.
            SegmentInfo t = obj as SegmentInfo;
            if (t != null)
            {
                // Segments match only when both points, the kind and the arc settings all match.
                return t.Start == this.Start &&
                   t.End == this.End &&
                   this.SegmentType == t.SegmentType &&
                   object.Equals(this.AngleParam, t.AngleParam);
            }
            else
            {
                return false;
            }
        }
    }


    /// <summary>
    /// Arc settings; every value is fixed by the constructor, so an instance never changes after
    /// creation.
    /// </summary>
    public class AngleParam
    {
        //
        // 摘要:
        //     Gets or sets the center point of the circle for the arc.
        //
        // 返回结果:
        //     Returns a Avalonia.Point structure that represents the center of the circle
        //     of the arc.
        public Point CenterPt { get; private set; }

        //
        // 摘要:
        //     Gets or sets the size of the circle for the arc.
        //
        // 返回结果:
        //     Returns the radius of the circle of the arc.
        public float Radius { get; private set; }

        //
        // 摘要:
        //     Gets or sets the start angle of the arc's circle.
        //
        // 返回结果:
        //     Returns a val that represents the start angle of the arc.
        public float StartAngle { get; private set; }

        //
        // 摘要:
        //     Gets or sets the angular extent of the arc.
        //
        // 返回结果:
        //     Returns a val that represents the angular extent of the arc.
        public float SweepAngle { get; private set; }

        public AngleParam(Point centerPt, float radius, float startAngle, float sweepAngle)
        {
            this.CenterPt = centerPt;
            this.Radius = radius;
            this.StartAngle = startAngle;
            this.SweepAngle = sweepAngle;
        }
        public override bool Equals(object obj)
        {
            var item = obj as AngleParam;
            if (item != null)
            {
                // The float values are compared exactly, with no tolerance.
                return item.CenterPt == this.CenterPt && item.Radius == this.Radius && item.StartAngle == this.StartAngle && item.SweepAngle == this.SweepAngle;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
