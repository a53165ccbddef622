/*
 * Holds one line style shown by the relation legend: a relation name, an ID, a colour, width, dash
 * style and cap types, plus the row geometry that RelationLegend fills in while drawing. The pen
 * and the rendered name are built lazily and cached. The pattern writes itself to, and reads
 * itself from, an entity collection of key and value strings.
 */
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;

namespace MelveRel.DiagramMap.GarleRen.Element.Relation
{
    public class RelationLinePattern
    {
        private Color m_color = Colors.Black;
        /// <summary>
        /// Built from the colour and dash style on the first access to Pen, then reused.
        /// </summary>
        private Pen m_pen;

        /// <summary>
        /// Cached rendered name, together with the font name and size it was built with.
        /// </summary>
        private FormattedText m_formattedText;
        private string m_fontName;
        private double m_fontSize;

        public string RelationName { get; set; }
        public string PatternID { get; private set; }
        public Color LineColor
        {
            get { return m_color; }
            private set
            {
                m_color = value;
            }
        }
        public int LineWidth { get; private set; }
        public IDashStyle DashStyle { get; private set; }

        public LineCapType StartCapType { get; set; }
        public LineCapType EndCapType { get; set; }

        internal Point Start { get; set; }  // 绝对坐标
        internal Point End { get; set; }    // 绝对坐标
        internal Rect Rect { get; set; }    // 绝对坐标
        internal Pen Pen
        {
            get
            {
                if (m_pen == null)
                {
                    // Uses a fixed width of 1 with flat caps and a miter join limit of 10.
                    m_pen = new Pen(LineColor.ToUInt32(),
                        1, DashStyle, PenLineCap.Flat, PenLineJoin.Miter, 10);
                }

                return m_pen;
            }
        }

        public RelationLinePattern(string relationName, string patternID, Color c, int lineWidth, IDashStyle style, LineCapType startCapType, LineCapType endCapType)
        {
            RelationName = relationName;
            PatternID = patternID;
            LineColor = c;
            LineWidth = lineWidth;
            DashStyle = style;

            StartCapType = startCapType;
            EndCapType = endCapType;
        }

        public FormattedText GetFormattedText(string fontName, double fontSize, IBrush fontBrush)
        {
            // A null or empty name yields null, which the legend checks before drawing.
            if (string.IsNullOrEmpty(RelationName)) return null;

            // The cache is rebuilt only when the font name or size differs from the last call; the
            // brush is not compared, so a different brush alone returns the cached text.
            if (m_formattedText == null || m_fontName != fontName ||
                m_fontSize != fontSize)
            {
                m_fontName = fontName;
                m_fontSize = fontSize;
                var typeface = new Typeface(fontName, FontStyle.Normal, FontWeight.Normal, FontStretch.Normal);
                m_formattedText = new FormattedText(RelationName, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                    typeface, fontSize, fontBrush);
            }

            return m_formattedText;
        }

        /// <summary>
        /// Writes each field as a string entry: the colour as its packed 32-bit value, the dash
        /// style and caps as enum integers, Start and End as "x,y", and Rect as "x,y,width,height";
        /// numbers are formatted with the current culture.
        /// </summary>
        public void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            entities.Add(new EntityDefinition("relationgName", RelationName));
            entities.Add(new EntityDefinition("patternID", PatternID));

            entities.Add(new EntityDefinition("lineColor", LineColor.ToUInt32().ToString()));
            entities.Add(new EntityDefinition("lineWidth", LineWidth.ToString()));
            LineDashStyle dashStyle = CommonFun.GetLineDashStyle(DashStyle);
            entities.Add(new EntityDefinition("dashStyle", ((int)dashStyle).ToString()));

            entities.Add(new EntityDefinition("startCap", ((int)StartCapType).ToString()));
            entities.Add(new EntityDefinition("endCap", ((int)EndCapType).ToString()));

            entities.Add(new EntityDefinition("start", Start.X.ToString() + "," + Start.Y.ToString()));
            entities.Add(new EntityDefinition("end", End.X.ToString() + "," + End.Y.ToString()));
            entities.Add(new EntityDefinition("rect", Rect.X.ToString() + "," + Rect.Y.ToString() +
                "," + Rect.Width.ToString() + "," + Rect.Height.ToString()));
        }

        /// <summary>
        /// Name and ID are read with the flag set to true, and the style entries with the negation
        /// of isTemplate; the geometry entries are not read here, and DrawLegend sets them again
        /// whenever they differ.
        /// </summary>
        public void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            CommonFun.ReadValueFrom(entities, "relationgName", (ed) =>
            {
                RelationName = ed.Value;
            }, true);

            CommonFun.ReadValueFrom(entities, "patternID", (ed) =>
            {
                PatternID = ed.Value;
            }, true);

            CommonFun.ReadValueFrom(entities, "lineColor", (ed) =>
            {
                // Assigns the field directly and passes black as the fallback colour.
                m_color = CommonFun.ColorConverter(ed.Value, Colors.Black);
            }, !isTemplate);

            CommonFun.ReadValueFrom(entities, "lineWidth", (ed) =>
            {
                // A non-numeric value is ignored, leaving the current width in place.
                if (int.TryParse(ed.Value, out int value))
                    LineWidth = value;
            }, !isTemplate);

            CommonFun.ReadValueFrom(entities, "dashStyle", (ed) =>
            {
                if (int.TryParse(ed.Value, out int value))
                {
                    // The stored integer is cast back to LineDashStyle and turned into a dash
                    // style through CommonFun, reversing the write step.
                    LineDashStyle dashStyle = (LineDashStyle)value;
                    DashStyle = CommonFun.GetDashStyle(dashStyle);
                }
            }, !isTemplate);

            CommonFun.ReadValueFrom(entities, "startCap", (ed) =>
            {
                if (int.TryParse(ed.Value, out int value))
                    StartCapType = (LineCapType)value;
            }, !isTemplate);

            CommonFun.ReadValueFrom(entities, "endCap", (ed) =>
            {
                if (int.TryParse(ed.Value, out int value))
                    EndCapType = (LineCapType)value;
            }, !isTemplate);
        }

        /// <summary>
        /// Collection type behind RelationLegend.LinePatterns.
        /// </summary>
        public class Collection : System.Collections.ObjectModel.Collection<RelationLinePattern>
        {

        }
    }
}
