/*
 * Builds an editor in three steps. A table maps the control type to an editor class name,
 * reflection finds that class in GridEditor's namespace and assembly, and the new instance learns
 * its control type before InstantiatedEditor builds its control.
 */
using System;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.Property.Editors;

/// <summary>
/// 属性编辑器工厂：按语义属性的控件类型（SchemaControl.ControlType）给出属性表格的编辑器。
/// 每次调用给出一个新的编辑器实例：表格的每个单元格各自初始化自己的编辑器。
/// 未登记的控件类型没有编辑器（返回 null，该行不显示）。
/// </summary>
public class GridEditorManager
{
    private static GridEditorManager _instance;

    public static GridEditorManager Instance()
    {
        if (_instance == null)
        {
            _instance = new GridEditorManager();
        }
        return _instance;
    }

    /// <summary>
    /// Keys are control types and values are bare class names. A new editor is registered by adding
    /// a row here and a GridEditor subclass of that name in the same namespace.
    /// </summary>
    private static readonly Dictionary<string, string> EditTypeDicts = new Dictionary<string, string>
    {
        { "StringEdit", "StringEditor" },
        { "IntegerEdit", "IntegerEditor" },
        { "RealEdit", "RealEditor" },
        { "DateEdit", "DateEditor" },
        { "DateTimeEdit", "DateTimeEditor" },
        { "MultiRowInputEdit", "MultilineTextInputEditor" },
        { "ReadOnlyTextEdit", "MultilineTextReadonlyEditor" },
        { "PathEdit", "FileSelectEditor" },
        { "ListyleSingleSelectEdit", "ListyleSingleSelectedEditor" },
        { "SingleElementDisplay", "SingleElementReadonlyEditor" },
        { "MultiElementDisplay", "MultiElementReadonlyEditor" },
        { "MultiElementByAddDelete", "MultiElementAddDeleteEditor" },
        { "DragdropSpeicificationEdit", "SpecificationEditor" },
        { "TablestylePorpertyVisibilityEdit", "MultiElementSelectEditor" },
        { "TablestylePropertyUsabilityEdit", "MultiElementSelectEditor" },
    };

    public GridEditor GetEditorInstance(string schemaPropertyId, string controlType, string caption = "")
    {
        // 名称含 MultiSelectEdit 的多选类型都由多元素选择编辑器按控件类型打开对应的选择框
        if (!EditTypeDicts.TryGetValue(controlType ?? string.Empty, out string typeName))
        {
            // A null control type, or one without MultiSelectEdit, gets no editor; for example,
            // "TagMultiSelectEdit" would fall back to MultiElementSelectEditor.
            if (controlType == null || !controlType.Contains("MultiSelectEdit"))
            {
                return null;
            }
            typeName = "MultiElementSelectEditor";
        }
        // 编辑器类按名称取自本程序集
        Type type = typeof(GridEditor).Assembly.GetType(typeof(GridEditor).Namespace + "." + typeName);
        // A table entry whose class is not in the assembly also gives null rather than an
        // exception.
        if (type == null)
        {
            return null;
        }
        // Activator.CreateInstance needs a public parameterless constructor on the editor class.
        var editor = (GridEditor)Activator.CreateInstance(type);
        // ControlType is assigned before InstantiatedEditor runs, so the editor already has its
        // type when it builds its control.
        editor.ControlType = controlType;
        editor.InstantiatedEditor();
        return editor;
    }
}
