/*
 * Edits an integer property as a text box that accepts only ASCII digits, whether typed or pasted.
 * The text is copied to Value when the box loses focus, and only if it differs from the current
 * value's text, so Value holds text rather than a number. FillEditorContent loads text without
 * writing it back.
 */
using Avalonia.Controls;
using Avalonia;
using Avalonia.Layout;
using Avalonia.Media;
using System.Collections.Generic;
using GARVELIO.MelveRel.Property.Editors;
using System.Text.RegularExpressions;
using Avalonia.Input;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Editor
{
    /// <summary>
    /// 整数输入编辑器
    /// </summary>
    public class IntNumberEditor : PropertyEditor
    {
        private TextBox textBox;
        
        public override void InstantiatedEditor()
        {
            if (textBox == null)
            {
                textBox = new TextBox();
                // Tunnel routing runs the filter before the text box inserts the typed text, so
                // setting Handled there drops the input.
                textBox.AddHandler(InputElement.TextInputEvent, IntegerTextBox_TextInput, Avalonia.Interactivity.RoutingStrategies.Tunnel);
                textBox.PastingFromClipboard += IntegerTextBox_Pasting;
                textBox.LostFocus += IntegerTextBox_LostFocus;
            }

            this.editCtl = textBox;
        }

        public override List<DisplayModel> GetDisplayValue(object val)
        {
            return new List<DisplayModel>()
            {
                new DisplayModel()
                {
                    Text = val?.ToString()
                }
            };
        }

        void IntegerTextBox_LostFocus(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Example: Value 12 and text "12" write nothing, while an emptied box writes its empty
            // text.
            if (textBox.Text != Value?.ToString())
            {
                Value = textBox.Text;
            }
        }

        /// <summary>
        /// Example: typing "7" passes, while "a" or "-" is dropped, so a negative number cannot be
        /// typed.
        /// </summary>
        void IntegerTextBox_TextInput(object sender, TextInputEventArgs e)
        {
            // 允许输入的字符串是整数
            e.Handled = !IsTextAllowed(e.Text);
        }

        async void IntegerTextBox_Pasting(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // The default paste is blocked; the clipboard text is inserted only if it is digits.
            e.Handled = true;
            var clipboard = TopLevel.GetTopLevel(textBox)?.Clipboard;
            string? text = clipboard == null ? null : await clipboard.GetTextAsync();

            // 如果文本不是整数，则阻止粘贴操作
            if (text != null && IsTextAllowed(text))
            {
                // Example: "345" on the clipboard replaces the selected text, while "12a" is
                // discarded.
                textBox.SelectedText = text;
            }
        }

        private static bool IsTextAllowed(string text)
        {
            // Null or empty text counts as not allowed, so an empty input or paste is rejected.
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            // Any non-digit character makes the pattern match; only 0 to 9 count as digits.
            Regex regex = new Regex(@"[^0-9]+");  // 匹配非数字字符
            return !regex.IsMatch(text);
        }

        public override void FillEditorContent(object? val)
        {
            // Loading does not set Value; LostFocus later compares the edited text against it.
            textBox.Text = val?.ToString();
        }

    }
}
