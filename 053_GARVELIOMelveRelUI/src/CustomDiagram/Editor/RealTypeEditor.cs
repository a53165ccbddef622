using Avalonia.Controls;
using System.Collections.Generic;
using GARVELIO.MelveRel.Property.Editors;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Editor
{
    /// <summary>
    /// Plain text box for real values; it registers no edit handler, so text typed here is not
    /// written back.
    /// </summary>
    public class RealTypeEditor : PropertyEditor
    {
        private TextBox textBox;
        public override void InstantiatedEditor()
        {
            // Reuses the existing box so repeated calls keep one control.
            if (textBox == null)
            {
                textBox = new TextBox();
            }

            editCtl = textBox;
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
