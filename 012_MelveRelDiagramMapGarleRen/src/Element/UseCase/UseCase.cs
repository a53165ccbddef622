/*
 * Draws a use-case ellipse that can carry a link signal mark and a list of extension points below
 * its name. Draw paints the base ellipse, then the signal mark when ExistLinkSignal is set, then a
 * divider line and label when there is more than one text meta. Text layout keeps the name in its
 * base position and stacks the other texts below the label in comparer order. The size methods add
 * the signal height and the extension texts, so the ellipse grows to hold them.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Model.Text;

namespace MelveRel.DiagramMap.GarleRen.Element.UseCase;

public partial class UseCase : Ellipse
{
    /// <summary>
    /// When true, GetOptimalMainTextSize adds m_signalHeight to the main text height, leaving room
    /// for the mark.
    /// </summary>
    public bool ExistLinkSignal { get; set; } = false;

    private string m_extensionPointName = "扩展点:";

    /// <summary>
    /// Built lazily on first access from TextMeta's font name, size and brush; stays null while
    /// TextMeta is null.
    /// </summary>
    private FormattedText? m_formattedText;
    private FormattedText? FormattedText
    {
        get
        {
            if (m_formattedText is null && TextMeta is not null)
            {
                Typeface ftype = new(TextMeta.FontPattern.FontName, FontStyle.Normal, FontWeight.Normal, FontStretch.Normal);
                m_formattedText = new FormattedText(m_extensionPointName, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, ftype, TextMeta.FontPattern.FontSize, TextMeta.FontPattern.FontBrush);
            }
            return m_formattedText;
        }
    }
    private int m_signalHeight = 20;

    /// <summary>
    /// 绘制图元
    /// </summary>
    public override void Draw(DrawingContext context, IDiagram dgm)
    {
        base.Draw(context, dgm);
        var vps = dgm.GetDiagramPtsByScenePts(GetScenePos(false));
        if (ExistLinkSignal)
            DrawLinkSignal(context, dgm, vps);
        DrawExtendPoint(context, dgm);
    }

    private void DrawLinkSignal(DrawingContext graphics, IDiagram dgm, Point[] screenPs)
    {
        if (TextMeta is null)
            return;
        var textPts = TextMeta.GetScenePos(false);
        var ucPts = GetScenePos(false);
        var ms = GetMainPartOptimalSize(OptimalSizeType.None);
        // Anchors the mark at the X of the text's second scene point, m_signalHeight above the
        // bottom of the main part.
        var p1 = new Point(textPts[1].X, ucPts[0].Y + ms.Height - m_signalHeight);
        // With offset 5 and p1 at (x, y): p2 is (x, y+15), p3 (x, y+10), p4 (x+10, y+10) and p5
        // (x+10, y+15). This makes a 10-wide, 5-tall open bracket, and p6 (x+5, y+5) to p7 (x+5,
        // y+15) is a vertical stroke through its middle.
        int offset = 5;
        var p2 = new Point(p1.X, p1.Y + offset * 3);
        var p3 = new Point(p2.X, p2.Y - offset);
        var p4 = new Point(p3.X + offset * 2, p3.Y);
        var p5 = new Point(p4.X, p2.Y);
        var p6 = new Point(p2.X + offset, p3.Y - offset);
        var p7 = new Point(p6.X, p2.Y);

        graphics.DrawLines(Pens.Black, dgm.GetDiagramPtsByScenePts(
            new Point[] { p2, p3, p4, p5 }));

        graphics.DrawLine(Pens.Black, dgm.GetDiagramPtByScenePt(p6),
            dgm.GetDiagramPtByScenePt(p7));
    }

    private void DrawExtendPoint(DrawingContext graphics, IDiagram dgm)
    {
        // Skipped unless there is more than one text meta, meaning at least one text besides the
        // name.
        if (GetAllTextMeta().Count <= 1)
            return;
        var rect = GetSceneRectangle();
        // The divider sits at the bottom of the main part, not of the whole ellipse, which is
        // taller once extension texts are added.
        rect = rect.WithHeight(GetMainPartOptimalSize(OptimalSizeType.None).Height);
        Point endPoint = new(rect.X, rect.Bottom);
        Point endPoint1 = new(rect.Right, rect.Bottom);
        var vps = GetScenePos(false);
        // Uses the first three scene points: 0 to 1 gives the width and 1 to 2 the height of the
        // ellipse.
        Point center = new((vps[0].X + vps[1].X) / 2.0, (vps[1].Y + vps[2].Y) / 2.0);
        var insec = GeoToolkit.IntersectEllipseLine(center, vps[1].X - vps[0].X, vps[2].Y - vps[1].Y, endPoint, endPoint1, false);
        // The line is drawn only when the intersection gives exactly two points; a touch or a miss
        // draws nothing.
        if (insec is not null && insec.Count() == 2)
        {
            Point s = insec.ElementAt(0);
            Point e = insec.ElementAt(1);
            var s1 = dgm.GetDiagramPtByScenePt(s);
            var e1 = dgm.GetDiagramPtByScenePt(e);
            graphics.DrawLine(BorderPattern.Pen, s1, e1);
        }
        if (TextMeta is not null && FormattedText is not null)
        {
            var size = dgm.MeasureString(m_extensionPointName, TextMeta.FontPattern);
            // The label is centred horizontally and placed directly under the divider.
            rect = new Rect((vps[0].X + vps[1].X - size.Width) / 2, rect.Bottom, size.Width, size.Height);
            graphics.DrawText(FormattedText, dgm.GetDiagramRectangle(rect).TopLeft);
        }
    }

    public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
    {
        // The name text keeps base layout; every other text type is stacked as an extension point.
        if ((TextMetaType)txtElem.TextType is TextMetaType.Name)
        {
            return base.GetTextMetaRectangle(dgm, txtElem);
        }
        else
        {
            return GetExtextPoint(dgm, txtElem);
        }
    }

    private Rect GetExtextPoint(IDiagram dgm, ITextMeta txtElem)
    {
        var rect = GetSceneRectangle();
        // Extension texts share the main text's left X.
        var x = TextMeta!.GetSceneRectangle().X;
        var height = GetMainPartOptimalSize(OptimalSizeType.None).Height;
        rect = new Rect(x, rect.Y, rect.Width, height);
        var startheight = rect.Bottom;
        if (FormattedText is not null)
        {
            var textheight = FormattedText.Height;
            // The stack starts below the divider, past the label height plus 1.
            startheight += textheight + 1;
        }
        var txtmetas = new List<ITextMeta>();
        txtmetas.AddRange(GetAllTextMeta().Where(s => (TextMetaType)s.TextType is not TextMetaType.Name).ToArray());
        // Sums the height plus 1 of each sorted text before txtElem. For example, with a label 14
        // high and two earlier texts 16 high, the start is bottom + 15 + 17 + 17. A text not in
        // the list is placed after all of them.
        txtmetas.Sort(new TextMetaComparer());
        foreach (var meta in txtmetas)
        {
            if (meta == txtElem)
                break;
            startheight += meta.GetTextMetaSize(dgm).Height + 1;
        }
        var size = txtElem.GetTextMetaSize(dgm);
        Rect re = new Rect(rect.X, startheight, size.Width, size.Height);
        return re;
    }

    protected override Size GetOptimalMainTextSize(OptimalSizeType type, double width = 0)
    {
        // The width argument is not passed on; base sizing uses 0.
        var size = base.GetOptimalMainTextSize(type, 0);
        if (ExistLinkSignal)
        {
            size = size.WithHeight(size.Height + m_signalHeight);
        }
        return size;
    }

    public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.None, double cwidth = 0)
    {
        var size = base.GetOptimalSize(type, cwidth);
        var width = size.Width;
        var height = size.Height;
        var exmetas = GetAllTextMeta().Where(s => !s.IsMainText).ToArray();
        // The label height is added once when any non-main text exists.
        if (exmetas.Length > 0 && FormattedText is not null)
        {
            height += FormattedText.Height;
            width = Math.Max(width, FormattedText.Width);
        }
        foreach (var meta in exmetas)
        {
            var ms = meta.GetTextMetaSize(Diagram!);
            height += ms.Height + 1;
            width = Math.Max(width, ms.Width);
        }
        // Keeps the ellipse wider than tall. For example, 60 wide and 80 tall becomes 120 wide.
        if (width < height)
            width = 1.5 * height;
        size = new Size(width, height);
        return size;
    }
}
