/*
 * Extension methods that sort a canvas's attached messages by the vertical side they meet.
 * Messages come from the canvas's lines, minus any excluded ones, cast to Message. A side is found
 * by exact equality of a message end's cross-point X with the canvas Left or Right. The public
 * border overload masks the request to vertical borders, and the private overload then filters to
 * one side.
 */
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.Core.Model.Shape;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.MsgEndPoint;

public static class CanvasEndpoint
{
    public static Borders GetBorder(this Canvas canvas, Message.Message message)
    {
        if (message is not null)
        {
            // The start end is checked first, so when both ends attach to this canvas, the start
            // decides the side.
            if (message.Start.AttachElem == canvas)
                return message.Start.GetCrossPoint().X == canvas.Left ? Borders.Left : Borders.Right;

            if (message.End.AttachElem == canvas)
                return message.End.GetCrossPoint().X == canvas.Right ? Borders.Right : Borders.Left;
        }

        return Borders.None;
    }

    public static List<Message.Message> GetMessages(this Canvas canvas, Borders borders, bool sort = true, params Message.Message[] excluded)
    {
        // Fetched unsorted; sorting is applied only after side filtering.
        var messages = GetMessages(canvas, false, excluded);

        // Keeps only the bits of the request that fall inside VerticalBorders.
        borders = Borders.VerticalBorders & borders;

        return canvas.GetMessages(messages, borders, sort);
    }

    public static List<Message.Message> GetMessages(this Canvas canvas, bool sort = true, params Message.Message[] excluded)
    {
        var messages = canvas.GetLines().Exclude(excluded).SelectAs<Message.Message, Core.Interface.ILine>();

        return sort ? messages.SortBySequenceNum(true) : messages;
    }

    private static List<Message.Message> GetMessages(this Canvas canvas, List<Message.Message> messages, Borders borders, bool sort)
    {
        // A zero mask, meaning nothing was asked for or only non-vertical borders were asked for,
        // returns an empty list.
        if (borders is not 0)
        {
            // When both sides are requested, the fetched list is returned as is.
            if (Borders.VerticalBorders == borders) return messages;

            if (Borders.Left == borders)
            {
                messages = canvas.GetLeftMessages(messages);
                if (sort) messages.SortBySequenceNum(true);
                return messages;
            }

            if (Borders.Right == borders)
            {
                messages = canvas.GetRightMessages(messages);
                if (sort) messages.SortBySequenceNum(true);
                return messages;
            }
        }

        return new();
    }

    private static List<Message.Message> GetLeftMessages(this Canvas canvas, IEnumerable<Message.Message> messages)
    {
        return messages.Filter(m =>
        {
            // A message matches if either end attaches to this canvas exactly at X == Left.
            if (m.Start.AttachElem == canvas && m.Start.GetCrossPoint().X == canvas.Left) return true;
            else if (m.End.AttachElem == canvas && m.End.GetCrossPoint().X == canvas.Left) return true;
            else return false;
        });
    }

    private static List<Message.Message> GetRightMessages(this Canvas canvas, IEnumerable<Message.Message> messages)
    {
        return messages.Filter(m =>
        {
            if (m.Start.AttachElem == canvas && m.Start.GetCrossPoint().X == canvas.Right) return true;
            else if (m.End.AttachElem == canvas && m.End.GetCrossPoint().X == canvas.Right) return true;
            else return false;
        });
    }
}
