/*
 * An Avalonia data template for property-grid cells. Match accepts only non-null PropertyEditor
 * instances. Build refreshes the editor's existing control from its current Value and returns that
 * control instead of creating a new one.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Editor
{
    public class PropertyCellEditingTemplateSeletor : IDataTemplate
    {

        public bool Match(object? data)
        {
            if (data == null)
            {
                return false;
            }
            return data is PropertyEditor;
        }
        /// <summary>
        /// 构建列
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Control Build(object data)
        {
            var model = (PropertyEditor)data;
            // EditControl is only assigned inside InstantiatedEditor, so the editor must have been
            // instantiated before it is bound.
            model.FillEditorContent(model.Value);
            return model.EditControl;

        }
    }
}
