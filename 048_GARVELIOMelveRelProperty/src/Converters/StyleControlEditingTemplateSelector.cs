/*
 * Data template for style-grid rows. Match accepts only StyleEditor instances, and Build, run for
 * a matched row, fills the editor's control with its current Value and returns that control.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using GARVELIO.MelveRel.Property.StyleEditors;

namespace GARVELIO.MelveRel.Property.Converters
{
    /// <summary>
    /// 样式表格的编辑模板：编辑时显示该行样式编辑器自己的控件，先把当前值填进控件
    /// </summary>
    public class StyleControlEditingTemplateSelector : IDataTemplate
    {
        public bool Match(object? data)
        {
            return data is StyleEditor;
        }

        public Control? Build(object? data)
        {
            StyleEditor editor = (StyleEditor)data!;
            editor.FillEditorContent(editor.Value);
            return editor.EditControl;
        }
    }
}
