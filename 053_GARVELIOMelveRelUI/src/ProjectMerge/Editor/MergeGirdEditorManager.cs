/*
 * Hands out grid editors from one shared instance, one editor per property id and group caption.
 * Rebuilding the merge property grid reuses the same editor. A request with a different control
 * type replaces the cached editor with a fresh one.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UI.ProjectMerge.Editor
{
    /// <summary>
    /// 合并属性表格的编辑器工厂：同一属性（属性Id + 分组标题）每次拿到同一个编辑器实例，重建属性表时沿用；
    /// 控件类型变了则换一个新的编辑器。
    /// </summary>
    public class MergeGirdEditorManager
    {
        private static MergeGirdEditorManager _instance;

        public static MergeGirdEditorManager Instance()
        {
            if (_instance == null)
            {
                _instance = new MergeGirdEditorManager();
            }
            return _instance;
        }

        private readonly Dictionary<string, MergeGridEditor> editors = new Dictionary<string, MergeGridEditor>();

        public MergeGridEditor GetEditorInstance(string schemaPropertyId, string controlType, string caption = "")
        {
            // The key joins id and caption with '|', so "p1" with caption "" and with caption
            // "Basic" become "p1|" and "p1|Basic", two separate editors.
            string key = schemaPropertyId + "|" + caption;
            if (editors.TryGetValue(key, out MergeGridEditor editor) && editor.ControlType == controlType)
            {
                return editor;
            }
            editor = new MergeGridEditor { ControlType = controlType };
            editor.InstantiatedEditor();
            editors[key] = editor;
            return editor;
        }
    }
}
