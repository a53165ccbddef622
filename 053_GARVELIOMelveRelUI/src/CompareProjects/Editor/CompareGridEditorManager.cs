/*
 * Hands out compare grid editors from one process-wide cache, so repeated requests for the same
 * property and group caption get the same instance. A cached editor is replaced by a new one only
 * when the requested control type differs from its own.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UI.CompareProjects.Editor
{
    /// <summary>
    /// 对比属性表格的编辑器工厂：同一属性（属性Id + 分组标题）每次拿到同一个编辑器实例；控件类型变了则换一个新的。
    /// </summary>
    public class CompareGridEditorManager
    {
        private static CompareGridEditorManager _instance;

        public static CompareGridEditorManager Instance()
        {
            if (_instance == null)
            {
                _instance = new CompareGridEditorManager();
            }
            return _instance;
        }

        private readonly Dictionary<string, CompareGridEditor> editors = new Dictionary<string, CompareGridEditor>();

        public CompareGridEditor GetEditorInstance(string schemaPropertyId, string controlType, string caption = "")
        {
            // The key joins the Id and the caption: Id "p1" with caption "Basic" gives "p1|Basic",
            // and with the default caption it gives "p1|".
            string key = schemaPropertyId + "|" + caption;
            if (editors.TryGetValue(key, out CompareGridEditor editor) && editor.ControlType == controlType)
            {
                return editor;
            }
            editor = new CompareGridEditor { ControlType = controlType };
            editor.InstantiatedEditor();
            editors[key] = editor;
            return editor;
        }
    }
}
