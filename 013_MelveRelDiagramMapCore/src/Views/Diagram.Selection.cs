using System;
using System.Linq;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Views;

public partial class Diagram
{
    /// <summary>
    /// Selects one element. Without append the current selection is cleared first. A null element
    /// only clears (when append is false) and reports the new selection.
    /// </summary>
    public void SetElementSelected(IElement ele, bool append = false, bool? isLeftMouse = null)
    {
        SetElementSelected(ele == null ? Array.Empty<IElement>() : new[] { ele }, append, isLeftMouse);
    }

    /// <summary>
    /// Selects the given elements, after clearing the current selection unless append is set.
    /// Each element gets Selected and MouseUpState set, so its selection marks are drawn; the
    /// SelectedElement event then reports the whole selection.
    /// </summary>
    public void SetElementSelected(IElement[] eles, bool append = false, bool? isLeftMouse = null)
    {
        if (!append) ClearSelectedElement(false);
        if (eles != null)
        {
            foreach (var ele in eles.Where(s => s != null))
            {
                if (ele is ITextMeta txt && !txt.AllowSelected) continue;
                ele.Selected = true;
                ele.MouseUpState = true;
                if (!m_selections.Contains(ele)) m_selections.Add(ele);
            }
        }
        OnSelectedElement(m_selections.ToArray(), isLeftMouse);
        Invalidate();
    }

    /// <summary>
    /// Clears the selection, unless Ctrl is held (keepWhenCtrl), in which case a click adds to it.
    /// </summary>
    public void ClearSelectedElement(bool keepWhenCtrl)
    {
        if (keepWhenCtrl) return;
        foreach (var ele in m_selections)
        {
            ele.Selected = false;
            ele.MouseUpState = false;
        }
        m_selections.Clear();
    }
}
