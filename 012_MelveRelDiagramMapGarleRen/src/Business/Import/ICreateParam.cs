using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Business.Import
{
    /// <summary>
    /// 在图中创建 T 类型元素的参数
    /// </summary>
    public interface ICreateParam<T>
    {
        T CreateElement(IDiagram dgm);
    }
}
