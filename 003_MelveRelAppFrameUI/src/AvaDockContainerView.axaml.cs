/*
 * Avalonia view that hands its data templates to an AvaDockContainerViewModel found as its
 * DataContext when constructed.
 */
using Dock.Avalonia.Controls;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia.Controls;

namespace MelveRel.AppFrame.UI
{
    public partial class AvaDockContainerView : UserControl
    {
        public AvaDockContainerView()
        {
            this.InitializeComponent(); 
            // This check runs once, after the XAML loads, so a DataContext assigned later never
            // receives the templates.
            if (DataContext is AvaDockContainerViewModel vm)
            {
                vm.BindingDataTemplates(this.DataTemplates);
            }
        }
    }
}
