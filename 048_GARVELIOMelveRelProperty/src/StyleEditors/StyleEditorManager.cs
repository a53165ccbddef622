/*
 * Hands out style editors by control type and caches them per id and control type pair. The first
 * request for a pair builds the editor, calls InstantiatedEditor once and stores it; later
 * requests with the same pair return that stored instance. Only Boolean, Color and ComboBox get an
 * editor; any other type yields null and nothing is cached.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.Property.StyleEditors
{
    /// <summary>
    /// 样式编辑器工厂：按样式定义的控件类型（ElementStyleDefinition.ControlType）给出编辑器；
    /// 同一样式定义（ID）沿用同一个编辑器实例。未登记的控件类型没有编辑器（返回 null）。
    /// </summary>
    public class StyleEditorManager
    {
        private static StyleEditorManager _instance;

        public static StyleEditorManager Instance()
        {
            if (_instance == null)
            {
                _instance = new StyleEditorManager();
            }
            return _instance;
        }

        private readonly Dictionary<string, StyleEditor> editors = new Dictionary<string, StyleEditor>();

        public StyleEditor GetEditorInstance(string id, string controlType)
        {
            // The key joins both values, so one id with two control types, e.g. "a|Color" and
            // "a|Boolean", holds two separate editors.
            string key = id + "|" + controlType;
            if (editors.TryGetValue(key, out StyleEditor editor))
            {
                return editor;
            }
            editor = controlType switch
            {
                "Boolean" => new StyleBooleanEditor(),
                "Color" => new StyleColorEditor(),
                "ComboBox" => new StyleComboBoxEditor(),
                _ => null
            };
            if (editor == null)
            {
                return null;
            }
            editor.InstantiatedEditor();
            editors[key] = editor;
            return editor;
        }
    }
}
