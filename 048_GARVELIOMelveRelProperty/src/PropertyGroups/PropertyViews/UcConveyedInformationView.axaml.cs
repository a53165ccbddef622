using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews;
public partial class UcConveyedInformationView : UserControl
{
    public UcConveyedInformationView()
    {
        // Loads the markup; the data context needs Title, BaseTable, CreateRowCommand and
        // DeleteRowCommand.
        InitializeComponent();
    }
}
