/*
 * A dialog window that loads its view model's data when given one, then closes with the view
 * model's selected entity on OK or with no result on Cancel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.DataService.Converters;

namespace GARVELIO.MelveRel.PubControl.Views
{
    public partial class ElementTypeSingleSelectionView : ReactiveWindow<ElementTypeSingleSelectionViewModel>
    {
        public ElementTypeSingleSelectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent runs before the view
        /// model is assigned and its data loaded.
        /// </summary>
        public ElementTypeSingleSelectionView(ElementTypeSingleSelectionViewModel vm) : this()
        {
            ViewModel = vm;
            vm.InitData();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // The selected entity becomes the dialog result, and it is null when no view model is
            // set.
            Close(ViewModel?.SelectedEntity);
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void Binding(object sender, RoutedEventArgs e)
        {

        }
    }
}
