/*
 * Shows a list of name/value fields as a rectangle split into rows and two columns, drawing the
 * names and values itself while its own text meta is hidden and given no rectangle. GetSize
 * measures every field with TextMeta's font, records each name and value width on the field,
 * fetches missing or real-time values from the diagram, and sums row heights of at least 20.
 * ResetBorderPoints then resizes the border to that size. DrawBorder and DrawText walk the fields
 * top to bottom with a running y and split the columns at the widest recorded name width, so
 * GetSize must have run for those widths to be current.
 */
using Avalonia.Media;
using Avalonia;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using System.Linq;
using System;

namespace MelveRel.DiagramMap.Core.Model.Shape
{
    public class DgmTable : Rectangle
    {
        #region 变量
        /// <summary>
        /// 映射表
        /// </summary>
        public MapTable MapTable
        {
            get
            {
                // Created empty on first read, so the getter never returns null, even after the
                // property has been set to null.
                if (m_table == null) m_table = new MapTable();
                return m_table;
            }
            set { m_table = value; }
        }
        private MapTable m_table = null;

        /// <summary>
        /// Minimum height of a row; a row only grows beyond this when its measured text is taller.
        /// </summary>
        private int m_defaultRowHeight = 20;
        #endregion 变量



        public DgmTable()
        {
            // Starts at 200 by 80 with both fill colors fully transparent (alpha 0). It turns off
            // resizing from text changes, point moving, the optimal-size and selection marks, goto
            // marks and layout.
            this.DefaultWidth = 200;
            this.DefaultHeight = 80;

            FillPattern.FillColor1 = Avalonia.Media.Color.FromArgb(0, 255, 255, 255);
            FillPattern.FillColor2 = Avalonia.Media.Color.FromArgb(0, 255, 255, 255);
            AllowChangeBorderByTextChanged = false;
            AllowPointMove = false;
            VisibleOptimalSize = false;
            VisibleSelectedMark = false;
            AllowGotoMark = false;
            AllowLayout = false;
        }

        /// <summary>
        /// 实际绘制边框
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dgm"></param>
        /// <param name="screenPs"></param>
        protected override void DrawBorder(DrawingContext context, IDiagram dgm, Avalonia.Point[] screenPs)
        {
            base.DrawBorder(context, dgm, screenPs);

            // Row lines are laid out in scene coordinates from the top edge, and each end is
            // converted to diagram coordinates before drawing.
            var scenePs = GetScenePos(false);
            double sy = scenePs[0].Y;
            for (int i = 0; i < MapTable.Fields.Count; i++)
            {
                // A field whose value is null is measured as empty, so it still takes its row
                // and draws its row line.
                string str = MapTable.Fields[i].Value;
                if (str == null) str = string.Empty;
                Avalonia.Size str_size = dgm.MeasureString(str, TextMeta.FontPattern);
                double sy2 = Math.Max(m_defaultRowHeight, str_size.Height);
                double ey2 = sy + sy2;

                var sp = dgm.GetDiagramPtByScenePt(new Avalonia.Point(scenePs[0].X, ey2));
                var ep = dgm.GetDiagramPtByScenePt(new Avalonia.Point(scenePs[1].X, ey2));
                context.DrawLine(BorderPattern.Pen, sp, ep);

                sy += sy2;
            }
            // Vertical lines are drawn only when fields exist: the left edge, the column split at
            // the widest NameWidth from the left edge, and the right edge.
            if (MapTable.Fields.Count > 0)
            {
                double wx = MapTable.Fields.Max(s => s.NameWidth);
                var sp = dgm.GetDiagramPtByScenePt(scenePs[0]);
                var ep = dgm.GetDiagramPtByScenePt(scenePs[3]);
                context.DrawLine(BorderPattern.Pen, sp, ep);
                sp = dgm.GetDiagramPtByScenePt(new Avalonia.Point(scenePs[0].X + wx, scenePs[0].Y));
                ep = dgm.GetDiagramPtByScenePt(new Avalonia.Point(scenePs[0].X + wx, scenePs[3].Y));
                context.DrawLine(BorderPattern.Pen, sp, ep);
                sp = dgm.GetDiagramPtByScenePt(scenePs[1]);
                ep = dgm.GetDiagramPtByScenePt(scenePs[2]);
                context.DrawLine(BorderPattern.Pen, sp, ep);
            }
        }

