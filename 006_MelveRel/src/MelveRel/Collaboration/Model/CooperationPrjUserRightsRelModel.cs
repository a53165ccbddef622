/*
 * Holds an account, a rights string, an object ID and a project ID on top of SecondModel's keys 0
 * to 8, so its own fields take keys 9 to 12.
 */
using MessagePack;

namespace MelveRel.Collaboration.Model
{
    [MessagePackObject]
    public class CooperationPrjUserRightsRelModel : SecondModel
    {
        public CooperationPrjUserRightsRelModel()
            : base()
        {
            ObjectID = string.Empty;

            Rights = string.Empty;

            Account = string.Empty;

            ProjectID = string.Empty;
        }

        /// <summary>
        /// Copies Account before Rights, the reverse of the constructor above; the order has no
        /// effect because each assignment is independent.
        /// </summary>
        public CooperationPrjUserRightsRelModel(CooperationPrjUserRightsRelModel entity)
            : base(entity)
        {
            ObjectID = entity.ObjectID;
            Account = entity.Account;
            Rights = entity.Rights;
            ProjectID = entity.ProjectID;
        }

        [Key(9)]
        public string ObjectID { get; set; }

        [Key(10)]
        public string Account { get; set; }

        [Key(11)]
        public string Rights { get; set; }

        [Key(12)]
        public string ProjectID { get; set; }
    }
}
