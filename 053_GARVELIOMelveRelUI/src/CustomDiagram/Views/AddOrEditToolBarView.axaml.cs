/*
 * Dialog window for an AddOrEditToolBarViewModel that closes with DialogResult.OK or Cancel,
 * returning that value to the caller.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Views;

public partial class AddOrEditToolBarView : ReactiveWindow<AddOrEditToolBarViewModel>
{
    public AddOrEditToolBarView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The parameterless constructor leaves ViewModel null.
    /// </summary>
    public AddOrEditToolBarView(AddOrEditToolBarViewModel vm)
    {
        InitializeComponent();
        ViewModel = vm;
    }


    private void Button_Click_OK(object sender, RoutedEventArgs e)
    {
        // Without a view model, OK does nothing and the window stays open.
        if (ViewModel != null)
        {
          
            Close(DialogResult.OK);
        }
    }

    private void Button_Click_Canel(object sender, RoutedEventArgs e)
    {
        Close(DialogResult.Cancel);
    }
    
}
