/*
 * Small record types support editing a diagram. They hold line endpoints captured before a
 * connected element moves, comparers that order those records by the endpoint's X or Y, and
 * collision points ordered by their distance from a line start. Others hold insertion data for
 * breaking a line with a dragged shape, old-to-new ID pairs, drag-and-drop messages, and saved
 * point arrays of elements and ports. Several take their snapshot in the constructor, so they must
 * be created before the change they are meant to record.
 */
using MelveRel.DiagramMap.Core.Interface;
using System;
using Avalonia;
using Avalonia.Input;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 在移动图形元素时，记录与该元素相连的线对象及线与相连元素连接位置类
    /// </summary>
    public class ElementCoordsRec
    {
        /// <summary>
        /// 与线相连的图形元素
        /// </summary>
        public IElement ConnElem { get; set; }
        /// <summary>
        /// 记录的线段
        /// </summary>
        public ILine Line { get; private set; }
        /// <summary>
        /// 记录图形元素移动开始前该线对象与图形元素相连点坐标
        /// </summary>
        public Avalonia.Point[] OldPs { get; private set; }
        /// <summary>
        /// 是否是连在线的起点端
        /// </summary>
        public bool IsSrcConn
        {
            // Compares the line's current source element with ConnElem. Because ConnElem has a
            // public setter, the answer follows whatever element it holds now; false means the
            // record describes the line's target end.
            get { return Line.GetSourceElement() == ConnElem; }
        }
        /// <summary>
        /// Tag
        /// </summary>
        public Object Tag { get; set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="connElem">与线相连的图形元素</param>
        /// <param name="line">连线</param>
        public ElementCoordsRec(IElement connElem, ILine line)
        {
            ConnElem = connElem;
            Line = line;
            // The snapshot is taken now, in scene coordinates. Index 0 is treated as the source
            // end and the last index as the target end, matching how IsSrcConn picks an end below.
            OldPs = line.GetScenePos(false);
            // For elements drawn as a shape image, with or without text, the connected end is
            // replaced by the line end's GetCrossPoint value. That end is left untouched when it
            // IsEmpty. Other visible styles keep the raw scene position.
            if (ConnElem.Stereotype.VisibleStyle == StereotypeVisibleStyle.ShapeImage ||
                ConnElem.Stereotype.VisibleStyle == StereotypeVisibleStyle.ShapeImageAndText)
            {
                if (IsSrcConn)
                {
                    if (!Line.Start.IsEmpty)
                    {
                        // Only the source end is overwritten here; the target end keeps its scene
                        // position from the snapshot.
                        OldPs[0] = Line.Start.GetCrossPoint(true, true);
                    }
                }
                else
                {
                    if (!Line.End.IsEmpty)
                        OldPs[OldPs.Length - 1] = Line.End.GetCrossPoint(true, true);
                }
            }
        }
        /// <summary>
        /// 返回线对象的Text属性
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A null or empty Text yields an empty string, so ToString never returns null.
            if (string.IsNullOrEmpty(Line.Text)) return "";
            return Line.Text;
        }
    }
    /// <summary>
    /// 对ElementCoordsRec队列按照连接点的X坐标进行排序类
    /// </summary>
    public class ElementCoordsRecByX : System.Collections.Generic.Comparer<ElementCoordsRec>
    {
        public override int Compare(ElementCoordsRec x, ElementCoordsRec y)
        {
            // A null on either side is treated as equal, so nulls keep no defined place in a sort.
            if (x == null || y == null) return 0;
            var pas = x.Line.GetScenePos(false);
            var pbs = y.Line.GetScenePos(false);
            // Uses the line's current scene positions, not the OldPs snapshot, taking the first
            // point when ConnElem is the source and the last point otherwise.
            var pa = x.Line.GetSourceElement() == x.ConnElem ? pas[0] : pas[pas.Length - 1];
            var pb = y.Line.GetSourceElement() == y.ConnElem ? pbs[0] : pbs[pbs.Length - 1];
            return pa.X.CompareTo(pb.X);
        }
    }
    /// <summary>
    /// Same end selection as ElementCoordsRecByX, but orders by the endpoint's Y coordinate.
    /// </summary>
    public class ElementCoordsRecByY : System.Collections.Generic.Comparer<ElementCoordsRec>
    {
        public override int Compare(ElementCoordsRec x, ElementCoordsRec y)
        {
            if (x == null || y == null) return 0;
            var pas = x.Line.GetScenePos(false);
            var pbs = y.Line.GetScenePos(false);
            var pa = x.Line.GetSourceElement() == x.ConnElem ? pas[0] : pas[pas.Length - 1];
            var pb = y.Line.GetSourceElement() == y.ConnElem ? pbs[0] : pbs[pbs.Length - 1];
            return pa.Y.CompareTo(pb.Y);
        }
    }
    /// <summary>
    /// 碰撞信息
    /// </summary>
    public class CrossPointInfo
    {
        /// <summary>
        /// 碰撞线的起点
        /// </summary>
        public Point Start { get; private set; }
        /// <summary>
        /// 碰撞点
        /// </summary>
        public Point CrossPoint { get; private set; }
        /// <summary>
        /// Zero marks the distance as not yet computed, so a cross point equal to Start is measured
        /// again on every read; the result is still 0.
        /// </summary>
        private double m_dis = 0;
        /// <summary>
        /// 碰撞点距离
        /// </summary>
        internal double Distance
        {
            get
            {
                // Computed lazily on first read and cached. Start and CrossPoint have private
                // setters, so the cached value stays valid.
                if (m_dis == 0) m_dis = GeoToolkit.GetDistance(Start, CrossPoint);
                return m_dis;
            }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public CrossPointInfo(Point start, Point crossPt)
        {
            Start = start;
            CrossPoint = crossPt;
        }
    }
    public class CrossPointInfoComparer : System.Collections.Generic.Comparer<CrossPointInfo>
    {
        public override int Compare(CrossPointInfo x, CrossPointInfo y)
        {
            // Ascending distance, so after sorting the collision nearest to the line start comes
            // first.
            return x.Distance.CompareTo(y.Distance);
        }
    }
    /// <summary>
    /// 判断是否为插入情况
    /// </summary>
    public class InsertInfo
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public InsertInfo(IElement srcShape, IElement trgShape, ILine line, IShape currShape)
        {
            SrcElem = srcShape;
            TrgElem = trgShape;
            Line = line;
            CurrShape = currShape;
        }
        /// <summary>
        /// 边左边的图形
        /// </summary>
        public IElement SrcElem { get; private set; }
        /// <summary>
        /// 边右边的图形
        /// </summary>
        public IElement TrgElem { get; private set; }
        /// <summary>
        /// 要打断的线
        /// </summary>
        public ILine Line { get; private set; }
        /// <summary>
        /// 当前正在拖动的形状
        /// </summary>
        public IShape CurrShape { get; private set; }
        /// <summary>
        /// 当前图形线与源图形和目标图形在鼠标抓住时差距
        /// </summary>
        internal Point DeltaPoint { get; set; }
        /// <summary>
        /// 当前鼠标根据判断重设后的位置
        /// </summary>
        public Point MousePoint { get; set; }
    }

    /// <summary>
    /// Pairs an element with the ID it had before. NewID is read live from the element, so it
    /// reflects any later change to the element's ID and is null when Element is null.
    /// </summary>
    public class ElementIDMapping
    {
        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public ElementIDMapping(IElement elem, string oldID)
        {
            this.Element = elem;
            this.OldID = oldID;
        }
        #endregion
        /// <summary>
        /// 获取或设置当前映射的元素
        /// </summary>
        public IElement Element { get; set; }

        /// <summary>
        /// 获取老ID
        /// </summary>
        public string OldID { get; private set; }

        /// <summary>
        /// 获取新ID
        /// </summary>
        public string NewID
        {
            get
            {
                if (this.Element != null)
                    return this.Element.ID;
                return null;
            }
        }
    }

    public class DragDragMsg
    {
        public IDiagram Dgm { get; private set; }
        public IElement CurrMapElem { get; private set; }
        public Point DgmPoint { get; private set; }
        public IDataObject Data { get; private set; }
        /// <summary>
        /// for uml
        /// </summary>
        public int CompartmentId { get; set; }

        /// <summary>
        /// The screenPoint argument is stored as DgmPoint exactly as given; no coordinate
        /// conversion happens here.
        /// </summary>
        public DragDragMsg(IDiagram dgm, IElement currElem, IDataObject data, Point screenPoint)
        {
            Dgm = dgm;
            CurrMapElem = currElem;
            Data = data;
            DgmPoint = screenPoint;
        }
    }

    public class RecElemPoint
    {
        public Point[] OldPoints
        {
            get; private set;
        }
        public IElement Elem { get; private set; }
        public RecElemPoint(IElement ele)
        {
            this.Elem = ele;
            var ln = ele as ILine;
            // Lines are saved by their key points, and every other element by its scene positions,
            // both taken at construction.
            OldPoints = ln != null ? ln.GetKeyPoints() : ele.GetScenePos(false);
        }
    }

    public class PortElemPoint : RecElemPoint
    {
        public Point CenterPt { get; private set; }
        public PortElemPoint(IShape shape)
            : base(shape)
        {
            // In addition to the inherited points, the shape's center is captured at construction
            // time.
            CenterPt = shape.GetCenterPoint();
        }
    }
};
