/*
 * Lets the user pick one tree node and returns that node's data id as the dialog result. The
 * window subscribes to the view model's selection and double-click events before binding it and
 * loading data. When PropertyKey is "owner" or "CreateNew", a node counts only if
 * ProductTreeServiceProxyer reports its state as Normal. That rule sets whether the OK button is
 * enabled and whether a double-click closes the window. OK returns the selected entity's DataId,
 * and Cancel closes the window with no result.
 */
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Interactivity;
using ReactiveUI;
using Avalonia.ReactiveUI;
using System.Reactive.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.PubControl.Views
{
    public partial class ProjectTreeSingleSelectionView : ReactiveWindow<SingleSelectionViewModel>
    {
        public ProjectTreeSingleSelectionView()
        {
            InitializeComponent();
        }
        public ProjectTreeSingleSelectionView(SingleSelectionViewModel viewModel)
        {
            InitializeComponent();
            titleView.DataContext = new TitleViewModel() { Title = "选择、搜索元素", Description = "使用树形视图或列表查找元素。在搜索框中输入关键字进行查找，可以快速过滤出要查找的数据内容。" };
            // Handlers are attached before LoadData, so any event the view model raises while
            // loading is already handled.
            viewModel.VerifiedSelectionChanged += ViewModel_VerifiedSelectionChanged;
            viewModel.DoubleClickedTreeNode += ViewModel_DoubleClickedTreeNode;
            this.ViewModel = viewModel;
            this.ViewModel.LoadData();
        }

        private void ViewModel_DoubleClickedTreeNode(string? obj)
        {
            if (!string.IsNullOrEmpty(obj))
            {
                // A double-clicked node that is not Normal is ignored under these keys, and the
                // window stays open.
                if ((this.ViewModel!.PropertyKey == "owner" || this.ViewModel!.PropertyKey == "CreateNew")
                    && ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(obj) != DataItemState.Normal)
                {
                    return;
                }
                this.Close(obj);
            }
        }

        private void ViewModel_VerifiedSelectionChanged(MTreeNodeEntity? obj)
        {
            // For example, under "owner", selecting a node whose state is not Normal disables OK,
            // and clearing the selection (null) also disables it.
            if (this.ViewModel!.PropertyKey == "owner" || this.ViewModel!.PropertyKey == "CreateNew")
            {
                if (obj != null && ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(obj.DataId) == DataItemState.Normal)
                {
                    sureBtn.IsEnabled = true;
                }
                else
                {
                    sureBtn.IsEnabled = false;
                }
            }
            else
            {
                // For any other key, any non-null selection enables OK.
                sureBtn.IsEnabled = obj != null;
            }
        }

        void OK_Click(object sender, RoutedEventArgs e)
        {
            // If no entity is selected, the null-conditional chain makes the dialog result null.
            this.Close(this.ViewModel?.SelectedEntity?.DataId);
        }

        void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
