/*
 * Places a state invariant on a lifeline; LifelineId must resolve to a Lifeline. The shape is
 * centered on the lifeline's LineX. Y comes from LocationY, or else from the elements already
 * attached to the lifeline.
 */
using MelveRel.DiagramMap.GarleRen.Business.Import;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.OtherMap;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.GarleRen.Business.Sequence
{
    public class StateInvariantParam : BaseShapeParam<StateInvariant>
    {
        /// <summary>
        /// Gap kept between the lowest attached element and the new shape's center.
        /// </summary>
        protected const int SHAPE_OFFSET = 48;
        public virtual string? LifelineId { get; set; }
        public bool IsState { get; set; }
        private int m_locY;
        /// <summary>
        /// 0 means unset and makes GetInitLocation derive Y from the lifeline.
        /// </summary>
        public int LocationY 
        {
            set 
            {
                if(m_locY != value)
                {
                    m_locY = value;
                }
            }
            get
            {
                return m_locY;
            }
        }

        public override StateInvariant? CreateElement(IDiagram dgm)
        {
            // A missing id or an element that is not a Lifeline stops creation with null.
            if (string.IsNullOrEmpty(LifelineId) || dgm.GetElement(LifelineId) is not Lifeline lifeline)
            {
                return null;
            }
            Center = GetInitLocation(lifeline);
            return base.CreateElement(dgm);
        }

        /// <summary>
        /// 获得初始位置，若配置中没有设定StaleInvariante的y坐标，则放置于生命线下端
        /// </summary>
        /// <param name="lifeline"></param>
        /// <returns></returns>
        protected virtual Point GetInitLocation(Lifeline lifeline)
        {
            double y;
            if (0 != LocationY)
            {
                y = LocationY;
            }
            else
            {
                // Example: attached shapes reaching Y 300 give 348; with none attached, Y is the
                // lifeline's MinAttachementTop.
                IElement[]? elems = [.. lifeline.GetAttachElement(false).Cast<IShape>()];
                y = !elems.IsNotEmpty()
                    ? lifeline.MinAttachementTop
                    : ((Rect)CommonFun.GetRect(elems)).Bottom + SHAPE_OFFSET;
            }
            return new Point(lifeline.LineX, y);
        }

        protected override void AddElementProperty(Dictionary<string, object> dics)
        {
            // Only IsState is written, and only when true, so false is recorded by its absence.
            if (IsState)
            {
                dics.Add(nameof(IsState), IsState);
            }
        }
    }
}
