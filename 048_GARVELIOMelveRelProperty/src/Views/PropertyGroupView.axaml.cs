/*
 * Avalonia window for a PropertyGroupViewModel that asks the view model to set up its UI on
 * activation and closes on a button click.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using ReactiveUI;
using GARVELIO.MelveRel.Property.ViewModels;

namespace GARVELIO.MelveRel.Property.Views
{
  public partial class PropertyGroupView : ReactiveWindow<PropertyGroupViewModel>
  {
    public PropertyGroupView()
    {
      InitializeComponent();
      // ViewModel must already be assigned when activation runs, because InitUI is called on it
      // without a null check.
      this.WhenActivated(disposables =>
      {
        ViewModel.InitUI();
      });
    }
    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }
  }
}
