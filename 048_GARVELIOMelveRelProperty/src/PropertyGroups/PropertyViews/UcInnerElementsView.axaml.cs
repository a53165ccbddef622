using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews;
public partial class UcInnerElementsView : UserControl
{
    public UcInnerElementsView()
    {
        // Loads the markup; the data context needs Title, BaseTable, CreateRowCommand and
        // DeleteRowCommand.
        InitializeComponent();
    }
}
