/*
 * Loads the Avalonia view, optionally binding a given view model, and reports the Name of a
 * clicked group radio button as the selected group id.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;

namespace GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViews;

public partial class UcCreateOperationView : UserControl
{
    public UcCreateOperationView() => InitializeComponent();
    public UcCreateOperationView(UcCreateOperationViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
    }

    //分组Radio事件响应
    private void RadioButton_Click(object? sender, RoutedEventArgs e)
    {

        if (sender is not RadioButton radio) return;
        // The view model comes from IC_GroupDatas's DataContext, not this control's, so clicks are
        // ignored until that element holds one.
        if (IC_GroupDatas.DataContext is not UcCreateOperationViewModel vm) return;

        if (vm != null)
        {
            // The "!" only silences nullability, so an unnamed radio may pass null.
            vm.SelectedGroupItemId = radio.Name!;
        }
    }
}
