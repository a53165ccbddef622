/*
 * Avalonia user control code-behind that loads its markup and, when constructed with a view model,
 * uses it as the data context for its bindings.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using ReactiveUI;
using System.Reactive;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;

namespace GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViews;

public partial class UcOperationNameAndStyleView : UserControl
{
    /// <summary>
    /// Leaves DataContext unset here, so it is inherited from the parent control or assigned later.
    /// </summary>
    public UcOperationNameAndStyleView()
    {
        InitializeComponent();
    }
    public UcOperationNameAndStyleView(UcOperationNameAndStyleViewModel vm)
    {
        InitializeComponent();
        // Set after InitializeComponent, once the markup's controls exist to bind against the view
        // model.
        this.DataContext = vm;
    }
    private  async void Button_Click(object sender, RoutedEventArgs e)
    {
    }
}
