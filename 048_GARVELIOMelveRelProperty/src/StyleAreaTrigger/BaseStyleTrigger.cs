using MelveRel.DiagramMap.Core.Views;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.Property.StyleAreaTrigger;

/// <summary>
/// Common base of the style-area handlers registered with StyleTriggerServiceProxyer under their Key.
/// </summary>
public abstract class BaseStyleTrigger : IStyleTriggerService
{
    public abstract string Key { get; }

    public abstract bool RefreshMapByStyleValueChanged(Diagram Canvas, object obj, ElementStyleDefinition styleDefinition, string newValue, string oldValue);
}
