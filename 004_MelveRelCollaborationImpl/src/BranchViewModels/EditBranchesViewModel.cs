/*
 * Drives the edit-branches window: it loads the main-line version tree for ProjectId into a tree
 * grid and lets the user create a revision or a branch from the selected iteration. InitData must
 * run after ProjectId is set. It builds BranchSource and wires row selection to
 * SelectBranchEntity, whose kind enables or disables both create commands. After a successful
 * creation the tree is loaded again through InitData.
 */
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Impl.ViewModels;
using MelveRel.Collaboration.Model;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;

namespace MelveRel.Collaboration.Impl.BranchViewModels
{
    /// <summary>
    /// 编辑分支：显示工程所在主线的版本树（主线上的全部分支），从选中的迭代创建修订或分支
    /// </summary>
    public class EditBranchesViewModel : SysWindow
    {
        private string projectName;
        private BranchEntity selectBranchEntity;
        private HierarchicalTreeDataGridSource<BranchEntity> branchSource;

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

        public ReactiveCommand<Unit, Unit> CreateRevisionCommand { get; }
        public ReactiveCommand<Unit, Unit> CreateBranchCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        public EditBranchesViewModel()
        {
            TitleViewModel = new TitleViewModel()
            {
                Title = "编辑分支",
                Description = "选择迭代版本，创建修订或分支"
            };
            // 只能从迭代创建修订或分支
            var selectIteration = this.WhenAnyValue(o => o.SelectBranchEntity, a => a != null && a.KindID == "Iteration");
            // Both commands share one can-execute stream, so selecting a branch row, a revision
            // row or nothing disables both.
            CreateRevisionCommand = ReactiveCommand.CreateFromTask(() => CreateAsync(false), selectIteration);
            CreateBranchCommand = ReactiveCommand.CreateFromTask(() => CreateAsync(true), selectIteration);
            CancelCommand = ReactiveCommand.Create(() => CloseWindow(false));
        }

        /// <summary>
        /// On failure it shows the server message, or a generic text when there is no message or no
        /// client service, and it leaves the previous BranchSource untouched.
        /// </summary>
        public async void InitData()
        {
            var res = await BranchManagementService.Instance().GetBranchesByMainLineId(ProjectId);
            if (res == null || res.Item1 == null)
            {
                SysMessageBox.Show(string.IsNullOrEmpty(res?.Item2) ? "获取版本数据失败" : res.Item2, "提示");
                return;
            }
            // Each load builds a new source from the top-level branch nodes. The expander column
            // takes children from SubNodes, which gives branch, revision and iteration rows.
            var source = new HierarchicalTreeDataGridSource<BranchEntity>(res.Item1);
            source.Columns.Add(new HierarchicalExpanderColumn<BranchEntity>(
                new TextColumn<BranchEntity, string>("名称", x => x.Name), x => x.SubNodes));
            source.Columns.Add(new TextColumn<BranchEntity, string>("修改人", x => x.Modifier));
            source.Columns.Add(new TextColumn<BranchEntity, string>("修改时间", x => x.ModifyTime));
            source.Columns.Add(new TextColumn<BranchEntity, string>("注释", x => x.Comment));
            BranchSource = source;
            // Only the first selected row counts; with no selection SelectBranchEntity becomes
            // null, which disables the create commands. The handler is attached to the new source,
            // so every reload wires its own.
            BranchSource.RowSelection.SelectionChanged += (s, e) => SelectBranchEntity = e.SelectedItems?.FirstOrDefault();
        }

        /// <summary>
        /// 先在分支（或修订）信息窗口填名称和注释，再向服务端提交；成功后刷新版本树
        /// </summary>
        private async Task CreateAsync(bool branch)
        {
            // The dialogs are owned by the desktop main window; without a classic desktop lifetime
            // the owner is null.
            Window owner = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            BranchAdditional additional;
            if (branch)
            {
                var setViewModel = new BranchSetViewModel();
                // Cancelling the dialog ends the command without contacting the server. A null
                // name or description becomes an empty string.
                if (!await new BranchSetView() { DataContext = setViewModel }.ShowDialog<bool>(owner))
                    return;
                additional = new BranchAdditional() { Name = setViewModel.Name ?? string.Empty, Comment = setViewModel.Description ?? string.Empty };
            }
            else
            {
                var setViewModel = new RevisionSetViewModel();
                if (!await new RevisionSetView() { DataContext = setViewModel }.ShowDialog<bool>(owner))
                    return;
                additional = new BranchAdditional() { Name = setViewModel.Name ?? string.Empty, Comment = setViewModel.Description ?? string.Empty };
            }
            var instance = CooperationProxy.GetInstance();
            var ser = CooperationProxy.GetClientService(instance.ServerAddress);
            if (ser == null)
                return;
            // DataId is sent rather than Id, because Id is only a link generated for this load.
            string iterationId = SelectBranchEntity.DataId;
            CooperationResult result;
            if (branch)
            {
                // A branch needs the project as it stood at that iteration; if it cannot be
                // opened, the command stops without a message.
                var project = await instance.OpenTeamProjectByIteration(iterationId);
                if (project?.Item1 == null)
                    return;
                result = await ser.CreateBranch(instance.CurrentUser.Id, project.Item1, iterationId, additional);
            }
            else
            {
                result = await ser.CreateRevision(instance.CurrentUser.Id, iterationId, additional);
            }
            // On failure the server message is shown and the tree is kept; on success InitData
            // reloads it so the new node appears.
            if (result.Flag != ResultFlag.Success)
            {
                SysMessageBox.Show(result.MsgValue, "提示");
                return;
            }
            InitData();
        }
    }
}
