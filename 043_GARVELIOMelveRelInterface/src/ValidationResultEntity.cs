/*
 * Validation result row that notifies on IsIgnored changes only and nests child rows in an
 * observable collection, forming a tree.
 */
using ReactiveUI;
using System;
using System.Collections.ObjectModel;

namespace GARVELIO.MelveRel.Interface
{
    [Serializable]
    public class ValidationResultEntity : ReactiveObject
    {
        private string isIgnored;

        public string Id { get; set; }
        public string Pid { get; set; }
        public string DataId { get; set; }
        public string Kind { get; set; }
        public string Element { get; set; }
        public string Severity { get; set; }
        public string Abbreviation { get; set; }
        public string Message { get; set; }
        public string IsIgnored 
        {
            get { return isIgnored; }
            // RaiseAndSetIfChanged raises a change only when the value differs; the other
            // properties are plain auto-properties and raise nothing.
            set { this.RaiseAndSetIfChanged(ref isIgnored, value); }
        }

        /// <summary>
        /// Get-only and created once, so children are added to this collection rather than
        /// replaced.
        /// </summary>
        public ObservableCollection<ValidationResultEntity> Children { get; } = new ObservableCollection<ValidationResultEntity>();
    }
}
