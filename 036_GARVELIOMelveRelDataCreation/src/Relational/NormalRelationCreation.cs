/*
 * Relational creation for basic relations; its after-creation hook does nothing, so only the
 * inherited behaviour applies.
 */
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.DataCreation.Relational
{
    /// <summary>
    /// 基本关系数据的创建及处理
    /// </summary>
    public class NormalRelationCreation:RelationalDataCreation
    {
        public override void SpecialProcessingAfterCreation(DataItem data)
        {
            
        }
    }
}
