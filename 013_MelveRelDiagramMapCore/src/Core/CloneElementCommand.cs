/*
 * Switches an element's entity values between two snapshots: Execute loads the new snapshot and
 * Revert loads the old one, both through the element's IReadWriteEntity interface.
 */
namespace MelveRel.DiagramMap.Core.Core
{
    using MelveRel.DiagramMap.Core.Common;
    using MelveRel.DiagramMap.Core.Interface;
    using MelveRel.DiagramMap.Core.Model;

    /// <summary>
    /// 便利克隆类
    /// <para>继承自：<see cref="MelveRel.DiagramMap.Core.Core.Command"/></para>
    /// </summary>
    public class CloneElementCommand : Command
    {
        IElement m_ele = null;
        EntityDefinition m_oldEntity = null;
        EntityDefinition m_newEntity = null;
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="oldEntity"></param>
        /// <param name="newEntity"></param>
        public CloneElementCommand(IElement ele, EntityDefinition oldEntity, EntityDefinition newEntity)
        {
            m_ele = ele;
            m_oldEntity = oldEntity;
            m_newEntity = newEntity;
        }

        /// <summary>
        /// 重载执行
        /// </summary>
        public override void Execute()
        {
            // Does nothing when the element or the snapshot is null. The element must implement
            // IReadWriteEntity, or the cast throws InvalidCastException.
            if (m_ele != null && m_newEntity != null)
            {
                ((IReadWriteEntity)m_ele).ReadValueFrom(m_newEntity.Entities, true);
            }
        }

        /// <summary>
        /// 重载撤销
        /// </summary>
        public override void Revert()
        {
            // Passes false where Execute passes true, so the restore runs the same load in its
            // other mode.
            if (m_ele != null && m_oldEntity != null)
            {
                ((IReadWriteEntity)m_ele).ReadValueFrom(m_oldEntity.Entities, false);
            }
        }
    }
}
