/*
 * Enums shared by sequence diagram elements: message sorts, the kind of move in progress,
 * activation kinds, the sides a message attaches to, and business update codes.
 */
namespace MelveRel.DiagramMap.GarleRen.Element.Sequence
{
    /// <summary>
    /// 消息类型（UML MessageSort），按 UML 的顺序编号并以数值保存
    /// </summary>
    public enum MessageSort
    {
        /// <summary>
        /// These values are saved as numbers, so no member's value may change.
        /// </summary>
        SynchCall = 0,
        AsynchCall = 1,
        AsynchSignal = 2,
        CreateMessage = 3,
        DeleteMessage = 4,
        Reply = 5,
    }

    /// <summary>
    /// 顺序图中正在进行的移动
    /// </summary>
    public enum MovementMode
    {
        None = 0,
        Message,
        Lifeline,
        Fragment,
        MultipleElements,
    }

    /// <summary>
    /// 激活条类型：普通、不可见（如回复消息的源端）、删除（删除消息的目标端）
    /// </summary>
    public enum ActivationType
    {
        Normal = 0,
        Invisible,
        Delete,
    }

    /// <summary>
    /// 消息所在的边：左、右，或两边
    /// </summary>
    [System.Flags]
    public enum Borders
    {
        /// <summary>
        /// VerticalBorders is Left | Right (3), so a message on both sides matches a test for
        /// either flag.
        /// </summary>
        None = 0,
        Left = 1,
        Right = 2,
        VerticalBorders = Left | Right,
    }

    /// <summary>
    /// 顺序图元素的业务更新类型（与图形刷新指令的取值一致，基数 0x70000）
    /// </summary>
    public enum SeqUpateType
    {
        /// <summary>
        /// Each code must equal its refresh instruction value. The codes skip values, so a new
        /// member needs an explicit value.
        /// </summary>
        Seq_SynchCall = 458755,
        Seq_AsynchCall = 458756,
        Seq_AsynchSignal = 458757,
        Seq_Region = 458758,
        Seq_FragmentName = 458760,
        Seq_CreateMessage = 458761,
        Seq_DeleteMessage = 458762,
        Seq_Reply = 458763,
        Seq_FragmentLifeline = 458764,
    }
}
