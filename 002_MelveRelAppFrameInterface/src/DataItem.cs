using MessagePack;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// 数据项：模型中的一个元素。A data item is a data property (keys 0 to 6) that also has
    /// source and target ends and its own properties (keys 7 to 9); MapSetModel and BusinessModel
    /// continue from key 10.
    /// </summary>
    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(DataItem))]
    public class DataItem : DataProperty
    {
        private string _sourceId;
        private string _targetId;

        /// <summary>
        /// DataProperties starts empty, not null.
        /// </summary>
        public DataItem()
        {
            DataProperties = new List<DataProperty>();
        }

        [Key(7)]
        public string SourceId
        {
            get { return _sourceId; }
            set
            {
                if (value != _sourceId)
                {
                    EventService.Single().OnObjectChanged(this, nameof(SourceId), _sourceId, value, null);
                }
                _sourceId = value;
            }
        }

        [Key(8)]
        public string TargetId
        {
            get { return _targetId; }
            set
            {
                if (value != _targetId)
                {
                    EventService.Single().OnObjectChanged(this, nameof(TargetId), _targetId, value, null);
                }
                _targetId = value;
            }
        }

        [Key(9)]
        public List<DataProperty> DataProperties { get; set; }

        /// <summary>
        /// The item's name is its Value; Name reads and writes Value and is not stored separately.
        /// </summary>
        [IgnoreMember]
        [JsonIgnore]
        public string Name
        {
            get { return Value; }
            set { Value = value; }
        }
    }
}
