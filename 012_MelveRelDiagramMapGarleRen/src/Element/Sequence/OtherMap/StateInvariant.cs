/*
 * Shows a box attached to a lifeline that toggles between a state form, with fill and border, and
 * an invariant form, with neither and with its text wrapped in braces. After creation and after
 * each move it binds to the lifeline its horizontal span crosses, centres itself on that
 * lifeline's line and keeps below the lifeline's minimum attachment top. Changes to text or size
 * re-centre it horizontally. IsState is saved only when true, and a business update whose text is
 * "1" can switch it on.
 */
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using Collection = MelveRel.DiagramMap.Core.Common.EntityDefinition.Collection;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.OtherMap;

public class StateInvariant : Rectangle
{
    public virtual Lifeline.Lifeline? Lifeline { get { return AttachElem as Lifeline.Lifeline; } }
    private bool m_isState;
    public bool IsState
    {
        get => m_isState;
        set
        {
            // The side effects run only on a real change. ReadValueFrom writes the field directly,
            // so loading skips them.
            if (m_isState != value)
            {
                m_isState = value;
                OnIsStateTypeChanged();
            }
        }
    }
    public StateInvariant()
    {
        m_isState = false;
        AllowGotoMark = false;
        AllowExpandParentWhenAttach = false;
    }
    public override bool AllowConnLine(ILine line, bool asStart)
    {
        return false;
    }
    public override void CreatedElement(IDiagram diagram)
    {
        base.CreatedElement(diagram);
        InitTextMeta();
        BindLifelineAndLocation();
    }
    protected virtual void InitTextMeta()
    {
        if (TextMeta != null)
        {
            TextMeta.Visible = true;
            TextMeta.AllowMove = false;
            TextMeta.AllowToEdit = true;
            TextMeta.HorAlign = StringAlignment.Center;
            TextMeta.VerAlign = StringAlignment.Center;
            TextMeta.EditAlign = Avalonia.Layout.HorizontalAlignment.Center;
            OnIsStateTypeChanged();
        }
    }
    private void OnIsStateTypeChanged()
    {
        // All fill, border and brace changes are grouped into one command set; this needs Diagram
        // to be set.
        Diagram!.BeginCommandSet();
        if (FillPattern.IsFill != IsState)
            Diagram.UpdateValue(this, FillPattern, "IsFill", IsState, false);
        if (BorderPattern.IsDraw != IsState)
            Diagram.UpdateValue(this, BorderPattern, "IsDraw", IsState, false);
        if (IsState)
        {
            // The prefix serves as the marker: braces are removed only when present and added only
            // when absent, so repeated calls make no duplicate updates.
            if (TextMeta != null && !string.IsNullOrEmpty(TextMeta.Prefix))
            {
                Diagram.UpdateValue(TextMeta, ["Prefix", "Suffix"], ["", ""], false);
            }
        }
        else
        {
            if (TextMeta != null && string.IsNullOrEmpty(TextMeta.Prefix))
            {
                Diagram.UpdateValue(TextMeta, ["Prefix", "Suffix"], ["{", "}"], false);
            }
            // Only the invariant form is resized to fit its text.
            SetOptimalSize(SetSizeType.Both);
        }
        if (TextMeta != null)
        {
            TextMeta.ResetFormBorderPoints(true);
            TextMeta.FormattedText = null;
        }
        Diagram!.EndCommandSet();
    }
    public override void MoveComplete(MovedElement movedElem)
    {
        base.MoveComplete(movedElem);
        BindLifelineAndLocation();
    }
    protected virtual void BindLifelineAndLocation()
    {
        var pts = GetScenePos();
        // The lifeline crossed by the box's span wins; if none is crossed, the current lifeline is
        // kept.
        var ll = GetIntersectedLifeline(pts[0].X, pts[1].X) ?? Lifeline;
        if (ll != null)
        {
            if (ll != Lifeline)
                SetAttachID(ll.ID!, GetScenePos(), true);
            SetLocation(ll);
            Diagram!.LengthenLifelines();
        }
    }
    protected Lifeline.Lifeline? GetIntersectedLifeline(double left, double right)
    {
        var lifelines = Diagram!.GetLifelines();
        // The first lifeline that qualifies, in the order GetLifelines returns, is used.
        foreach (var ll in lifelines)
        {
            if (IsIntersectedWith(ll, left, right))
                return ll;
        }
        return null;
    }
    protected bool IsIntersectedWith(Lifeline.Lifeline lifeline, double left, double right)
    {
        // Passing 0 for both edges means the element's own Left and Right are used. The line must
        // lie strictly inside the span.
        if (left == 0 && right == 0)
            return Left < lifeline.LineX && Right > lifeline.LineX;
        return left < lifeline.LineX && right > lifeline.LineX;
    }
    internal virtual void SetLocation(Lifeline.Lifeline lifeline)
    {
        var pts = GetScenePos();
        // Centres the box on the line, e.g. LineX=300 and width 80 gives destX=260, so a left edge
        // at 250 moves by 10.
        double destX = lifeline.LineX - (pts[1].X - pts[0].X) / 2;
        double deltaX = destX - pts[0].X;
        double deltaY = 0;
        // A box placed above the lifeline's minimum attachment top is pushed down to it.
        if (pts[0].Y < lifeline.MinAttachementTop)
            deltaY = lifeline.MinAttachementTop - pts[0].Y;
        MoveElement(deltaX, deltaY);
    }
    protected override void OnTextChanged(string oldText, string newText)
    {
        base.OnTextChanged(oldText, newText);
        // Re-centring happens only when attached and when text changes can alter the size.
        if (Lifeline != null && AllowChangeBorderByTextChanged && (AutoResize || AllowWrap))
            Relocate();
        if (TextMeta != null)
        {
            TextMeta.ResetFormBorderPoints(true);
            TextMeta.FormattedText = null;
        }
    }
    protected virtual void Relocate()
    {
        if (Lifeline != null)
        {
            double destX = Lifeline.LineX - Size.Width / 2;
            // Only X moves, so the vertical position set in SetLocation is kept.
            MoveElement(destX - Left, 0);
            Diagram!.LengthenLifelines();
        }
    }
    protected override void SetOptimalSizeComplete()
    {
        base.SetOptimalSizeComplete();
        Relocate();
    }
    public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
    {
        if (IsState)
        {
            Rect rect = base.GetTextMetaRectangle(dgm, txtElem);
            return rect;
        }
        else
        {
            Size size = txtElem.GetTextMetaSize(true);
            var pts = GetScenePos();
            // Text is centred in the box, e.g. edges at 100 and 180 with text width 40 give x=120.
            Rect rect = new Rect(pts[0].X + (pts[1].X - pts[0].X - size.Width) / 2, (pts[1].Y + pts[2].Y - size.Height) / 2, size.Width, size.Height);
            return rect;
        }
    }
    public override Size GetAreaSize()
    {
        return new Size(10, 40);
    }
    public override void ReadValueFrom(Collection entities, bool isTemplate = false)
    {
        base.ReadValueFrom(entities, isTemplate);
        m_isState = entities.ReadBool("isState", isTemplate, false);
    }
    public override void WriteValueTo(Collection entities, bool isTemplate = false)
    {
        base.WriteValueTo(entities, isTemplate);
        // False is not written, which matches the false default on read.
        if (m_isState)
            entities.Add(new EntityDefinition("isState", m_isState.ToString()));
    }
    protected override void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
    {
        if (content.UpdateType == 458765)
        {
            // Anything other than exactly one item counts as "0", and an empty text also becomes
            // "0"; only "1" turns the state on.
            var txt = content.Items.Count == 1 ? content.Items[0].Text : "0";
            if (string.IsNullOrEmpty(txt))
                txt = "0";
            var val = txt == "1";
            dgm.UpdateValue(this, "IsState", val, false);
        }
        else
            base.UpdatePropertyValue(dgm, textMetas, content);
    }
    public override AttachType GetAttachTypeWhenNoAloneExist()
    {
        return AttachType.Attach;
    }
}
