/*
 * Edits a real-number property in a single TextBox and commits the text to Value when the box
 * loses focus or Enter is pressed. Typed characters are filtered by a tunnelling TextInput handler
 * that runs the IsReal checks against the current text. Pasting is replaced by a clipboard read
 * that inserts only text passing IsTextAllowed. FillEditorContent loads the value and, when the
 * box is usable, schedules focus with the caret at the end.
 */
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;

namespace GARVELIO.MelveRel.Property.Editors
{
    /// <summary>
    /// 实数编辑器。
    /// </summary>
    public class RealEditor : GridEditor
    {
        /// <summary>
        /// 文本编辑器。
        /// </summary>
        private TextBox textBox;

        /// <summary>
        /// 初始化编辑器。
        /// </summary>
        public override void InstantiatedEditor()
        {
            // The box is created only once and later calls reuse it, so its handlers are attached
            // once and not stacked.
            if (textBox == null)
            {
                textBox = new TextBox();
                textBox.PastingFromClipboard += RealTextBox_Pasting;
                textBox.KeyDown += TextBox_KeyDown;
                textBox.LostFocus += TextBox_LostFocus;
                // Tunnel routing lets this handler see typed text before the TextBox inserts it;
                // setting Handled there drops the input.
                textBox.AddHandler(InputElement.TextInputEvent, RealTextBox_TextInput, RoutingStrategies.Tunnel);
            }
            editCtl = textBox;
        }

        /// <summary>
        /// 获取用于在只读状态下显示的值。
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public override List<DisplayModel> GetDisplayValue(object val)
        {
            return new List<DisplayModel>
            {
                new DisplayModel
                {
                    // A null value gives one model whose text is null.
                    Text = val?.ToString()
                }
            };

        }

        /// <summary>
        /// 填充编辑器内容。
        /// </summary>
        /// <param name="val"></param>
        public override void FillEditorContent(object val)
        {
            textBox.Text = val?.ToString();
            if (textBox.IsVisible && textBox.IsEnabled)
            {
                // Focusing is posted to the UI dispatcher at Render priority instead of running
                // inline.
                Dispatcher.UIThread.Post(() =>
                {
                    FocusAndMoveCaretToEnd();
                }, DispatcherPriority.Render);
            }
        }

        /// <summary>
        /// 文本框的失去焦点事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Value = ((TextBox)sender)?.Text;
        }

        private void FocusAndMoveCaretToEnd()
        {
            textBox.Focus();
            // The caret moves to the end of the text, for example 4 for "12.5" and 0 for null
            // text. Setting SelectionEnd equal to it leaves nothing selected.
            textBox.SelectionStart = textBox.Text?.Length ?? 0;
            textBox.SelectionEnd = textBox.SelectionStart;
        }

        /// <summary>
        /// 文本框的按键按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox currentTextBox = sender as TextBox;
            // Both the logical key and the physical key must be Enter, so a key that reports a
            // different physical key, such as keypad Enter, does not commit.
            if (currentTextBox != null && e.Key == Avalonia.Input.Key.Enter && e.PhysicalKey == PhysicalKey.Enter)
            {
                Value = currentTextBox.Text;
            }
        }

        /// <summary>
        /// 文本框的文本输入事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RealTextBox_TextInput(object sender, TextInputEventArgs e)
        {
            // IsReal returns true when the input must be rejected, so its result goes straight
            // into Handled.
            e.Handled = IsReal(e.Text, ((TextBox)sender)?.Text);
        }

        /// <summary>
        /// 粘贴
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void RealTextBox_Pasting(object sender, RoutedEventArgs e)
        {
            // The default paste is blocked; the clipboard contents are checked and inserted only if they are a number.
            e.Handled = true;
            // If no top level or clipboard is available, nothing is inserted.
            var clipboard = TopLevel.GetTopLevel(textBox)?.Clipboard;
            var text = clipboard == null ? null : await clipboard.GetTextAsync();
            if (text != null && IsTextAllowed(text))
            {
                // Assigning SelectedText replaces the current selection or inserts at the caret.
                // Pasted text is checked only by IsTextAllowed, not by IsReal's rules about the
                // existing text.
                textBox.SelectedText = text;
            }
        }

        /// <summary>
        /// 判断文本是否是有效的数字
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static bool IsTextAllowed(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            // The pattern has no anchors, so IsMatch succeeds if any part of the text is a number:
            // "2.5e-3" matches, and so does "x7".
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[+-]?([0-9]*[.])?[0-9]+([eE][+-]?[0-9]+)?"); //使用正则表达式匹配
            return regex.IsMatch(text);
        }

        /// <summary>
        /// 判断字符串是否为实数
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private bool IsReal(string str, string text)
        {
            // The whole input is rejected if any one character is rejected; for example, "1a"
            // fails on 'a'. Null or empty input is let through.
            if (!string.IsNullOrEmpty(str))
            {
                char[] chars = str.ToCharArray();
                foreach (char c in chars)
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
        /// 判断字符串是否为实数
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private bool IsReal(char keyChar, string text)
        {
            // The checks use the whole current text, not the caret position or selection.
            // Characters other than digits, backspace, '.' and '-' are always rejected. For
            // example: '-' is accepted on "" but rejected on "3"; '.' is rejected on "", on "1.2"
            // and on "-"; on "0" only '.' or backspace is accepted, so "05" cannot be typed.
            text = text ?? string.Empty;
            // 小数点、数字、以及退格键
            if (!char.IsDigit(keyChar) && keyChar != '\b' && keyChar != '.' && keyChar != '-')
            {
                return true;
            }
            // 文本非空时不接受负号键
            if (keyChar == '-' && text != "")
            {
                return true;
            }
            // 文本为空时不接受小数点键
            if (keyChar == '.' && text == "")
            {
                return true;
            }
            // 文本框已存在小数点时不接受小数点键
            if (keyChar == '.' && text.IndexOf('.') != -1)
            {
                return true;
            }
            // 文本为"0"时只接受小数点键与退格键
            if (keyChar != '.' && text == "0" && keyChar != '\b')
            {
                return true;
            }
            if (text == "-" && keyChar == '.')
            {
                return true;
            }
            return false;
        }

    }
}
