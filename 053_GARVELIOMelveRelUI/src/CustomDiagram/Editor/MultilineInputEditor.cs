/*
 * A free-text property editor built on a wrapping TextBox. The text is committed to Value on Enter
 * or when focus leaves the box, and both display and fill use the value's string form.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Interactivity;
using GARVELIO.MelveRel.Property.Editors;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Editor
{
    public class MultilineInputEditor : PropertyEditor
    {
        TextBox txtBox;

        public override void InstantiatedEditor()
        {
            txtBox = new TextBox()
            {
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center
            };

            txtBox.KeyDown += TxtBox_KeyDown;
            txtBox.LostFocus += TxtBox_LostFocus;
            editCtl = txtBox;
        }

        private void TxtBox_KeyDown(Object? sender, KeyEventArgs e)
        {
            // Both the logical and the physical key must be Enter, so keypad Enter does not commit
            // here; losing focus still does.
            if (sender is TextBox _txtBox
                && e.Key == Avalonia.Input.Key.Enter
                && e.PhysicalKey == Avalonia.Input.PhysicalKey.Enter)
            {
                Value = _txtBox.Text;
            }
        }

        private void TxtBox_LostFocus(Object? sender, RoutedEventArgs e)
        {
            Value = (sender as TextBox).Text;
        }

        /// <summary>
        /// Always exactly one row, whose text is null when val is null.
        /// </summary>
        public override List<DisplayModel> GetDisplayValue(Object val)
        {
            return new List<DisplayModel>() {
                new DisplayModel() {
                    Text = val?.ToString()
                }
            };
        }

        public override void FillEditorContent(Object val)
        {
            txtBox.Text = val?.ToString();
        }
    }
}
