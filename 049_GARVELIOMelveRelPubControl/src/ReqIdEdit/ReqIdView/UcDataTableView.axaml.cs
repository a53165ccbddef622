/*
 * Code-behind for a user control whose button click handlers hand work to the UcDataTableViewModel
 * held in DataContext. The Edit and Remove handlers ask the view model for a menu and open it at
 * the clicked button, while the Up and Down handlers call view model methods directly. Each
 * handler does nothing unless the sender is a Button and DataContext is that view model type.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using GARVELIO.MelveRel.PubControl.ReqIdEdit.ReqIdViewModel;

namespace GARVELIO.MelveRel.PubControl.ReqIdEdit.ReqIdView
{
    public partial class UcDataTableView : UserControl
    {
        public UcDataTableView()
        {
            // Loads the control's XAML, which wires the click handlers below, so it must run
            // before the buttons are used.
            InitializeComponent();
        }

        private void Button_Click_Edit(object? sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                if (DataContext is UcDataTableViewModel dataContext)
                {
                    // A null menu simply means nothing is shown.
                    var menu = dataContext.GetBtnEditMenu();
                    if (menu != null)
                    {
                        menu.Open(btn);
                    }
                }
            }
        }

        private void Button_Click_Remove(object? sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                if (DataContext is UcDataTableViewModel dataContext)
                {
                    // This call runs before the null check, so it executes even when no menu is
                    // returned.
                    var menu = dataContext.GetBtnDeleteMenuAndOperate();
                    if (menu != null)
                    {
                        menu.Open(btn);
                    }
                }
            }
        }

        private void Button_Click_Up(object? sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                if (DataContext is UcDataTableViewModel dataContext)
                {
                    // Unlike Edit and Remove, no menu is involved; the view model acts at once.
                    dataContext.BtnIncreaseClick();
                }
            }
        }

        private void Button_Click_Down(object? sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                if (DataContext is UcDataTableViewModel dataContext)
                {
                    dataContext.BtnDecreaseClick();
                }
            }
        }
    }
}
