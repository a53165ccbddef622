using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using System;
using System.Collections.Generic;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 移动点
    /// </summary>
    public class MovedPoint
    {
        /// <summary>
        /// 点索引
        /// </summary>
        public int Index { get;private set; }

        /// <summary>
        /// 原始点
        /// </summary>
        public Point OriPoint { get; set; }


        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="index">索引</param>
        /// <param name="oriPoint">原始点</param>
        public MovedPoint(int index,Point oriPoint)
        {
            Index = index;
            OriPoint = oriPoint;
        }

        /// <summary>
        /// 输出字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return OriPoint.ToString();
        }
    }

    /// <summary>
    /// 移动线
    /// </summary>
    public class MovedLine
    {
        /// <summary>
        /// 线索引
        /// </summary>
        public int Index
        {
            get
            { 
                // Returns 0 when there is no start point.
                return StartPt != null ? StartPt.Index : 0;
            }
        }
        /// <summary>
        /// 线开始点
        /// </summary>
        public MovedPoint StartPt { get; private set; }

        /// <summary>
        /// 线结束点
        /// </summary>
        public MovedPoint EndPt { get; private set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="start">开始点</param>
        /// <param name="end">结束点</param>
        public MovedLine(MovedPoint start, MovedPoint end)
        {
            StartPt = start;
            EndPt = end;
        }

      
    }

    /// <summary>
    /// 移动元素
    /// </summary>
    public class MovedElement
    {

        /// <summary>
        /// 原始点序列
        /// </summary>
        private Point[] m_oriPs;

        /// <summary>
        /// 原始点序列
        /// </summary>
        public Point[] OrignalPoints { get { return m_oriPs; } }

        /// <summary>
        /// 新点序列
        /// </summary>
        private List<Point> m_newPs = new List<Point>();

        /// <summary>
        /// 新点序列
        /// </summary>
        public List<Point> NewPoints { get {
                // Never returns null, even if the field has been cleared.
                if(m_newPs==null)
                    m_newPs = new List<Point>();
                return m_newPs; }}


        /// <summary>
        /// 移动点集
        /// </summary>
        private List<MovedPoint> m_movPs = new List<MovedPoint>();

        /// <summary>
        /// 移动点集
        /// </summary>
        public List<MovedPoint> MovedPoints
        {
            get
            {
                if (m_movPs == null)
                {
                    m_movPs = new List<MovedPoint>();
                }
                return m_movPs;
            }
        }
        /// <summary>
        /// 移动元素是否合法
        /// </summary>
        public bool IsVaild { get; set; }=true;

        /// <summary>
        /// 所属元素
        /// </summary>
        public IElement Element { get; set; }


        /// <summary>
        /// 命中信息
        /// </summary>
        public HitTest HitTest { get; set; }

        /// <summary>
        /// 额外的信息
        /// </summary>
        public Object Tag { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ele">图形元素</param>
        public MovedElement(IElement ele)
        {
            Element = ele;
            // Uses GetScenePos(true), while the comparers use false.
            m_oriPs = ele.GetScenePos(true);
            // NewPoints starts as a copy of the originals, so points that are not moved keep their
            // positions.
            NewPoints.AddRange(m_oriPs);
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ele">图形元素</param>
        /// <param name="borderPoints">边界框坐标集</param>
        public MovedElement(IElement ele, Point[] borderPoints)
        {
            Element = ele;
            // borderPoints must not be null, because AddRange throws on null.
            m_oriPs = borderPoints;
            NewPoints.AddRange(m_oriPs);
        }


        /// <summary>
        /// 是否通过键盘移动
        /// </summary>
        public bool IsKeyMove { get; set; } = false;


        /// <summary>
        ///输出字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Element must not be null. A null Text gives an empty string.
            return Element.Text??"";
        }
    }


    /// <summary>
    /// 移动元素集合
    /// </summary>
    public class MovedElementCollection : System.Collections.ObjectModel.Collection<MovedElement>
    {

        /// <summary>
        /// 由HitTest结果进行移动的时候，描述偏移量
        /// </summary>
        public Point DeltaPoint
        {
            get;
            set;
        }

        /// <summary>
        /// 命中信息
        /// </summary>
        public HitTest HitTest { get; set; }

        /// <summary>
        /// 清除时，重置置为空
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();

            // Resets the offset together with the items, so a later move does not reuse a stale
            // delta.
            DeltaPoint = ExtendClass.EmptyPoint;
        }
    }
}
