/*
 * Edits a boolean style value through a checkbox and writes the checked state back to Value
 * whenever the user toggles it. FillEditorContent parses the incoming value's text into a bool and
 * sets the checkbox while isInit is raised, so the change handler ignores that update instead of
 * echoing it back. GetDisplayValue parses the value the same way and shows "是" for true and "否"
 * otherwise.
 */
using Avalonia.Controls;
using Avalonia.Input;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.PubControl;

namespace GARVELIO.MelveRel.Property.StyleEditors
{
    public class StyleBooleanEditor : StyleEditor
    {
        private ComboBox comboBox = null!;
        private CheckBox checkBox = null!;

        /// <summary>
        /// True only while FillEditorContent sets the checkbox; the IsCheckedChanged handler
        /// returns early meanwhile.
        /// </summary>
        private bool isInit = false;
        public override void InstantiatedEditor()
        {
            // The checkbox and its handler are created once, and later calls only reassign
            // editCtl.
            if (checkBox == null)
            {
                checkBox = new CheckBox();
                checkBox.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
                checkBox.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                checkBox.IsCheckedChanged += (sender, e) =>
                {
                    if (isInit)
                    {
                        return;
                    }
                    if (sender is CheckBox cb)
                    {
                        // An indeterminate (null) state is stored as false.
                        this.Value = cb.IsChecked ?? false;
                    }
                };
            }

            this.editCtl = checkBox;
        }
        private void ComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cb)
            {
                this.Value = cb.SelectedItem.ToString() == "是" ? true : false;
            }
        }
        private void CheckBox_IsCheckedChanged(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (sender is CheckBox cb)
            {
                if (cb.IsChecked != null)
                {
                    this.Value = cb.IsChecked;
                }
            }
        }
        public override void FillEditorContent(object? val)
        {
            isInit = true;
            // TryParse leaves v false for null or for text that is not a boolean literal, so such
            // input unchecks the box.
            bool.TryParse(val?.ToString(), out var v);
            checkBox.IsChecked = v;
            isInit = false;
        }

        public override List<DisplayModel> GetDisplayValue(object? val)
        {
            bool.TryParse(val?.ToString(), out var v);
            return [
                new DisplayModel(){
                    Text= v ? "是" : "否"
                }
                ];
        }
    }
}
