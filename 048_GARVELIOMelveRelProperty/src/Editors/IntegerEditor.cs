/*
 * Edits integer-like properties with a single text box that only lets ASCII digits in by typing or
 * pasting. The text, kept as a string, is committed to Value on Enter or when focus is lost. For a
 * property named "size", the display text is a count computed from element lines rather than the
 * stored value.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.Property.Editors
{
    public class IntegerEditor : GridEditor
    {
        private TextBox textBox;

        public override void InstantiatedEditor()
        {
            // The text box and its handlers are created only once, so calling this again reuses
            // the same control without attaching the handlers twice.
            if (textBox == null)
            {
                textBox = new TextBox();
                textBox.PastingFromClipboard += IntegerTextBox_Pasting;
                // The handler is attached on the tunnel route so it runs before the TextBox
                // inserts the text. Marking the event handled drops the input.
                textBox.AddHandler(InputElement.TextInputEvent, IntegerTextBox_TextInput, Avalonia.Interactivity.RoutingStrategies.Tunnel);
                textBox.KeyDown += TextBox_KeyDown;
                textBox.LostFocus += TextBox_LostFocus;
            }
            editCtl= textBox;
        }


        private void TextBox_LostFocus(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Whatever text is present is committed, including an empty string after the user
            // deletes every digit.
            Value = (sender as TextBox)?.Text;
        }

        private void TextBox_KeyDown(object sender, Avalonia.Input.KeyEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // Both the logical key and the physical key must be Enter for the text to commit
                // here.
                if (e.Key == Avalonia.Input.Key.Enter && e.PhysicalKey == PhysicalKey.Enter)
                {
                    Value = textBox.Text;
                }
            }
        }

        public override List<DisplayModel> GetDisplayValue(object val)
        {
            // This applies only when the property name is "size", the element access service is
            // available and the main data has at least one element item. The count covers lines of
            // the first item whose ElementType matches the fixed code, so three matching lines
            // display as "3".
            if (name == "size" &&
                DataAccessService.GetProxy().GetService<IElementAccess>(out var element) &&
                element.GetMainElementItems((MainData as DataProperty).Id) is { Count: > 0 } items &&
                items[0] is { } item)
            {
                return
                [
                    new DisplayModel()
                    {
                        Text = element.GetAllLineByElement(item).Where(o=>o.ElementType== "10622").Count().ToString()
                    }
                ];
            }
            return
            [
                    new DisplayModel()
                    {
                        Text = val?.ToString()
                    }
            ];
        }

        private void IntegerTextBox_TextInput(object sender, TextInputEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        private async void IntegerTextBox_Pasting(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // The default paste is blocked; the clipboard contents are checked and inserted only if they are digits.
            e.Handled = true;
            var clipboard = TopLevel.GetTopLevel(textBox)?.Clipboard;
            var text = clipboard == null ? null : await clipboard.GetTextAsync();
            if (text != null && IsTextAllowed(text))
            {
                textBox.SelectedText = text;
            }
        }

        /// <summary>
        /// Null or empty text is rejected. Otherwise the regex looks for any run of non-digits, so
        /// "123" passes while "12a", "-5" and "1.0" fail.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            return !regex.IsMatch(text);
        }

        public override void FillEditorContent(object val)
        {
            textBox.Text = val?.ToString();
            // Focusing is posted at Render priority so it runs after the current update. It places
            // the caret at the end of the text with nothing selected.
            if(textBox.IsVisible&& textBox.IsEnabled)
            {
                Dispatcher.UIThread.Post(() =>
                {
                    textBox.Focus();
                    textBox.SelectionStart = textBox.Text?.Length ?? 0;
                    textBox.SelectionEnd = textBox.SelectionStart;
                }, DispatcherPriority.Render);
            }
        }

        void bam()
        {
            textBox.Focus();
            textBox.SelectionStart = textBox.Text?.Length ?? 0;
            textBox.SelectionEnd = textBox.SelectionStart;
        }
    }
}
