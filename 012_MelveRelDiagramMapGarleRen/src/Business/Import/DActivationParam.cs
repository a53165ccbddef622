using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;

namespace MelveRel.DiagramMap.GarleRen.Business.Import
{
    /// <summary>
    /// 导入时激活条的参数：位置和大小。放在图的 StartBar/EndBar 值中时，
    /// 生命线创建激活条用它代替计算出的矩形
    /// </summary>
    public class DActivationParam : BaseShapeParam<Activation>
    {
    }
}
