using Avalonia;
using MelveRel.DiagramMap.Algorithm;

namespace MelveRel.DiagramMap.Core.Model.Line
{
    /// <summary>
    /// 表示线段上距离鼠标最近的点信息
    /// </summary>
    internal class NeareastEdgeInfo
    {
        /// <summary>
        /// 线段的索引，0表示第一端，以此类推
        /// </summary>
        public int EdgeIndex { get; private set; }

        /// <summary>
        /// 线段的第一个点
        /// </summary>
        public Point Point1 { get; private set; }

        /// <summary>
        /// 线段的第二个点
        /// </summary>
        public Point Point2 { get; private set; }

        /// <summary>
        /// 点到线段的距离
        /// </summary>
        public double Distance { get; private set; }

        /// <summary>
        /// 垂直相交点
        /// </summary>
        public Point VerCrsPt { get; private set; }

        /// <summary>
        /// 创建一个线段最近点信息
        /// </summary>
        /// <param name="index">线段索引[0-...]</param>
        /// <param name="p1">线段第一个点</param>
        /// <param name="p2">线段第二个点</param>
        /// <param name="dis">点到线段的距离</param>
        /// <param name="verCrsPt">垂直相交点</param>
        public NeareastEdgeInfo(int index, Point p1, Point p2, double dis, Point verCrsPt)
        {
            // Stores the values exactly as given; nothing checks that the distance matches the two
            // points or that the foot lies on the segment. The properties have private setters, so
            // these values cannot be changed from outside the class after construction.
            EdgeIndex = index;
            Point1 = p1;
            Point2 = p2;
            Distance = dis;
            VerCrsPt = verCrsPt;
        }
    }
}
