/*
 * Tests for SysMessageBox.Show. Each dialog opens as an owned window of a freshly shown owner, and
 * one dispatcher pass builds its visual tree. The test then finds the SysMessageBoxView inside it
 * and drives its buttons or view model. The returned task completes with the result of the pressed
 * button, or None when the box is closed directly. Each button set yields a fixed, ordered list of
 * results, and an undeclared set throws before any window opens.
 */
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.UI.Views;
using Xunit;

namespace MelveRel.AppFrame.UI.Tests;

public class SysMessageBoxTests
{
    /// <summary>
    /// Open asserts exactly one owned window, so every call needs its own new owner.
    /// </summary>
    private static (Task<SysDialogResult> Result, SysMessageBoxView View) Open(string text, string caption, SysMessageBoxButtons buttons)
    {
        var owner = new Window();
        owner.Show();
        var result = SysMessageBox.Show(text, caption, buttons, owner);
        Dispatcher.UIThread.RunJobs();
        // Assert.Single fails if the dialog did not open or opened more than once.
        var dialog = Assert.Single(owner.OwnedWindows);
        return (result, dialog.GetVisualDescendants().OfType<SysMessageBoxView>().Single());
    }

    [AvaloniaFact]
    public void Show_returns_the_result_of_the_button_pressed()
    {
        var (result, view) = Open("保存修改？", "询问", SysMessageBoxButtons.YesNoCancel);
        var buttons = view.GetVisualDescendants().OfType<Button>().ToList();
        // The captions come in Yes, No, Cancel order, so index 1 below is the No button.
        Assert.Equal(new[] { "是", "否", "取消" }, buttons.Select(b => b.Content));
        Assert.Contains(view.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "保存修改？");

        // Executing the second button's command and then pumping the dispatcher completes the task
        // with No.
        buttons[1].Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();

        Assert.True(result.IsCompleted);
        Assert.Equal(SysDialogResult.No, result.Result);
    }

    [AvaloniaFact]
    public void An_icon_shows_its_image_and_no_icon_shows_none()
    {
        var owner = new Window();
        owner.Show();
        // Both boxes share one owner, so OwnedWindows lists them in opening order: index 0 has the
        // Warning icon and index 1 has none.
        _ = SysMessageBox.Show("text", "caption", SysMessageBoxButtons.OK, SysMessageBoxIcon.Warning, owner);
        _ = SysMessageBox.Show("text", "caption", SysMessageBoxButtons.OK, SysMessageBoxIcon.None, owner);
        Dispatcher.UIThread.RunJobs();

        var models = owner.OwnedWindows.Select(w => (SysMessageBoxViewModel)w.GetVisualDescendants().OfType<SysMessageBoxView>().Single().DataContext!).ToList();
        Assert.NotNull(models[0].Image);
        Assert.Null(models[1].Image);
    }

    [AvaloniaFact]
    public void Closing_without_a_button_returns_None()
    {
        var (result, view) = Open("text", "caption", SysMessageBoxButtons.OK);

        ((SysMessageBoxViewModel)view.DataContext!).Close();
        Dispatcher.UIThread.RunJobs();

        Assert.Equal(SysDialogResult.None, result.Result);
    }

    /// <summary>
    /// Each row pairs a button set with the results its buttons carry from left to right. Every
    /// button must also have a non-empty Name.
    /// </summary>
    [AvaloniaTheory]
    [InlineData(SysMessageBoxButtons.OK, new[] { SysDialogResult.OK })]
    [InlineData(SysMessageBoxButtons.AbortRetryIgnore, new[] { SysDialogResult.Abort, SysDialogResult.Rertry, SysDialogResult.Ignore })]
    [InlineData(SysMessageBoxButtons.YesNoCancelAllGiveUp, new[] { SysDialogResult.Yes, SysDialogResult.SaveAll, SysDialogResult.No, SysDialogResult.GiveUpAll, SysDialogResult.Cancel })]
    [InlineData(SysMessageBoxButtons.AtChildNode, new[] { SysDialogResult.AboveChildNode, SysDialogResult.BelowChildNode, SysDialogResult.AtChildNode })]
    [InlineData(SysMessageBoxButtons.YesYestoallNoNotoallCancel, new[] { SysDialogResult.Yes, SysDialogResult.YesToAll, SysDialogResult.No, SysDialogResult.NoToAll, SysDialogResult.Cancel })]
    public void Each_button_set_offers_its_results_in_order(SysMessageBoxButtons buttons, SysDialogResult[] expected)
    {
        var (_, view) = Open("text", "caption", buttons);

        var vm = (SysMessageBoxViewModel)view.DataContext!;
        Assert.Equal(expected, vm.Buttons.Select(b => b.DialogResult));
        Assert.DoesNotContain(vm.Buttons, b => string.IsNullOrEmpty(b.Name));
    }

    [AvaloniaFact]
    public async Task An_undeclared_button_set_is_rejected_before_any_dialog_opens()
    {
        var owner = new Window();
        owner.Show();

        // Casting 99 gives a value outside the enum. The task faults with
        // InvalidEnumArgumentException, and OwnedWindows stays empty, which shows the check runs
        // before the dialog is created.
        await Assert.ThrowsAsync<InvalidEnumArgumentException>(() => SysMessageBox.Show("t", "c", (SysMessageBoxButtons)99, owner));
        Assert.Empty(owner.OwnedWindows);
    }
}
