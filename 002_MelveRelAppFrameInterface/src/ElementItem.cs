/*
 * A model element record whose Caption and Mark setters report changes through the EventService
 * singleton, so any handler registered there sees edits to these two members. The other string
 * members are plain data. All members are MessagePack array entries keyed 0 to 11.
 */
using System;
using System.Collections.Generic;
using MessagePack;
using System.Text.Json;

namespace MelveRel.AppFrame.Interface
{
    [Serializable]
    [MessagePackObject(false)]
    public class ElementItem
    {
        private string _caption;
        public ElementItem()
        {
            // Mark is assigned through its property, so building an ElementItem itself raises a
            // Mark change with a null old value while events are enabled.
            Mark =new  Dictionary<string, string>();
        }

        [Key(0)]
        public string Id { get; set; }

        [Key(1)]
        public string Name { get; set; }
        [Key(2)]
        public string OwnerId { get; set; }
        [Key(3)]
        public string AttachId { get; set; }
        [Key(4)]
        public string DependId { get; set; }
        [Key(5)]
        public string ElementType { get; set; }
        [Key(6)]
        public string BaseType { get; set; }
        [Key(7)]
        public string BusinessId { get; set; }
        [Key(8)]
        public string Version { get; set; }
        [Key(9)]
        public string ElementInfo { get; set; }
        [Key(10)]
        public string Caption
        {
            get { return _caption; }
            set
            {
                // Strings compare by value, so setting the same text again raises nothing, while
                // changing null to "" does raise a change.
                if(value != _caption)
                {
                    // The change is raised before the field is written, so a handler that reads
                    // Caption during the event still gets the old text.
                    EventService.Single().OnObjectChanged(this, nameof(Caption), _caption, value, null);
                }
                _caption= value;
            }
        }
        [Key(11)]
        public Dictionary<string, string> Mark { 
            get { return _mark; }
            set
            {
                // The change is raised on every assignment, even of the same dictionary. Edits
                // made inside the dictionary raise nothing.
                EventService.Single().OnObjectChanged(this, nameof(Mark), _mark, value, null);
                _mark = value;
            }
        }
        private Dictionary<string, string> _mark;


    }
}
