/*
 * A reactive Avalonia dialog window that gives its TreeMap control to the view model and closes
 * with an OK or Cancel result.
 */
using Avalonia.ReactiveUI;
using Avalonia.Markup.Xaml;
using GARVELIO.MelveRel.PubControl.ViewModels;
using MelveRel.Controls.TreeMap.Controls;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Ursa.Controls;
using DialogResult = Ursa.Controls.DialogResult;
namespace GARVELIO.MelveRel.PubControl
{
    public partial class PortMappingView : ReactiveWindow<PortMappingViewModel>
    {
        
        
        /// <summary>
        /// Leaves ViewModel unset, so the view model never receives the TreeMap.
        /// </summary>
        public PortMappingView()
        {
            InitializeComponent();
        }
        public PortMappingView(PortMappingViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            // Runs after InitializeComponent so the named TreeMap control exists; a null viewModel
            // throws here.
            ViewModel.TreeMap = TreeMap;
        }
      
        
        private void Btn_Canel_OnClick(object? sender, RoutedEventArgs e)
        {
            // The result goes back to whoever awaits the dialog.
            Close(DialogResult.Cancel);
        }

        private void Btn_OK_OnClick(object? sender, RoutedEventArgs e)
        {
            Close(DialogResult.OK);
        }
    }
}
