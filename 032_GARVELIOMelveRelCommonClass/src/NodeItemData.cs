/*
 * Bindable check-box item whose IsChecked changes notify both the UI and any CheckedChanged
 * listeners, keyed by DataId.
 */
using ReactiveUI;
using System;

namespace GARVELIO.MelveRel.CommonClass
{
    public class NodeItemData : ReactiveObject
    {
        private bool? _IsChecked;

        public string Id { get; set; }

        /// <summary>
        /// CheckedChanged fires on every assignment, even when the value is unchanged and no
        /// PropertyChanged is raised.
        /// </summary>
        public bool? IsChecked { get => _IsChecked; set { this.RaiseAndSetIfChanged(ref _IsChecked, value); CheckedChanged?.Invoke(DataId, value); } }

        public string Name { get; set; }

        public string DataId { get; set; }

        public string SchemaId { get; set; }

        /// <summary>
        /// 绑定condition用，true-多选，false-单选
        /// </summary>
        public string Tag { get; set; }

        public event Action<string, bool?> CheckedChanged;
    }
}
