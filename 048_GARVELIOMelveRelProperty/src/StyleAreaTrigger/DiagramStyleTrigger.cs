/*
 * Applies one changed diagram-level style setting, chosen by the definition's Name, to the given
 * Diagram canvas; Key returns "diagram". Every boolean setting reads one shared parse of the new
 * text, while colour and integer settings take effect only when their text parses. Owner and
 * header settings go through the GlobalInterfaceController singleton instead of the canvas, and
 * oldValue is never read.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.DiagramMap.Core;
using Avalonia.Media;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.Property.StyleAreaTrigger;

public class DiagramStyleTrigger : BaseStyleTrigger
{
    public override string Key => "diagram";
    public override bool RefreshMapByStyleValueChanged(Diagram Canvas, object obj, ElementStyleDefinition styleDefinition, string newValue,
        string oldValue)
    {
        // Parsed once before the switch, so non-boolean settings such as GridSize simply leave it
        // unused.
        bool value;
        // A failed parse sets value to false, so any text other than "true" or "false"
        // (case-insensitive) switches the boolean settings off.
        bool.TryParse(newValue,out value);
        switch (styleDefinition.Name)
        {
            case "ShowOwner":
                // Owner info changes only for a MapSetModel; any other object is silently ignored.
                if (obj is MapSetModel mapSetModel)
                {
                    GlobalInterfaceController.Instance().MainViewOperate.SetDiagramOwnerInfo(mapSetModel, value);
                }
                break;
            case "ShowGrid":
                Canvas.ShowGrid = value;
                break;
            case "BackgroundColor":
                // Text that is not a colour leaves the background unchanged.
                if (Color.TryParse(newValue, out Color backColor))
                {
                    Canvas.CanvasBackColor = backColor;
                }
                break;
            case "SnapShapesToGrid":
                Canvas.SnapShapesToGrid = value;
                break;
            case "GridSize":
                // Non-integer text such as "" or "10.5" leaves the grid size unchanged.
                if (int.TryParse(newValue, out int gridSize))
                {
                    Canvas.GridSize = gridSize;
                }
                break;
            case "PenColor":
                if (Color.TryParse(newValue, out Color penColor))
                {
                    Canvas.BorderColor = penColor;
                }
                break;
            case "LineWidth":
                if (int.TryParse(newValue, out int lineWidth))
                {
                    Canvas.BorderSize = lineWidth;
                }
                break;
            case "ShowDiagramFrame":
                Canvas.ShowBorder = value;
                break;
            // All these header-related settings share one refresh, which receives no new value and
            // rebuilds the header as a whole.
            case "ShowDiagramName":
            case "ShowContextName":
            case "ShowDiagramType":
            case "ShowContextType":
            case "ShowContextKind":
            case "TextColor":
            case "TextFont":
            case "ShowAbbreviatedType":
                GlobalInterfaceController.Instance().DiagramOperate.ResetDiagramHeaderInfo();
                break;
            case "Autosize":
                Canvas.AutoAdjustsize = value;
                break;
            case "UseRoundedCorners":
                Canvas.IsCornerRound = value;
                break;
            case "EnableLineJumpTo":
                Canvas.AllowLineIntersectPattern = value;
                break;
            case "ShowDiagramInfo":
                break;
        }
        // True comes back for every name, including unknown ones.
        return true;
    }
}
