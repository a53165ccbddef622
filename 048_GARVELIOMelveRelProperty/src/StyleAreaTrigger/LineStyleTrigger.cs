/*
 * Applies one changed line style setting to a diagram element, but only when the object is an
 * ILine; for any other object it changes nothing and still returns true. The definition's Name
 * picks the setting, and each text value is parsed first, so an unparseable value leaves that
 * setting unchanged. ConstraintTextMode is the exception: it ignores the new text, rebuilds the
 * constraint caption from the element's data and element items, and passes it back through
 * RefreshMapElement. Canvas and oldValue are not read.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia.Media;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.Property.StyleAreaTrigger;

public class LineStyleTrigger : BaseStyleTrigger
{
    public override string Key => "line";
    
    public override bool RefreshMapByStyleValueChanged(global::MelveRel.DiagramMap.Core.Views.Diagram Canvas, object obj, ElementStyleDefinition styleDefinition, string newValue,
        string oldValue)
    {
        // Every change below requires the ILine cast; anything else falls through to return true.
        if (obj is ILine line)
        {
            switch (styleDefinition.Name)
            {
                    case "PenColor":
                        if(Color.TryParse(newValue,out Color color))
                            line.LinePattern.LineColor = color;
                        break;
                    case "TextColor":
                        if(Color.TryParse(newValue,out Color textColor))
                            line.SetFontColor(textColor);
                        break;
                    case "TextFont":
                        line.SetFontName(newValue);
                        break; 
                    case "PathStyle":
                        // Only the three exact texts map to Straight, Bezier and Broken; any other
                        // text, including empty, gives Polygon.
                        if (newValue == "直线")
                            line.SetLineType(LineType.Straight);
                        else if (newValue == "贝塞尔线")
                            line.SetLineType(LineType.Bezier);
                        else if (newValue == "折线")
                            line.SetLineType(LineType.Broken);
                        else
                            line.SetLineType(LineType.Polygon);
                        break;
                    case "ShowName":
                        // The setting changes only when the text parses as a boolean; other text
                        // leaves the current visibility.
                        if(bool.TryParse(newValue,out bool showName))
                        line.SetTextVisible(showName);
                        break;
                    case "ShowTaggedValues":
                        if(bool.TryParse(newValue,out bool showProperty))
                        line.SetTagValueShow(showProperty);
                        break;
                    case "ShowConstraint":
                        if(bool.TryParse(newValue,out bool showConstrain))
                            line.SetConstraintShow(showConstrain);
                        break; 
                    case "ConstraintTextMode":
                        // The object must also be an IElement, and both item lookups must succeed,
                        // or no refresh happens.
                        if (obj is IElement element)
                        {
                            if (element.TryGetDataItem(out var dataItem) &&
                                element.TryGetElementItem(out var elementItem))
                            {
                                // The returned tuple's two items become the PropertyItem's second
                                // and third arguments, with an empty string as the first.
                                var valueTuple =
                                    ExtendMethodService.GetDisplayCaptionOfAssociatedConstraint(dataItem,
                                        elementItem, true);
                                element.RefreshMapElement(MapRefreshFirstType.Element, MapRefreshSecondType.ShowContent,
                                    new PropertyItem("", valueTuple.Item1, valueTuple.Item2));
                            }
                        }
                        break; 
                    case "LineWidth":
                        // Only whole numbers apply; "2.5" leaves the width unchanged.
                        if(int.TryParse(newValue,out int lineWidth))
                           line.LinePattern.LineWidth = lineWidth;
                        break;
                    case "RoundedCorners":
                        if(bool.TryParse(newValue,out bool roundCorner))
                            line.IsRoundedCorner = roundCorner;
                        break; 
                    case "ShowStereotypes":
                        // True shows stereotypes with ShowFree, false hides them all; either way
                        // the second argument is false.
                        if(bool.TryParse(newValue,out bool showStereotype))
                            line.SetStereotypeVisibleStyle(showStereotype? StereotypeVisibleStyle.ShowFree : StereotypeVisibleStyle.HideAll, false);
                        break;
                    case "FillColor":
                        Color.TryParse(newValue, out _);
                        break;
                    case "UseFillColor":
                        bool.TryParse(newValue, out _);
                        break;
                }
        }

        // The result is true whether or not any setting was applied.
        return true; 
    }
}
