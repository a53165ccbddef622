/*
 * Code-behind for an Avalonia child view that forwards combo box selection changes to its
 * ModelValidationViewModel, passing along the ValidationResultEntity bound to the changed combo.
 */
using MelveRel.AppFrame.UI.Views;
using Avalonia.Controls;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UI.ViewModels;
using Avalonia.Interactivity;

namespace GARVELIO.MelveRel.UI.Views;

public partial class ModelValidationView : BaseChildView
{
    public ModelValidationView()
    {
        InitializeComponent();
    }
    public override void InitUI()
    {

    }

    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var combo = sender as ComboBox;
        if (combo != null)
        {
            // Each combo's own DataContext carries its entity; other senders or contexts are
            // skipped.
            var result = (combo.DataContext as ValidationResultEntity);
            if (result != null)
            {
                (DataContext as ModelValidationViewModel).RereshValidationResult(result);
            }
        }
    }
}
