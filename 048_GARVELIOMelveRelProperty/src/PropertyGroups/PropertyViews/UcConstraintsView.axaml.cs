using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews;
public partial class UcConstraintsView : UserControl
{
    public UcConstraintsView()
    {
        // Loads the markup; the data context needs Title, BaseTable, CreateCommand,
        // ApplyCommand and UnApplyCommand.
        InitializeComponent();
    }
}
