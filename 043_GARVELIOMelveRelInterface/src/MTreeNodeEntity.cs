using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GARVELIO.MelveRel.CommonClass
{
    /// <summary>
    /// Which tree a node was loaded from; the delete route of a node follows it.
    /// </summary>
    public enum TreeSource
    {
        UDP,
        MDM,
        System
    }

    /// <summary>
    /// Whether a tree node stands for its element itself or repeats an element shown elsewhere;
    /// only an ORIGINAL node loads its children.
    /// </summary>
    public enum ReferenceNodeState
    {
        ORIGINAL = 0
    }

    /// <summary>
    /// One node of a model tree. Id and Pid link the nodes of the tree itself; DataId names the
    /// model item shown and OwnerId that item's owner. Nodes with VirtualNode set group other
    /// nodes and stand for no model item.
    /// </summary>
    [Serializable]
    public class MTreeNodeEntity : ReactiveObject
    {
        private string name;
        private string kindID;
        private int state;
        private string tag;
        private TreeNodeStyle style;
        private bool isExpanded;
        private bool isChecked;
        private bool isEditing;
        private ObservableCollection<MTreeNodeEntity> subNodes = new ObservableCollection<MTreeNodeEntity>();

        public MTreeNodeEntity()
        {
        }

        /// <summary>
        /// A copy of every value of entity, the ids included; the copy starts with no sub nodes.
        /// </summary>
        public MTreeNodeEntity(MTreeNodeEntity entity)
        {
            Id = entity.Id;
            Pid = entity.Pid;
            ParentId = entity.ParentId;
            DataId = entity.DataId;
            OwnerId = entity.OwnerId;
            ReferenceDataId = entity.ReferenceDataId;
            Name = entity.Name;
            KindID = entity.KindID;
            Index = entity.Index;
            State = entity.State;
            Style = entity.Style;
            TempStyle = entity.TempStyle;
            Tag = entity.Tag;
            Tag2 = entity.Tag2;
            Tags = entity.Tags;
            ElementTag = entity.ElementTag;
            VirtualNode = entity.VirtualNode;
            IsModelEntity = entity.IsModelEntity;
            IsExpanded = entity.IsExpanded;
            IsChecked = entity.IsChecked;
            UnCheckedSubNode = entity.UnCheckedSubNode;
            DuplicateState = entity.DuplicateState;
            TreeKey = entity.TreeKey;
            RootTree = entity.RootTree;
            NodeType = entity.NodeType;
        }

        public string Id { get; set; }
        public string Pid { get; set; }
        public string ParentId { get; set; }
        public string DataId { get; set; }
        public string OwnerId { get; set; }
        public string ReferenceDataId { get; set; }

        public string Name
        {
            get => name;
            set => this.RaiseAndSetIfChanged(ref name, value);
        }

        /// <summary>
        /// The schema id of the item shown, or a fixed kind key for nodes that show none.
        /// </summary>
        public string KindID
        {
            get => kindID;
            set => this.RaiseAndSetIfChanged(ref kindID, value);
        }

        /// <summary>
        /// Sort position among the siblings.
        /// </summary>
        public int Index { get; set; }

        public int State
        {
            get => state;
            set => this.RaiseAndSetIfChanged(ref state, value);
        }

        public TreeNodeStyle Style
        {
            get => style;
            set => this.RaiseAndSetIfChanged(ref style, value);
        }

        /// <summary>
        /// A working copy of Style that filters may change without touching Style.
        /// </summary>
        public TreeNodeStyle TempStyle { get; set; }

        public string Tag
        {
            get => tag;
            set => this.RaiseAndSetIfChanged(ref tag, value);
        }

        public object Tag2 { get; set; }
        public Dictionary<string, string> Tags { get; set; }
        public string ElementTag { get; set; }

        public bool VirtualNode { get; set; }
        public bool IsModelEntity { get; set; }

        public bool IsExpanded
        {
            get => isExpanded;
            set => this.RaiseAndSetIfChanged(ref isExpanded, value);
        }

        public bool IsChecked
        {
            get => isChecked;
            set => this.RaiseAndSetIfChanged(ref isChecked, value);
        }

        public bool IsEditing
        {
            get => isEditing;
            set => this.RaiseAndSetIfChanged(ref isEditing, value);
        }

        public bool UnCheckedSubNode { get; set; }
        public ReferenceNodeState DuplicateState { get; set; }
        public string TreeKey { get; set; }
        public TreeSource RootTree { get; set; }
        public int NodeType { get; set; }

        public ObservableCollection<MTreeNodeEntity> SubNodes
        {
            get => subNodes;
            set => this.RaiseAndSetIfChanged(ref subNodes, value);
        }
    }
}
