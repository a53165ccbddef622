/*
 * Loads a project's branches, revisions, iterations and users from the collaboration server and
 * turns them into a three-level tree of BranchEntity nodes. Both public loaders go through
 * GetBranchesAsync and differ only in asking for the whole project or for its main line.
 * GetBranchesAsync fetches the four lists one after another and hands them to BuildTree. Results
 * travel as a tuple of tree and message, where a null tree means a request failed and the message
 * says why.
 */
using MelveRel.Collaboration.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveRel.Collaboration.Impl.BranchViewModels
{
    /// <summary>
    /// 分支管理服务：从协同服务端取分支、修订、迭代，组织成版本树
    /// </summary>
    public class BranchManagementService
    {
        private static BranchManagementService instance;

        /// <summary>
        /// The instance is created on the first call and reused afterwards; the service keeps no
        /// other state.
        /// </summary>
        public static BranchManagementService Instance()
        {
            return instance ??= new BranchManagementService();
        }

        /// <summary>
        /// 工程的全部分支
        /// </summary>
        public Task<Tuple<List<BranchEntity>, string>> GetBranchesByProjectIdAsync(string projectId)
        {
            return GetBranchesAsync(projectId, false);
        }

        /// <summary>
        /// 主线上的分支
        /// </summary>
        public Task<Tuple<List<BranchEntity>, string>> GetBranchesByMainLineId(string projectId)
        {
            return GetBranchesAsync(projectId, true);
        }

        /// <summary>
        /// The requests run in order and stop at the first one whose Flag is not Success, returning
        /// (null, that message). A missing client service returns null instead of a tuple, so
        /// callers must check both. On success the message is empty.
        /// </summary>
        private async Task<Tuple<List<BranchEntity>, string>> GetBranchesAsync(string projectId, bool mainLine)
        {
            var instance = CooperationProxy.GetInstance();
            var ser = CooperationProxy.GetClientService(instance.ServerAddress);
            if (ser == null)
                return null;
            string userId = instance.CurrentUser.Id;
            var branchs = mainLine ? await ser.TryGetBranchsByMainLine(userId, projectId) : await ser.TryGetBranchs(userId, projectId);
            if (branchs.Flag != ResultFlag.Success)
                return new Tuple<List<BranchEntity>, string>(null, branchs.MsgValue);
            var revisions = mainLine ? await ser.TryGetRevisionsByMainLine(userId, projectId) : await ser.TryGetRevisionsByProjectId(userId, projectId);
            if (revisions.Flag != ResultFlag.Success)
                return new Tuple<List<BranchEntity>, string>(null, revisions.MsgValue);
            var iterations = mainLine ? await ser.TryGetIterationsByMainLine(userId, projectId) : await ser.TryGetIterationsByProjectId(userId, projectId);
            if (iterations.Flag != ResultFlag.Success)
                return new Tuple<List<BranchEntity>, string>(null, iterations.MsgValue);
            // Users are fetched only so that modifier IDs can be shown as names.
            var users = await ser.TryGetAllUsers(userId);
            if (users.Flag != ResultFlag.Success)
                return new Tuple<List<BranchEntity>, string>(null, users.MsgValue);
            return new Tuple<List<BranchEntity>, string>(BuildTree(branchs.Target, revisions.Target, iterations.Target, users.Target), string.Empty);
        }

        /// <summary>
        /// 分支按修改时间倒序，修订按修改时间倒序，迭代按序号倒序；修改人显示用户名。
        /// 迭代的 Caption 形如“修订2.4(5)”，SourceIterationId 取修订的来源迭代，修订没有时取分支的。
        /// </summary>
        public static List<BranchEntity> BuildTree(List<CooperationBranchModel> branchs, List<CooperationRevisionModel> revisions,
            List<CooperationIterationModel> iterations, List<CooperationUserModel> users)
        {
            var sources = new List<BranchEntity>();
            // Branches are the roots, with a null Pid, and each child gets its parent's newly
            // generated Id as Pid. Revisions are matched to branches by BranchId and iterations to
            // revisions by RevisionId, so an item whose parent is missing from the lists is left
            // out of the tree.
            foreach (var branch in branchs.OrderByDescending(o => o.ModifyTime))
            {
                // Example: BranchIndex 3 with Name "dev" gives "分支3(dev)", and with an empty name
                // just "分支3". A modifier ID with no matching user leaves Modifier null.
                var bNode = NewNode(null, branch.ID, branch.MainLineProjectId, branch.ProjectId,
                    $"分支{branch.BranchIndex}" + (string.IsNullOrEmpty(branch.Name) ? string.Empty : $"({branch.Name})"),
                    "Branch", users.Find(o => o.ID == branch.Modifier)?.Name, branch.ModifyTime, branch.Comment);
                sources.Add(bNode);
                foreach (var revision in revisions.Where(o => o.BranchId == branch.ID).OrderByDescending(o => o.ModifyTime))
                {
                    string revisionName = $"修订{branch.BranchIndex}.{revision.Name}";
                    // A revision taken from elsewhere shows its origin. For example, revision 2 of
                    // branch 3 taken from iteration 5 of revision 1.4 reads "修订3.2(from1.4(5))".
                    if (!string.IsNullOrEmpty(revision.FromBranch))
                        revisionName += $"(from{revision.FromBranch}.{revision.FromRevision}({revision.FromIteration}))";
                    var rNode = NewNode(bNode.Id, revision.ID, revision.MainLineProjectId, revision.ProjectId, revisionName,
                        "Revision", users.Find(o => o.ID == revision.Modifier)?.Name, revision.ModifyTime, revision.Comment);
                    bNode.SubNodes.Add(rNode);
                    // This is computed once per revision and given to every iteration under it:
                    // the revision's FromIterationId when set, otherwise the branch's.
                    string source = string.IsNullOrEmpty(revision.FromIterationId) ? branch.FromIterationId : revision.FromIterationId;
                    foreach (var iteration in iterations.Where(o => o.RevisionId == revision.ID).OrderByDescending(o => o.IterationIndex))
                    {
                        // An iteration's Name is just its index, e.g. "5", while its Caption
                        // carries the full path, e.g. "修订3.2(5)".
                        var node = NewNode(rNode.Id, iteration.ID, iteration.MainLineProjectId, iteration.ProjectId, $"{iteration.IterationIndex}",
                            "Iteration", users.Find(o => o.ID == iteration.Modifier)?.Name, iteration.ModifyTime, iteration.Comment);
                        node.Caption = $"修订{branch.BranchIndex}.{revision.Name}({iteration.IterationIndex})";
                        node.SourceIterationId = source;
                        rNode.SubNodes.Add(node);
                    }
                }
            }
            return sources;
        }

        private static BranchEntity NewNode(string pid, string dataId, string mainLineProjectId, string projectId, string name,
            string kindId, string modifier, DateTime modifyTime, string comment)
        {
            // Every call makes a new GUID Id, so node Ids differ on each load and only DataId
            // matches the server. Caption starts equal to Name, and only iterations overwrite it.
            return new BranchEntity()
            {
                Id = Guid.NewGuid().ToString(),
                Pid = pid,
                DataId = dataId,
                MainLineProjectId = mainLineProjectId,
                ProjectId = projectId,
                Name = name,
                Caption = name,
                KindID = kindId,
                Modifier = modifier,
                ModifyTime = modifyTime.ToString("yyyy-MM-dd HH:mm:ss"),
                Comment = comment
            };
        }
    }
}
