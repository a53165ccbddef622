/*
 * Project record built on SecondModel, adding eight fields at keys 9 to 16. The default
 * constructor leaves every string empty and Secret at 0; the copy constructor runs SecondModel's
 * copy constructor first and then copies all eight of its own fields, and a null argument throws.
 */
using MessagePack;

namespace MelveRel.Collaboration.Model
{
    [MessagePackObject]
    public class CooperationProjectModel : SecondModel
    {
        public CooperationProjectModel()
            : base()
        {
            ObjectID = string.Empty;

            ProjectName = string.Empty;

            ShortName = string.Empty;

            DataType = string.Empty;

            CollaborativeSpace = string.Empty;

            ProductLibrary = string.Empty;

            Secret = 0;

            MainLineProjectId = string.Empty;
        }

        public CooperationProjectModel(CooperationProjectModel entity)
            : base(entity)
        {
            ObjectID = entity.ObjectID;

            ProjectName = entity.ProjectName;

            ShortName = entity.ShortName;

            DataType = entity.DataType;

            CollaborativeSpace = entity.CollaborativeSpace;

            ProductLibrary = entity.ProductLibrary;

            Secret = entity.Secret;

            MainLineProjectId = entity.MainLineProjectId;
        }

        [Key(9)]
        public string ObjectID { get; set; }

        [Key(10)]
        public string ProjectName { get; set; }

        [Key(11)]
        public string ShortName { get; set; }

        [Key(12)]
        public string DataType { get; set; }

        /// <summary>
        /// This property hides the inherited SecondModel.CollaborativeSpace at key 6. The two have
        /// separate storage, and which one a caller sees depends on whether it holds the object as
        /// CooperationProjectModel or as a base type; the copy constructor copies both.
        /// </summary>
        [Key(13)]
        public string CollaborativeSpace { get; set; }

        [Key(14)]
        public string ProductLibrary { get; set; }
        [Key(15)]
        public int Secret { get; set; }

        [Key(16)]
        public string MainLineProjectId { get; set; }
    }
}
