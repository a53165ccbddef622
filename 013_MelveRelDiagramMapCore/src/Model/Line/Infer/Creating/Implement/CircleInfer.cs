/*
 * Sets up connection inference for a circular element by installing circle-specific straight and
 * rectangular helpers, both bound to the same element, on the base class.
 */
using MelveRel.DiagramMap.Core.Interface;


namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement
{
    /// <summary>
    /// 圆形连线位置推导算法;
    /// </summary>
    public class CircleInfer : BaseEndPointPositionInfer
    {
        /// <summary>
        /// 声明一个新的实现对象;
        /// </summary>
        /// <param name="ele">元素对象;</param>
        public CircleInfer(IElement ele) : base(ele)
        {
            StraightInfer = new CircleConnStraightInfer(ele);
            RectangularInfer = new CircleConnRectangularInfer(ele);
        }
    }
}
