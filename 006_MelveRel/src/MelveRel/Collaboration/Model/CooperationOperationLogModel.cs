/*
 * Operation log entry extending FirstModel with keys 4 to 11. The default constructor empties
 * ProjectID, SubmitText and Account, stamps SubmitTime with the local clock and sets SubmitLabel
 * to 0.
 */
using MessagePack;
using System;

namespace MelveRel.Collaboration.Model
{
    [MessagePackObject]
    public class CooperationOperationLogModel : FirstModel
    {
        public CooperationOperationLogModel()
            : base()
        {
            ProjectID = string.Empty;
            SubmitText = string.Empty;
            SubmitTime = DateTime.Now;
            Account = string.Empty;
            SubmitLabel = 0;
        }

        /// <summary>
        /// Copies only the five fields set in the default constructor; IP, OperationID and Mark are
        /// not copied, so the copy keeps their initializer values: the loopback IP and two empty
        /// strings.
        /// </summary>
        public CooperationOperationLogModel(CooperationOperationLogModel model)
            : base(model)
        {
            ProjectID = model.ProjectID;
            SubmitText = model.SubmitText;
            SubmitTime = model.SubmitTime;
            Account = model.Account;
            SubmitLabel = model.SubmitLabel;
        }
        [Key(4)]
        public string ProjectID { get; set; }
        [Key(5)]
        public string SubmitText { get; set; }
        [Key(6)]
        public DateTime SubmitTime { get; set; }
        [Key(7)]
        public string Account { get; set; }
        [Key(8)]
        public long SubmitLabel { get; set; }

        [Key(9)]
        public string IP { get; set; } = "127.0.0.1";
        [Key(10)]
        public string OperationID { get; set; } = string.Empty;

        [Key(11)]
        public string Mark { get; set; } = string.Empty;
    }
}
