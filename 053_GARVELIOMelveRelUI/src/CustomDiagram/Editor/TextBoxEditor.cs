/*
 * A plain text box editor for string properties. It fills the box from the value, writes the text
 * back to Value on lost focus, and displays the value as its string. InitDefaultValue flattens
 * array-valued "Names" properties into one comma-separated string, so the text box always starts
 * from a string.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.Property.Editors;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Editor
{
    public class TextBoxEditor : PropertyEditor
    {
        private TextBox textBox;
        public override void InstantiatedEditor()
        {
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
            if (box.Text != Value)
            {
                Value = box.Text;
            }
        }
        public override void FillEditorContent(object val)
        {
            textBox.Text = val?.ToString();
        }
        /// <summary>
        /// Unlike the base method, a missing key yields an empty string, and there is no special
        /// case for "owner".
        /// </summary>
        public override void InitDefaultValue()
        {
            string strValue = string.Empty;
            if (MainDataDic.TryGetValue(name, out var value))
            {
                // Any name containing "Names" expects a string array; any other type gives an
                // empty string.
                if (name.Contains("Names"))
                {
                    var arr = value.PropertyValue as string[];
                    string strVal = string.Empty;
                    if (arr != null && arr.Length > 0)
                    {
                        foreach (var item in arr)
                        {
                            strVal += item + ",";
                        }
                        // TrimEnd removes every trailing comma. ["A","B"] becomes "A,B", and
                        // ["A","B,"] also becomes "A,B".
                        strValue = strVal.TrimEnd(',');
                    }
                }
                else
                {
                    // A null PropertyValue makes newValue null rather than empty.
                    strValue = value.PropertyValue?.ToString();
                }

            }
            newValue = strValue;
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
    }
}
