/*
 * Value receives the box's text as a string; the text is not parsed as a number.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Collections.Generic;
using GARVELIO.MelveRel.Property.Editors;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Editor
{
    /// <summary>
    /// Plain text box for real values; the text is written back when focus leaves the box.
    /// </summary>
    public class RealTypeEditor : PropertyEditor
    {
        private TextBox textBox;
        public override void InstantiatedEditor()
        {
            // The box is created once, so repeated calls reuse it without attaching a second
            // LostFocus handler.
            if (textBox == null)
            {
                textBox = new TextBox();
                textBox.LostFocus += TextBox_LostFocus;
            }

            editCtl = textBox;
        }
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var box = sender as TextBox;
            // Compares against Value's string form. With Value 1.5 formatted as "1.5", unchanged
            // text causes no write, but text "1.50" stores the string "1.50".
            if (box.Text != Value?.ToString())
            {
                Value = box.Text;
            }
        }
        public override List<DisplayModel> GetDisplayValue(object val)
        {
            return new List<DisplayModel>
            {
                new DisplayModel
                {
                    Text=val?.ToString()
                }
            };
        }
        public override void FillEditorContent(object val)
        {
            textBox.Text = val?.ToString();
        }
    }
}
