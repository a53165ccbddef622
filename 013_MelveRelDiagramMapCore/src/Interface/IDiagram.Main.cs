namespace MelveRel.DiagramMap.Core.Interface
{
    /// <summary>
    /// 图表：图表的功能与属性
    /// </summary>
    public interface IDiagram : IDiagramFun, IDiagramProperty
    {
    }
}
