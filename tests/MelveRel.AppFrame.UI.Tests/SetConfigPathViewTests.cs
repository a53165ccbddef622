/*
 * Opens the storage-path dialog over a shown owner and checks that it renders an image with a
 * source. It then runs the view model's DefaultCommand and expects the dialog's task to complete
 * with the user's documents folder.
 */
using System.Reactive;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MelveRel.AppFrame.UI.ViewModels;
using Xunit;

namespace MelveRel.AppFrame.UI.Tests;

public class SetConfigPathViewTests
{
    [AvaloniaFact]
    public async Task The_storage_path_window_opens_with_its_picture_and_using_the_default_returns_the_documents_folder()
    {
        var owner = new Window();
        owner.Show();
        var view = new SetConfigPathView();
        var result = view.ShowDialog<string>(owner);
        // Running the queued jobs builds the dialog's visual tree before the test searches it.
        Dispatcher.UIThread.RunJobs();

        Assert.NotNull(Assert.Single(view.GetVisualDescendants().OfType<Image>()).Source);
        var vm = (SetConfigPathViewModel)view.DataContext!;
        vm.DefaultCommand.Execute(Unit.Default).Subscribe();
        // The command closes the dialog only through queued work, so the jobs must run before the
        // result is awaited.
        Dispatcher.UIThread.RunJobs();

        Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), await result);
    }
}
