/*
 * Dialog window that gives its view model data at construction, asks it for a result on Create or
 * OK before closing with OK, and closes plainly on Cancel.
 */
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.PubControl.Views;

public partial class SelectAndCreateView : ReactiveWindow<SelectAndCreateViewModel>
{
    public SelectAndCreateView()
    {
        InitializeComponent();
    }

    public SelectAndCreateView(SelectAndCreateViewModel vm) : this()
    {
        ViewModel = vm;
        // The view model is assigned before InitData runs; the parameterless constructor skips
        // this step.
        ViewModel.InitData();
    }

    private void Create_Click(object sender, RoutedEventArgs e)
    {
        ViewModel?.GetCreateResult();
        // Create and OK close with the same OK result, differing only in which view model method
        // ran first.
        Close(Ursa.Controls.DialogResult.OK);
    }

    private void OK_Click(object sender, RoutedEventArgs e)
    {
        ViewModel?.GetResult();
        Close(Ursa.Controls.DialogResult.OK);
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        // With no argument, the caller does not receive OK.
        Close();
    }
}
