using MessagePack;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// 业务模型（包）：本身是一个数据项，并持有其下的数据项、关系和图集，均以 Id 为键。
    /// Keys 0 to 9 come from DataItem.
    /// </summary>
    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(BusinessModel))]
    public sealed class BusinessModel : DataItem
    {
        /// <summary>
        /// The three dictionaries start empty.
        /// </summary>
        public BusinessModel()
        {
            DataModels = new Dictionary<string, DataItem>();
            Relations = new Dictionary<string, DataRelation>();
            MapModels = new Dictionary<string, MapSetModel>();
        }

        [Key(10)]
        public Dictionary<string, DataItem> DataModels { get; set; }

        [Key(11)]
        public Dictionary<string, DataRelation> Relations { get; set; }

        [Key(12)]
        public Dictionary<string, MapSetModel> MapModels { get; set; }
    }
}
