using Avalonia.Headless.XUnit;
using GARVELIO.Melverel.AI;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

public class AiWindowTests
{
    // 工具 > AI keeps one window and shows it each time (MenuViewModel.AiGenModelCommand).
    [AvaloniaFact]
    public void Tools_AI_shows_its_window_again_after_the_user_closed_it()
    {
        var window = new AiMainWindow();
        window.Show();

        window.Close();
        Assert.False(window.IsVisible);
        window.Show();

        Assert.True(window.IsVisible);
    }
}
