/*
 * Abstract base user control that loads its markup; concrete subclasses must supply InitUI.
 */
using Avalonia.Controls;

namespace MelveRel.AppFrame.UI.Views;

public abstract partial class BaseChildView : UserControl
{
    public BaseChildView()
    {
        InitializeComponent();
    }

    public abstract void InitUI();
}
