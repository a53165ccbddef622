/*
 * Creates a property grid cell editor for a control type. A fixed table maps the control type to
 * an editor class name, and that class is looked up in PropertyEditor's assembly and namespace. It
 * is created through its parameterless constructor, given the control type and prepared with
 * InstantiatedEditor. The lazily created singleton keeps no per-call state, so every successful
 * call returns a new editor.
 */
using System;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Editor
{
    /// <summary>
    /// 按控件类型给出自定义图表属性表的单元格编辑器；每次调用新建一个，
    /// 因为一个编辑器的控件同时只能放在一个单元格里
    /// </summary>
    public class PropertyEditorManager
    {
        private static PropertyEditorManager _instance;

        public static PropertyEditorManager Instance()
        {
            if (_instance == null)
            {
                _instance = new PropertyEditorManager();
            }
            return _instance;
        }

        private static readonly Dictionary<string, string> EditTypeDicts = new Dictionary<string, string>
        {
            { "BooleanCheckEdit", "CheckBoxEditor" },
            { "ColorSelectEdit", "ColorSelectEditor" },
            { "ComboBoxEdit", "ComboSelectEditor" },
            { "FontConfigEdit", "FontEditor" },
            { "IntegerEdit", "IntNumberEditor" },
            { "RealEdit", "RealTypeEditor" },
            { "StringEdit", "TextBoxEditor" },
            { "MultiRowInputEdit", "MultilineInputEditor" },
            { "CheckBoxMultiSelectEdit", "MultilSelectEditor" },
            { "TextDisplay", "StringDisplayEditor" },
            { "SingleElementDisplay", "SingleEleDisplayEditor" },
            { "TreestyleSingleSelectEdit", "TreeSingleSelectEditor" },
            // 这三种由多行显示编辑器按控件类型打开各自的选择框
            { "TablestylePropertySelectEdit", "MultilineDisplayEditor" },
            { "TreestyleElementTypeMultiSelectEdit", "MultilineDisplayEditor" },
            { "TablestyleDependencyCriteriaMultiSelectEdit", "MultilineDisplayEditor" },
        };

        /// <summary>
        /// 没有对应编辑器的控件类型返回 null
        /// </summary>
        public PropertyEditor GetEditorInstance(string propertyName, string controlType, string caption)
        {
            // Null, empty or unmapped control types give null, as does a mapped name with no
            // matching class, so callers must handle a missing editor.
            if (string.IsNullOrEmpty(controlType) || !EditTypeDicts.TryGetValue(controlType, out string typeName))
            {
                return null;
            }
            // 编辑器类按名称取自本程序集
            Type type = typeof(PropertyEditor).Assembly.GetType(typeof(PropertyEditor).Namespace + "." + typeName);
            if (type == null)
            {
                return null;
            }
            // Activator needs a public parameterless constructor, and the cast throws
            // InvalidCastException if the class does not derive from PropertyEditor.
            PropertyEditor editor = (PropertyEditor)Activator.CreateInstance(type);
            editor.ControlType = controlType;
            editor.InstantiatedEditor();
            return editor;
        }
    }
}
