/*
 * Dialog window that returns the view model's FolderDataSource items as a list when OK is clicked,
 * or closes with no result on Cancel.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using System.Linq;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI.Views
{
    public partial class EditProjectPathView : ReactiveWindow<EditProjectPathViewModel>
    {
        public EditProjectPathView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Chains to the parameterless constructor so the XAML is loaded before the view model is
        /// assigned.
        /// </summary>
        public EditProjectPathView(EditProjectPathViewModel vm) : this()
        {
            ViewModel = vm;
        }

        private void OK_Click(object? sender, RoutedEventArgs e)
        {
            // ToList builds a new list of the items as they stand at the click.
            Close(ViewModel.FolderDataSource.ToList());
        }

        private void Cancel_Click(object? sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
