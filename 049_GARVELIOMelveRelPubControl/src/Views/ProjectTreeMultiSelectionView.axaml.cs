/*
 * Lets the user pick several elements from a tree or list and returns their ids as the dialog
 * result. The constructor that takes a view model sets the fixed title header, binds the view
 * model and asks it to load its data. OK closes the window with the view model's SelectedDataIds;
 * Cancel closes it with no result.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using ReactiveUI;
using Avalonia.ReactiveUI;
using System.Reactive.Linq;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.PubControl.Views
{
    public partial class ProjectTreeMultiSelectionView : ReactiveWindow<MultiSelectionViewModel>
    {
        public ProjectTreeMultiSelectionView()
        {
            InitializeComponent();
        }
        public ProjectTreeMultiSelectionView(MultiSelectionViewModel viewModel)
        {
            InitializeComponent();
            titleView.DataContext = new TitleViewModel() { Title = "选择、搜索元素", Description = "使用树形视图或列表查找元素。在搜索框中输入关键字进行查找，可以快速过滤出要查找的数据内容。" };
            // The view model is bound before LoadData runs, so the window's bindings see the
            // loaded data.
            this.ViewModel = viewModel;
            this.ViewModel.LoadData();
        }
        void OK_Click(object sender, RoutedEventArgs e)
        {
            // The null-forgiving operator relies on the window having been built through the
            // view-model constructor.
            this.Close(this.ViewModel!.SelectedDataIds);
        }

        void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
