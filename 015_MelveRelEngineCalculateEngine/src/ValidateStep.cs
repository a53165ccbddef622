/*
 * Runs the solver with no input, then sends its result through SchedulingMQ tagged with this
 * step's key, the context key and the CALCULATERESULTINDEX state.
 */
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SchedulingEngine.MQ;

namespace MelveRel.Engine.CalculateEngine
{
	/// <summary>
	/// 校验
	/// </summary>
	public class ValidateStep : IStep
	{
		public string ContextKey { get; set; }
		public string Key { get; set; }
		public ISolver Solver { get; set; }

		/// <summary>
		/// Solver must be set beforehand; obj only fills Cond, as "0" when null, otherwise its
		/// ToString text.
		/// </summary>
		public void Execute(object obj = null)
		{
			//出详细的信息 并发出去给可视化程序
			var message = Solver.Run(null);
			
			var sender = Key;
            var messageArg = new ExecuteMessageEventArg()
            {
                Sender = Key,
                Context = ContextKey,
                State = ExecuteState.CALCULATERESULTINDEX,
                Message = new ExecuteMessage() { Cond = obj == null ? "0" : obj.ToString(), ParAnimationMsg = message }
            }; 
			SchedulingMQ.SendMessage(sender,messageArg);

		}
	}
}
