/*
 * Adds a region to an existing combined fragment and stretches it to fit its messages.
 * CreateElement finds the Fragment by FragmentId and builds a normal or else region through
 * DoCreateFragmentRegion. It then resolves MessageIds and passes the messages to UpdateSize.
 * UpdateSize picks a new bottom, either from Height or from the padded bounding box of the
 * messages, and moves the lower edge of both fragment and region by the same amount. After that it
 * refreshes the fragment's height data and lengthens the lifelines.
 */
using MelveRel.DiagramMap.GarleRen.Business.Import;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Fragment;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using System;
using System.Collections.Generic;

namespace MelveRel.DiagramMap.GarleRen.Business.Sequence
{
    public class FragmentRegionParam : BaseShapeParam<FragmentRegion>
    {
        /// <summary>
        /// Must resolve to a Fragment in the diagram; otherwise CreateElement returns null and
        /// nothing is created.
        /// </summary>
        public virtual required string FragmentId{ get; set; }

        public virtual List<string> MessageIds { get; set; } = [];

        /// <summary>
        /// 覆盖默认的高度大小，根据包含的Message计算
        /// </summary>
        public virtual int? Height { get; set; }

        /// <summary>
        /// 是否是else区域
        /// </summary>
        public virtual bool IsElseRegion { get; set; }

        public override FragmentRegion? CreateElement(IDiagram dgm)
        {
            if (((IDiagramFun)dgm).GetElement(FragmentId) is Fragment fragment)
            {
                FragmentRegion? region = DoCreateFragmentRegion(fragment);
                if (region != null)
                {
                    List<Message>? messages = GetMessages(dgm, MessageIds);
                    if (messages != null)
                    {
                        UpdateSize(dgm, fragment, region, messages);
                    }
                }
                return region;
            }
            return null;
        }

        /// <summary>
        /// 创建区域，可覆写此方法扩展区域创建
        /// </summary>
        /// <param name="fragment"></param>
        /// <returns></returns>
        protected virtual FragmentRegion? DoCreateFragmentRegion(Fragment fragment)
        {
            // BusinessID, ID, Name and Text come from the inherited parameter and are handed to
            // the fragment, which creates the region; a result that is not a FragmentRegion counts
            // as failure.
            FragmentRegion? region = IsElseRegion
                ? fragment.CreateElseRegion(BusinessID, ID, Name, Text) as FragmentRegion
                : fragment.CreateRegion(BusinessID, ID, Name, Text) as FragmentRegion;
            if (region != null)
            {
                // Text points are cleared only when a region was actually added, so a failed
                // creation leaves the fragment's text layout as it was.
                fragment.ClearTextPoints(true);
            }
            return region;
        }

        /// <summary>
        /// 获取区域包含的Message集合。
        /// 根据MessageIds获取，可覆写此方法以扩展获取Message集合的方式
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="messageIds"></param>
        /// <returns></returns>
        protected virtual List<Message> GetMessages(IDiagram dgm, List<string>? messageIds)
        {
            if (messageIds.IsNotEmpty())
            {
                List<Message> messages = [];
                // The order of MessageIds is kept; ids that are unresolved or not a Message are
                // dropped without error.
                foreach (string messageId in messageIds)
                {
                    if (((IDiagramFun)dgm).GetElement(messageId) is Message message)
                    {
                        messages.Add(message);
                    }
                }
                return messages;
            }
            else
            {
                return [];
            }
        }

        /// <summary>
        /// 更新Fragment和FragmentRegion的大小
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="fragment"></param>
        /// <param name="region"></param>
        /// <param name="messages"></param>
        protected virtual void UpdateSize(IDiagram dgm, Fragment fragment, FragmentRegion region, List<Message> messages)
        {
            double newBottom;
            // With Height set the region can grow or shrink: Top 100, Bottom 180 and Height 120
            // give newBottom 220.
            if (Height.HasValue)
            {
                // 根据提供的Height属性计算
                int height = Height.Value;
                newBottom = region.Top + height;
            }
            else
            {
                // 根据message位置计算
                newBottom = region.Bottom;
                // Without Height the region only grows, because Max keeps the larger value: Bottom
                // 180 and messages reaching 260 give 270 after the padding of 10.
                if(messages.IsNotEmpty())
                {
                    double msgBottom = GetMessageBottom(dgm);
                    newBottom = Math.Max(newBottom, msgBottom);
                }
            }

            // interval is the vertical shift for both borders; at zero the size already fits and
            // every update, including lifeline lengthening, is skipped.
            double interval = newBottom - region.Bottom;
            if(0 != interval)
            {
                // 设置fragment大小
                Point[] positions = fragment.GetScenePos(false);
                // Only the points at indexes 2 and 3 shift by interval in Y, so that edge moves
                // while the other two corners stay; the fragment's height changes by exactly as
                // much as the region's.
                positions[2] = positions[2].WithY(positions[2].Y + interval);
                positions[3] = positions[3].WithY(positions[3].Y + interval);
                dgm.UpdateBorderPoints(fragment, positions);

                // 设置region大小
                Point[] regionPos = region.GetScenePos(false);
                regionPos[2] = regionPos[2].WithY(regionPos[2].Y + interval);
                regionPos[3] = regionPos[3].WithY(regionPos[3].Y + interval);
                dgm.UpdateBorderPoints(region, regionPos);
                // 更新fragment的高度数据
                fragment.UpdateHeightAndRegions();
                // 加长生命线
                fragment.Diagram.LengthenLifelines();
            }
        }

        /// <summary>
        /// 获取Message的位置，用于设置region大小的参考
        /// </summary>
        /// <param name="dgm"></param>
        /// <returns></returns>
        protected virtual double GetMessageBottom(IDiagram dgm)
        {
            Rect rc = GetMessagesRectangle(dgm);
            return rc.Bottom;
        }

        /// <summary>
        /// 获取包含的Message的大小矩形
        /// </summary>
        /// <param name="dgm"></param>
        /// <returns></returns>
        protected virtual Rect GetMessagesRectangle(IDiagram dgm)
        {
            // Re-resolves MessageIds instead of using the list given to UpdateSize, so an override
            // of GetMessages affects both.
            List<Message>? messages = GetMessages(dgm, MessageIds);
            if (messages.IsNotEmpty())
            {
                List<Point> lst = [];
                foreach (Message msg in messages)
                {
                    lst.AddRange(msg.GetScenePos(false));
                }
                // The box bounds every scene point of every message and is then inflated by 10 on
                // all sides, leaving a gap below the lowest message.
                Rect msgRect = GeoToolkit.GetRect(lst.ToArray());
                // 扩展矩形区域
                return msgRect.Inflate(10);
            }
            else
            {
                return ExtendClass.EmptyRect;
            }
        }
    }
}
