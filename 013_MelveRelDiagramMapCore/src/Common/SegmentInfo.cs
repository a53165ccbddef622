/*
 * Describes diagram line segments. SegmentInfo holds a start point, end point and segment type,
 * plus an optional AngleParam describing an arc by its center, radius, start angle and sweep
 * angle. Both types compare by value in Equals and write their fields as flat key/value entries
 * into an EntityDefinition collection.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Common
{
   /// <summary>
   /// 弧形的参数
   /// </summary>
    public class AngleParam : IReadWriteEntity
    {
        /// <summary>
        /// 中心
        /// </summary>
        public Point CenterPt { get; set; }
        /// <summary>
        /// 半径
        /// </summary>
        public double Radius { get; private set; }
        /// <summary>
        /// 起始角度
        /// </summary>
        public double StartAngle { get; private set; }
        /// <summary>
        /// 扫过的角度
        /// </summary>
        public double SweepAngle { get; private set; }

        public AngleParam(Point centerPt,double radius,double startAngle,double sweepAngle)
        {
            CenterPt = centerPt;
            Radius = radius;
            StartAngle = startAngle;
            SweepAngle = sweepAngle;
        }

        public override bool Equals(object obj)
        {
            // Two arcs are equal only when center, radius, start angle and sweep angle all match
            // exactly. The doubles are compared with == and no tolerance.
            if (obj is AngleParam other)
            {
                return other.CenterPt == CenterPt && other.Radius == Radius &&
                        other.StartAngle == StartAngle && other.SweepAngle == SweepAngle;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    
        /// <summary>
        /// 写入实体值
        /// </summary>
        /// <param name="entities"></param>
        public void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            // The center is written as "X,Y" from each coordinate's default ToString, under the
            // key "centerPt".
            entities.Add(new EntityDefinition("centerPt", CenterPt.X.ToString() + "," + CenterPt.Y.ToString()));
            entities.Add(new EntityDefinition("radius", Radius.ToString()));
            entities.Add(new EntityDefinition("startarc", StartAngle.ToString()));
            entities.Add(new EntityDefinition("sweeparc", SweepAngle.ToString()));
        }

        public void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
        }
    }

    /// <summary>
    /// 线段信息
    /// </summary>
    public class SegmentInfo : IReadWriteEntity
    {
        /// <summary>
        /// 起点
        /// </summary>
        public Point Start { get; set; }
        /// <summary>
        /// 终点
        /// </summary>
        public Point End { get; set; }
        /// <summary>
        /// 线段类型
        /// </summary>
        public SegmentType SegmentType { get; private set; }
        /// <summary>
        /// 弧形的参数
        /// </summary>
        public AngleParam AngleParam { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="start">起点</param>
        /// <param name="end">终点</param>
        /// <param name="segmentType">线段类型</param>
        public SegmentInfo(Point start, Point end, SegmentType segmentType)
        {
            this.Start = start;
            this.End = end;
            this.SegmentType = segmentType;
        }

        public override string ToString()
        {
            // The result is the type name followed by the start and end points joined with "---".
            return SegmentType.ToString() + $"{this.Start}---{this.End}";
        }

        public override bool Equals(object obj)
        {
            if (obj is SegmentInfo other)
            {
                //判断弧形参数是否都为空
                var isNullAngel = AngleParam == null && other.AngleParam == null;
                // Arc parameters match when both segments have none, or when both have one and
                // AngleParam.Equals holds. A segment with an arc never equals one without.
                return other.Start == Start &&
                        other.End == End &&
                        other.SegmentType == SegmentType &&
                        (isNullAngel ||
                        (AngleParam != null &&
                        other.AngleParam != null &&
                        AngleParam.Equals(other.AngleParam)));
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// 写入实体值
        /// </summary>
        /// <param name="entities"></param>
        public void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            entities.Add(new EntityDefinition("startPt", Start.X.ToString() + "," + Start.Y.ToString()));
            entities.Add(new EntityDefinition("endPt", End.X.ToString() + "," + End.Y.ToString()));
            // The segment type is stored as its integer value, not its name.
            entities.Add(new EntityDefinition("segType", ((int)SegmentType).ToString()));

            if (AngleParam != null)
            {
                //写入弧形参数
                AngleParam.WriteValueTo(entities, isTemplate);
            }
        }
        public void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
        }
    }
}
