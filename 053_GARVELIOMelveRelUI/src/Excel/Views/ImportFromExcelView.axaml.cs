/*
 * Window for the Excel import view model: it closes when the model raises RequestClose, passing
 * that value to Close as the dialog result, and sends each string sheet name picked in a combo box
 * to the model.
 */
using Avalonia.Controls;
using ReactiveUI;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.UI.Excel.ViewModels;

namespace GARVELIO.MelveRel.UI.Excel.Views;

public partial class ImportFromExcelView : ReactiveWindow<ImportFromExcelViewModel>
{
    public ImportFromExcelView(ImportFromExcelViewModel model)
    {
        InitializeComponent();

        // ReactiveWindow keeps ViewModel in step with DataContext, so the later ViewModel calls
        // reach this model.
        DataContext = model;

        this.WhenActivated(disposables =>
        {
            ViewModel!.RequestClose += (obj) => Close(obj);
        });
    }
        private void SelectingItemsControl_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                var selectedItem = comboBox.SelectedItem as string;
                // A cleared selection or an item that is not a string is ignored, so the model
                // only ever gets a real sheet name.
                if (selectedItem != null)
                {
                    ViewModel?.OnSelectedSheetChanged(selectedItem);
                }
            }
        }


    }
