using MelveRel.Engine.SchedulingEngine.Interfaces;

namespace MelveRel.Engine.CalculateEngine
{
    /// <summary>
    /// 计算引擎，运算操作-步骤
    /// </summary>
    public class CalculateStep:IStep
    {
        /// <summary>
        /// 操作Key
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// 执行求解过程
        /// </summary>
        public ISolver Solver { get; set; }
        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="obj"></param>
        public void Execute(object obj=null)
        {
            // The execute argument is not forwarded; the solver always runs with null.
            Solver.Run(null);
        }
        /// <summary>
        /// 中断运算
        /// </summary>
        public void Interrupt()
        {
            // Stopping is delegated to the solver itself; this step keeps no state of its own
            // about whether a run is in progress.
            Solver.Interrupt();
        }
    }
}
