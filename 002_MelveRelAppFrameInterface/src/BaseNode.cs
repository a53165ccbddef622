/*
 * Base record for nodes, holding a string Key, a Kind set by each subclass constructor and an
 * untyped Target at MessagePack keys 0 to 2. ProjectInstance and ProjectServiceNode continue their
 * own members from key 3.
 */
using MessagePack;
using System;


    namespace MelveRel.AppFrame.Interface
    {
    /// <summary>
    /// ⽣命周期模式的基类
    /// </summary>
    [Serializable]
    [MessagePackObject(false)]
    public class BaseNode
    {
        public BaseNode(string kind)
        {
            Key = string.Empty;
            Kind = kind;
            Target=null;
        }
        [Key(0)]
        public string Key { get; set; }
        [Key(1)]
        public string Kind { get; set; }
        [Key(2)]
        public object Target { get; set; }


    }
}
