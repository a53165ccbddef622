/*
 * Renames an element's key in DiagramCache for one diagram and sets the matching ID on the cached
 * element, then reverses both on undo. GetOperElement returns a clone taken at construction.
 */
namespace MelveRel.DiagramMap.Core.Core
{
    using Newtonsoft.Json;
    using MelveRel.DiagramMap.Core.Interface;
    using MelveRel.DiagramMap.Core.Model;
    using System;

    /// <summary>
    /// 更新图元的缓存的命令
    /// <para>继承自：<see cref="MelveRel.DiagramMap.Core.Core.Command"/>. </para>
    /// </summary>
    public class UpdateElementCacheCommand : Command
    {
        private string m_oldID;
        private string m_newID;
        private IElement m_ele = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dgm">编辑器对象</param>
        /// <param name="ele">图元</param>
        /// <param name="oldID">修改之前的ID</param>
        /// <param name="newID">修改之后的ID</param>
        public UpdateElementCacheCommand(IDiagram dgm, IElement ele, string oldID, string newID)
        {
            SetDescription("更新缓存");
            Diagram = dgm;
            // ele must not be null. The clone is taken at construction, so it shows the element as
            // it was then.
            m_ele = ele.Clone();    // modeler在Redo/Undo时，可能会获取Element信息做判断，所以这里拷贝个Clone体进行校对
            m_oldID = oldID;
            m_newID = newID;
        }

        /// <summary>
        /// 获取当前命令所操作的对象集合
        /// </summary>
        /// <returns>返回命令所操作的对象集合</returns>
        public override IElement[] GetOperElement()
        {
            // Returns an empty array when Clone gave null.
            if (m_ele == null)
                return Array.Empty<IElement>();
            else
                return new IElement[] { m_ele };
        }

        /// <summary>
        /// 重载执行
        /// </summary>
        public override void Execute()
        {
            // The cache key moves first, then the element fetched under the new ID takes that ID.
            // For example, with old "A" and new "B", the entry moves to "B" and its element's ID
            // becomes "B". Diagram must be set.
            DiagramCache.UpdateElementID(Diagram.DiagramID, m_oldID, m_newID);
            IElement oldEle = DiagramCache.GetElement(Diagram.DiagramID, m_newID);
            if (oldEle != null)
            {
                oldEle.ID = m_newID;
            }
        }

        /// <summary>
        /// 重载撤销
        /// </summary>
        public override void Revert()
        {
            // Mirrors Execute: the key moves back from the new ID to the old one, and the element
            // found under the old ID takes that ID again.
            DiagramCache.UpdateElementID(Diagram.DiagramID, m_newID, m_oldID);
            IElement newEle = DiagramCache.GetElement(Diagram.DiagramID, m_oldID);
            if (newEle != null)
            {
                newEle.ID = m_oldID;
            }
        }
    }
}
