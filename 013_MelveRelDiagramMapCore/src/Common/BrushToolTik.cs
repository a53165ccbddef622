/*
 * Holds one shared solid brush, built once from ConstantDefine.SelectedMarkFillColor.
 */
using Avalonia;
using Avalonia.Media;

namespace MelveRel.DiagramMap.Core.Common
{
    public class BrushToolTik
    {
        public BrushToolTik()
        {

        }

        public static Brush SelectedFillBrush = new SolidColorBrush(ConstantDefine.SelectedMarkFillColor);
    }
}
