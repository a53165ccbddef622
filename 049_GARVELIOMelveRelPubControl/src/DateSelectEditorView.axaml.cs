/*
 * Avalonia window code-behind, typed by ReactiveUI to DateSelectEditorViewModel.
 */
namespace GARVELIO.MelveRel.PubControl;

public partial class DateSelectEditorView : Avalonia.ReactiveUI.ReactiveWindow<DateSelectEditorViewModel>
{
    public DateSelectEditorView()
    {
        // Builds the window's controls from its XAML markup.
        InitializeComponent();
    }
}
