/*
 * Commands that add elements to a diagram and take them out again. The base CreateCommand keeps
 * the elements in m_eles and returns them from GetOperElement. On revert it removes each one from
 * DiagramCache by ID and unhooks line endpoints from the elements they attach to. The shape and
 * line subclasses build their elements through the diagram on the first Execute and put the same
 * instances back into the cache on later runs. The paste subclass keeps the source elements in
 * m_eles, clones them on each Execute and holds the clones apart in NewElems.
 */
namespace MelveRel.DiagramMap.Core.Core
{
    using Newtonsoft.Json;
    using MelveRel.DiagramMap.Core.Common;
    using MelveRel.DiagramMap.Core.Interface;
    using MelveRel.DiagramMap.Core.Model;
    using MelveRel.DiagramMap.Core.Views;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// 创建图元命令
    /// <para>继承自：<see cref="MelveRel.DiagramMap.Core.Core.Command"/></para>
    /// </summary>
    public class CreateCommand : Command
    {
        /// <summary>
        /// Starts as an empty array, so the subclasses' emptiness check on the first Execute sees
        /// that nothing has been created yet.
        /// </summary>
        protected IElement[] m_eles;
        /// <summary>
        /// 创建的图元集合
        /// </summary>
        public virtual IElement[] NewElems => m_eles;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dgm">编辑器对象</param>
        public CreateCommand(IDiagram dgm)
        {
            this.Diagram = dgm;
            m_eles = Array.Empty<IElement>();
        }

        /// <summary>
        /// 执行
        /// </summary>
        public override void Execute() { }

        /// <summary>
        /// 撤销
        /// </summary>
        public override void Revert()
        {
            if (m_eles != null && Diagram != null)
            {
                foreach (IElement ele in m_eles)
                {
                    // The diagram's current instance is removed, not the stored one. Elements the
                    // diagram no longer holds are passed over.
                    IElement mmm = Diagram.GetElement(ele.ID);
                    if (mmm != null)
                        DiagramCache.Remove(mmm);

                    // A removed line's ends are taken out of the EndPoints lists of the elements
                    // they attached to, which reverses what the line subclass adds on redo. An
                    // unattached end is passed over by the null-conditional.
                    if (mmm is ILine) {
                        ILine line = mmm as ILine;
                        line.Start.AttachElem?.EndPoints.Remove(line.Start);
                        line.End.AttachElem?.EndPoints.Remove(line.End);
                    }
                }
            }
        }

        /// <summary>
        /// 获得命令操作的对象列表
        /// </summary>
        /// <returns>返回命令操纵的图元列表</returns>
        public override IElement[] GetOperElement()
        {
            // Returns the live array, which the shape and line subclasses replace on their first
            // Execute.
            return m_eles;
        }
    }

    /// <summary>
    /// 创建面图元
    /// </summary>
    public class CreateShapeCommand : CreateCommand
    {
        private ShapeCreatingParam m_param;

        /// <summary>
        /// 创建参数
        /// </summary>
        public ShapeCreatingParam Param { get { return m_param; } }

        /// <summary>
        /// 创建多面图元
        /// </summary>
        /// <param name="dgm">编辑器对象</param>
        /// <param name="shapeParam">参数</param>
        public CreateShapeCommand(IDiagram dgm, ShapeCreatingParam shapeParam) : base(dgm)
        {
            SetDescription("创建面图元");
            this.m_param = shapeParam;
        }

        /// <summary>
        /// 执行
        /// </summary>
        public override void Execute()
        {
            if (m_param == null || Diagram == null)
                return;
            // On the first run the diagram builds the elements from the parameters and the result
            // is kept. Later runs, such as a redo after Revert, re-add those same instances to the
            // cache and point them back at this diagram, so their IDs stay the same.
            if (NewElems.IsEmpty())
            {
                if (Diagram == null)
                    return;
                // Diagram must be the concrete Diagram class here, or the cast throws.
                m_eles = ((Diagram)Diagram).CreateShapeElementInner(m_param);
            }
            else
            {
                foreach (IElement ele in m_eles)
                {
                    Diagram.AddElementToCache(ele);
                    ((BaseElement)ele).Diagram = Diagram;
                }
            }
        }
    }

    /// <summary>
    /// 创建线图元
    /// </summary>
    public class CreateLineCommand : CreateCommand
    {
        private LineCreatingParam m_param;

        /// <summary>
        /// 创建的参数
        /// </summary>
        public LineCreatingParam Param { get { return m_param; } }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dgm">编辑器对象</param>
        /// <param name="lineParam">参数</param>
        public CreateLineCommand(IDiagram dgm, LineCreatingParam lineParam) : base(dgm)
        {
            SetDescription("创建线图元");
            this.m_param = lineParam;
        }

