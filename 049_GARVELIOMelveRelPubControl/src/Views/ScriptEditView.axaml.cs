/*
 * Dialog window for editing a script through its view model, which is loaded on construction; OK
 * closes it handing back the view model's Result, Cancel closes without one.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.PubControl.Views;

public partial class ScriptEditView : ReactiveWindow<ScriptEditViewModel>
{
    public ScriptEditView()
    {
        InitializeComponent();
    }

    public ScriptEditView(ScriptEditViewModel vm)
        : this()
    {
        ViewModel = vm;
        vm.InitData();
    }

    private void OK_Click(object sender, RoutedEventArgs e)
    {
        // The argument becomes the result returned to the caller awaiting ShowDialog.
        Close(ViewModel.Result);
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        // With no argument, the awaiting caller receives the default value.
        Close();
    }

}
