using MelveRel.Engine.SchedulingEngine.DC;

namespace MelveRel.Engine.CalculateEngine
{
    /// <summary>
    /// 计算引擎，赋值操作-步骤
    /// </summary>
    public class AssignStep:IStep
    {
        /// <summary>
        /// 求解实例ID
        /// </summary>
        public string InstanceKey { get; set; }
        /// <summary>
        /// 操作UUID
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// 赋值明细
        /// </summary>
        public List<AssignmentModel> AssignmentModels { get; set; }
        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="obj"></param>
        public void Execute(object obj=null)
        {
            // The execute argument is ignored; the instance key, operation key and assignment
            // details set on this step are what get passed to the shared data center.
            DataCenter.Instance.UpdateDataByAssignRelations(InstanceKey,Key,AssignmentModels);
        }
    }
}
