/*
 * Shows a tree whose node expansions and checkbox checks are passed to the view model, and closes
 * itself when the view model asks it to.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using ReactiveUI;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.PubControl.Views
{
    public partial class DisplayMapElementView : ReactiveWindow<DisplayMapElementViewModel>
    {
        public DisplayMapElementView()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                tree.AddHandler(TreeViewItem.ExpandedEvent, ViewModel!.ExpandedEventHandler);

                // The object sent with the request becomes the window's dialog result.
                ViewModel.RequestClose += (obj) => this.Close(obj);
            });
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Checks from anything but a CheckBox bound to an MTreeNodeEntity are ignored.
            if (e.Source is CheckBox checkBox && checkBox.DataContext is MTreeNodeEntity node)
            {
                ViewModel.SetParentChecked(node);
            }
        }
    }
}
