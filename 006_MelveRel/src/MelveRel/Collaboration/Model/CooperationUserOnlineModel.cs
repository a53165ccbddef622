/*
 * Records one connection of an account, with its MAC and IP strings and the connection time,
 * serialized by MessagePack under integer keys 4 to 7.
 */
using MessagePack;
using System;

namespace MelveRel.Collaboration.Model
{
    /// <summary>
    /// 用户在线信息
    /// </summary>
    [MessagePackObject(false)]
    public  class CooperationUserOnlineModel : FirstModel
    {
        public CooperationUserOnlineModel()
        {
            Account = string.Empty;
            MAC = string.Empty;
            IP = string.Empty;
            // Defaults to local construction time, not UTC.
            ConnectTime = DateTime.Now;
        }
        [Key(4)]
        public string Account { get; set; }

        [Key(5)]
        public string MAC { get; set; }

        [Key(6)]
        public string IP { get; set; }

        [Key(7)]
        public DateTime ConnectTime { get; set; }
    }
}
