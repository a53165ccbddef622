/*
 * Branch-picker dialog view model that loads a project's branches, revisions, iterations and users
 * from the cooperation service and shows them as a three-level tree in a TreeDataGrid. InitData
 * makes the server calls in sequence and hands the merged lists to InitDataSource, which builds
 * the BranchEntity nodes and grid columns and then subscribes to row selection. The selected row
 * flows into SelectBranchEntity, which gates the history and rollback commands. Each command
 * writes its choice into IterationId and Type before calling CloseWindow, so those two properties
 * hold the outcome once the window closes.
 */
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Impl.ViewModels;
using MelveRel.Collaboration.Model;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Media.Imaging;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;

namespace MelveRel.Collaboration.Impl.BranchViewModels
{
    public class HistoricalTracingViewModel : SysWindow
    {
        /// <summary>
        /// Replaced by the server's user list in InitData and used only to turn each model's
        /// Modifier id into a display name.
        /// </summary>
        List<CooperationUserModel> allUsers = new List<CooperationUserModel>();
        public TitleViewModel TitleViewModel { get; set; } = new TitleViewModel()
        {
            Title = "选择分支",
            Description = "选择分支",
            Image = new Bitmap("Images/Assets/L_服务端配置.png")
        };
        private string projectName;
        private BranchEntity selectBranchEntity;
        private HierarchicalTreeDataGridSource<BranchEntity> branchSource;

        /// <summary>
        /// Set by the commands: the selected iteration's DataId for history or rollback, and an
        /// empty string for the confirm command.
        /// </summary>
        public string? IterationId { get; set;}
        /// <summary>
        /// 1 is set by ShowHistoryCommand, 2 by RollbackCommand and 0 by SureCommand; Cancel leaves
        /// whatever value was there.
        /// </summary>
        public int Type { get; set; }

        public string ProjectId { get; set; }
        public string ProjectName
        {
            get => projectName;
            set => this.RaiseAndSetIfChanged(ref projectName, value);
        }

        public BranchEntity SelectBranchEntity
        {
            get => selectBranchEntity;
            set => this.RaiseAndSetIfChanged(ref selectBranchEntity, value);
        }
        public HierarchicalTreeDataGridSource<BranchEntity> BranchSource
        {
            get => branchSource;
            set => this.RaiseAndSetIfChanged(ref branchSource, value);
        }

        private string searchText = string.Empty;
        public string SearchText
        {
            get => searchText;
            set => this.RaiseAndSetIfChanged(ref searchText, value);
        }

        public ReactiveCommand<Unit, Unit> ShowHistoryCommand { get; }
        public ReactiveCommand<Unit, Unit> RollbackCommand { get; }
        public ReactiveCommand<Unit, Unit> SureCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        public HistoricalTracingViewModel()
        {
            // True only while the selected node is an iteration leaf, so branch and revision rows,
            // or an empty selection, disable both iteration commands and keep
            // SelectBranchEntity.DataId from being read on null.
            IObservable<bool> selectIteration = this.WhenAnyValue(o => o.SelectBranchEntity, a => a != null && a.KindID == "Iteration");

            ShowHistoryCommand = ReactiveCommand.Create(() =>
            {
                IterationId = SelectBranchEntity.DataId;
                Type = 1;
                CloseWindow(true);
            }, selectIteration);

            RollbackCommand = ReactiveCommand.Create(() =>
            {
                IterationId = SelectBranchEntity.DataId;
                Type = 2;
                CloseWindow(true);
            }, selectIteration);

            SureCommand = ReactiveCommand.Create(() =>
            {
                IterationId = string.Empty;
                Type = 0;
                CloseWindow(true);
            });

            CancelCommand = ReactiveCommand.Create(() =>
            {
                CloseWindow(false);

            });

        }

