/*
 * Tree node with Id, parent Pid and child list, starting empty, plus the source object in Tag.
 * Only IsChecked raises ReactiveUI change notifications.
 */
using ReactiveUI;
using System;

namespace GARVELIO.MelveRel.Doors
{
    [Serializable]
    public class TreeNodeModel : ReactiveObject
    {
        public string Id { get; set; }
        public string Pid { get; set; }
        public string Name { get; set; }
        public string DataId { get; set; }
        public System.Collections.Generic.List<TreeNodeModel> SubNodes { get; set; } = new System.Collections.Generic.List<TreeNodeModel>();

        public object Tag { get; set; }

        private bool isChecked = false;
        public bool IsChecked
        {
            get => isChecked;
            // RaiseAndSetIfChanged notifies bound views only when the value actually changes.
            set => this.RaiseAndSetIfChanged(ref isChecked, value);
        }
    }
}
