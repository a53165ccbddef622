/*
 * Edits a numeric property as text in a TextBox that accepts only the digits 0 to 9. Typed text is
 * filtered before the box handles it and pasting is intercepted, so "-5" or "1.5" cannot be
 * entered. The text is written to Value, unparsed, only when Enter is pressed or the box loses
 * focus, not on every keystroke.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GARVELIO.MelveRel.PubControl.Legend.PropertyTestEditors
{
    public class PropertyTestIntegerEditor : PropertyTestEditor
    {
        TextBox textBox;
        public override void InstantiatedEditor()
        {
            if (textBox == null)
            {
                textBox = new TextBox();
                textBox.PastingFromClipboard += IntegerTextBox_Pasting;
                // Tunnel routing makes this handler run before the TextBox inserts the text, so
                // marking the event handled stops the insert.
                textBox.AddHandler(InputElement.TextInputEvent, IntegerTextBox_TextInput, RoutingStrategies.Tunnel);
                textBox.KeyDown += TextBox_KeyDown;
                textBox.LostFocus += TextBox_LostFocus;
            }
            editCtl = textBox;
        }

        private void TextBox_LostFocus(object? sender, RoutedEventArgs e)
        {
            // Empty text becomes an empty string value, which SetValue treats as not applied.
            Value = (sender as TextBox)?.Text;
        }

        private void TextBox_KeyDown(object? sender, KeyEventArgs e)
        {
            // Both the logical key and the physical key must be Enter for the text to be
            // committed.
            if (sender is TextBox tb && e.Key == Avalonia.Input.Key.Enter && e.PhysicalKey == PhysicalKey.Enter)
            {
                Value = tb.Text;
            }
        }

        public override List<AdornmentDisplayModel> GetDisplayValue(object val)
        {
            return new List<AdornmentDisplayModel>()
            {
             new AdornmentDisplayModel(){ Text = val?.ToString()}
            };
        }

        private void IntegerTextBox_TextInput(object sender, TextInputEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        private async void IntegerTextBox_Pasting(object sender, RoutedEventArgs e)
        {
            // The check uses the clipboard contents being pasted; allowed text is inserted here.
            e.Handled = true; // 阻止粘贴非整数文本  
            // Without a top-level or a clipboard nothing is pasted; allowed text replaces the
            // selection or goes in at the caret.
            var clipboard = TopLevel.GetTopLevel(textBox)?.Clipboard;
            string? text = clipboard == null ? null : await clipboard.GetTextAsync();
            if (text != null && IsTextAllowed(text))
            {
                textBox.SelectedText = text;
            }
        }
        private static bool IsTextAllowed(string text)
        {
            // Empty input is refused, as is any text containing a character outside 0 to 9.
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            Regex regex = new Regex("[^0-9]+"); // 只允许整数输入  
            return !regex.IsMatch(text);
        }

        public override void FillEditorContent(object val)
        {
            // A null value clears the box.
            textBox.Text = val?.ToString();
        }
    }
}