        /// <summary>
        /// async void, so callers cannot await it; the tree appears only later, when BranchSource
        /// is assigned and raises its change notification. Each fetch is checked for
        /// ResultFlag.Success, and the first failure shows its message and returns, leaving the
        /// previous BranchSource untouched.
        /// </summary>
        public async void InitData()
        {
            var instance = CooperationProxy.GetInstance();
            var ser = CooperationProxy.GetClientService(instance.ServerAddress);
            if (ser != null)
            {
                
                // Mainline branches go in first, then branches from the full project list are
                // appended only if their ID is not already present, so an ID returned by both
                // calls appears once and keeps its mainline entry.
                List<CooperationBranchModel> branchs =
                    new List<CooperationBranchModel>();

                /**------获取所有主干分支--------*/
                var mainBranchs = await ser.TryGetBranchsByMainLine(CooperationProxy.GetInstance().CurrentUser.Id, ProjectId);
                if (mainBranchs.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(mainBranchs.MsgValue, "提示");
                    return;
                }
                branchs.AddRange(mainBranchs.Target);

                /**------获取所有分支--------*/ 

                var Allbranchs = await ser.TryGetBranchs(CooperationProxy.GetInstance().CurrentUser.Id,
                    ProjectId);
                if (Allbranchs.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(Allbranchs.MsgValue, "提示");
                    return;
                }

                foreach (var item in Allbranchs.Target)
                {
                    // Linear Exists scan per item, so the merge costs roughly the product of the
                    // two list sizes.
                    if (!branchs.Exists(o => o.ID == item.ID))
                    {
                        branchs.Add(item);
                    }
                }

                List<CooperationRevisionModel> revisions =
                    new List<CooperationRevisionModel>();

                /**------获取主干修订--------*/
                var mainRevisions = await ser.TryGetRevisionsByMainLine(instance.CurrentUser.Id,ProjectId);
                if ( mainRevisions.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(mainRevisions.MsgValue, "提示");
                    return;
                }
                revisions.AddRange(mainRevisions.Target);

                /**------获取所有修订--------*/
                var allRevisions = await ser.TryGetRevisionsByProjectId(instance.CurrentUser.Id, ProjectId);
                if ( allRevisions.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(allRevisions.MsgValue, "提示");
                    return;
                }
                foreach (var item in allRevisions.Target)
                {
                    if (!revisions.Exists(o => o.ID == item.ID))
                    {
                        revisions.Add(item);
                    }
                }

                List<CooperationIterationModel> iterations =
                    new List<CooperationIterationModel>();

                /**------主干迭代--------*/
                var mainIterations = await ser.TryGetIterationsByMainLine(instance.CurrentUser.Id, ProjectId);
                if (mainIterations.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(mainIterations.MsgValue, "提示");
                    return;
                }
                iterations.AddRange(mainIterations.Target);

                /**------所有迭代--------*/
                var allIterations = await ser.TryGetIterationsByProjectId(instance.CurrentUser.Id, ProjectId);
                if ( allIterations.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(allIterations.MsgValue, "提示");
                    return;
                }
                foreach (var item in allIterations.Target)
                {
                    if (!iterations.Exists(o => o.ID == item.ID))
                    {
                        iterations.Add(item);
                    }
                }

                /**------全部用户信息--------*/
                var users = await ser.TryGetAllUsers(instance.CurrentUser.Id);
                if (users.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(users.MsgValue, "提示");
                    return;
                }

                // Must be set before InitDataSource runs, because node construction looks up
                // modifier names in this list.
                allUsers = users.Target;
                InitDataSource(branchs, revisions, iterations);
            }
        }

