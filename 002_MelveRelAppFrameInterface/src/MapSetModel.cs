/*
 * Groups ElementItem entries and a string Mark table in a DataItem subclass. Both dictionaries are
 * created empty, so callers can add to them without null checks. Unlike ElementItem.Mark, this
 * Mark raises no change events.
 */
using System;
using System.Collections.Generic;
using MessagePack;
using System.Text.Json;
namespace MelveRel.AppFrame.Interface
{
    [Serializable]

    public sealed class MapSetModel : DataItem
    {
        public MapSetModel()
        { 
            ElementModels = new Dictionary<string, ElementItem>(); 
            Mark = new Dictionary<string, string>();
        }

        [Key(10)]
        public string MapSetInfo { get; set; }
        [Key(11)]
        public Dictionary<string, ElementItem> ElementModels { get; set; }
        [Key(12)]
        public Dictionary<string,string> Mark { get; set; }

     }
}
