/*
 * Data template for GridEditor rows in the property grid. Match accepts only GridEditor instances,
 * and Build runs for a matched row: it loads the editor's current Value into its control, then
 * returns that control.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using GARVELIO.MelveRel.Property.Editors;

namespace GARVELIO.MelveRel.Property.Converters
{
    /// <summary>
    /// 属性表格的编辑模板：编辑时显示该行编辑器自己的控件，先把当前值填进控件
    /// </summary>
    public class ControlEditingTemplateSelector : IDataTemplate
    {
        public bool Match(object? data)
        {
            return data is GridEditor;
        }

        public Control? Build(object? data)
        {
            GridEditor editor = (GridEditor)data!;
            editor.FillEditorContent(editor.Value);
            return editor.EditControl;
        }
    }
}
