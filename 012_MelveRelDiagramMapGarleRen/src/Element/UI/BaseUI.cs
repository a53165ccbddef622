/*
 * Base rectangle for simple UI elements: it turns off go-to-mark and, once created in a diagram,
 * resets its text's font style to Normal through the diagram.
 */
using MelveRel.DiagramMap.Core.Interface;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Model.Shape;

namespace MelveRel.DiagramMap.GarleRen.Element.UI;

public class BaseUI : Rectangle
{
    public BaseUI()
    {
        AllowGotoMark = false;
    }

    public override void CreatedElement(IDiagram dgm)
    {
        base.CreatedElement(dgm);
        if (TextMeta is not null)
        {
            dgm.UpdateValue(TextMeta, TextMeta.FontPattern, nameof(TextMeta.FontPattern.FontStyle), FontStyle.Normal, false);
        }
    }
}
