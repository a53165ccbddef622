/*
 * Edits a boolean property with a three-state check box. InstantiatedEditor builds the box once
 * and hands it over as editCtl, FillEditorContent loads a value into it, a click writes back
 * through Value, and GetDisplayValue turns a value into one of two fixed labels. The isInit flag
 * is shared between loading and the change handler so that a programmatic load is not written
 * back.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using System.Collections.Generic;
using GARVELIO.MelveRel.Property.Editors;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Editor
{
    public class CheckBoxEditor : PropertyEditor
    {
        private ComboBox comboBox;
        private CheckBox checkBox;

        private bool isInit = false;

        public override void InstantiatedEditor()
        {
            if (checkBox == null)
            {
                checkBox = new CheckBox();
                checkBox.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
                checkBox.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                // Three states are allowed, but the handler stores the null (indeterminate) state
                // as false, so a click only ever gives Value true or false.
                checkBox.IsThreeState = true;
                if (this.Value != null)
                {
                    // Value's text must be accepted by bool.Parse, such as "True" or "false"; any
                    // other text throws here.
                    checkBox.IsChecked = bool.Parse(this.Value?.ToString());
                }
                checkBox.IsCheckedChanged += (sender, e) =>
                {
                    if (isInit)
                    {
                        return;
                    }

                    var chk = sender as CheckBox;
                    if (chk != null)
                    {
                        this.Value = chk.IsChecked ?? false;
                    }
                };

            }
            this.editCtl = checkBox;
        }
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                this.Value = comboBox.SelectedItem.ToString() == "是" ? true : false;
            }
        }
        public override List<DisplayModel> GetDisplayValue(object val)
        {

            // Null or non-boolean text leaves setValue false and shows the second label; only
            // "true" in any letter case gives the first.
            bool.TryParse(val?.ToString(), out bool setValue);

            return new List<DisplayModel>()
            {
                new DisplayModel()
                {
                    Text =  setValue ? "是" :"否"
                }
            };
        }
        public override void FillEditorContent(object val)
        {
            // Must run after InstantiatedEditor has created checkBox; the flag makes the handler
            // skip the IsCheckedChanged raised by the assignment below.
            isInit = true;
            bool.TryParse(val?.ToString(), out bool setValue);
            checkBox.IsChecked = setValue;
            isInit = false;
        }
    }
}
