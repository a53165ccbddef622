/*
 * Edits a font family as a drop-down of installed font names. The first FillEditorContent fills
 * the list from FontManager's system fonts. Each fill selects the value's text, with isFilling set
 * around the selection so the SelectionChanged handler does not write it back. A user selection
 * stores the chosen name in Value.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.Property.Editors;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Editor
{
    public class FontEditor : PropertyEditor
    {

        private ComboBox comboBox;
        private bool isFilling;
        public override void InstantiatedEditor()
        {
            if (comboBox == null)
            {
                comboBox = new ComboBox();
                comboBox.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
                comboBox.SelectionChanged += ComboBox_SelectionChanged;
            }

            this.editCtl = comboBox;
        }
        /// <summary>
        /// Setting the selection in FillEditorContent is guarded, so loading does not write the value back.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            // A cleared selection is never written back, so Value keeps its previous text.
            if (comboBox != null && !isFilling && comboBox.SelectedItem != null)
            {

                this.Value = comboBox.SelectedItem.ToString();
            }

        }

        public override void FillEditorContent(object? val)
        {
            if (comboBox.Items.Count == 0)
            {
                // Only names are kept, one per family; a name already in the list is skipped.
                IEnumerable<FontFamily> availableFontFamilies = FontManager.Current.SystemFonts;
                foreach (var fontFamily in availableFontFamilies)
                {
                    if (comboBox.Items.Contains(fontFamily.Name))
                    {
                        continue;
                    }
                    comboBox.Items.Add(fontFamily.Name);
                }
            }
            // With no system fonts found the list stays empty, no selection is made, and the next
            // fill tries the build again.
            if (comboBox.Items.Count > 0)
            {
                //设置选中的字体没有判断大小那些会报错,正常如果设置的是应该没问题的
                isFilling = true;
                // The finally block resets isFilling even if the assignment throws, so later user
                // selections are still written.
                try
                {
                    comboBox.SelectedItem = val?.ToString();
                }
                finally
                {
                    isFilling = false;
                }

            }

        }
        public override List<DisplayModel> GetDisplayValue(object val)
        {
            return new List<DisplayModel>()
            {
                new DisplayModel()
                {
                    Text = val?.ToString()
                }
            };
        }
    }
}
