using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.Modelib.ViewModels;
using GARVELIO.MelveRel.Modelib.Views;
using MelveRel.AppFrame.UI.Views;
using Xunit;

namespace MelveRel.TeamServer.Tests;

/// <summary>A message shown with no owner while the user works in a dialog stays, above it, until answered.</summary>
public class MessageAboveDialogTests : IDisposable
{
    private readonly TeamServerHost host = new();

    public void Dispose() => host.Dispose();

    [AvaloniaFact]
    public async Task A_wrong_administrator_password_shows_its_message_after_the_login_dialog_closes()
    {
        LocalConfiger.Instance().ModelibServerConfig.IPAddress = host.Address;
        GARVELIO.MelveRel.DataService.CommonServiceProvider.InitService();
        using var main = new MainWindowScope();

        // 模型库 > 管理员登录, a wrong password, 确定: the dialog shows the server's answer, then closes.
        new ModelibViewModel().AdminLoginCommand.Execute().Subscribe();
        var login = await main.Owned<ModelibAdminLoginView>();
        // Laid out, loaded and activated, as a shown window is.
        AvaloniaHeadlessPlatform.ForceRenderTimerTick();
        Dispatcher.UIThread.RunJobs();
        login.Activate();
        var vm = (ModelibAdminLoginViewModel)login.DataContext!;
        vm.Account = "admin";
        vm.Password = "wrong";
        vm.OkCommand.Execute().Subscribe();
        await TeamCollaborationJobsTests.Until(() => !login.IsVisible);

        Assert.False(login.IsVisible);
        var message = await main.Owned<Window>();
        Assert.Contains(message.GetVisualDescendants().OfType<SysMessageBoxView>(), v => v.IsVisible);
        Assert.True(message.Topmost);
    }
}
