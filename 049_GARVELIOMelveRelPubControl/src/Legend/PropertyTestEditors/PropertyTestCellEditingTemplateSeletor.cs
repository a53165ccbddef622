/*
 * Supplies a grid cell's editing content: any PropertyTestEditor matches, and Build refreshes the
 * editor's control from its current Value before returning that same control, so one control
 * instance is shown each time the cell enters edit mode.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.PubControl.Legend.PropertyTestEditors
{
    public class PropertyTestCellEditingTemplateSeletor : IDataTemplate
    {
        public bool Match(object? data)
        {
            if (data == null)
            {
                return false;
            }
            return data is PropertyTestEditor;
        }

        public Control? Build(object? data)
        {
            PropertyTestEditor editor = ((PropertyTestEditor)data);
            editor.FillEditorContent(editor.Value);

            return editor.EditControl;
        }
    }
}
