/*
 * User control whose content comes entirely from its XAML markup.
 */
using Avalonia.Controls;

namespace GARVELIO.MelveRel.UI;

public partial class UcMilestoneNameView : UserControl
{
    public UcMilestoneNameView()
    {
        InitializeComponent();
    }
}
