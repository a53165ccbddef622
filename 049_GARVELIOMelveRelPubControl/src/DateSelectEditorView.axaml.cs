namespace GARVELIO.MelveRel.PubControl;

public partial class DateSelectEditorView : ReactiveUI.Avalonia.ReactiveWindow<DateSelectEditorViewModel>
{
    public DateSelectEditorView()
    {
        // Loads the XAML; TimeLineComboBox and other named controls are unset before this.
        InitializeComponent();
    }
}
