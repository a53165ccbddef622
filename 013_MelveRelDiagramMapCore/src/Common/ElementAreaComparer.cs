/*
 * Orders diagram shapes for sorting: one comparer by area, four by one coordinate of the element's
 * scene points, and one orders text metas by Index. Every comparer here returns -1 whenever either
 * argument is null, whatever the argument order. The coordinate comparers cast each IShape to
 * IElement, read GetScenePos(false) and compare a single point's X or Y. They return 0, meaning
 * equal, when a needed point is missing.
 */
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 图形面积比较器
    /// </summary>
    public class ElementAreaComparer:Comparer<IShape>
    {
        /// <summary>
        /// 内置变量
        /// </summary>
        private bool m_visualValue;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="visualValue">设置是否为视觉状态</param>
        public ElementAreaComparer(bool visualValue = true)
        {
            // True makes Compare measure shapes with GetAreaSize; false makes it use the shape's
            // Size property.
            m_visualValue = visualValue;
        }
        /// <summary>
        /// 比较，先比较视觉的面积，如果面积相同，则比较索引的大小
        /// </summary>
        /// <param name="shape1"></param>
        /// <param name="shape2"></param>
        /// <returns></returns>
        public override int Compare(IShape shape1, IShape shape2)
        {
            if (shape1 == null || shape2 == null) return -1;
            Size sz1,sz2;
            if(this.m_visualValue)
            {
                sz1 = shape1.GetAreaSize();
                sz2 = shape2.GetAreaSize();
            }
            else
            {
                sz1=shape1.Size;
                sz2 = shape2.Size;
            }            
            
            // Each dimension is truncated to int before multiplying, so a 10.7 by 3.9 size gives
            // 10 * 3 = 30. The product is plain int arithmetic, so very large dimensions wrap
            // around in an unchecked context.
            int area1 = (int)sz1.Width * (int)sz1.Height;
            int area2 = (int)sz2.Width * (int)sz2.Height;
            int value = area1.CompareTo(area2);
            if (value == 0) 
            {
                // Equal areas fall back to Index, with the sign flipped so the higher index ranks
                // lower. For indexes 2 and 5, 2.CompareTo(5) is -1 and negates to 1, which puts
                // index 5 first in an ascending sort.
                value=shape1.Index.CompareTo(shape2.Index);
                value = -value;
            }
            return value;
        }
    }
    /// <summary>
    /// 图形X方向最小坐标大小比较器
    /// </summary>
    public class ElementXComparer:Comparer<IShape>
    {
        /// <summary>
        /// 比较
        /// </summary>
        /// <param name="x">图形1</param>
        /// <param name="y">图形2</param>
        /// <returns></returns>
        public override int Compare(IShape x, IShape y)
        {
            if (x == null || y == null) return -1;
            // The cast throws InvalidCastException for a shape that is not an IElement; the same
            // holds in the three comparers below.
            var pts1 = (((IElement)x)).GetScenePos(false);
            var pts2 = (((IElement)y)).GetScenePos(false);
            // Only the first point's X is compared, and if either element has no points the pair
            // counts as equal.
            if (pts1.Length !=0 && pts2.Length !=0)
            {
                return pts1[0].X.CompareTo(pts2[0].X);
            }
            return 0;
        }
    }
    /// <summary>
    /// 图形X方向最大坐标大小比较器
    /// </summary>
    public class ElementXMaxComparer : Comparer<IShape>
    {
        /// <summary>
        /// 比较
        /// </summary>
        /// <param name="x">图形1</param>
        /// <param name="y">图形2</param>
        /// <returns></returns>
        public override int Compare(IShape x, IShape y)
        {
            if (x == null || y == null) return -1;
            var pts1 = (((IElement)x)).GetScenePos(false);
            var pts2 = (((IElement)y)).GetScenePos(false);
            // Both sides need at least two points; the second point's X is compared, otherwise the
            // result is 0.
            if (pts1.Length > 1 && pts2.Length > 1)
            {
                return pts1[1].X.CompareTo(pts2[1].X);
            }
            return 0;
        }
    }
    /// <summary>
    /// 图形Y方向坐标大小比较器
    /// </summary>
    public class ElementYComparer : Comparer<IShape>
    {
        /// <summary>
        /// 比较
        /// </summary>
        /// <param name="x">图形1</param>
        /// <param name="y">图形2</param>
        /// <returns></returns>
        public override int Compare(IShape x, IShape y)
        {
            if (x == null || y == null) return -1;
            var pts1 = (((IElement)x)).GetScenePos(false);
            var pts2 = (((IElement)y)).GetScenePos(false);
            if (pts1.Length != 0 && pts2.Length != 0)
            {
                return pts1[0].Y.CompareTo(pts2[0].Y);
            }
            return 0;
        }
    }
    /// <summary>
    /// 图形Y方向最大坐标大小比较器
    /// </summary>
    public class ElementYMaxComparer : Comparer<IShape>
    {
        /// <summary>
        /// 比较
        /// </summary>
        /// <param name="x">图形1</param>
        /// <param name="y">图形2</param>
        /// <returns></returns>
        public override int Compare(IShape x, IShape y)
        {
            if (x == null || y == null) return -1;
            var pts1 = (((IElement)x)).GetScenePos(false);
            var pts2 = (((IElement)y)).GetScenePos(false);
            if (pts1.Length != 0 && pts2.Length != 0)
            {
                // Uses each array's own last point, so elements with different point counts are
                // compared at different indexes.
                return pts1[pts1.Length-1].Y.CompareTo(pts2[pts2.Length-1].Y);
            }
            return 0;
        }
    }
    /// <summary>
    /// 延展点索引比较
    /// </summary>
    public class TextMetaIndexComparer : Comparer<ITextMeta>
    {
        /// <summary>
        /// 比较
        /// </summary>
        /// <param name="x">延展点1</param>
        /// <param name="y">延展点2</param>
        /// <returns></returns>
        public override int Compare(ITextMeta x, ITextMeta y)
        {
            // Plain ascending order by Index, with the same -1 for a null argument.
            if (x == null || y == null) return -1;
            return x.Index.CompareTo(y.Index);
        }
    }

}
