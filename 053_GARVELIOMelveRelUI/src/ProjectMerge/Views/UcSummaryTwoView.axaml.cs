/*
 * Avalonia user control whose constructor only loads its paired XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace GARVELIO.MelveRel.UI.ProjectMerge.Views;

public partial class UcSummaryTwoView : UserControl
{
    public UcSummaryTwoView()
    {
        // Named child controls exist only after this call.
        InitializeComponent();
    }
   
}
