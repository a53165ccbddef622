/*
 * Dialog window bound to a GanttStyleViewModel: OK runs the view model's SureClick before closing
 * with DialogResult.OK, while cancel closes with DialogResult.Cancel and calls nothing on the view
 * model.
 */
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.UI.GanttChart.ViewModels;


namespace GARVELIO.MelveRel.UI;

public partial class GanttStyleView: ReactiveWindow<GanttStyleViewModel>
{
    public GanttStyleView()
    {
        InitializeComponent();
    }
    public GanttStyleView(GanttStyleViewModel vm)
    {
        InitializeComponent();
        ViewModel = vm;
    }
    private void Button_Click_OK(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // With no view model assigned, OK does nothing and the window stays open.
        if (ViewModel != null)
        { 
            ViewModel.SureClick();
            Close(DialogResult.OK);
        }
    }
    private void Button_Click_Canel(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        Close(DialogResult.Cancel);
    }
}
