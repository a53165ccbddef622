/*
 * Checks that the auto-save dialog's OK command rejects bad input with an error message, leaves
 * the shared auto-save config untouched and does not close. Awaiting the command's observable
 * through System.Reactive.Linq runs it to completion.
 */
using System.Reactive.Linq;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.UI.ViewModels;
using Xunit;

namespace GARVELIO.MelveRel.UI.Tests;

public class AutoSaveOptionTests
{
    [AvaloniaFact]
    public async Task OK_refuses_a_zero_interval_and_a_missing_folder_and_leaves_auto_save_off()
    {
        // The config is a process-wide instance, so it is preset to off with a cycle of 5, which
        // shows that a rejected OK changes nothing.
        var config = LocalConfiger.Instance().AutoSaveConfig;
        config.IsAutoSaveBackup = false;
        config.AutoSaveCycle = 5;
        var vm = new ConfigurationAutoSaveViewModel { IsAutoSave = true, Cycle = "0", SavePath = ProjectFiles.NewDirectory() };
        object closed = null;
        vm.RequestClose += o => closed = o;

        await vm.OkCommand.Execute();

        Assert.Equal("自动保存间隔时间必须大于0.", vm.ErrorInfo);
        Assert.Equal((5, false), (config.AutoSaveCycle, config.IsAutoSaveBackup));

        vm.Cycle = "10";
        vm.SavePath = "";
        await vm.OkCommand.Execute();

        Assert.Equal("请选择保存路径", vm.ErrorInfo);
        Assert.False(config.IsAutoSaveBackup);
        Assert.Null(closed);
    }
}
