/*
 * Edits a real-number property in a single TextBox that filters what can be typed or pasted. Typed
 * text is checked one character at a time against the current box content, and pasted text against
 * a number pattern. Enter commits the text to Value, and losing focus resets the box to Value, so
 * edits not confirmed with Enter are discarded.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GARVELIO.MelveRel.PubControl.Legend.PropertyTestEditors
{
    /// <summary>
    ///  实数属性编辑器
    /// </summary>
    public class PropertyTestRealEditor : PropertyTestEditor
    {
        TextBox textBox;
       
        public override void InstantiatedEditor()
        {
            // The box and its handlers are created only once, so a repeated call reuses the same
            // box without attaching the handlers twice.
            if (textBox == null)
            {
                textBox = new TextBox();
                textBox.PastingFromClipboard += RealTextBox_Pasting;
                textBox.KeyDown += TextBox_KeyDown;
                textBox.LostFocus += TextBox_LostFocus;
                textBox.AddHandler(TextBox.TextInputEvent, RealTextBox_TextInput, RoutingStrategies.Tunnel);
            }
            editCtl = textBox;
        }
        public override List<AdornmentDisplayModel> GetDisplayValue(object val)
        {
            return new List<AdornmentDisplayModel>()
            {
                new AdornmentDisplayModel()
                {
                    Text = val?.ToString()
                }
            };
        }
        public override void FillEditorContent(object val)
        {
          
            textBox.Text = val?.ToString();
        }
        /// <summary>
        /// Works on the sender rather than the field; a null Value leaves the box empty.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
             (sender as TextBox).Text=Value?.ToString(); // 恢复原始值
        }
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Both the logical key and the physical key must be Enter, so keypad Enter, whose
            // physical key is NumPadEnter, does not commit; the text goes to Value as typed, with
            // no further check.
            var text = (sender as TextBox);
            // 检查 Enter 键
            if (text != null && e.Key ==  Avalonia.Input.Key.Enter && e.PhysicalKey == PhysicalKey.Enter)
            {
                Value = text.Text;
            }

        }
        private void RealTextBox_TextInput(object? sender, TextInputEventArgs e)
        {  
            // The tunnelling handler sees the text before the box inserts it; setting Handled
            // blocks the whole input if IsReal flags any character in it.
            e.Handled = IsReal(e.Text,(sender as TextBox)?.Text); // 阻止字母的输入
        }
        private async void RealTextBox_Pasting(object? sender, RoutedEventArgs e)
        {
            // The default paste is blocked; the clipboard text is inserted only if it is a number.
            e.Handled = true;
            // Without a top-level window or clipboard, text stays null and nothing is pasted.
            var clipboard = TopLevel.GetTopLevel(textBox)?.Clipboard;
            string? text = clipboard == null ? null : await clipboard.GetTextAsync();
            if (text != null && IsTextAllowed(text))
            {
                // Assigning SelectedText replaces the current selection, or inserts at the caret
                // when nothing is selected. Pasted text skips the per-character checks, so "1.2.3"
                // is accepted.
                textBox.SelectedText = text;
            }
        }
        /// <summary>
        /// Returns true when the text holds a number-shaped run.
        /// </summary>
        static bool IsTextAllowed(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;
            // The pattern is not anchored, so IsMatch succeeds on "abc1" as well as on "1.5e-3",
            // while "abc" fails.
            Regex regex = new Regex("[+-]?([0-9]*[.])?[0-9]+([eE][+-]?[0-9]+)?");
            return regex.IsMatch(text);
        }
        /// <summary>
        /// Returns true, meaning reject, as soon as any character of the input would be refused;
        /// empty or null input is never refused.
        /// </summary>
        private bool IsReal(string str,string text)
        {
            if(!string.IsNullOrEmpty(str))
            {
                foreach (Char c in str.ToCharArray())
                {
                    if (IsReal(c, text))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns true when keyChar must be refused. It judges against the whole current text, not
        /// the caret position or the selection.
        /// </summary>
        private bool IsReal(char keyChar,string text)
        {
              text = text ?? string.Empty;
              if (!char.IsDigit(keyChar) && keyChar != '\b' && keyChar != '.' && keyChar != '-')//只能输入数字、'-' 和 '.'
              {
                return true;
              }
              else if (keyChar == '-' && text != "")
              {
                  // Minus is accepted only in an empty box, so "5" followed by "-" is refused;
                  // with all text selected the box is still non-empty, so the minus is refused
                  // then too.
                  return true;
              }
              else if (keyChar == '.' && text == "")//'.'不能作为开头
              {
                  return true;
              }
              else if (keyChar == '.' && text.IndexOf('.') != -1)
              {
                  // A second dot is refused: "3.1" followed by "." is blocked.
                  return true;
              }
              else if (keyChar != '.' && text == "0" && keyChar != '\b')//非'.'开头
              {
                  // A lone "0" accepts only "." or backspace next, so "0" then "5" is refused,
                  // while "0" then "." gives "0.".
                  return true;
              }
              else if (text == "-" && keyChar == '.')//如果为-，不能再输入'.'
              {
                  return true;
              }
              return false;      
        }
    }
}
