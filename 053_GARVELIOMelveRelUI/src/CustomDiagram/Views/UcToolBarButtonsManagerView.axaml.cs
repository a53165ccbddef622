/*
 * Code-behind for the toolbar-button page. It fills the toolbar combo box from the view model's
 * list and writes the chosen toolbar name back to the view model when the selection changes. It
 * also opens the view model's add menu at the add button.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Views
{
    /// <summary>
    /// 自定义图表向导的控件栏按钮页
    /// </summary>
    public partial class UcToolBarButtonsManagerView : UserControl
    {
        public UcToolBarButtonsManagerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 视图模型的工具栏列表换了之后重填下拉框，并选中第一项
        /// </summary>
        public void SetComboBoxDataSource()
        {
            if (DataContext is UcToolBarButtonsManagerViewModel viewModel)
            {
                // ItemsSource is cleared first so that the combo box drops its old items even when
                // the same list instance is assigned again.
                Combox_ToolBar.ItemsSource = null;
                Combox_ToolBar.ItemsSource = viewModel.ToolBarDataSource;
                // Selecting index 0 normally raises SelectionChanged, which copies the first name
                // into SelectedToolBar. An empty list leaves the combo box with no selection (-1).
                Combox_ToolBar.SelectedIndex = viewModel.ToolBarDataSource.Count > 0 ? 0 : -1;
            }
        }

        private void Combox_ToolBar_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only string items are passed on. A cleared selection (null) leaves SelectedToolBar
            // unchanged.
            if (DataContext is UcToolBarButtonsManagerViewModel viewModel && Combox_ToolBar.SelectedItem is string name)
            {
                viewModel.SelectedToolBar = name;
            }
        }

        private void Btn_Add_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is UcToolBarButtonsManagerViewModel viewModel)
            {
                ContextMenu menu = viewModel.CreateMenuForClickAddButton();
                menu.Open(Btn_Add);
            }
        }
    }
}
