/*
 * Describes saved ordering as a three-level tree: OrderMode lists NodeOrderMode groups, and each
 * group lists NodeOrder pairs of a customization id and an index. No constructor creates these
 * lists, so each starts null. Nothing checks that indexes are unique or contiguous.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using MessagePack;

namespace MelveRel.AppFrame.Interface
{
    [MessagePackObject(false)]
    [JsonSerializable(typeof(OrderMode))]
    public class OrderMode
    {
        

        [Key(0)]
        public List<NodeOrderMode> NodeOrderModes { get; set; }
    }

    [MessagePackObject(false)]
    [JsonSerializable(typeof(NodeOrderMode))]
    public class NodeOrderMode
    {
        [Key(0)]
        public string Id { get; set; }

        [Key(1)]
        public string Name { get; set; }

        [Key(2)]
        public List<NodeOrder> NodeOrders { get; set; }

    }

    [MessagePackObject(false)]
    [JsonSerializable(typeof(NodeOrder))]
    public class NodeOrder
    {

        #region 属性

        [Key(0)]
        public string customizationId { get; set; }

        [Key(1)]
        public int orderIndex { get; set; }
        #endregion
    }
}
