/*
 * Avalonia user control that builds its own PropertyContainerViewModel as DataContext and passes
 * each size change of the control on to that model.
 */
using Avalonia;
using Avalonia.Controls;
using GARVELIO.MelveRel.Property.ViewModels;

namespace GARVELIO.MelveRel.Property.Views
{
    public partial class PropertyContainerView : UserControl
    {
        public PropertyContainerView()
        {
            InitializeComponent();
            DataContext = new PropertyContainerViewModel();
        }

        /// <summary>
        /// If DataContext is no longer a PropertyContainerViewModel, or is null, the cast gives
        /// null and nothing is called.
        /// </summary>
        private void Control_OnSizeChanged(object? sender, SizeChangedEventArgs e)
        {
             (this.DataContext as PropertyContainerViewModel)?.sizeChanged();
        }
    }
}
