/*
 * Code-behind for a waiting window: Init puts the caption into its text block, and a left-button
 * press anywhere starts a window drag.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;

namespace MelveRel.AppFrame.UI.Views;

public partial class LoadWaitingView : Window
{
    public LoadWaitingView()
    {
        InitializeComponent();
    }

    public void Init(string caption, string content)
    {
        TxtBlock.Text = caption;
    }

    private void InputElement_OnPointerPressed(object sender, PointerPressedEventArgs e)
    {
        // Other buttons are ignored, so only a left press moves the window.
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            BeginMoveDrag(e);
        }
    }
}
