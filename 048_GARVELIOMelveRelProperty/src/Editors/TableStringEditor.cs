using System.Collections.Generic;
using Avalonia.Controls;

namespace GARVELIO.MelveRel.Property.Editors
{
    /// <summary>
    /// Edits the text of one table cell. The text is not written to the model here: when the box
    /// loses focus with a changed text, the cell and the new text go to TableEditorValueChanged.
    /// </summary>
    public class TableStringEditor : GridEditor
    {
        private TextBox txtBox;

        public override void InstantiatedEditor()
        {
            if (txtBox == null)
            {
                txtBox = new TextBox() { IsEnabled = false };
                txtBox.LostFocus += TxtBox_LostFocus;
            }
            editCtl = txtBox;
        }

        private void TxtBox_LostFocus(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (txtBox.Text != newValue?.ToString())
            {
                newValue = txtBox.Text;
                TableEditorValueChanged?.Invoke(TableColumnCell, newValue);
            }
        }

        public void SetEditorEnable(bool enable)
        {
            editCtl.IsEnabled = enable;
        }

        public override List<DisplayModel> GetDisplayValue(object val)
        {
            return new List<DisplayModel>() { new DisplayModel() { Text = val?.ToString() } };
        }

        public override void FillEditorContent(object val)
        {
            txtBox.Text = val?.ToString();
        }
    }
}
