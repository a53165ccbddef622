/*
 * Hosts the new-project view model in an Avalonia window and closes the window when the view model
 * raises RequestClose.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using ReactiveUI;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI.Views;

public partial class CreateNewProjectView : ReactiveWindow<CreateNewProjectViewModel>
{
    public CreateNewProjectView()
    {
        InitializeComponent();
        
        this.WhenActivated(disposables=>
        {
            ViewModel.RequestClose += (obj) => 
            { 
                // Close passes the event's argument back as the window's result, which a caller
                // awaiting ShowDialog receives.
                Close(obj); 
            };
        });
    }
    private void ButtonOK_Click(object sender, RoutedEventArgs e)
    {
    }

    private void ButtonCancle_Click(object sender, RoutedEventArgs e)
    {
    }
}
