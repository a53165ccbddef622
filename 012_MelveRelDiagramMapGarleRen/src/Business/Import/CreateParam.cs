/*
 * Plain property holders for imported elements. CreateParam carries identity, name, text and two
 * font patterns, while BaseShapeParam and BaseLineParam add the geometry and styling for shapes
 * and lines. The generic parameter classes read these values when they build elements on a
 * diagram.
 */
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using Avalonia.Media;

namespace MelveRel.DiagramMap.GarleRen.Business.Import
{
    public class CreateParam
    {
        public string ID { get; set; } = string.Empty;

        public string TypeID { get; set; } = string.Empty;

        public string BusinessID { get; set; } = string.Empty;

        public FontPattern StereotypeFontPattern { get; set; }

        public FontPattern TextFontPattern { get; set; }

        public string Name { get; set; } = string.Empty;

        public string Text { get; set; } = string.Empty;

        public virtual object Tag { get; set; }

        /// <summary>
        /// Even the parameterless form creates both font patterns and sets every text field to an
        /// empty string.
        /// </summary>
        public CreateParam() : this(string.Empty, string.Empty, string.Empty, string.Empty)
        {
        }

        public CreateParam(string id, string typeID, string name, string text)
        {
            ID = id;
            TypeID = typeID;
            Name = name;
            Text = text;

            // Both patterns are created with a null argument, so after construction neither
            // property is null until a setter replaces it.
            StereotypeFontPattern = new(null);
            TextFontPattern = new(null);
        }

        /// <summary>
        /// Does nothing if either pattern is null. Otherwise both patterns get Arial; the shape
        /// pattern gets size 10 when bold and 9 otherwise, while the parameter pattern always gets
        /// 9. Only the shape pattern receives the bold flag.
        /// </summary>
        protected void SetFontPattern(FontPattern shapeFontPattern, FontPattern paramFontPattern, bool isBold)
        {
            if (shapeFontPattern == null || paramFontPattern == null)
            {
                return;
            }

            shapeFontPattern.FontName = "Arial";
            paramFontPattern.FontName = "Arial";
            shapeFontPattern.FontSize = isBold ? 10 : 9;
            paramFontPattern.FontSize = 9;
            shapeFontPattern.IsBold = isBold;
        }
    }

    /// <summary>
    /// Location and Size place the shape when Center is empty; a Location left of the diagram
    /// margin is shifted right at creation.
    /// </summary>
    public class BaseShapeParam : CreateParam
    {
        public Point Location { get; set; }

        public Size Size { get; set; }

        public Point Center { get; set; }

        public string AttachID { get; set; } = string.Empty;

        public bool IsFill { get; set; }

        public Color FillColor1 { get; set; }

        public Color FillColor2 { get; set; }

        public bool IsDrawBorder { get; set; } = false;

        public Color BorderColor { get; set; }

        public int BorderWidth { get; set; }

        public BaseShapeParam() { }

        public BaseShapeParam(string id, string typeID, string name, string text, Point loc, Size sz) : base(id, typeID, name, text)
        {
            Location = loc;
            Size = sz;
        }
    }


    /// <summary>
    /// Points holds the whole path including both end points. LineType empty makes creation infer
    /// the type from Points, and an empty Points array makes creation return nothing.
    /// </summary>
    public class BaseLineParam : CreateParam
    {
        public string SrcID { get; set; } = string.Empty;

        public string TrgID { get; set; } = string.Empty;

        /// <summary>
        /// 线颜色
        /// </summary>
        public Color LineColor { get; set; }

        /// <summary>
        /// 线粗细
        /// </summary>
        public int LineWidth { get; set; }

        /// <summary>
        /// 文本框矩形
        /// </summary>
        public Rect TextRect { get; set; }

        public LineType LineType { get; set; } = LineType.empty;
        /// <summary>
        /// 折点集
        /// </summary>
        public Point[] Points { get; set; } = System.Array.Empty<Point>();

        /// <summary>
        /// 线上文本是否显示箭头
        /// </summary>
        public bool ShowArrowInText { get; set; }

        public BaseLineParam() { }

        public BaseLineParam(string id, string typeID, string name, string text, string srcID, string trgID, Point[] ps) : base(id, typeID, name, text)
        {
            SrcID = srcID;
            TrgID = trgID;
            Points = ps;
        }
    }
}
