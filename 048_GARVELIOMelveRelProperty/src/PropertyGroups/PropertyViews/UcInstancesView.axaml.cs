using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews;
public partial class UcInstancesView : UserControl
{
    public UcInstancesView()
    {
        // Loads the markup; the data context needs Title and BaseTable.
        InitializeComponent();
    }
}