        /// <summary>
        /// Builds a branch → revision → iteration hierarchy. Every node gets a fresh GUID as Id,
        /// children point to their parent through Pid, and DataId keeps the server model's ID.
        /// Revisions whose BranchId matches no loaded branch, and iterations whose RevisionId
        /// matches no loaded revision, are left out of the tree.
        /// </summary>
        private void InitDataSource(List<CooperationBranchModel> branchs, List<CooperationRevisionModel> revisions, List<CooperationIterationModel> iterations)
        {
            var sources = new List<BranchEntity>();
            // Newest-modified branches come first; revisions are likewise ordered by ModifyTime
            // descending, and iterations by IterationIndex descending.
            foreach (var branch in branchs.OrderByDescending(o => o.ModifyTime).ToList())
            {
                // Find returns null when the modifier is not among the loaded users, so Modifier
                // becomes null and the cell shows nothing.
                var bu = allUsers.Find(o => o.ID == branch.Modifier);
                // The name is a fixed prefix plus BranchIndex, with the branch's own name in
                // parentheses when present: index 3 with name "A" gives the prefix followed by
                // "3(A)", and an empty name gives just the prefix and "3".
                var bNode = new BranchEntity()
                {
                    Id = Guid.NewGuid().ToString(),
                    DataId = branch.ID,
                    MainLineProjectId = branch.MainLineProjectId,
                    ProjectId = branch.ProjectId,
                    Name = $"分支{branch.BranchIndex}" + (string.IsNullOrEmpty(branch.Name) ? string.Empty : $"({branch.Name})"),
                    KindID = "Branch",
                    Modifier = bu?.Name,
                    ModifyTime = branch.ModifyTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    Comment = branch.Comment
                };
                sources.Add(bNode);
                var bChild = revisions.Where(o => o.BranchId == branch.ID)
                    .OrderByDescending(o => o.ModifyTime).ToList();

                foreach (var revision in bChild)
                {
                    var ru = allUsers.Find(o => o.ID == revision.Modifier);

                    // Combines branch index and revision name, e.g. branch 3 and revision "2" give
                    // the prefix plus "3.2"; with FromBranch "1", FromRevision "4" and
                    // FromIteration "5" the suffix "(from1.4(5))" is appended.
                    string revisionName = $"修订{branch.BranchIndex}.{revision.Name}";
                    if (!string.IsNullOrEmpty(revision.FromBranch))
                    {
                        revisionName += $"(from{revision.FromBranch}.{revision.FromRevision}({revision.FromIteration}))";
                    }
                    var rNode = new BranchEntity()
                    {
                        Id = Guid.NewGuid().ToString(),
                        Pid = bNode.Id,
                        DataId = revision.ID,
                        MainLineProjectId = revision.MainLineProjectId,
                        ProjectId = revision.ProjectId,
                        Name = revisionName,
                        KindID = "Revision",
                        Modifier = ru?.Name,
                        ModifyTime = revision.ModifyTime.ToString("yyyy-MM-dd HH:mm:ss"),
                        Comment = revision.Comment
                    };
                    bNode.SubNodes.Add(rNode);

                    var cNode = iterations.Where(o => o.RevisionId == revision.ID)
                        .OrderByDescending(o => o.IterationIndex).ToList();

                    foreach (var iteration in cNode)
                    {
                        var iu = allUsers.Find(o => o.ID == iteration.Modifier);
                        // Iteration leaves are the only nodes with KindID "Iteration", which is
                        // what the selectIteration condition tests.
                        var node = new BranchEntity()
                        {
                            Id = Guid.NewGuid().ToString(),
                            Pid = rNode.Id,
                            DataId = iteration.ID,
                            MainLineProjectId = iteration.MainLineProjectId,
                            ProjectId = iteration.ProjectId,
                            Name = $"{iteration.IterationIndex}",
                            KindID = "Iteration",
                            Modifier = iu?.Name,
                            ModifyTime = iteration.ModifyTime.ToString("yyyy-MM-dd HH:mm:ss"),
                            Comment = iteration.Comment
                        };
                        rNode.SubNodes.Add(node);
                    }
                }
            }

            // The expander column reads SubNodes to let users open branches and revisions; the
            // other three columns show the preformatted modifier name, time string and comment.
            var vm = new HierarchicalTreeDataGridSource<BranchEntity>(sources)
            {
                Columns =
                {
                    new HierarchicalExpanderColumn<BranchEntity>(
                        new TextColumn<BranchEntity, string>("名称", x => x.Name),
                        x => x.SubNodes),
                    new TextColumn<BranchEntity, string>("修改人", x => x.Modifier),
                    new TextColumn<BranchEntity, string>("修改时间", x => x.ModifyTime),
                    new TextColumn<BranchEntity, string>("注释", x => x.Comment)
                   
                }
            };
            BranchSource = vm;
            // Must run after BranchSource is assigned, since it subscribes to the selection model
            // of this newly created source.
            BindingSelectionEvent();
        }

        /// <summary>
        /// Attaches the handler to the current source's RowSelection; because each InitDataSource
        /// call creates a new source, every rebuild needs this call again for selection to reach
        /// SelectBranchEntity.
        /// </summary>
        public void BindingSelectionEvent()
        {
            var selection = BranchSource?.RowSelection;
            selection.SelectionChanged += _selection_SelectionChanged;
        }

        private void _selection_SelectionChanged(object? sender, Avalonia.Controls.Selection.TreeSelectionModelSelectionChangedEventArgs<BranchEntity> e)
        {
            // Takes the first selected item, or null when the selection is cleared, which in turn
            // re-evaluates selectIteration and enables or disables the iteration commands.
            SelectBranchEntity = e.SelectedItems?.FirstOrDefault();

        }
    }
}
