/*
 * A lazily created single instance maps a control type name to a new grid editor and calls
 * InstantiatedEditor on it before returning it. Every call builds a fresh editor, and propertyName
 * does not affect the result.
 */
namespace GARVELIO.MelveRel.PubControl
{
    /// <summary>
    /// 图例样式表格编辑项管理：按控件类型创建编辑项（控件类型见 CustomPropertyConst.AdornmentList）
    /// </summary>
    public class GridBaseEditorManager
    {
        private static GridBaseEditorManager _instance;

        public static GridBaseEditorManager Instance()
        {
            if (_instance == null)
            {
                _instance = new GridBaseEditorManager();
            }
            return _instance;
        }

        /// <summary>
        /// 每次返回新的编辑项；未知控件类型返回 null，调用方跳过该属性
        /// </summary>
        public GridBaseEditor GetEditorInstance(string propertyName, string controlType)
        {
            GridBaseEditor editor = controlType switch
            {
                "ComboBoxEdit" => new ComboSelectEditor(),
                "ColorSelectEdit" => new ColorSelectEditor(),
                "IntegerEdit" => new IntegerEditor(),
                "LineStyleEdit" => new LineStyleEditor(),
                _ => null,
            };
            // Skipped for unknown types, where editor is null.
            editor?.InstantiatedEditor();
            return editor;
        }
    }
}
