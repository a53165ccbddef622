/*
 * An admin login window that, once activated, closes itself whenever its view model raises
 * RequestClose, passing the event's value to Close as the window's result.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using ReactiveUI;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.Modelib.ViewModels;

namespace GARVELIO.MelveRel.Modelib.Views;

public partial class ModelibAdminLoginView : ReactiveWindow<ModelibAdminLoginViewModel>
{
    public ModelibAdminLoginView()
    {
        InitializeComponent();
        this.WhenActivated((disposables) =>
        {
            ViewModel!.RequestClose += obj => this.Close(obj);
        });
       
    }
}
