using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Interface.EndPointPositionInfer;
using Avalonia;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating
{
    /// <summary>
    /// 元素终点位置推断接口
    /// </summary>
    public partial class BaseEndPointPositionInfer : IElementEndPointPositionInfer
    {
        /// <summary>
        /// 当前正在推断的要素中心距离比较的距离标准点
        /// </summary>
        public Point EleDisStandPoint { get;set; }
    }
}
