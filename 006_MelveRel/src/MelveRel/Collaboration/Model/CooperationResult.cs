using MessagePack;

namespace MelveRel.Collaboration.Model
{
    /// <summary>
    /// 返回结果类
    /// </summary>
    [MessagePackObject(false)]
    public sealed class CooperationResult
    {
        /// <summary>
        /// Flag starts as Error, so a result counts as success only when the code explicitly sets
        /// the flag.
        /// </summary>
        public CooperationResult() 
        {
            Flag = ResultFlag.Error;
            MsgValue = string.Empty;
        }
        /// <summary>
        /// 结果
        /// </summary>
        [Key(0)]
        public ResultFlag Flag { get; set; }

        /// <summary>
        /// 返回值
        /// </summary>
        [Key(1)]
        public string MsgValue { get; set; }
    }

    /// <summary>
    /// 泛型返回结果类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [MessagePackObject(false)]
    public sealed class CooperationResult<T> where T: class,new()
    {
        /// <summary>
        /// Target is not created here and stays null until assigned, even though T must have a
        /// parameterless constructor.
        /// </summary>
        public CooperationResult()
        {
            // The default is Error, so an unfilled result reads as failure.
            Flag = ResultFlag.Error;
            MsgValue = string.Empty;
        }
        /// <summary>
        /// 结果
        /// </summary>
        [Key(0)]
        public ResultFlag Flag { get; set; }
        /// <summary>
        /// 返回值
        /// </summary>
        [Key(1)]
        public string MsgValue { get; set; }
        /// <summary>
        /// 具体泛型的返回对象值
        /// </summary>
        [Key(2)]
        public T Target { get; set; }
    }
}
