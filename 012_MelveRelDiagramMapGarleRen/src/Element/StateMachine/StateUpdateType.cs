/*
 * Business update codes for states. Each value must equal the refresh instruction it matches, so
 * every value is written out explicitly.
 */
namespace MelveRel.DiagramMap.GarleRen.Element.StateMachine
{
    /// <summary>
    /// 状态的业务更新类型（与图形刷新指令的取值一致，基数 0x90000）
    /// </summary>
    public enum StateUpdateType
    {
        ST_EntryBehavior = 589824,
        ST_DoBehavior = 589825,
        ST_ExitBehavior = 589826,
        ST_Region = 589828,
        ST_SubStateSymobl = 589829,
        ST_DelayTrigger = 589830,
        ST_InnerConvert = 589831,
        ST_ReadonlyText = 589832,
    }
}
