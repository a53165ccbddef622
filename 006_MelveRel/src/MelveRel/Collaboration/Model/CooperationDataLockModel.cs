/*
 * Lock record built on SecondModel. The copy constructor copies the base fields through
 * SecondModel's copy constructor and then the five lock fields, so a null argument throws
 * NullReferenceException.
 */
using MessagePack;

namespace MelveRel.Collaboration.Model
{
    [MessagePackObject]
    public class CooperationDataLockModel : SecondModel
    {
        public CooperationDataLockModel()
            : base()
        {
            ObjectID = string.Empty;
            DataID = string.Empty;
            Account = string.Empty;
            ProjectID = string.Empty;
            IsLockedAllChild = false;
        }
       
        public CooperationDataLockModel(CooperationDataLockModel entity)
            : base(entity)
        {
            ObjectID = entity.ObjectID;
            DataID = entity.DataID;
            Account = entity.Account;
            ProjectID = entity.ProjectID;
            IsLockedAllChild = entity.IsLockedAllChild;
        }
        /// <summary>
        /// Key 9 is the first index free after SecondModel's keys 0 to 8; reusing a lower one would
        /// collide with a base property in the serialized array.
        /// </summary>
        [Key(9)]
        public string ObjectID { get; set; }
        [Key(10)]
        public string DataID { get; set; }
        [Key(11)]
        public string Account { get; set; }
        [Key(12)]
        public string ProjectID { get; set; }
        [Key(13)]
        public bool IsLockedAllChild { get; set; }
    }
}
