/*
 * Avalonia TextBox subclass with an empty constructor and no added members or behavior.
 */
using MelveRel.DiagramMap.Core.Common;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace MelveRel.DiagramMap.Core.Controls
{
    public class AutoResizeTextBox: TextBox
    {
        public AutoResizeTextBox() {
 
        }
    }
}