        /// <summary>
        /// 绘制字段名称和值
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dgm"></param>
        protected override void DrawText(DrawingContext context, IDiagram dgm)
        {
            // Nothing is drawn without a text meta, whose font is used for every cell, or when
            // there are no fields.
            if (TextMeta == null || MapTable.Fields.Count == 0) return;
            // screenPs here holds scene positions from GetScenePos. Each cell rectangle is
            // converted with GetDiagramRectangle before its text is placed.
            var screenPs = GetScenePos(false);
            double wx = MapTable.Fields.Max(s => s.NameWidth);
            double sy = screenPs[0].Y;
            for (int i = 0; i < MapTable.Fields.Count; i++)
            {
                var mf = MapTable.Fields[i];
                // A null value is measured as empty, as in DrawBorder, so the text rows and the
                // drawn lines stay together.
                Avalonia.Size str_size = dgm.MeasureString(mf.Value ?? string.Empty, TextMeta.FontPattern);
                double sy2 = Math.Max(m_defaultRowHeight, str_size.Height);

                // Name cell: it starts at the left edge, is as wide as the widest name and as tall
                // as the row.
                Avalonia.Rect rt = new Avalonia.Rect(screenPs[0].X, sy, wx, sy2);
                rt = dgm.GetDiagramRectangle(rt);

                // Empty names and values are skipped, but sy still advances so later rows keep
                // their place. Each text is centered by half of its cell's spare width and height.
                if (!string.IsNullOrEmpty(mf.FriendName))
                {
                    FormattedText formattedText = GetFormattedText(mf.FriendName);
                    context.DrawText(formattedText, new Avalonia.Point(rt.X + (rt.Width - formattedText.Width) / 2d, rt.Y + (rt.Height - formattedText.Height) / 2d));
                }

                if (!string.IsNullOrEmpty(mf.Value))
                {
                    // Value cell: from the column split to the right edge, at the same row height.
                    rt = new Avalonia.Rect(screenPs[0].X + wx, sy, screenPs[1].X - screenPs[0].X - wx, sy2);
                    rt = dgm.GetDiagramRectangle(rt);

                    FormattedText formattedText = GetFormattedText(mf.Value);
                    context.DrawText(formattedText, new Avalonia.Point(rt.X + (rt.Width - formattedText.Width) / 2d, rt.Y + (rt.Height - formattedText.Height) / 2d));
                }
                sy += sy2;
            }
        }
        /// <summary>
        /// Returns null for null or empty text; otherwise it builds a new FormattedText with
        /// TextMeta's font on each call. When the parent is a line or a port, the text is
        /// left-aligned and untrimmed; otherwise it is centered and trimmed with an ellipsis.
        /// </summary>
        private FormattedText GetFormattedText(string text)
        {
            FormattedText formattedText = null;
            if (formattedText == null && !string.IsNullOrEmpty(text))
            {
                FontWeight weight = (TextMeta.FontPattern.IsBold ? FontWeight.Bold : FontWeight.Normal);
                Typeface typeFace = new Typeface(TextMeta.FontPattern.FontName, TextMeta.FontPattern.FontStyle, weight);
                bool isTbeLine = Parent is ILine || Parent is IPort;
                TextTrimming txtTrimming = isTbeLine ? TextTrimming.None : TextTrimming.CharacterEllipsis;
                TextAlignment txtAlign = isTbeLine ? TextAlignment.Left : TextAlignment.Center;
                formattedText = new FormattedText(text, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeFace, TextMeta.FontPattern.FontSize, TextMeta.FontPattern.FontBrush)
                {
                    TextAlignment = txtAlign,
                    Trimming = txtTrimming,
                };
            }
            return formattedText;
        }


