/*
 * Code-behind for the smart-manipulator page. Each add button asks the view model for a menu and
 * opens it anchored at that same button.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Views
{
    /// <summary>
    /// 自定义图表向导的智能操纵器页
    /// </summary>
    public partial class UcSmartManipulatorsView : UserControl
    {
        public UcSmartManipulatorsView()
        {
            InitializeComponent();
        }

        private void Btn_AddSmart_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is UcSmartManipulatorsViewModel viewModel)
            {
                // Because of the null-conditional call, a null menu from the view model opens
                // nothing and throws nothing.
                viewModel.SmartBtnAddClick()?.Open(Btn_AddSmart);
            }
        }

        private void Btn_AddTarget_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is UcSmartManipulatorsViewModel viewModel)
            {
                viewModel.TargetBtnAddClick()?.Open(Btn_AddTarget);
            }
        }
    }
}
