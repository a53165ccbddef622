using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using System;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 连线创建参数
    /// </summary>
    public class LineCreatingParam : BaseCreatingParam
    {
        /// <summary>
        /// 源图形ID
        /// </summary>
        public string SourceID { get; private set; }

        /// <summary>
        /// 目标图形ID
        /// </summary>
        public string TargetID { get; private set; }

        /// <summary>
        /// 图形坐标
        /// </summary>
        public Point[] Points { get; set; }

        /// <summary>
        /// 源探测器
        /// </summary>
        public IEndPoint Start { get; set; }

        /// <summary>
        /// 目标探测器
        /// </summary>
        public IEndPoint End { get; set; }

        /// <summary>
        /// 起点坐标
        /// </summary>
        public Point StartPoint { get; set; }

        /// <summary>
        /// 终点
        /// </summary>
        public Point EndPoint { get; set; }

        /// <summary>
        /// 是否辨认直角
        /// </summary>
        public bool IsReviseWhenRectangularLine { get; set; } = true;

        /// <summary>
        /// 连线类型LineX或LineY
        /// </summary>
        public LineType LineType { get; set; } = LineType.None;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id">图形ID </param>
        /// <param name="name">图形名称</param>
        /// <param name="text">图形文本内容</param>
        /// <param name="typeID">图形类型名称</param>
        /// <param name="sourceID">源图形ID</param>
        /// <param name="targetID">目标图形ID</param>
        /// <param name="points">图形坐标</param>
        public LineCreatingParam(string id, string name, string text, string typeID, string sourceID, string targetID, Point[] points) :
            this(id, name, text, typeID, sourceID, targetID, points, null, null)
        {
        }

        /// <summary>
        /// 构造函数（没有中间折点）
        /// </summary>
        public LineCreatingParam(string id, string name, string text, string typeID, string sourceID, string targetID) :
            this(id, name, text, typeID, sourceID, targetID, Array.Empty<Point>())
        {
        }

        /// <summary>
        /// 构造函数（没有中间折点）
        /// </summary>
        public LineCreatingParam(string id, string name, string text, Type type, string sourceID, string targetID) :
            this(id, name, text, type, sourceID, targetID, Array.Empty<Point>())
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id">图形ID </param>
        /// <param name="name">图形名称</param>
        /// <param name="text">图形文本内容</param>
        /// <param name="type">图形类型</param>
        /// <param name="sourceID">源图形ID</param>
        /// <param name="targetID">目标图形ID</param>
        /// <param name="points">图形坐标</param>
        public LineCreatingParam(string id, string name, string text, Type type, string sourceID, string targetID, Point[] points) :
            this(id, name, text, type, sourceID, targetID, points, null, null)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id">图形ID </param>
        /// <param name="name">图形名称</param>
        /// <param name="text">图形文本内容</param>
        /// <param name="typeID">图形类型名称</param>
        /// <param name="sourceID">源图形ID</param>
        /// <param name="targetID">目标图形ID</param>
        /// <param name="points">图形坐标</param>
        /// <param name="start">源探测器</param>
        /// <param name="end">目标探测器</param>
        public LineCreatingParam(string id, string name, string text, string typeID, string sourceID, string targetID, Point[] points, IEndPoint start, IEndPoint end) :
            this(id, name, text, typeID, String.Empty, sourceID, targetID, points, start, end)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id">图形ID </param>
        /// <param name="name">图形名称</param>
        /// <param name="text">图形文本内容</param>
        /// <param name="type">图形类型</param>
        /// <param name="sourceID">源图形ID</param>
        /// <param name="targetID">目标图形ID</param>
        /// <param name="points">图形坐标</param>
        /// <param name="start">源探测器</param>
        /// <param name="end">目标探测器</param>
        public LineCreatingParam(string id, string name, string text, Type type, string sourceID, string targetID, Point[] points, IEndPoint start, IEndPoint end) : base(id, name, text, type)
        {
            // SourceID and TargetID can be set only through these constructors.
            this.SourceID = sourceID;
            this.TargetID = targetID;
            // Unlike ShapeCreatingParam, Points has no empty fallback, so a null array stays null
            // when read.
            this.Points = points;
            this.Start = start;
            this.End = end;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id">图形ID </param>
        /// <param name="name">图形名称</param>
        /// <param name="text">图形文本内容</param>
        /// <param name="typeID">图形类型名称</param>
        /// <param name="baseTypeID">基础类型名称</param>
        /// <param name="sourceID">源图形ID</param>
        /// <param name="targetID">目标图形ID</param>
        /// <param name="points">图形坐标</param>
        /// <param name="start">源探测器</param>
        /// <param name="end">目标探测器</param>
        public LineCreatingParam(string id, string name, string text, string typeID, string baseTypeID, string sourceID, string targetID, Point[] points, IEndPoint start, IEndPoint end) : base(id, name, text, typeID, baseTypeID)
        {
            // Overloads that take a typeID pass String.Empty as the base type. Overloads that take
            // a Type leave it null.
            this.SourceID = sourceID;
            this.TargetID = targetID;
            this.Points = points;
            this.Start = start;
            this.End = end;
        }
    }
}
