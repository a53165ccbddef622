using MessagePack;
using System;
using System.Text.Json.Serialization;

namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// 数据关系：连接两个数据项的关系（如 createRef、generalization）。
    /// Keys 0 to 6 come from DataProperty.
    /// </summary>
    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(DataRelation))]
    public class DataRelation : DataProperty
    {
        private string _sourceId;
        private string _targetId;

        /// <summary>A new relation has its own id, as the callers that store it under its Id (AddNew) expect.</summary>
        public DataRelation()
        {
            Id = Guid.NewGuid().ToString();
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
        public string RelationType { get; set; }
    }
}
