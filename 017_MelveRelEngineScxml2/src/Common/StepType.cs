/*
 * Names the two event kinds a simulation posts to the state machine, reusing TriggerEvent's
 * numeric codes.
 */
namespace MelveRel.Engine.Scxml2.Common
{
    /// <summary>
    /// 仿真向状态机投递的事件类型，取值即 TriggerEvent 的事件类型：
    /// 变化事件（按变量名匹配变化条件）与信号事件
    /// </summary>
    public static class StepType
    {
        public const int ChangeTrigger = TriggerEvent.CHANGE_EVENT;

        public const int SignalTrigger = TriggerEvent.SIGNAL_EVENT;
    }
}
