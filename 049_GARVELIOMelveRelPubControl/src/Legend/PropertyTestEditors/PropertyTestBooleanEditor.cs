/*
 * Edits a boolean property with a three-state CheckBox that is built once and reused. User clicks
 * write into Value, whose base setter updates the shared property dictionary and raises
 * EditorValueChanged. FillEditorContent reloads a stored value with isInit set, so that reload is
 * not echoed back as an edit. Stored values are read by parsing their text as a bool, so anything
 * other than "True" or "False" (case-insensitive) counts as false.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.PubControl.Legend.PropertyTestEditors
{
    public class PropertyTestBooleanEditor : PropertyTestEditor
    {
        ComboBox comboBox;
        CheckBox checkBox;

        /// <summary>
        /// True only while FillEditorContent sets the box, so the change handler ignores that
        /// programmatic update.
        /// </summary>
        bool isInit = false;

        public override void InstantiatedEditor()
        {
            // Calling this again keeps the same box and does not attach a second change handler.
            if (checkBox == null)
            {
                checkBox = new CheckBox();
                checkBox.HorizontalAlignment = HorizontalAlignment.Center;
                checkBox.VerticalAlignment = VerticalAlignment.Center;
                checkBox.IsThreeState = true;
                if (this.Value != null)
                {
                    // A stored value that is not "True" or "False", for example the empty
                    // string set by InitDefaultValue, leaves the box unchecked.
                    bool.TryParse(this.Value?.ToString(), out var result);
                    checkBox.IsChecked = result;
                }
                checkBox.IsCheckedChanged += (sender, e) =>
                {
                    if (isInit) return;
                    if (sender is CheckBox cb)
                    {
                        // A three-state click can leave the box indeterminate (null); that is
                        // stored as false.
                        Value = cb.IsChecked ?? false;
                    }
                };
            }

            base.editCtl = checkBox;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cb)
            {
                var val = cb.SelectedItem.ToString() == "是" ? true : false;
                Value = val;
            }
        }

        public override List<AdornmentDisplayModel> GetDisplayValue(object val)
        {
            // For example "true" gives the first label, while null, "" or "1" fail to parse and
            // give the second.
            bool.TryParse(val?.ToString(), out var result);
            return new List<AdornmentDisplayModel>()
            {
                new AdornmentDisplayModel(){ Text=result ? "是" : "否"}
            };
        }

        public override void FillEditorContent(object val)
        {
            isInit = true;
            bool.TryParse(val?.ToString(), out var result);
            // Needs InstantiatedEditor to have run first, since that is where checkBox is created.
            checkBox.IsChecked = result;
            isInit = false;
        }
    }
}
