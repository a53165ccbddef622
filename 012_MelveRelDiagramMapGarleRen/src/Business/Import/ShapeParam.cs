using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Business.Import
{
    /// <summary>
    /// 参数类
    /// </summary>
    public class ShapeParam : BaseShapeParam<IShape>
    {
    }
}
