/*
 * Classifies a drag recorded in MovedElement from its hit-test code and moved points, and forwards
 * a few element calls. The edge checks build on IsMoveShapeEdge and read the edge number of the
 * first moved point; IsMoveShape covers whatever is neither a point drag nor an edge drag. The
 * rest compute scene bounds through GeoToolkit, pass attachment changes to concrete shapes, and
 * measure text on its own diagram.
 */
using Avalonia;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 元素与拖动记录的辅助判断
    /// </summary>
    public static class ElementExtend
    {
        /// <summary>
        /// 拖动的是元素上的点或线段（改变形状），而不是整体移动
        /// </summary>
        public static bool IsMovePoint(this MovedElement movElem)
        {
            // Any moved point counts, so an edge or segment drag that records points is also a
            // point drag.
            return movElem != null && movElem.MovedPoints.Count > 0;
        }

        /// <summary>
        /// 拖动的是图形的一条边
        /// </summary>
        public static bool IsMoveShapeEdge(this MovedElement movElem)
        {
            return movElem?.HitTest != null && movElem.HitTest.Code == HitTestCode.ShapeEdge;
        }

        /// <summary>
        /// 拖动的是图形的右边（拖动点的边号为1）
        /// </summary>
        public static bool IsMoveRightEdge(this MovedElement movElem)
        {
            // The count check guards the [0] index. Only the first moved point's Index is
            // consulted, and a number outside 0 to 3 matches none of the four edge checks.
            return IsMoveShapeEdge(movElem) && movElem.MovedPoints.Count > 0 && movElem.MovedPoints[0].Index == 1;
        }

        /// <summary>
        /// 拖动的是图形的下边（拖动点的边号为2）
        /// </summary>
        public static bool IsMoveBottomEdge(this MovedElement movElem)
        {
            return IsMoveShapeEdge(movElem) && movElem.MovedPoints.Count > 0 && movElem.MovedPoints[0].Index == 2;
        }

        /// <summary>
        /// 拖动的是图形的上边（拖动点的边号为0）
        /// </summary>
        public static bool IsMoveTopEdge(this MovedElement movElem)
        {
            return IsMoveShapeEdge(movElem) && movElem.MovedPoints.Count > 0 && movElem.MovedPoints[0].Index == 0;
        }

        /// <summary>
        /// 拖动的是图形的左边（拖动点的边号为3）
        /// </summary>
        public static bool IsMoveLeftEdge(this MovedElement movElem)
        {
            return IsMoveShapeEdge(movElem) && movElem.MovedPoints.Count > 0 && movElem.MovedPoints[0].Index == 3;
        }

        /// <summary>
        /// 拖动的是连线的一段
        /// </summary>
        public static bool IsMoveLine(this MovedElement movElem)
        {
            return movElem?.HitTest != null && movElem.HitTest.Code == HitTestCode.Segment;
        }

        /// <summary>
        /// 整体移动元素（没有拖动点、线段或边）
        /// </summary>
        public static bool IsMoveShape(this MovedElement movElem)
        {
            // Example: a Segment hit with no moved points is not an edge drag and has no points,
            // so it also counts as a whole-shape move.
            return movElem != null && !IsMovePoint(movElem) && !IsMoveShapeEdge(movElem);
        }

        /// <summary>
        /// 告诉元素（图形时）其附着的子图形位置变了
        /// </summary>
        public static void OnAttachElementPositionChanged(this IElement element, IShape childShape)
        {
            // Only the concrete Model.Shape.Shape type is notified; other elements, including
            // other IShape implementations and null, are ignored.
            if (element is Model.Shape.Shape shape) shape.OnAttachElementPositionChanged(childShape);
        }

        /// <summary>
        /// 元素集合的场景外接矩形
        /// </summary>
        public static Rect GetRectangle(this IElement[] elements)
        {
            return GeoToolkit.GetRect(elements);
        }

        /// <summary>
        /// 重算文字的边框点，并作为命令记录（同 ResetFormBorderPoints(true)）
        /// </summary>
        public static void ResetFormBorderPoints(this ITextMeta textMeta)
        {
            textMeta.ResetFormBorderPoints(true);
        }

        /// <summary>
        /// 文字在其所在图表上不限宽度时的大小
        /// </summary>
        public static Size GetTextMetaSize(this ITextMeta textMeta, bool allowWrap)
        {
            if (textMeta == null) return ExtendClass.EmptySize;
            // A null text gives EmptySize; otherwise the text is measured against its own Diagram
            // with an infinite width limit.
            return textMeta.GetTextMetaSize(textMeta.Diagram, double.PositiveInfinity, allowWrap);
        }
    }
}
