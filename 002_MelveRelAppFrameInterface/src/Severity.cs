namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// 消息种类
    /// </summary>
    public enum MsgType
    {
        /// <summary>
        /// The ordering differs from SeverityKind, where Debug is 0 and Error is 3, so converting
        /// by number mixes the levels up.
        /// </summary>
        Information = 0,
        Warning = 1,
        Error = 2,
        Debug = 3,
        Info = Information,
        MSG = Information,
        Warn = Warning,
        ERROR = Error,
        error = Error,
        错误 = Error,
        user = 4
    }

    public enum SeverityKind
    {
        Debug = 0,
        Info = 1,
        Warning = 2,
        Error = 3,
        Fatal = 4,
        // Kinds the model tree marks with a line style, appended so the numbers above stay.
        Close = 5,
        Run = 6,

        // Named by the parts that use them.
        Information = Info
    }
}
