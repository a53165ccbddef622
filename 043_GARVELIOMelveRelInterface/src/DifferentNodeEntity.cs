using ReactiveUI;
using System;
using System.Collections.ObjectModel;

namespace GARVELIO.MelveRel.CommonClass
{
    /// <summary>
    /// One node of a project comparison or merge tree: a model item and how it differs between the
    /// two projects. IsReject records the user's decision on an added or removed item and
    /// RejectState the icon shown for it.
    /// </summary>
    [Serializable]
    public class DifferentNodeEntity : ReactiveObject
    {
        private bool isExpanded;
        private string rejectState;

        public string Id { get; set; }
        public string Pid { get; set; }
        public string DataId { get; set; }
        public string OwnerId { get; set; }
        public string Name { get; set; }
        public string KindID { get; set; }
        public int Index { get; set; }
        public int State { get; set; }
        public bool VirtualNode { get; set; }
        public DifferentType DifferentType { get; set; }
        public bool IsReject { get; set; }

        /// <summary>
        /// The file name of the decision icon; empty when there is none.
        /// </summary>
        public string RejectState
        {
            get => rejectState;
            set => this.RaiseAndSetIfChanged(ref rejectState, value);
        }

        public bool IsExpanded
        {
            get => isExpanded;
            set => this.RaiseAndSetIfChanged(ref isExpanded, value);
        }

        public ObservableCollection<DifferentNodeEntity> SubNodes { get; set; } = new ObservableCollection<DifferentNodeEntity>();
    }
}
