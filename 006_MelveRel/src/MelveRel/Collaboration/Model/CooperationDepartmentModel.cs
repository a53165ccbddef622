/*
 * Department record with no base class, serialized by MessagePack at keys 0 to 5. The default
 * constructor empties the strings, sets State to 0 and stamps both times with the local clock; the
 * copy constructor copies all six values field by field.
 */
using MessagePack;
using System;

namespace MelveRel.Collaboration.Model
{
    [MessagePackObject(false)]
    public class CooperationDepartmentModel
    {
        public CooperationDepartmentModel()
        {
            ID = string.Empty;
            Name = string.Empty;
            Comment = string.Empty;
            CreateTime = DateTime.Now;
            // A second DateTime.Now call, so ModifyTime can be a few ticks later than CreateTime.
            ModifyTime = DateTime.Now;
            State = 0;
        }

        public CooperationDepartmentModel(CooperationDepartmentModel model)
        {
            ID = model.ID;
            Name = model.Name;
            Comment = model.Comment;
            CreateTime = model.CreateTime;
            ModifyTime = model.ModifyTime;
            State = model.State;
        }

        [Key(0)]
        public string ID { get; set; }
        [Key(1)]
        public string Name { get; set; }
        [Key(2)]
        public string Comment { get; set; }
        [Key(3)]
        public DateTime CreateTime { get; set; }
        [Key(4)]
        public DateTime ModifyTime { get; set; }
        [Key(5)]
        public int State { get; set; }
    }
}
