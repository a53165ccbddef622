/*
 * Shows a project's branches as a tree so the user can pick an iteration branch, then exposes the
 * pick through IterationId, IterationCaption and SourceIterationId. The caller sets ProjectId and
 * Type, then calls InitData. InitData fetches the branches from BranchManagementService, builds a
 * hierarchical grid whose name column expands through SubNodes, and hooks row selection. Each
 * selection change updates SelectBranchEntity, which enables or disables SureCommand. SureCommand
 * copies the selected entity's fields and calls CloseWindow(true), while CancelCommand calls
 * CloseWindow(false).
 */
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Impl.ViewModels;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;
using MagicOnion.Client;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace MelveRel.Collaboration.Impl.BranchViewModels
{
    public  class SelectBranchViewModel : SysWindow
    {
        private string projectName;
        private BranchEntity selectBranchEntity;
        private HierarchicalTreeDataGridSource<BranchEntity> branchSource;

        public string ProjectId { get; set; }

        public string IterationId { get; private set; }

        public string IterationCaption { get; private set; }
        public string SourceIterationId { get; private set; }

        /// <summary>
        /// 0评审分支，1迭代分支，2主线分支
        /// </summary>
        public int Type { get; set;}

        public string ProjectName
        {
            get => projectName;
            set => this.RaiseAndSetIfChanged( ref projectName, value);
        }

        public BranchEntity SelectBranchEntity
        {
            get => selectBranchEntity;
            set => this.RaiseAndSetIfChanged( ref selectBranchEntity, value);
        }


        public HierarchicalTreeDataGridSource<BranchEntity> BranchSource
        {
            get => branchSource;
            set => this.RaiseAndSetIfChanged(ref branchSource, value);
        }

        public ReactiveCommand<Unit, Unit> SureCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        public TitleViewModel TitleViewModel { get; set; } = new TitleViewModel()
        {
            Title = "选择分支",
            Description = "查看详细的分支信息",
            Image = new Avalonia.Media.Imaging.Bitmap("Images/Assets/L_服务端配置.png")
        };

        public SelectBranchViewModel()
        {
            // Sure is enabled only while a row is selected and its KindID is "Iteration", so other
            // node kinds in the tree cannot be confirmed.
            var canSure = this.WhenAnyValue(o => o.SelectBranchEntity, (a) => a != null && a.KindID == "Iteration");
            SureCommand = ReactiveCommand.Create(() =>
            {
                // These three outputs are assigned only here, so after a cancel they keep their
                // earlier values, which are null on a fresh instance.
                IterationId = SelectBranchEntity.DataId;
                IterationCaption = SelectBranchEntity.Caption;
                SourceIterationId = SelectBranchEntity.SourceIterationId;
                CloseWindow(true);
            }, canSure);

            CancelCommand = ReactiveCommand.Create(() =>
            {
                CloseWindow(false);
            });
        }

        /// <summary>
        /// Type 0 loads branches by project id and Type 2 by main line id, and both pass ProjectId.
        /// Any other Type leaves the result null and shows the fetch-failure message.
        /// </summary>
        public async void InitData ()
        {
            var branchList = new List<BranchEntity>();
            var tempErrorMessage = string.Empty;

            Tuple<List<BranchEntity>, string> GetTracingModelDataRes = null;
            if (Type == 0)
            {
                GetTracingModelDataRes = await BranchManagementService.Instance().GetBranchesByProjectIdAsync(this.ProjectId);
            }
            else if (Type == 2)
            {
                GetTracingModelDataRes = await BranchManagementService.Instance().GetBranchesByMainLineId(this.ProjectId);
            }
            

            if (GetTracingModelDataRes == null)
            {
                SysMessageBox.Show($"获取版本数据失败", "提示");
                return;
            }

            // Item2 carries an error message. A non-empty message is shown, and loading stops
            // before Item1 is looked at.
            tempErrorMessage = GetTracingModelDataRes.Item2;
            if (!string.IsNullOrEmpty(tempErrorMessage))
            {
                SysMessageBox.Show(tempErrorMessage, "提示");
                return;
            }

            if (GetTracingModelDataRes.Item1 == null)
            {
                SysMessageBox.Show($"获取版本数据失败", "提示");
                return;
            }

            branchList = GetTracingModelDataRes.Item1;
            //绑定数据
            var branchSource = new HierarchicalTreeDataGridSource<BranchEntity>(branchList);
            branchSource.Columns.Add(
                new HierarchicalExpanderColumn<BranchEntity>(
                new TextColumn<BranchEntity, string>("名称", x => x.Name),
                x => x.SubNodes));
            branchSource.Columns.Add(new TextColumn<BranchEntity, string>("修改人", x => x.Modifier));
            branchSource.Columns.Add(new TextColumn<BranchEntity, string>("修改时间", x => x.ModifyTime));
            branchSource.Columns.Add(new TextColumn<BranchEntity, string>("注释", x => x.Comment));

            // Assigning the property raises change notification so the view rebinds to the new
            // grid. Selection is hooked after this because BindingSelectionEvent reads
            // BranchSource.
            this.BranchSource = branchSource;
            BindingSelectionEvent();
        }

        public void BindingSelectionEvent()
        {
            // Requires BranchSource to be non-null. Each call adds another handler to the current
            // source's row selection.
            this.BranchSource.RowSelection.SelectionChanged += _selection_SelectionChanged;
        }

        private void _selection_SelectionChanged(object sender, TreeSelectionModelSelectionChangedEventArgs<BranchEntity> e)
        {
            // Only the first selected row is kept. An empty or null selection sets
            // SelectBranchEntity to null, which disables SureCommand.
            this.SelectBranchEntity = e.SelectedItems?.FirstOrDefault() ;
        }
    }
}