        /// <summary>
        /// 重设边框大小
        /// </summary>
        public void ResetBorderPoints(IDiagram dgm)
        {
            // Passing true refreshes real-time field values while measuring. A zero width or
            // height, as with no fields, leaves the border unchanged.
            var size = GetSize(true);
            if (size.Width == 0 || size.Height == 0) return;

            var borderPs = GetScenePos(false);

            // The top-left corner stays fixed. The other three corners are rebuilt only when the
            // measured size differs from the current width (point 1 minus point 0) or height
            // (point 2 minus point 1).
            if (size.Width != borderPs[1].X - borderPs[0].X || size.Height != borderPs[2].Y - borderPs[1].Y)
            {
                borderPs[1] = borderPs[1].WithX(borderPs[0].X + size.Width);
                borderPs[3] = borderPs[3].WithY(borderPs[0].Y + size.Height);
                borderPs[2] = new Avalonia.Point(borderPs[1].X, borderPs[3].Y);

                // If the new right edge passes the diagram's display width, the whole border
                // shifts left by the overflow. For example, left 900, width 200 and display width
                // 1000 give a gap of -100, moving the left edge to 800.
                if (borderPs[0].X + size.Width > Diagram.DisplayWidth)
                {
                    double gap = Diagram.DisplayWidth - (borderPs[0].X + size.Width);
                    borderPs = GeoToolkit.GetOffsetPoint(borderPs, new Avalonia.Point(gap, 0));
                }
                dgm.UpdateBorderPoints(this, borderPs);
            }
        }

        /// <summary>
        /// 获取元素大小
        /// </summary>
        private Avalonia.Size GetSize(bool getValue = false)
        {
            // ww tracks the widest name, w1 the widest value and hh the summed row heights; the
            // result is ww + w1 wide and hh high.
            double ww = 0;
            double hh = 0;
            double w1 = 0;
            foreach (var mf in MapTable.Fields)
            {
                double hh2 = 0;
                //计算名称区大小
                var sz = Diagram.MeasureString(mf.FriendName, TextMeta.FontPattern);
                // NameWidth is stored on the field because DrawBorder and DrawText read it later
                // to place the column split.
                mf.NameWidth = sz.Width;
                if (ww < mf.NameWidth) ww = mf.NameWidth;
                hh2 = sz.Height;

                //计算值的大小
                //值为空，或刷新时需要实时取值，那么实时获取值
                if (mf.Value == null || (getValue && mf.RealtimeValue))
                {
                    // The value is requested from the diagram by field name. A null or empty
                    // answer leaves the old value, so a null value stays null and is measured as
                    // empty below.
                    var v = Diagram.OnGetTableFieldValue(mf.Name);
                    if (!string.IsNullOrEmpty(v)) mf.Value = v;
                }
                sz = Diagram.MeasureString(mf.Value ?? string.Empty, TextMeta.FontPattern);
                mf.ValueWidth = sz.Width;
                if (w1 < mf.ValueWidth) w1 = mf.ValueWidth;

                // Each row takes the taller of its name and value, but at least 20. For example,
                // names 40 and 60 wide, values 80 and 50 wide, all 14 high, give a 140 by 40 size.
                hh += Math.Max(Math.Max(hh2, sz.Height), m_defaultRowHeight);
            }
            return new Avalonia.Size(ww + w1, hh);
        }

        
        /// <summary>
        /// No text meta gets a rectangle, because the cell text is drawn by DrawText instead.
        /// </summary>
        public override Avalonia.Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            return ExtendClass.EmptyRect;
        }
        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);
            // The text meta is hidden but kept, since its font pattern is what every cell is
            // measured and drawn with.
            if (TextMeta != null)
                TextMeta.Visible = false;
        }
        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            // Table fields are written into the same collection, after the base entities.
            MapTable.WriteValueTo(entities, isTemplate);
        }

        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            // A fresh table replaces the current one, so fields present before reading are dropped
            // rather than merged.
            this.m_table =new MapTable();
            m_table.ReadValueFrom(entities, isTemplate);
        }

        public void AddTableField(TableField[] mfs)
        {
            // Existing fields are cleared first, so a null array throws only after the clear.
            // After adding, the border is fitted to the new content and the diagram redrawn. An
            // empty array measures zero width, so the border keeps its size.
            MapTable.Fields.Clear();
            foreach (var mf in mfs)
            {
                MapTable.AddField(mf);
            }
            ResetBorderPoints(Diagram);
            Diagram.Invalidate();
        }
    }
}
