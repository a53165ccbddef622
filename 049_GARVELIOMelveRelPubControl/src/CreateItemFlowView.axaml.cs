/*
 * A dialog window bound to a CreateItemFlowViewModel whose buttons close it, handing the caller an
 * OK or Cancel result.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.PubControl;

public partial class CreateItemFlowView : ReactiveWindow<CreateItemFlowViewModel>
{
    public CreateItemFlowView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Unlike the parameterless constructor, this one attaches the given view model.
    /// </summary>
    public CreateItemFlowView(CreateItemFlowViewModel vm)
    {
        InitializeComponent();
        ViewModel = vm;
    }

    private void Btn_Canel_OnClick(object sender, RoutedEventArgs e)
    {
        // The result reaches whoever awaited ShowDialog on this window.
        this.Close(DialogResult.Cancel);
    }

    private void Btn_OK_OnClick(object sender, RoutedEventArgs e)
    {
        this.Close(DialogResult.OK);
    }
}
