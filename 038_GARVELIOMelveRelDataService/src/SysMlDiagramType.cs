/*
 * Four diagram kinds offered for automatic diagram generation.
 */
namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// SysML图类型（自动生成图时选择要生成的图）
    /// </summary>
    public enum SysMlDiagramType
    {
        需求图,
        用例图,
        活动图,
        状态机图,
    }
}
