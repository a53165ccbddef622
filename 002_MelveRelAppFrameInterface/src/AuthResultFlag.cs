using System;

namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// Error is 0, which makes it the default value, while False is -1; a default-initialised flag
    /// therefore reads as Error.
    /// </summary>
    [Serializable]
    public enum AuthResultFlag
    {
        False = -1,
        Error = 0,
        True = 1,
        Success = True,

        // Named by the parts that use them.
        成功 = Success
    }
}
