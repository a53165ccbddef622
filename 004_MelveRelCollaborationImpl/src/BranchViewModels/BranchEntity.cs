/*
 * Holds one node of the branch, revision and iteration tree that BranchManagementService.BuildTree
 * builds and the branch editor shows in a tree grid. Each node carries the server record's
 * identifiers and display text. Its children sit in SubNodes, so the tree is walked from the
 * branch nodes downward.
 */
using System.Collections.ObjectModel;

namespace MelveRel.Collaboration.Impl.BranchViewModels
{
    /// <summary>
    /// 版本树节点：分支(Branch) → 修订(Revision) → 迭代(Iteration)。
    /// Id/Pid 只是本次加载的树链接，DataId 才是服务端记录的 ID。
    /// </summary>
    public class BranchEntity
    {
        public string Id { get; set; }
        public string Pid { get; set; }
        public string DataId { get; set; }
        public string MainLineProjectId { get; set; }
        public string ProjectId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// 选中迭代后显示的版本名称
        /// </summary>
        public string Caption { get; set; }
        /// <summary>
        /// Branch / Revision / Iteration
        /// </summary>
        public string KindID { get; set; }
        public string Modifier { get; set; }
        /// <summary>
        /// Already formatted text (yyyy-MM-dd HH:mm:ss), not a date; BuildTree sorts on the server
        /// model's time before the nodes are made.
        /// </summary>
        public string ModifyTime { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// 该迭代所在修订（或分支）的来源迭代，合并时作为共同祖先
        /// </summary>
        public string SourceIterationId { get; set; }
        /// <summary>
        /// Get-only and created empty, so the list instance never changes; BuildTree adds the
        /// children here and the tree grid reads it as the child list.
        /// </summary>
        public ObservableCollection<BranchEntity> SubNodes { get; } = new ObservableCollection<BranchEntity>();
    }
}
