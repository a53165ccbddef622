using System.Collections.Generic;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 按模型自动生成图的设置：要生成的图类型，以及不向下递归生成的包（文档API导入时给出）。
    /// (The settings that the menu writes; MainViewOperate.AutoCreateDiagramView makes the diagrams.)
    /// </summary>
    public class AutoCreateDiagramByModel
    {
        private static AutoCreateDiagramByModel instance;

        public static AutoCreateDiagramByModel Instance()
        {
            return instance ??= new AutoCreateDiagramByModel();
        }

        /// <summary>
        /// 自动生成的图类型
        /// </summary>
        public List<SysMlDiagramType> AutoCreateDiagramTypes { get; set; } = new List<SysMlDiagramType>();

        /// <summary>
        /// 不递归生成图的包Id
        /// </summary>
        public List<string> NoRecursivePackageIds { get; set; } = new List<string>();
    }
}
