/*
 * Holds one piece of diagram text with its style and optional icon, and builds the Avalonia
 * objects used to render it. Public properties go through Newtonsoft.Json, with rectangles and
 * colors passed through converters, while the image, the copy fields and the rendering objects are
 * kept out of JSON. TextBrush, Pen and GetFormattedText share private caches checked against
 * FontColor, Text, IsBold and FontStyle. Rebuilding the brush clears the pen and the formatted
 * text so they are remade with it. GetSize measures through GetFormattedText, so both use one
 * cached FormattedText.
 */
using Avalonia;
using Avalonia.Media;
using Newtonsoft.Json;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// With OptOut, every public member is serialized unless it is marked JsonIgnore, so a new
    /// public property reaches the JSON by default.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class TextArea
    {
        #region 属性
        public string Text { get; set; }
        public bool IsMain { get; set; } = false;
        public string IconID { get; set; } = null;
        public string IconFileName { get; set; } = null;

        public string ImageBase64 { get; set; } = null;
        [JsonIgnore]
        internal IImage Image { get; set; } = null;
        [JsonConverter(typeof(RectConverter))]
        public Rect IconRect { get; set; }
        [JsonIgnore]
        public Rect IconRectCopy { get; set; }
        public double ToLeft { get; set; }
        [JsonIgnore]
        public double ToLeftCopy { get; set; }


        public double Width { get; set; } = 0;

        [JsonIgnore]
        public double WidthCopy { get; set; } = 0;

        public FontStyle FontStyle { get; set; } = FontStyle.Normal;
        public bool IsUnderline { get; set; } = false;
        public bool IsBold { get; set; } = false;
        [JsonConverter(typeof(ColorConverter))]
        public Color FontColor { get; set; } = Colors.Black;
        #endregion

        #region 私有变量
        private Brush m_brush = null;
        private Pen m_pen = null;
        private FormattedText m_formattedText = null;
        /// <summary>
        /// The color the current brush was built from; all three caches compare it with FontColor
        /// to tell whether they are stale.
        /// </summary>
        private Color m_brushColor;
        /// <summary>
        /// The Text, IsBold and FontStyle values the cached formatted text was built from.
        /// </summary>
        private string m_ftText = null;
        private bool m_ftBold = false;
        private FontStyle m_ftStyle = FontStyle.Normal;

        #endregion

        #region 构造函数
        public TextArea(string text, bool isMain)
        {
            Text = text;
            IsMain = isMain;
        }
        #endregion

        #region 方法
        public override string ToString()
        {
            return Text;
        }

        #region 公有属性
        [JsonIgnore]
        public Brush TextBrush
        {
            get
            {
                // The brush is made from FontColor on first use and remade when FontColor changes.
                if (m_brush == null || m_brushColor != FontColor)
                {
                    m_brush = new SolidColorBrush(FontColor);
                    m_brushColor = FontColor;
                    // Clearing these makes Pen and GetFormattedText rebuild with the new brush
                    // instead of keeping the old color.
                    m_pen = null;
                    m_formattedText = null;
                }
                return m_brush;
            }
        }
        [JsonIgnore]
        public Pen Pen
        {
            get
            {
                // When the color is stale, reading TextBrush here rebuilds the brush and nulls
                // m_pen, and then this assignment stores the new pen.
                if (m_pen == null || m_brushColor != FontColor) m_pen = new Pen(TextBrush);
                return m_pen;
            }
        }
        #endregion

        #region 公有方法
        /// <summary>
        /// 返回附带文字特效的本文对象
        /// </summary>
        /// <param name="width">文字宽度约束宽度</param>
        public FormattedText GetFormattedText(TextParser parser, double width = 0)
        {
            // A width of 0 means no limit, so the text is never wrapped or trimmed by width.
            double w = width == 0 ? double.PositiveInfinity : width;
            // Text, font and brush are set on the first call with non-empty Text and again when they
            // change. Other calls only change the width limit, and empty Text with no cached text returns null.
            if (m_formattedText != null && (m_ftText != Text || m_ftBold != IsBold || m_ftStyle != FontStyle || m_brushColor != FontColor))
                m_formattedText = null;
            if (m_formattedText == null && !string.IsNullOrEmpty(Text))
            {
                var familyName = parser.FontName;
                var fontStyle = FontStyle;
                var fontSize = parser.FontSize;
                var fontWeight = IsBold ? FontWeight.Bold : FontWeight.Normal;
                Typeface typeface = new Typeface(new FontFamily(familyName), fontStyle, fontWeight);
                FormattedText formattedText = new FormattedText(
                        Text,
                        System.Globalization.CultureInfo.InvariantCulture,
                        FlowDirection.LeftToRight,
                        typeface,
                        fontSize,
                        TextBrush)
                {
                    TextAlignment = Avalonia.Media.TextAlignment.Left,
                    MaxTextWidth = w,
                    Trimming = TextTrimming.CharacterEllipsis
                };
                m_formattedText = formattedText;
                m_ftText = Text;
                m_ftBold = IsBold;
                m_ftStyle = FontStyle;
            }
            else
            {
                // The cached object is shared, so the new limit also applies to any earlier result
                // a caller still holds.
                if (m_formattedText != null)
                    m_formattedText.MaxTextWidth = w;
            }
            return m_formattedText;
        }

        /// <summary>
        /// 返回文字合理尺寸
        /// </summary>
        public Size GetSize(TextParser parser)
        {
            // Width 0 resets the shared cached text to an unlimited width, replacing any limit set
            // by an earlier call.
            var t = GetFormattedText(parser);
            if (t != null)
            {
                // Truncating and adding one rounds each side up to a whole number, e.g. 37.4 gives
                // 38 and 40.0 gives 41.
                return new Size((int)t.Width + 1, (int)t.Height + 1);
            }
            else
                return ExtendClass.EmptySize;
        }
        #endregion        
        #endregion
    }
}
