/*
 * Plain data holder for a legend item's drawing style, read and written through XmlSerializer.
 * Every value is kept as text except the integer line width.
 */
using System;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 图例项样式（LegendItem 的 adornment 属性，XML 序列化）。属性名与 CustomPropertyConst.AdornmentList 的键一致
    /// </summary>
    [Serializable]
    public class adornment
    {
        public string UseFill { get; set; }
        public string FillColor { get; set; }
        public string BackgroundColor { get; set; }
        public string PenColor { get; set; }
        public string TextColor { get; set; }
        public int LineWidth { get; set; }
        public string LineStyleInfo { get; set; }
        public string RepresentAs { get; set; }
    }
}
