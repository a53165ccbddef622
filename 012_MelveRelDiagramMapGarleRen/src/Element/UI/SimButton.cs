/*
 * A clickable rectangle button that draws its outline inset from its bounds, centres its main text
 * and sizes itself to that text plus a margin. Hit testing records the reported mouse state while
 * the point lies inside the scene rectangle and clears it otherwise. Each mouse-down raises
 * ButtonClicked after base handling. The text can be edited only outside design mode.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Element.UI;

public class SimButton : BaseUI
{
    private MouseState MouseState
    {
        get => m_mouseState; set
        {
            if (m_mouseState != value)
            {
                m_mouseState = value;
            }
        }
    }

    private MouseState m_mouseState = MouseState.None;

    public event Action<SimButton>? ButtonClicked;

    public SimButton()
    {
        AllowChangeBorderByTextChanged = true;
        DefaultWidth = 80;
        DefaultHeight = 30;
    }

    protected override void DrawShape(DrawingContext context, IDiagram dgm, Point[] screenPs)
    {
        // Inflate(-2) pulls each side in by 2, so an 80x30 button draws as 76x26 inside its
        // element bounds.
        var rect = GeoToolkit.GetRect(screenPs).Inflate(-2);
        screenPs = GeoToolkit.GetPoints(rect);
        base.DrawShape(context, dgm, screenPs);
    }

    public override HitTest OnHitTest(IDiagram dgm, Point scenePt, MouseState state)
    {
        // The base hit result is returned unchanged; this override only tracks the mouse state.
        var ht = base.OnHitTest(dgm, scenePt, state);
        if (GetSceneRectangle().Contains(scenePt))
        {
            MouseState = state;
        }
        else
        {
            MouseState = MouseState.None;
        }
        return ht;
    }

    public override void CreatedElement(IDiagram dgm)
    {
        base.CreatedElement(dgm);
        if (TextMeta is not null)
            TextMeta.AllowToEdit = true;
    }

    public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
    {
        // An element with no scene points yet has no text area.
        if (GetScenePos(false).Length == 0)
            return ExtendClass.EmptyRect;
        // The custom centring applies only to the main text and only when no stereotype is shown;
        // all other cases use base layout.
        if (Stereotype.Names.IsEmpty() || Stereotype.VisibleStyle == StereotypeVisibleStyle.NoneVisible)
        {
            if (txtElem.IsMainText)
            {
                var rect = GetSceneRectangle();
                var ms = txtElem.GetTextMetaSize(dgm);
                // Centres the text in the button. If the text is wider, its centred X falls left
                // of the button, so it is pinned to the left edge and narrowed to width minus 2.
                // For example, button X 0, width 80 with 100-wide text gives X -10, which becomes
                // X 0, width 78.
                var r = new Rect(rect.X + (rect.Width - ms.Width) / 2, rect.Y + (rect.Height - ms.Height) / 2, ms.Width, ms.Height);
                if (rect.X > r.X)
                {
                    r = r.WithX(rect.X);
                    r = r.WithWidth(rect.Width - 2);
                }
                if (rect.Y > r.Y)
                {
                    r = r.WithY(rect.Y);
                    r = r.WithHeight(rect.Height - 2);
                }
                return r;
            }
        }
        return base.GetTextMetaRectangle(dgm, txtElem);
    }


    public override void OnMouseDown(PointerPressedEventArgs e)
    {
        base.OnMouseDown(e);
        // Raised for each mouse-down routed to this element, after the base handler runs.
        if (ButtonClicked != null)
            ButtonClicked(this);

    }

    public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.None, double cwidth = 0)
    {
        // The cwidth argument is not passed on: base size is computed with 0, then 10 is added to
        // each dimension.
        var size = base.GetOptimalSize(type, 0);
        var width = size.Width + 10;
        var height = size.Height + 10;
        return new Size(width, height);
    }

    public override void DesignModeChanged(bool designMode)
    {
        // Editable at run time, locked in design mode; does nothing without a TextMeta.
        if (TextMeta != null)
            TextMeta.AllowToEdit = !designMode;
    }
}
