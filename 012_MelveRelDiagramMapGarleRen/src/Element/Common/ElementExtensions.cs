/*
 * Extension helpers for diagram elements: measuring text size, shifting one border of a shape,
 * moving elements and messages by a delta, and checking deletion state. Shape borders are written
 * back through the diagram's UpdateBorderPoints, and elements move through MoveElement. The Move
 * helpers do nothing for a zero delta.
 */
using Avalonia;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using System.Collections.Generic;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.GarleRen.Element.Sequence;

namespace MelveRel.DiagramMap.GarleRen.Element.Common
{
    public static class ElementExtensions
    {
        /// <summary>
        /// A width of 0 means no wrapping limit, so text is measured against positive infinity.
        /// Null or empty text is measured as a fixed sample string in the element's font pattern so
        /// it still gets a size.
        /// </summary>
        public static Avalonia.Size CalculateTextSize(this ITextMeta textElem, double width = 0)
        {
            if (width == 0)
            {
                if (!string.IsNullOrEmpty(textElem.Text)) return textElem.GetTextMetaSize(textElem.Diagram, double.PositiveInfinity, true);
                else return textElem.Diagram.MeasureString("杉石", textElem.FontPattern);
            }
            else
            {
                if (!string.IsNullOrEmpty(textElem.Text)) return textElem.GetTextMetaSize(textElem.Diagram, width, true);
                else return textElem.Diagram.MeasureString("杉石", textElem.FontPattern);
            }
        }

        /// <summary>
        /// Shifts two of the four border points returned by GetScenePos(false). An even index moves
        /// the X of points borderIndex and 3 - borderIndex; an odd index moves the Y of points
        /// borderIndex - 1 and borderIndex. So index 2 moves the X of points 2 and 1, and index 3
        /// moves the Y of points 2 and 3. A null shape or an index outside 0 to 3 does nothing.
        /// </summary>
        public static void MoveBorder(this IShape shape, int borderIndex, double distance)
        {
            if (shape != null && 0 <= borderIndex && borderIndex <= 3)
            {
                var border = shape.GetScenePos(false);
                if (borderIndex % 2 == 0)
                {
                    border[3 - borderIndex] = border[3 - borderIndex].WithX(border[3 - borderIndex].X + distance);
                    border[borderIndex] = border[borderIndex].WithX(border[borderIndex].X + distance);
                }
                else
                {
                    border[borderIndex - 1] = border[borderIndex - 1].WithY(border[borderIndex - 1].Y + distance);
                    border[borderIndex] = border[borderIndex].WithY(border[borderIndex].Y + distance);
                }
                shape.Diagram.UpdateBorderPoints(shape, border);
            }
        }

        /// <summary>
        /// Each element is moved before its endpoints are cleared. The single-element overload
        /// below moves without clearing them.
        /// </summary>
        public static void MoveVertically(this IEnumerable<IElement> enumerable, double deltaY)
        {
            if (enumerable != null && 0 != deltaY)
            {
                foreach (var item in enumerable)
                {
                    MoveVertically(item, deltaY);

                    // 手动移动元素之后, 将该元素的连接点设置为空, 以便自动纠错
                    foreach (var ep in item.EndPoints)
                    {
                        ep.SetPoint(ExtendClass.EmptyPoint, false);
                    }
                }
            }
        }

        public static void MoveVertically(this IElement elem, double deltaY)
        {
            if (deltaY != 0) elem.MoveElement(0, deltaY);
        }

        /// <summary>
        /// Hands each message to its own MoveVertically along with the endpoint shape. A null
        /// sequence or a zero delta does nothing.
        /// </summary>
        public static void MoveVertically(this IEnumerable<Sequence.Message.Message> enumerable, double deltaY, IShape endpoint)
        {
            if (enumerable != null && 0 != deltaY)
            {
                foreach (var item in enumerable) item.MoveVertically(deltaY, endpoint);
            }
        }

        public static void MoveHorizontally(this IElement elem, double deltaX)
        {
            if (deltaX != 0) elem.MoveElement(deltaX, 0);
        }

        public static void MoveHorizontally(this IEnumerable<IElement> enumerable, double deltaX)
        {
            if (enumerable != null && 0 != deltaX)
            {
                foreach (var item in enumerable) MoveHorizontally(item, deltaX);
            }
        }

        /// <summary>
        /// A null element counts as deleted, so callers can test a reference without a separate
        /// null check.
        /// </summary>
        public static bool IsDeleted(this IElement element)
        {
            return element == null || element.ElementState == ElementState.Deleted;
        }

        public static bool IsDeleting(this IElement element)
        {
            return element.ElementState == ElementState.Deleting;
        }
    }
}
