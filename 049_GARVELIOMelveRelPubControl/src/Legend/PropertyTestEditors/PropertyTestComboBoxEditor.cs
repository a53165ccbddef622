/*
 * Edits a property whose value is one string chosen from a list. The ComboBox is built once. Its
 * items are filled on the first FillEditorContent from the current work's child data items for the
 * schema property's data source type. A user selection writes the chosen item's text into Value,
 * while isInit blocks that handler when FillEditorContent changes the selection itself.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using Avalonia.Controls;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;

namespace GARVELIO.MelveRel.PubControl.Legend.PropertyTestEditors
{
    public class PropertyTestComboBoxEditor : PropertyTestEditor
    {
        ComboBox comboBox;

        bool isInit = false;

        public override void InstantiatedEditor()
        {
            if (comboBox == null)
            {
                comboBox = new ComboBox();
                comboBox.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;
                comboBox.SelectionChanged += ComboBox_SelectionChanged;
            }
            base.editCtl = comboBox;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isInit) return;
            if (sender is ComboBox cb)
            {
                Value = cb.SelectedItem.ToString();
            }
        }

        public override List<AdornmentDisplayModel> GetDisplayValue(object val)
        {
            return new List<AdornmentDisplayModel>()
            {
                new AdornmentDisplayModel(){Text = val?.ToString() }
            };
        }

        public override void FillEditorContent(object val)
        {
            isInit = true;
            // Items load only while the list is empty, so later fills keep the first list; the
            // Contains test drops repeated values. SchemaProperty must already be set by Init.
            if (comboBox.Items.Count == 0
                && DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork,
                SchemaProperty.Control.DataSourceType, out var list))
            {
                foreach (var item in list)
                {
                    if (!comboBox.Items.Contains(item.Value))
                    {
                        comboBox.Items.Add(item.Value);
                    }
                }
            }
            comboBox.SelectedItem = (val?.ToString());

            // Opens the drop-down as soon as the cell enters edit mode.
            comboBox.IsDropDownOpen = true;
            isInit = false;
        }
    }
}