        /// <summary>
        /// 执行
        /// </summary>
        public override void Execute()
        {
            if (m_param == null || Diagram == null)
                return;
            // The stored elements are tested first. If there are any, they come back on redo;
            // otherwise the empty case creates them from the parameters.
            if (NewElems.IsNotEmpty())
            {
                foreach (IElement ele in m_eles)
                {
                    Diagram.AddElementToCache(ele);
                    ((BaseElement)ele).Diagram = Diagram;
                    if (ele is ILine line)
                    {
                        // Re-registers both ends with their attached elements, undoing the removal
                        // done in CreateCommand.Revert.
                        line.Start.AddEndPontToAttachElem();
                        line.End.AddEndPontToAttachElem();
                    }
                }
            }
            else
            {
                if (Diagram == null)
                    return;
                m_eles = ((Diagram)Diagram).CreateLineElementInner(m_param);
            }
        }
    }

    /// <summary>
    /// 粘贴命令 
    /// <para>继承自：<see cref="MelveRel.DiagramMap.Core.Core.CreateCommand"/></para>
    /// </summary>
    public class PasteElementCommand : CreateCommand
    {
        /// <summary>
        /// Clones made by the latest Execute. This is null until then, and NewElems turns that into
        /// an empty array.
        /// </summary>
        private IElement[] m_newEles;

        /// <summary>
        /// 创建后的新图元列表
        /// </summary>
        public override IElement[] NewElems
        {
            get
            {
                if (m_newEles == null)
                    m_newEles = Array.Empty<IElement>();
                return m_newEles;
            }
        }

        /// <summary>
        /// 剪切临时保存的是旧的ID和父亲ID
        /// </summary>
        public Dictionary<string, string> Dics { get; private set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dgm">编辑器位置</param>
        /// <param name="eles">被粘贴的图元列表</param>
        /// <param name="dics">临时记录</param>
        public PasteElementCommand(IDiagram dgm, IElement[] eles, Dictionary<string, string> dics) : base(dgm)
        {
            this.m_eles = eles;
            Dics = dics;
        }

        /// <summary>
        /// 执行粘贴命令
        /// </summary>
        public override void Execute()
        {
            if (Diagram == null)
                return;
            if (m_eles != null)
            {
                List<IElement> elementList = new List<IElement>();
                foreach (IElement ele in m_eles)
                {
                    // Every Execute, redo included, clones again, so each run adds fresh
                    // instances. A null clone is left out.
                    IElement newEle = ele.Clone();
                    if (newEle != null)
                    {
                        Diagram.AddElementToCache(newEle);
                        elementList.Add(newEle);
                    }
                }

                // Called with the source elements, so lookups go by their IDs, and only after
                // every clone has been cached.
                DoProcessLineEndPointAttach(m_eles);
                m_newEles = elementList.ToArray();
                ((IDiagramFun)Diagram).OnCreatedElement(m_eles, true, Dics);
            }
        }

        /// <summary>
        /// 针对线连接关系的处理
        /// </summary>
        /// <param name="newEles"></param>
        private void DoProcessLineEndPointAttach(IElement[] newEles)
        {
            if (Diagram == null) return;
            foreach (var item in newEles.Where(s => s is ILine))
            {
                // Each line is fetched again by ID from the diagram and skipped when absent.
                ILine line = Diagram.GetElement(item.ID) as ILine;
                if (line == null)
                    continue;

                if (line is ITextOper textOper)
                    ((IElement)textOper.TextMeta).ClearPoints(false);   //暂不恢复文字端点的绑定
                // An end with an attach ID is added to the EndPoints of the element with that ID,
                // if the diagram still has it. An empty ID means the end is free.
                if (!string.IsNullOrEmpty(line.Start.AttachID))
                {
                    IElement attach = Diagram.GetElement(line.Start.AttachID);
                    if (attach != null)
                        attach.EndPoints.Add(line.Start);
                }
                if (!string.IsNullOrEmpty(line.End.AttachID))
                {
                    IElement attach = Diagram.GetElement(line.End.AttachID);
                    if (attach != null)
                        attach.EndPoints.Add(line.End);
                }
            }
        }

        /// <summary>
        /// 撤销
        /// </summary>
        public override void Revert()
        {
            // Only the clones from the last Execute that are still found by ID are removed, in one
            // call that also notifies business. Before any Execute, m_newEles is null and nothing
            // happens.
            if (Diagram != null && m_newEles != null)
            {
                List<IElement> elementList = new List<IElement>();
                foreach (IElement ele in m_newEles)
                {
                    IElement mmm = Diagram.GetElement(ele.ID);
                    if (mmm != null)
                    {
                        elementList.Add(mmm);
                    }
                }

                ((Diagram)Diagram).RemoveMapElementInner(elementList.ToArray(), true);
            }
        }

        /// <summary>
        /// 获得命令操作的对象列表
        /// </summary>
        /// <returns>返回命令操纵的图元列表</returns>
        public override IElement[] GetOperElement()
        {
            // Returns the source elements, not the clones, so callers such as the aggregate look
            // elements up by the source IDs.
            return m_eles;
        }
    }
}
