using System;

namespace MelveRel.Collaboration.Interface
{
    /// <summary>
    /// The doc comments mark LockAccount, Locker, LockTime and LockDataId as required. Nothing here
    /// enforces that, so callers must fill them in.
    /// </summary>
    [Serializable]
    public class LockingInfo
    {
        /// <summary>
        /// 锁定账户(必填)
        /// </summary>
        public string LockAccount { get; set; }
        /// <summary>
        /// 锁定者(必填)
        /// </summary>
        public string Locker { get; set; }
        /// <summary>
        /// 锁定时间(必填)
        /// </summary>
        public DateTime LockTime { get; set; }
        /// <summary>
        /// 锁定的业务model或者package的id(必填)
        /// </summary>
        public string LockDataId { get; set; }
        /// <summary>
        /// 锁定所有子节点
        /// </summary>
        public bool IsLockedAllChild { get; set; } = false;

    }
}
