/*
 * Checks the order SwitchProjectsService follows without any UI: two entries are put straight into
 * its dictionary, then removing the current project and finding the next moves from A to B and
 * then to none.
 */
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataService;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

public class ProjectSwitchTests
{
    [Fact]
    public void After_the_current_project_closes_the_next_open_one_becomes_current_and_then_none_is_left()
    {
        var switcher = SwitchProjectsService.Instance();
        // Cleared first, since the singleton may still hold projects from earlier tests.
        switcher.DictionaryProjects.Clear();
        switcher.DictionaryProjects["A"] = new SwitchProjectsEntity { Caption = "A", modzipPath = "a.garvelio", ProjectInstance = new ProjectInstance() };
        switcher.DictionaryProjects["B"] = new SwitchProjectsEntity { Caption = "B", modzipPath = "b.garvelio", ProjectInstance = new ProjectInstance() };
        Assert.True(switcher.IsExistProjectByPath("a.garvelio"));

        // As DataStorageService.CloseProject drops the current project.
        switcher.RemoveProject();
        Assert.True(switcher.FindNextProject());
        Assert.Equal("B", switcher.CurrentProject.Caption);

        switcher.RemoveProject();
        Assert.False(switcher.FindNextProject());
        Assert.Null(switcher.CurrentProject);
    }
}
