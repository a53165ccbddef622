/*
 * Draws a horizontal strip of lifeline header boxes above a diagram, one box for each element
 * registered through AddLifelineHeader. Each box is placed from the element's diagram coordinates,
 * scaled by the diagram's zoom. SetDiagram must be called first, since Render draws nothing until
 * then. Adding a header or calling UpdateLifelineHeaderLoc requests a redraw.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using System.Collections.Generic;
using System.Globalization;

namespace MelveRel.DiagramMap.Core.Controls;

public partial class LifeHeader : UserControl
{
    IDiagram m_dgm ;
    List<IElement> LifelineHeaders => _lifelineHeaders;
    List<IElement> _lifelineHeaders = new List<IElement>();
    /// <summary>
    /// Fixed height of each header box. Unlike x and width, it is not multiplied by ZoomLevel.
    /// </summary>
    int m_headerHeight = 16;
    public LifeHeader()
    {
        InitializeComponent();
    }
    public void SetDiagram(IDiagram dgm) {
        this.m_dgm = dgm;
    }
    public override void Render(DrawingContext context)
    {
        base.Render(context);
        if (m_dgm == null) return;
        Rect bound = this.Bounds;
        foreach (var lifelineHeader in LifelineHeaders) {
            Point[] c = lifelineHeader.GetDiagramPos();
            double x = c[0].X * m_dgm.ZoomLevel ;
            // The width spans the element's first to second point, minus 2 units as a gap, then
            // scaled. For example, points at X=100 and X=160 with zoom 1.5 give x=150 and width
            // 87.
            Rect rect = new Rect(x , 0 ,  (c[1].X -  c[0].X - 2) * m_dgm.ZoomLevel, m_headerHeight);
            context.DrawRectangle(Brushes.White, MelveRel.DiagramMap.Core.Common.Pens.LightBlack, rect);
            //文字设定
            string name = lifelineHeader.Text.Replace("\n", "");
            // Newlines are stripped so the name stays on one line. An empty name still gets a box,
            // but no text.
            if (!string.IsNullOrEmpty(name))
            {
                FormattedText formattedText = GetFormattedText(name);
                //拾取中心位置文本
                context.DrawText(formattedText, new Point(x + (rect.Width - formattedText.Width) / 2, 2));
            }

        }
    }
    FormattedText GetFormattedText(string name)
    {
        Avalonia.Media.FontWeight normal = FontWeight.Normal;
        var typeface = new Typeface("Arial", weight: normal);
        var trimming = Avalonia.Media.TextTrimming.WordEllipsis;
        var alignment = Avalonia.Media.TextAlignment.Center;
        // Arial at size 10 in black, with invariant culture and left-to-right flow.
        return new Avalonia.Media.FormattedText(name, CultureInfo.InvariantCulture, Avalonia.Media.FlowDirection.LeftToRight, typeface, 10, Brushes.Black) { TextAlignment = alignment, Trimming = trimming };
   }
    public void AddLifelineHeader(IElement ele) {
        LifelineHeaders.Add(ele);
        this.InvalidateVisual();
    }

    public void UpdateLifelineHeaderLoc()
    {
        InvalidateVisual();
    }
    public void RemoveLifelineHeader(IElement ele)
    {
        LifelineHeaders.Remove(ele);
        
    }
}
