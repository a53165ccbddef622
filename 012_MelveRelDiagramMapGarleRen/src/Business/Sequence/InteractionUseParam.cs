/*
 * Sizes and places an interaction-use frame around a group of lifelines before the inherited
 * creation builds it. SetFrameRect takes the lifelines named by LifelineIds, or every lifeline
 * when none are named. It derives the X range from their combined bounds padded on each side, and
 * the top from the elements attached to them. The results go into Size and Center. After a
 * successful creation the diagram's lifelines are lengthened, and a non-empty LifelineIds is
 * stored with the element properties.
 */
using MelveRel.DiagramMap.GarleRen.Business.Import;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Fragment;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.GarleRen.Business.Sequence
{
    public class InteractionUseParam : BaseShapeParam<InteractionUse>
    {
        /// <summary>
        /// Used as the horizontal padding on each side and also as the vertical gap below attached
        /// elements or the lifeline reference point.
        /// </summary>
        public const int MIN_HORIZONTAL_OFFSET_TO_LIFELINE = 10;
        public virtual List<string> LifelineIds { get; set; } = [];

        public override InteractionUse? CreateElement(IDiagram dgm)
        {
            // Runs before base.CreateElement so that Size and Center already hold the computed
            // frame when the base creation runs.
            SetFrameRect(dgm);
            InteractionUse? item = base.CreateElement(dgm);
            if(item != null)
            {
                dgm.LengthenLifelines();
            }
            return item;
        }

        /// <summary>
        /// 获取生命线，未设置生命线时，则包含当前整个图形的生命线
        /// </summary>
        /// <param name="dgm"></param>
        /// <returns></returns>
        protected virtual List<Lifeline> GetLifelines(IDiagram dgm)
        {
            if (LifelineIds.IsNotEmpty())
            {
                List<Lifeline> elements = [];
                foreach (string id in LifelineIds)
                {
                    // Unresolved ids and non-Lifeline elements are skipped, so a list made only of
                    // bad ids yields no lifelines.
                    if (((IDiagramFun)dgm).GetElement(id) is Lifeline element)
                    {
                        elements.Add(element);
                    }
                }
                return elements;
            }
            else
            {
                return [.. ((IDiagramFun)dgm).GetAllElement<Lifeline>(false).Cast<Lifeline>()];
            }
        }

        /// <summary>
        /// 设置frame的位置和大小。
        /// 会根据包含在表述范围内的生命线位置相关的属性计算frame的大小。
        /// 若参数中未设置属性时，会根据包含的生命线整体大小动态计算frame的大小
        /// </summary>
        /// <param name="dgm"></param>
        private void SetFrameRect(IDiagram dgm)
        {
            List<Lifeline> lifelines = GetLifelines(dgm);

            // 先设置x方向
            Rect rc = SetFrameRectByParam(dgm, lifelines);
            //再设置y方向
            rc = SetFrameRectY(dgm, lifelines, rc);
            if (rc != ExtendClass.EmptyRect)
            {// 设置最终结果
                // Size is replaced only when both width and height are non-zero; Center is set
                // whenever the rectangle differs from EmptyRect.
                if (rc.Width != 0 && rc.Height != 0)
                    Size = rc.Size;
                Center = rc.Center;
            }
        }

        /// <summary>
        /// 根据生命线的整体范围设置矩形X方向，没有生命线时返回空矩形
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="lifelines"></param>
        /// <returns></returns>
        private Rect SetFrameRectByParam(IDiagram dgm, List<Lifeline> lifelines)
        {
            Rect rc = ExtendClass.EmptyRect;
            if(lifelines.IsNotEmpty())
            {
                //获取生命线的整体矩形范围
                Rect rectCoverage = CommonFun.GetRect([.. lifelines]);

                // Example: lifelines covering X 100 with width 300 give X 90 and width 320; Y and
                // height are left to SetFrameRectY.
                rc = rc.WithX(rectCoverage.X - MIN_HORIZONTAL_OFFSET_TO_LIFELINE);
                rc = rc.WithWidth(rectCoverage.Width + MIN_HORIZONTAL_OFFSET_TO_LIFELINE * 2);
            }
            return rc;
        }

        /// <summary>
        /// 设置矩形y轴信息。先把矩阵x轴设置完毕，然后把y位置设置为矩形的顶端，若矩形顶端超出了交互图的的交互顶部，则再适当调整矩形的位置
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="lifelines"></param>
        /// <param name="rc"></param>
        /// <returns></returns>
        private Rect SetFrameRectY(IDiagram dgm, List<Lifeline> lifelines, Rect rc)
        {
            // Y is computed only while it is still 0; the fallback to every diagram lifeline
            // covers named ids that resolved to none.
            if (0 == rc.Y)
            {
                List<Lifeline> refLifelines = [.. lifelines];
                if (refLifelines.IsEmpty())
                {
                    refLifelines.AddRange(((IDiagramFun)dgm).GetAllElement<Lifeline>(false).Cast<Lifeline>());
                }
                List<IElement> polIntAndOperMsg = [];
                foreach (Lifeline msgEnd in refLifelines)
                {
                    polIntAndOperMsg.AddRange(msgEnd.GetAttachElement(false));
                }
                if (polIntAndOperMsg.IsNotEmpty())
                {
                    //若有依附于生命线上的元素，则顶端向下偏移一定距离
                    Rect elementsCoverage = CommonFun.GetRect([.. polIntAndOperMsg]);
                    // With attached elements the top goes 10 below their lowest edge, e.g.
                    // elements spanning Y 80 to 400 give Y 410.
                    if (elementsCoverage.Y > rc.Y)
                    {
                        rc = rc.WithY(elementsCoverage.Bottom + MIN_HORIZONTAL_OFFSET_TO_LIFELINE);
                    }
                }
                else
                {
                    // Without attached elements only the first reference lifeline is measured: the
                    // Y of its scene point at index 3, plus 10, becomes the top.
                    if (refLifelines.IsNotEmpty())
                    {
                        //若没有其他关联，则生命线实体的顶端偏移一定距离
                        rc = rc.WithY(refLifelines[0].GetScenePos(false)[3].Y + MIN_HORIZONTAL_OFFSET_TO_LIFELINE);
                    }
                }
            }
            // Zero X or height falls back to 50, so even without lifelines the frame is placed at
            // X 50; its zero width keeps the default size.
            if (0 == rc.X)
            {
                rc = rc.WithX(50);
            }
            if (0 == rc.Height)
            {
                rc = rc.WithHeight(50);
            }

            // Example: X 90, width 320, Y 410 and the fallback height 50 give Size 320 by 50 and
            // Center (250, 435); SetFrameRect repeats this with the returned rectangle.
            if (rc != ExtendClass.EmptyRect)
            {
                if (rc.Width != 0 && rc.Height != 0)
                {
                    Size = rc.Size;
                }
                Center = rc.Center;
            }
            return rc;
        }

        protected override void AddElementProperty(Dictionary<string, object> dics)
        {
            base.AddElementProperty(dics);
            // Written only after the base properties, under the key LifelineIds.
            if(LifelineIds.IsNotEmpty())
            {
                dics.Add(nameof(LifelineIds), LifelineIds);
            }
        }
    }
}
