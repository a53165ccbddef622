/*
 * A dialog window that lets the user tick tree nodes and returns the view model's
 * SelectDiagramDataIds as its result when OK is pressed. Each checkbox change passes the node
 * bound to that checkbox, with its new state, to the view model, which keeps the selection.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using ReactiveUI;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.UI.ConfigCustomTemplate.ViewModels;

namespace GARVELIO.MelveRel.UI.ConfigCustomTemplate.Views;

public partial class MultipleSelectDiagramTypeView : ReactiveWindow<MultipleSelectDiagramTypeViewModel>
{
    /// <summary>
    /// With this constructor ViewModel stays unset, so OK does nothing until one is assigned.
    /// </summary>
    public MultipleSelectDiagramTypeView()
    {
        InitializeComponent();
    }
    public MultipleSelectDiagramTypeView(MultipleSelectDiagramTypeViewModel vm)
    {
        InitializeComponent();
        this.ViewModel = vm;
    }

    void Button_Click_OK(object sender, RoutedEventArgs e)
    {
        var btn = sender as Button;
        if (btn != null)
        {
            if (ViewModel != null)
            {
                var s = ViewModel.SelectDiagramDataIds;
                // The ids are read at click time and handed to the caller as the dialog result.
                this.Close(s);
            }
        }
    }

    void CheckBox_CheckedChanged(object sender, RoutedEventArgs e)
    {
        var checkBox=sender as CheckBox;
        if (checkBox!=null)
        {
            // An indeterminate (null) state counts as unchecked.
            bool bChecked = false;
            if (checkBox.IsChecked.HasValue)
            {
                bChecked= checkBox.IsChecked.Value;
            }
            if (this.ViewModel!=null)
            {
                // Only checkboxes bound to an MTreeNodeEntity are forwarded.
                var itemTemp = checkBox.DataContext as MTreeNodeEntity;
                if (itemTemp!=null)
                {
                    if (itemTemp != null)
                    {
                        this.ViewModel.TreeNodeEntityCheckedChanged(itemTemp, bChecked);
                    }
                }
            }
        }
    }

    void Button_Click_Canel(object sender, RoutedEventArgs e)
    {
        // Closing without an argument returns no selection to the caller.
        this.Close();
    }
}
