using MessagePack;
using System;
using System.Text.Json.Serialization;

namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// 数据属性：数据项的一条属性值。
    /// Keys 0 to 6 are shared by DataItem and DataRelation, which continue from 7.
    /// SchemaId, Value, SortIndex and State report a change through EventService when the new
    /// value differs, before the field is updated (as ElementItem.Caption does).
    /// </summary>
    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(DataProperty))]
    public class DataProperty
    {
        private string _schemaId;
        private string _value;
        private int _sortIndex;
        private int _state;

        [Key(0)]
        public string Id { get; set; }

        [Key(1)]
        public string OwnerId { get; set; }

        [Key(2)]
        public string SchemaId
        {
            get { return _schemaId; }
            set
            {
                if (value != _schemaId)
                {
                    EventService.Single().OnObjectChanged(this, nameof(SchemaId), _schemaId, value, null);
                }
                _schemaId = value;
            }
        }

        [Key(3)]
        public string Version { get; set; }

        [Key(4)]
        public string Value
        {
            get { return _value; }
            set
            {
                if (value != _value)
                {
                    EventService.Single().OnObjectChanged(this, nameof(Value), _value, value, null);
                }
                _value = value;
            }
        }

        [Key(5)]
        public int SortIndex
        {
            get { return _sortIndex; }
            set
            {
                if (value != _sortIndex)
                {
                    EventService.Single().OnObjectChanged(this, nameof(SortIndex), _sortIndex, value, null);
                }
                _sortIndex = value;
            }
        }

        [Key(6)]
        public int State
        {
            get { return _state; }
            set
            {
                if (value != _state)
                {
                    EventService.Single().OnObjectChanged(this, nameof(State), _state, value, null);
                }
                _state = value;
            }
        }
    }
}
