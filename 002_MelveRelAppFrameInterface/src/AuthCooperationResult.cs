/*
 * Defines the reply shape for an auth cooperation call in two forms: one without a payload, and a
 * generic one that carries a Target object. Both serialize through MessagePack as integer-keyed
 * arrays, with Flag at position 0 and MsgValue at 1.
 */
using MessagePack;

namespace MelveRel.AppFrame.Interface
{
    [MessagePackObject(false)]
    public sealed class AuthCooperationResult
    {
        public AuthCooperationResult()
        {
            // Flag starts as Error, so a result the caller never fills in reads as a failure.
            // MsgValue starts empty, not null.
            Flag = AuthResultFlag.Error;
            MsgValue = string.Empty;
        }
        [Key(0)]
        public AuthResultFlag Flag { get; set; }
        // 安全或错误消息统一写在这个字段，消息内容可转化为对应asp程序的MessageParam
        [Key(1)]
        public string MsgValue { get; set; }


    }
    [MessagePackObject(false)]
    public sealed class AuthCooperationResult<T> where T : class, new()
    {
        public AuthCooperationResult()
        {
            Flag = AuthResultFlag.Error;
            MsgValue = string.Empty;
            // Target starts null. The new() constraint on T does not make this constructor create
            // a T.
            Target = default(T);
        }
        [Key(0)]
        public AuthResultFlag Flag { get; set; }
        // 安全或错误消息统一写在这个字段，消息内容可转化为对应asp程序的MessageParam
        [Key(1)]
        public string MsgValue { get; set; }

        [Key(2)]
        public T Target { get; set; }
    }

}
