/*
 * Maps a template's mapType entry, which holds a MapType number as text, to the type of the
 * matching text element class, or to null for any other value.
 */
using System;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Model.Text;

namespace MelveRel.DiagramMap.Core.Core
{
    /// <summary>
    /// 由模板中的 mapType 实体得到文字元素的类型
    /// </summary>
    internal static class TextMetaTypeExtend
    {
        /// <summary>
        /// mapType 为连线文字、图形文字或独立文字时返回对应的文字类型，否则为 null
        /// </summary>
        internal static Type CreateTextMeta(this EntityDefinition mapType)
        {
            // A missing entry or an empty value gives null instead of an exception.
            if (mapType == null || string.IsNullOrEmpty(mapType.Value)) return null;
            // Text that is not a number gives null. Numbers outside the three text cases fall
            // through to default.
            if (!int.TryParse(mapType.Value, out int n)) return null;
            switch ((MapType)n)
            {
                case MapType.LineText:
                    return typeof(LineAttachText);
                case MapType.ShapeText:
                    return typeof(ShapeAttachText);
                case MapType.AloneText:
                    return typeof(AloneText);
                default:
                    return null;
            }
        }
    }
}
