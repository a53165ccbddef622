/*
 * Applies a changed style value to a diagram element that is not a shape, choosing the setter by
 * the style definition's name. Colors and booleans are parsed from the new value text, and font
 * names are passed through unchanged. A recognized name returns true even when the value fails to
 * parse and nothing is set.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using Avalonia.Media;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.Property.StyleAreaTrigger;

/// <summary>
/// Basic (face) styles of elements that are not shapes, such as ports. StyleTriggerServiceProxyer
/// offers "基础（面）" changes to this handler after ShapeStyleTrigger, which only applies them to
/// IShape elements; here the element-wide settings that every IElement supports are applied.
/// Unknown names and non-element objects return false.
/// </summary>
public class AdditionalStyleTrigger : BaseStyleTrigger
{
    public override string Key => "additional";

    public override bool RefreshMapByStyleValueChanged(Diagram Canvas, object obj, ElementStyleDefinition styleDefinition, string newValue, string oldValue)
    {
        // IShape objects return false even for known names.
        if (obj is IElement ele && !(obj is IShape))
        {
            switch (styleDefinition.Name)
            {
                case "TextColor":
                    // Color.TryParse accepts hex strings such as "#FF0000" and named colors; other
                    // text leaves the font color unchanged.
                    if (Color.TryParse(newValue, out var fontColor))
                    {
                        ele.SetFontColor(fontColor);
                    }
                    return true;
                case "TextFont":
                    ele.SetFontName(newValue);
                    return true;
                case "HeaderInBold":
                    // bool.TryParse ignores case, so "True" and "false" both parse; other text
                    // leaves the style unchanged.
                    if (bool.TryParse(newValue, out var inBold))
                    {
                        // Only the Bold flag changes: true ORs it into the current flags and false
                        // masks it out, so all other font style flags are kept.
                        AvaloniaFontStyle fontStyle = ele.GetFontStyle();
                        ele.SetFontStyle(inBold ? (fontStyle | AvaloniaFontStyle.Bold) : (fontStyle & ~AvaloniaFontStyle.Bold));
                    }
                    return true;
                case "StereotypeColor":
                    if (Color.TryParse(newValue, out var stereotypeFontColor))
                    {
                        ele.SetStereotypeFontColor(stereotypeFontColor);
                    }
                    return true;
                case "StereotypeFont":
                    ele.SetStereotypeFontName(newValue);
                    return true;
                case "ShowConstraint":
                    // Like HeaderInBold, both show switches act only on text that bool.TryParse
                    // accepts.
                    if (bool.TryParse(newValue, out var isShowConstraint))
                    {
                        ele.SetConstraintShow(isShowConstraint);
                    }
                    return true;
                case "ShowTaggedValues":
                    if (bool.TryParse(newValue, out var isShowTaggedValue))
                    {
                        ele.SetTagValueShow(isShowTaggedValue);
                    }
                    return true;
                default:
                    break;
            }
        }
        return false;
    }
}
