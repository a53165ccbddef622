using MelveRel.DiagramMap.Core.Common;

using Avalonia;


namespace MelveRel.DiagramMap.Core.Interface.EndPointPositionInfer
{
    /// <summary>
    /// 位置推导接口
    /// </summary>
    public interface IElementEndPointPositionInfer
    {
        /// <summary>
        /// 获取直线型推导接口
        /// </summary>
        IEndPointPositionInfer StraightInfer { get; }

        /// <summary>
        /// 获取矩形型推导接口  
        /// </summary>
        IRectangularPointInfer RectangularInfer { get; }
    }
}
