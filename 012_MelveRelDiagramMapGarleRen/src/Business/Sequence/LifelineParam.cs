/*
 * Fills in defaults for a new lifeline before the inherited creation. An empty ID gets a fresh
 * GUID. When no Location is set, the lifeline goes 128 to the right of the rightmost existing
 * lifeline, keeping the current Y.
 */
using MelveRel.DiagramMap.GarleRen.Business.Import;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.GarleRen.Business.Sequence
{
    public class LifelineParam : BaseShapeParam<Lifeline>
    {
        /// <summary>
        /// 生命线间空余距离
        /// </summary>
        protected const int LIFELINE_MARGIN = 128;

        public override Lifeline? CreateElement(IDiagram dgm)
        {
            if (string.IsNullOrEmpty(ID))
            {
                ID = Guid.NewGuid().ToString();
            }
            // 未设置位置时，则查找当前最右侧生命线后128间距作为位置
            if (Location.IsEmpty())
            {
                // The rightmost lifeline is chosen by LineX, but the offset is taken from its
                // Right edge: Right 300 gives X 428, and no lifelines give X 128.
                Lifeline? rightmostLifleine = GetRightmostLifleine(dgm);
                Location = rightmostLifleine != null
                    ? new Point(rightmostLifleine.Right + LIFELINE_MARGIN, Location.Y)
                    : new Point(LIFELINE_MARGIN, Location.Y);
            }

            return base.CreateElement(dgm);
        }

        /// <summary>
        /// 获取最右侧的生命线
        /// </summary>
        /// <param name="dgm"></param>
        /// <returns></returns>
        protected virtual Lifeline? GetRightmostLifleine(IDiagram dgm)
        {
            Lifeline? rightmostLifleine = null;
            List<Lifeline> lifelines = dgm.GetLifelines();
            if (lifelines.IsNotEmpty())
            {
                rightmostLifleine = lifelines.First();
                // Linear scan by LineX; with equal LineX the earlier lifeline wins because the
                // comparison is strict.
                for (int i = 1; i < lifelines.Count; i++)
                {
                    if (rightmostLifleine.LineX < lifelines[i].LineX)
                    {
                        rightmostLifleine = lifelines[i];
                    }
                }
            }
            return rightmostLifleine;
        }
    }
}
