/*
 * Two row models for the numbering editor. TableRowEntity carries ids plus a model name and number
 * whose setters raise ReactiveUI change notifications. RuleDataItem is a plain holder of ids, a
 * name and an arbitrary Tag, with no notifications.
 */
using ReactiveUI;

namespace GARVELIO.MelveRel.PubControl.ReqIdEdit.ReqIdViewModel
{
    public class TableRowEntity : global::MelveRel.AppFrame.UI.ViewModels.ViewModelBase
    {
        public TableRowEntity() { }
        /// <summary>
        /// DataId and DataSchemaId are plain auto-properties, so bound views do not see later
        /// changes to them.
        /// </summary>
        public string DataId { get; set; }
        public string DataSchemaId { get; set; }
        private string _ModelName;
        public string ModelName
        {
            get
            {
                return _ModelName;
            }
            set
            {
                // RaiseAndSetIfChanged stores the value and notifies only when it differs from the
                // current one.
                this.RaiseAndSetIfChanged(ref _ModelName, value);
            }
        }
        private string _ModelNum;
        public string ModelNum
        {
            get
            {
                return _ModelNum;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _ModelNum, value);
            }
        }

    }
    public class RuleDataItem
    {
        public string DataId    { get; set; }
        public string PropertyId { get; set; }
        public string DataName { get; set; }
        public string DataSchemaId { get; set; }
        public object? Tag { get; set; }
    }
}
