/*
 * Names the three model trees in which a node can be placed.
 */
namespace GARVELIO.MelveRel.UI
{
    /// <summary>
    /// 模型树的位置(树的键名)：工程模型、图表模型、结构模型。
    /// </summary>
    public enum ProductTreeViewLocation
    {
        Central,
        Diagram,
        Structure,
    }
}
