/*
 * Draws a table of contents shape. SetData replaces the stored diagram groups and asks the diagram
 * to repaint, and Draw writes the groups as text inside the rectangle in the shape's own font.
 */
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;

namespace MelveRel.DiagramMap.GarleRen.Element.Content
{
    /// <summary>
    /// 组图目录图形：矩形内在标题下按组列出所引用的图(组名，其下缩进列出各图名)。
    /// </summary>
    public class ContentShape : Rectangle
    {
        /// <summary>目录数据。</summary>
        public ContentData Content { get; } = new ContentData();

        /// <summary>
        /// 用新的图分组替换目录内容并重绘。
        /// </summary>
        public void SetData(params DiagramGroup[] groups)
        {
            // Clearing first makes each call replace the groups rather than add to them.
            Content.Clear();
            Content.AddGroups(groups);
            Diagram?.Invalidate();
        }

        public override void Draw(DrawingContext context, IDiagram dgm)
        {
            base.Draw(context, dgm);
            if (!Content.HasGroups || TextMeta == null) return;
            // Each group gives one line followed by its items, each indented by four spaces: group
            // "A" with items "x" and "y" gives "A", "    x" and "    y".
            var lines = Content.Groups.SelectMany(g => new[] { g.Text }.Concat(g.Items.Select(i => "    " + i.Text)));
            var font = new Typeface(TextMeta.FontPattern.FontName, TextMeta.FontPattern.FontStyle);
            var text = new FormattedText(string.Join("\n", lines), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                font, TextMeta.FontPattern.FontSize, TextMeta.FontPattern.FontBrush);
            Rect r = GetScreenRectangle();
            // The list starts 4 right of the left edge and two font sizes below the top, which
            // leaves room for the title.
            context.DrawText(text, new Point(r.X + 4, r.Y + TextMeta.FontPattern.FontSize * 2));
        }
    }
}
