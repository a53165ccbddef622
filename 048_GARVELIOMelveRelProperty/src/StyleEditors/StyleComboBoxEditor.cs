/*
 * Edits a string style value chosen from a drop-down whose items come from
 * SchemaProperty.ControlFill, split on ';'. The list is filled on the first FillEditorContent call
 * that finds it empty. The incoming value's text is then selected and the drop-down is opened.
 * Choosing an item writes its text back to Value, and GetDisplayValue shows the value's text
 * unchanged.
 */
using Avalonia.Controls;
using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Property.Editors;

namespace GARVELIO.MelveRel.Property.StyleEditors
{
    /// <summary>
    /// combobox编辑器
    /// </summary>
    public class StyleComboBoxEditor : StyleEditor
    {
        private ComboBox comboBox = null!;

        public override void InstantiatedEditor()
        {
            if (comboBox == null)
            {
                comboBox = new ComboBox();
                comboBox.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;
                comboBox.SelectionChanged += ComboBox_SelectionChanged;
            }

            this.editCtl = comboBox;
        }

        private void ComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            // A cleared selection leaves Value as it was.
            if (sender is ComboBox cb && cb.SelectedItem != null)
            {
                this.Value = cb.SelectedItem.ToString();
            }
        }
        public override void FillEditorContent(object? val)
        {
            // Items are loaded only once, so later ControlFill changes are not reflected in the
            // list.
            if (comboBox.Items.Count == 0)
            {
                if (SchemaProperty.ControlFill != null)
                {
                    List<string> list = GeneralExtensionClass.ToListBySplit(SchemaProperty.ControlFill, ';').ToList();
                    foreach (var item in list)
                    {
                        // An entry repeated in ControlFill is added only once.
                        if (!comboBox.Items.Contains(item))
                        {
                            comboBox.Items.Add(item);
                        }
                    }
                }
            }
            if (comboBox.Items.Count > 0)
            {
                comboBox.SelectedItem = val?.ToString();
                // The list opens as soon as a value is loaded, provided it has at least one item.
                comboBox.IsDropDownOpen = true;
            }
        }

        public override List<DisplayModel> GetDisplayValue(object? val)
        {
            return
            [
                new DisplayModel(){
                    Text= val?.ToString()
                }
            ];
        }
    }
}
