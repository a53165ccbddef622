// Stands in for the AI modelling assistant's window (namespace GARVELIO.Melverel.AI), which talks to an
// AI service that this machine does not have. The menu's "AI" command opens this window; it only says
// that no AI service is available here. Closed by the user, it only hides, so that the menu can show it again.
using Avalonia.Controls;
using Avalonia.Layout;

namespace GARVELIO.Melverel.AI;

public class AiMainWindow : Window
{
    public AiMainWindow()
    {
        Title = "AI";
        Width = 400;
        Height = 160;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Content = new TextBlock
        {
            Text = "No AI service is available here.",
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
    }

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        base.OnClosing(e);
        if (e.CloseReason is not (WindowCloseReason.ApplicationShutdown or WindowCloseReason.OwnerWindowClosing))
        {
            e.Cancel = true;
            Hide();
        }
    }
}
