/*
 * Draws a duration constraint between two sequence-diagram messages as a vertical bracket with
 * arrowheads at both ends, and joins it to the chosen end of each message by horizontal leader
 * lines. SrcIsSrc and TrgIsSrc pick, for the start and end message, whether the first or last
 * message point is the anchor. Width is the signed horizontal distance from the start anchor to
 * the bracket. On creation the code picks the nearest anchors, then the Width sign, then the two
 * key points. Moves are horizontal only, and each move writes the new offset back into Width.
 */
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Text;
using Avalonia;
using Avalonia.Media;
using Collection = MelveRel.DiagramMap.Core.Common.EntityDefinition.Collection;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.OtherMap;

public class DurationConstraint : LineMeta
{
    public bool SrcIsSrc { get; set; }
    public bool TrgIsSrc { get; set; }
    public double Width { get; set; }
    private int m_offset = 60;
    private int m_arrowSize = 5;
    private string? m_srcID = null;
    private string? m_trgID = null;
    /// <summary>
    /// Endpoints and points are locked so the line stays pinned to its messages; only horizontal
    /// whole-body moves remain.
    /// </summary>
    public DurationConstraint()
    {
        AllowAddPointWhenDrag = false;
        AllowSelectedMiddleMark = false;
        AllowInsertByShape = false;
        AllowSplitSegment = false;
        LineType = LineType.Line;
        if (Start != null)
            Start.AllowMove = false;
        if (End != null)
            End.AllowMove = false;
        ClearTempClickEndPoint = false;
        AllowPointMove = false;
        AllowMove = true;
    }
    protected override void DrawLine(DrawingContext context, IDiagram dgm, Point[] scenePts)
    {
        // Nothing is drawn unless both endpoints sit on messages, since the anchors come from
        // message points.
        if (Start!.AttachElem is not Message.Message startMsg) return;
        if (End!.AttachElem is not Message.Message endMsg) return;
        var pts = startMsg.GetScenePos();
        var src = dgm.GetDiagramPtByScenePt(SrcIsSrc ? pts[0] : pts[^1]);
        pts = endMsg.GetScenePos();
        var trg = dgm.GetDiagramPtByScenePt(TrgIsSrc ? pts[0] : pts[^1]);
        var pts1 = dgm.GetDiagramPtsByScenePts(GetKeyPoints());
        if (pts1.Length != 2) return;
        // Leader lines overshoot the bracket by the arrow size on the side away from the anchor,
        // e.g. src.X=100 and bracket X=40 gives x=35.
        var x = pts1[0].X + (pts1[0].X < src.X ? -m_arrowSize : m_arrowSize);
        context.DrawLine(LinePattern.Pen!, src, new Point(x, src.Y));
        context.DrawLine(LinePattern.Pen!, trg, new Point(x, trg.Y));
        context.DrawLine(LinePattern.Pen!, pts1[0], pts1[1]);
        Point p1, p2, p3, p4, p5, p6;
        // When the start anchor is higher, the arrowhead at the first key point opens downward
        // with its tip at the top, and the other opens upward with its tip at the bottom, so both
        // tips point outward; the else branch mirrors this.
        if (src.Y < trg.Y)
        {
            p2 = pts1[0];
            p1 = new Point(p2.X - m_arrowSize, p2.Y + 10);
            p3 = new Point(p2.X + m_arrowSize, p1.Y);
            ExtendClass.DrawLines(context, LinePattern.Pen!, p1, p2, p3);
            p5 = pts1[1];
            // p4 and p6 reuse p1.X and p3.X, which assumes both key points share the same X.
            p4 = new Point(p1.X, p5.Y - 10);
            p6 = new Point(p3.X, p4.Y);
            ExtendClass.DrawLines(context, LinePattern.Pen!, p4, p5, p6);
        }
        else
        {
            p2 = pts1[0];
            p1 = new Point(p2.X - m_arrowSize, p2.Y - 10);
            p3 = new Point(p2.X + m_arrowSize, p1.Y);
            ExtendClass.DrawLines(context, LinePattern.Pen!, p1, p2, p3);
            p5 = pts1[1];
            p4 = new Point(p1.X, p5.Y + 10);
            p6 = new Point(p3.X, p4.Y);
            ExtendClass.DrawLines(context, LinePattern.Pen!, p4, p5, p6);
        }
        if (Selected)
            ExtendClass.DrawSelectedMark(context, [src, .. pts1, trg]);
    }
    public override void DrawBorderFrameWhenIsDrag(DrawingContext context, IDiagram dgm, MovedElement? mov, Point[] screenPs)
    {
        if (Start!.AttachElem is not Message.Message srcMsg) return;
        var srcPts = srcMsg.GetScenePos();
        var src = dgm.GetDiagramPtByScenePt(SrcIsSrc ? srcPts[0] : srcPts[^1]);
        if (End!.AttachElem is not Message.Message endMsg) return;
        var trgPts = endMsg.GetScenePos();
        var trg = dgm.GetDiagramPtByScenePt(TrgIsSrc ? trgPts[0] : trgPts[^1]);
        // The drag frame's first and last points are replaced by the live message anchors so the
        // frame spans the whole constraint.
        screenPs[0] = src;
        screenPs[^1] = trg;
        base.DrawBorderFrameWhenIsDrag(context, dgm, mov, screenPs);
    }
    public override void CreatedMainTextMeta(ITextMeta mainTextMeta)
    {
        mainTextMeta.SetTextFix("{", "}");
    }
    public override bool AllowCreatedLine(IDiagram dgm, Point clickedScenePt, IElement? ele, bool isStartEp)
    {
        if (ele is not Message.Message) return false;
        return true;
    }
    public override void TempCreateComplete()
    {
        // Both endpoints are reset to border 0 once temporary creation ends.
        Start!.BorderNo = 0;
        End!.BorderNo = 0;
    }
    public override void CreatedElement(IDiagram dgm)
    {
        // Order matters: SetWidthValue reads SrcIsSrc set by SetAttachEndPoint, and
        // SetBorderPoints needs both values.
        base.CreatedElement(dgm);
        SetAttachEndPoint();
        SetWidthValue();
        SetBorderPoints();
    }
    private void SetAttachEndPoint()
    {
        Message.Message? startMsg = Start!.AttachElem as Message.Message;
        var startPt = Start.GetCrossPoint(false, false);
        if (startMsg != null) SrcIsSrc = GetAttachSrcOrTrg(startMsg, startPt);
        Message.Message? endMsg = End!.AttachElem as Message.Message;
        var endPt = End.GetCrossPoint(false, false);
        if (endMsg != null) TrgIsSrc = GetAttachSrcOrTrg(endMsg, endPt);
        // Endpoints are reset to their cross points only when both ends are on messages.
        if (startMsg != null && endMsg != null)
        {
            Start.SetPoint(startPt, false);
            End.SetPoint(endPt, false);
        }
    }
    protected bool GetAttachSrcOrTrg(Message.Message msg, Point pt)
    {
        var startPts = msg.GetScenePos();
        var start = GeoToolkit.GetDistance(pt, startPts[0]);
        var end = GeoToolkit.GetDistance(pt, startPts[^1]);
        // A tie in distance returns false, which selects the last message point.
        return start < end;
    }
    private void SetWidthValue()
    {
        if (Start!.AttachElem is not Message.Message msg) return;
        var pts = msg.GetScenePos();
        var start = pts[0];
        var end = pts[^1];
        // Places the bracket outside the message's span. For a left-to-right message anchored at
        // its first point, Width is -60, so the bracket is 60 left of the sender; anchored at the
        // last point, it is +60.
        if (start.X < end.X)
            Width = SrcIsSrc ? -m_offset : m_offset;
        else
            Width = SrcIsSrc ? m_offset : -m_offset;
    }
    public void SetBorderPoints()
    {
        if (Start!.AttachElem is not Message.Message startMsg) return;
        if (End!.AttachElem is not Message.Message endMsg) return;
        var ps = startMsg.GetScenePos();
        var src = SrcIsSrc ? ps[0] : ps[^1];
        // Both key points share pt1.X, which keeps the bracket vertical between the two anchors'
        // heights.
        var pt1 = new Point(src.X + Width, src.Y);

        ps = endMsg.GetScenePos();
        var trg = TrgIsSrc ? ps[0] : ps[^1];
        var pt2 = new Point(pt1.X, trg.Y);
        var old = GetKeyPoints();
        var newPs = new Point[] { pt1, pt2 };
        // The diagram is updated only when the points actually change, which avoids a redundant
        // update.
        if (!old.IsEqual(newPs))
            Diagram!.UpdateBorderPoints(this, newPs);
    }
    public override HitTest? OnHitTest(IDiagram dgm, Point scenePt, MouseState state)
    {
        var pts = GetKeyPoints();
        // A hit on the bracket segment moves both key points together as one line.
        if (scenePt.PtInLine(pts, false))
        {
            var start = new MovedPoint(0, pts[0]);
            var end = new MovedPoint(1, pts[1]);
            var body = new MovedLine(start, end);
            return new HitTest(scenePt, this, HitTestCode.Body, body, Cursors.Default, Cursors.Default);
        }
        var ht = base.OnHitTest(dgm, scenePt, state);
        // Body hits from the base test are dropped, so only the bracket segment counts as the
        // body.
        if (ht != null && ht.Code == HitTestCode.Body) return null;
        return ht;
    }
    public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
    {
        if (txtElem.IsMainText && txtElem.Visible)
        {
            var pts = GetScenePos();
            // Here pts[1] and pts[2] are taken as the bracket ends. The text is centred on X+5 and
            // vertically between them: with Y from 100 to 200 and height 20, y = 100 + (100-20)/2
            // = 140.
            if (pts.Length >= 4)
            {
                Size sz = txtElem.GetTextMetaSize(true);
                if (sz == ExtendClass.EmptySize)
                    sz = new Size(16, 16);
                return new Rect(x: pts[1].X + 5 - sz.Width / 2, y: Math.Min(pts[1].Y, pts[2].Y) + (Math.Abs(pts[2].Y - pts[1].Y) - sz.Height) / 2, width: sz.Width, height: sz.Height);
            }
            else
                return ExtendClass.EmptyRect;
        }
        return base.GetTextMetaRectangle(dgm, txtElem);
    }
    public override Point CorrectMovedDeltaPoint(IDiagram dgm, MovedElement movEle, Point deltaPoint)
    {
        deltaPoint = base.CorrectMovedDeltaPoint(dgm, movEle, deltaPoint);
        // Zeroing Y keeps moves horizontal; BorderPointChanged then turns the new X into Width.
        deltaPoint = deltaPoint.WithY(0);
        return deltaPoint;
    }
    protected override void BorderPointChanged(Point[] oldPs, Point[] newPs)
    {
        base.BorderPointChanged(oldPs, newPs);
        if (newPs.Length == 2)
        {
            if (Start!.AttachElem is not Message.Message msg) return;
            var ps = msg.GetScenePos();
            var src = SrcIsSrc ? ps[0] : ps[^1];
            // The offset is recomputed from the start anchor, e.g. an anchor at X=200 and a
            // bracket moved to X=140 gives Width -60.
            var d = newPs[0].X - src.X;
            if (d != Width)
                Diagram!.UpdateValue(this, "Width", d, false);
        }
    }
    public override void LoadCompleted(IDiagram dgm)
    {
        base.LoadCompleted(dgm);
        // The stored message IDs let the anchor sides be re-derived after load from how close each
        // message end is in X to this line's own first and last points.
        if (m_srcID != null && m_trgID != null)
        {
            var ps = GetScenePos();
            var smsg = dgm.GetElement(m_srcID);
            if (smsg is Message.Message sMM)
            {
                SrcIsSrc = GetSrcOrTrg(sMM, ps[0].X);
            }
            var tmsg = dgm.GetElement(m_trgID);
            if (tmsg is Message.Message tMM)
            {
                TrgIsSrc = GetSrcOrTrg(tMM, ps[^1].X);
            }
        }
    }
    private bool GetSrcOrTrg(Message.Message msg, double x)
    {
        var ps = msg.GetScenePos();
        var start = Math.Abs(ps[0].X - x);
        var end = Math.Abs(ps[^1].X - x);
        // Compares only X distance; a tie selects the last point.
        return start < end;
    }
    public override void ReadValueFrom(Collection entities, bool isTemplate = false)
    {
        base.ReadValueFrom(entities, isTemplate);
        // Missing values default to false, false and 0. The IDs go into fields that LoadCompleted
        // reads.
        SrcIsSrc = EntityDefinitionExtend.ReadBool(entities, "srcIsSrc", isTemplate, false);
        TrgIsSrc = EntityDefinitionExtend.ReadBool(entities, "trgIsSrc", isTemplate, false);
        Width = entities.ReadDouble("width", isTemplate, 0);
        CommonFun.ReadValueFrom(entities, "srcID", ed => m_srcID = ed.Value, !isTemplate);
        CommonFun.ReadValueFrom(entities, "trgID", ed => m_trgID = ed.Value, !isTemplate);
    }
    public override void WriteValueTo(Collection entities, bool isTemplate = false)
    {
        base.WriteValueTo(entities, isTemplate);
        entities.Write("srcIsSrc", SrcIsSrc.ToString(), false);
        entities.Write("trgIsSrc", TrgIsSrc.ToString(), false);
        entities.Write("width", Width.ToString(), false);
    }
    /// <summary>
    /// Picks source or target of the message by SrcIsSrc for the start endpoint and by TrgIsSrc
    /// for the end endpoint.
    /// </summary>
    public Lifeline.Lifeline? GetConnLifeline(bool isStart)
    {
        var ep = isStart ? Start : End;
        if (ep!.AttachElem is Message.Message msg)
        {
            // An Activation resolves to its own lifeline, a Lifeline is returned as is, and any
            // other element gives null.
            var ele = (isStart ? SrcIsSrc : TrgIsSrc) ? msg.GetSourceElement() : msg.GetTargetElement();
            if (ele is Activation.Activation srcElem)
                return srcElem.Lifeline;
            if (ele is Lifeline.Lifeline srcLl)
                return srcLl;
        }
        return null;
    }
}
