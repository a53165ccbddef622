/*
 * Orders text meta items ascending by their Index, for sorting or sorted collections.
 */
using MelveRel.DiagramMap.Core.Interface;
using System;
using System.Collections.Generic;

namespace MelveRel.DiagramMap.Core.Model.Text;

public class TextMetaComparer : IComparer<ITextMeta>
{
    public int Compare(ITextMeta? x, ITextMeta? y)
    {
        // Returns -1 whenever either argument is null, even when both are null.
        if (x == null || y == null)
            return -1;
        return x.Index.CompareTo(y.Index);
    }
}
