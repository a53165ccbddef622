/*
 * Dialog window backed by AddOrEditButtonViewModel; its OK and Cancel handlers close it and pass
 * DialogResult.OK or DialogResult.Cancel back to whoever showed it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;
using Ursa.Controls;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Views
{
    public partial class AddOrEditButtonView : ReactiveWindow<AddOrEditButtonViewModel>
    {
        /// <summary>
        /// Leaves ViewModel unset, so OK has no effect until one is assigned.
        /// </summary>
        public AddOrEditButtonView()
        {
            this.InitializeComponent();
        }

        public AddOrEditButtonView(AddOrEditButtonViewModel vm) 
        {
            this.InitializeComponent();
            this.ViewModel = vm;
        }

        void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            // Without a view model, clicking OK keeps the window open.
            if (ViewModel != null)
            {
                    Close(DialogResult.OK);
            }
        }
        void Button_Click_Canel(object sender, RoutedEventArgs e) => this.Close(DialogResult.Cancel);
    }
}
