/*
 * Avalonia user control whose constructor only loads the layout declared in its paired markup
 * file.
 */
using Avalonia.Controls;

namespace GARVELIO.MelveRel.UI.ProjectMerge.Views;

public partial class UcSummaryView : UserControl
{
    public UcSummaryView()
    {
        this.InitializeComponent();
    }
}
