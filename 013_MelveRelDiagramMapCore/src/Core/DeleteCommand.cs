/*
 * Removes elements together with the ones the diagram cascades from them, and restores the same
 * instances on undo. The constructor resolves the full set once, so Execute and Revert always work
 * on that fixed set. Execute removes the set through the diagram; Revert puts each instance back
 * into the cache and points it at the diagram.
 */
namespace MelveRel.DiagramMap.Core.Core
{
    using MelveRel.DiagramMap.Core.Interface;
    using MelveRel.DiagramMap.Core.Views;
    using MelveRel.DiagramMap.Core.Model;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;

    /// <summary>
    /// 删除命令
    /// <para>继承自：<see cref="MelveRel.DiagramMap.Core.Core.Command"/></para>
    /// </summary>
    public class DeleteCommand : Command
    {
        /// <summary>
        /// 原来删除的图元集合
        /// </summary>
        private IElement[] m_origEles;

        /// <summary>
        /// 实际删除的图元集合
        /// <para>MakeLine里的删除操作需要使用，虽然和OldElems一样</para>
        /// </summary>
        private IElement[] m_deletingElems;

        /// <summary>
        /// 原来删除的图元集合
        /// </summary>
        public IElement[] OldElems { get { return m_origEles; } }

        /// <summary>
        /// 所有的图元（删除的图元和关联的图元）
        /// </summary>
        public IElement[] AllElems { get { return m_origEles; } }

        /// <summary>
        /// Passed to the diagram's removal on Execute. Revert does not use it.
        /// </summary>
        private bool m_notifyBusiness = true;

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dgm">编辑器对象</param>
        /// <param name="triggerBusiness">是否通知业务</param>
        /// <param name="eles">图元数组</param>
        public DeleteCommand(IDiagram dgm, bool triggerBusiness = true, params IElement[] eles)
        {
            SetDescription("删除图元");
            this.Diagram = dgm;
            m_notifyBusiness = triggerBusiness;

            // eles must not be null. The capacity is only a starting size, and the list grows if
            // the cascade returns more.
            List<IElement> oldElements = new List<IElement>(eles.Length * 2); // 直接分配2倍

            //级联删除相关联图元
            m_deletingElems = Diagram.GetCascadeElementWhenRemoveElement(eles, false).ToArray();

            oldElements.AddRange(m_deletingElems);
            m_origEles = oldElements.ToArray();
        }

        #endregion 构造函数

        #region 重载方法

        /// <summary>
        /// 执行删除命令
        /// </summary>
        public override void Execute()
        {
            if (Diagram != null && m_origEles != null && m_origEles.Length != 0)
            {
                ((Diagram)Diagram).RemoveMapElementInner(m_origEles, m_notifyBusiness);
            }
        }

        /// <summary>
        /// 撤消删除命令
        /// </summary>
        public override void Revert()
        {
            if (Diagram != null && m_origEles != null && m_origEles.Length != 0)
            {
                foreach (IElement item in m_origEles)
                {
                    // Re-adds the original instances rather than copies, so their IDs and
                    // references stay as they were. No business notification is raised.
                    Diagram.AddElementToCache(item);
                    ((BaseElement)item).Diagram = Diagram;
                }
            }
        }

        /// <summary>
        /// 获得该命令所操作的对象
        /// </summary>
        /// <returns>返回该命令所操作的对象</returns>
        public override IElement[] GetOperElement()
        {
            return m_origEles;
        }

        #endregion 重载方法
    }
}
