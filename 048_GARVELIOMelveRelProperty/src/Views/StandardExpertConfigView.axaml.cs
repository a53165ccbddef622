/*
 * Dialog window that hands each user action to its view model: the OK and cancel buttons call the
 * matching view model method and then close with a DialogResult, closing the window also calls the
 * cancel method, and a grid selection change asks the view model to refresh button states.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.Property.ViewModels;

namespace GARVELIO.MelveRel.Property.Views;

/// <summary>
/// 标准专家配置窗口
/// </summary>
public partial class StandardExpertConfigView : ReactiveWindow<StandardExpertConfigViewModel>
{
    /// <summary>
    /// This constructor leaves ViewModel unset, so every handler checks for null before forwarding.
    /// </summary>
    public StandardExpertConfigView()
    {
        InitializeComponent();
    }

    public StandardExpertConfigView(StandardExpertConfigViewModel vm)
    {
        InitializeComponent();
        ViewModel = vm;
    }



    private void Button_Click_OK(object? sender, RoutedEventArgs e)
    {
        if (ViewModel != null)
        {
            ViewModel.BtnOkClick();
        }
        // The view model is notified before the window closes and returns DialogResult.OK as its
        // result.
        this.Close(DialogResult.OK);
    }
    private void Button_Click_Canel(object? sender, RoutedEventArgs e)
    {
        if (ViewModel != null)
        {
            ViewModel.BtnCancelClick();
        }
        this.Close(DialogResult.Cancel);
    }
    private void Window_Closing(object? sender, WindowClosingEventArgs e)
    {
        if (ViewModel != null)
        {
            ViewModel.BtnCancelClick();
        }
    }

    /// <summary>
    /// Selection changes only ask the view model to recompute which buttons are enabled.
    /// </summary>
    private void DataGrid_Propertys_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (ViewModel != null)
        {
            ViewModel.SetBtnEnabled();
        }
    }
}
