/*
 * Dialog window whose view-model constructor binds and initializes its view model, then preselects
 * the first entry of both combo boxes; OK closes the window and returns DialogResult.OK.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.PubControl.ViewModels;
using Ursa.Controls;

namespace GARVELIO.MelveRel.PubControl.Views;

public partial class ItemFlowEditView : ReactiveWindow<ItemFlowEditViewModel>
{
    public ItemFlowEditView()
    {
        InitializeComponent();
    }

    public ItemFlowEditView(ItemFlowEditViewModel vm) : this()
    {
        ViewModel = vm;
        //初始化数据
        vm.InitData();
        Combox_Direction.SelectedIndex = 0;
        Combox_InfoFlow.SelectedIndex = 0;
    }

    private void OK_Click(object sender, RoutedEventArgs e)
    {
        Close(DialogResult.OK);
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        // Closing with no result leaves the awaited dialog result at its default, so callers can
        // tell a cancel apart from OK.
        Close();
    }
}
