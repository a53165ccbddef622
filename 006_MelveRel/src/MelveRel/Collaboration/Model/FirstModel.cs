/*
 * Two base classes for the serialized models: FirstModel carries ID, Name, Type and State at keys
 * 0 to 3, and SecondModel adds five fields at keys 4 to 8. Because MessagePack lays out integer
 * keys as array positions across the inheritance chain, classes derived from FirstModel start at
 * key 4 and those derived from SecondModel at key 9. Each copy constructor copies field by field,
 * and SecondModel's chains to FirstModel's.
 */
using MessagePack;
using System;

namespace MelveRel.Collaboration.Model
{
    [MessagePackObject]
    public class FirstModel
    {
        public FirstModel()
        {
            ID = string.Empty;
            Name = string.Empty;
            Type = string.Empty;
            State = 0;
        }

        public FirstModel(FirstModel entity)
        {
            ID = entity.ID;
            Name = entity.Name;
            Type = entity.Type;
            State = entity.State;
        }
        [Key(0)]
        public string ID { get; set; }
        [Key(1)]
        public string Name { get; set; }
        [Key(2)]
        public String Type { get; set; }
        [Key(3)]
        public int State { get; set; }
    }

    [MessagePackObject]
    public class SecondModel : FirstModel
    {
        /// <summary>
        /// There is no explicit base call, so FirstModel's default constructor runs first and
        /// empties ID, Name and Type.
        /// </summary>
        public SecondModel()
        {
            Recision = string.Empty;
            Title = string.Empty;
            CollaborativeSpace = string.Empty;
            Owner = string.Empty;
            Modified = System.DateTime.Now;
        }
        public SecondModel(SecondModel entity) : base(entity)
        {
            Recision = entity.Recision;
            Title = entity.Title;
            CollaborativeSpace = entity.CollaborativeSpace;
            Owner = entity.Owner;
            Modified = entity.Modified;
        }
        [Key(4)]
        public string Recision { get; set; }
        [Key(5)]
        public string Title { get; set; }
        [Key(6)]
        public string CollaborativeSpace { get; set; }
        [Key(7)]
        public string Owner { get; set; }
        [Key(8)]
        public DateTime Modified { get; set; }
    }
}
