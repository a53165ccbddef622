/*
 * Holds fixed Chinese captions for canvas context-menu items in two static classes. It also builds
 * undo-record names by putting "修改" in front of either a Strings caption looked up by field name
 * or the given text itself.
 */
namespace GARVELIO.MelveRel.UI.Lang
{
    /// <summary>
    /// 画布右键菜单的界面文字。
    /// </summary>
    public static class Strings
    {
        public const string Properties = "属性";
        public const string Show_Raster = "显示网格";
        public const string Show_the_diagram_frame = "显示图框架";
        public const string Show_diagram_information = "显示图信息";
        public const string Displayed_elements = "显示元素";
        public const string Locate_the_project_model = "在工程模型中定位";
        public const string Locate_in_the_chart_structure = "在图表模型中定位";
        public const string Simulation = "仿真";
    }

    public static class MenuTextHelper
    {
        /// <summary>
        /// 菜单操作的撤销记录名："修改" 加菜单文字；给的是 Strings 的成员名时取其文字。
        /// </summary>
        public static string ModifyTxt(string text)
        {
            // GetField matches only public fields, by exact, case-sensitive name, and constants
            // qualify. Example: "Simulation" gives "修改仿真", while "仿真" matches no field and, used
            // as the text itself, also gives "修改仿真".
            var field = typeof(Strings).GetField(text);
            return "修改" + (field?.GetValue(null) as string ?? text);
        }
    }
}

namespace GARVELIO.MelveRel.Language
{
    /// <summary>
    /// 画布右键菜单的界面文字。
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Some captions here have the same text as captions in Strings, for example 属性 and 仿真, but
        /// they are separate constants, so editing one leaves the other unchanged.
        /// </summary>
        public const string AttributeBtnTitle = "属性";
        public const string EditElementValueMenuHeader = "编辑元素值";
        public const string PasteToCenter = "粘贴到中心";
        public const string PasteToPartDir = "粘贴到部件方向";
        public const string RemoveBtnTitle = "从图中移除";
        public const string ShowElementMenuHeader = "显示元素";
        public const string ShowOrHideCanvasBorderFrame = "显示/隐藏图框架";
        public const string ShowOrHideCanvasGridLine = "显示/隐藏网格";
        public const string ShowOrHideCanvasInfo = "显示/隐藏图信息";
        public const string SimulationModelingMenuHeader = "仿真";
        public const string SimulationModelingWithParameterMenuHeader = "带参数仿真";
        public const string SaveAnalysisResultMenu = "保存分析结果";
    }
}
