/*
 * Shows UcCreateOperationView for the dependency-criteria choices in a headless window, checks
 * that each operation is drawn as a RadioButton card, and checks that a click raised on the third
 * card reports ImpliedRelation through OperationGroupItemSelected.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViews;
using Xunit;

namespace GARVELIO.MelveRel.PubControl.Tests;

public class CreateOperationViewTests
{
    [AvaloniaFact]
    public void ClickingAnOperationCardReportsItsOperation()
    {
        var vm = new UcCreateOperationViewModel(FunctionType.DependencyCriteria);
        var picked = new List<OperationsOfType>();
        vm.OperationGroupItemSelected = picked.Add;
        var window = new Window { Content = new UcCreateOperationView(vm) };
        window.Show();

        var cards = window.GetVisualDescendants().OfType<RadioButton>().ToList();
        Assert.Equal(3, cards.Count);
        cards[2].RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.Equal(new[] { OperationsOfType.ImpliedRelation }, picked);
    }
}
