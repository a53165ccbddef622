/*
 * Tests the Gantt chart parts: step switching in the milestone wizard, lazy creation of a date
 * element in the date step, rows in the personnel-evolution chart, and adding an existing phase
 * through the Gantt dialog as one undo step. EmptyProject() resets the shared CurrentWork with
 * schemas and customizations for TimeLine, ISO8601DateTime and ProjectMilestone, plus an empty
 * project keyed "gantt". Each test adds its own diagram set, package or project on top of that.
 * The undo test shows a real main window by setting a desktop lifetime through reflection and
 * swaps the global menu operator for a no-op one, restoring both in finally.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.CreateWizard.CreateViewModel;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.UI.GanttChart.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.UI.Tests;

public class GanttWizardTests
{
    /// <summary>
    /// An open project with no elements: the date step looks up time lines and dates by metaclass.
    /// </summary>
    private static void EmptyProject()
    {
        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        var schemas = new SchemaModelItem();
        var customizations = new CustomizationMode();
        foreach (var name in new[] { "TimeLine", "ISO8601DateTime", "ProjectMilestone" })
        {
            // Schema ids get the prefix "gw-", and each customization id puts "c:" before that;
            // CustomizationTarget ties each customization to its schema.
            schemas.SchemaDatas.Add(new SchemaDataItem { Id = "gw-" + name, Name = name, NameAs = name, Properties = new List<SchemaPropertyItem>() });
            customizations.Customizations.Add(new CustomizationItem { Id = "c:gw-" + name, CustomizationTarget = new[] { "gw-" + name } });
        }
        work.ChangeSchema(schemas);
        work.ChangeCustomization(customizations);
        // The project has only a service node keyed "gantt" and no business packages.
        work.ChangeProject(new ProjectInstance { ProjectService = new ProjectServiceNode { Key = "gantt" } });
    }

    [AvaloniaFact]
    public void The_milestone_wizard_moves_from_name_to_milestone_types()
    {
        EmptyProject();
        var wizard = new CreateMilestoneWizardViewModel();
        var steps = new List<MilestoneWizardStep>();
        // Each step change is appended to the list, so the assertion below sees the order in which
        // steps were raised.
        wizard.WizardStepChanged = steps.Add;

        // Checking the name step raises MilestoneName; on this first step Back is disabled and
        // Next is enabled.
        wizard.MilestoneNameIsChecked = true;
        Assert.False(wizard.BtnBackIsEnabled);
        Assert.True(wizard.BtnNextIsEnabled);

        // Checking the phases step unchecks the name step, enables Back, disables Next and sets
        // the title.
        wizard.SelectPhasesIsChecked = true;

        Assert.Equal(new[] { MilestoneWizardStep.MilestoneName, MilestoneWizardStep.SelectPhases }, steps);
        Assert.False(wizard.MilestoneNameIsChecked);
        Assert.True(wizard.BtnBackIsEnabled);
        Assert.False(wizard.BtnNextIsEnabled);
        Assert.Equal("指定实际项目里程碑类型", wizard.TitleViewModel.Title);
    }

    [AvaloniaFact]
    public void Reading_the_picked_date_twice_adds_one_date_entry()
    {
        EmptyProject();
        ((CurrentService)SingleApp.Instance().CurrentWork).ChangeDiagram(new DiagramMode());
        // The package id equals the project key "gantt", and the TimeLine item in it is the one
        // the date view model is expected to select.
        var package = new BusinessModel { Id = "gantt", SchemaId = "Package" };
        package.DataModels["line"] = new DataItem { Id = "line", OwnerId = "gantt", SchemaId = "TimeLine".ToSchemaId(), Value = "TimeLine", DataProperties = new() };
        SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness["gantt"] = package;
        // The time line is already selected right after construction, as the next assertion shows.
        var date = new SelectDateTimeViewModel();
        Assert.Equal("line", date.SelectTimeLineId);

        // The first read of DateTimeDataId creates an ISO8601DateTime item in the package. The
        // second read returns the same id and adds nothing, so the package ends with exactly one
        // date item.
        var id = date.DateTimeDataId;
        Assert.Equal(id, date.DateTimeDataId);
        Assert.Equal(new[] { id }, package.DataModels.Values.Where(o => o.SchemaId == "ISO8601DateTime".ToSchemaId()).Select(o => o.Id));
    }

    [AvaloniaFact]
    public void A_resource_whose_in_service_milestone_has_no_date_still_gets_its_row()
    {
        EmptyProject();
        ((CurrentService)SingleApp.Instance().CurrentWork).ChangeProject(ProjectFiles.Project("pe",
            ProjectFiles.Item("entry", "版本1", "pe.pkg", ("type", "res")),
            ProjectFiles.Item("res", "资源", "pe.pkg", ("versionReleasedAtMilestone", "ms")),
            ProjectFiles.Item("ms", "投入", "pe.pkg", ("kind", "InService"))));
        var chart = new PersonnelEvolutionViewModel { GanttPliotControl = new global::MelveRel.Controls.GanttChart.GanttPliot(), EntryData = { "entry" } };
        chart.AddColumn();

        chart.AddRow();

        // The row for "entry" is still produced even though its milestone has no date.
        Assert.Equal(new[] { "entry" }, chart.GanttPliotControl.TableGrid.GetAllRows().Select(r => r.ID));
    }

    [AvaloniaFact]
    public void An_existing_phase_added_through_the_gantt_dialog_is_recorded_as_one_undo_step()
    {
        EmptyProject();
        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        work.ChangeDiagram(new DiagramMode());
        // The chart item starts with an empty "entryData" value; "phase" is the existing element
        // the dialog will offer.
        var project = ProjectFiles.Project("gc", ProjectFiles.Item("chart", "甘特图", "gc.pkg", ("entryData", "")), ProjectFiles.Item("phase", "阶段", "gc.pkg"));
        // The owning package gets SchemaId "Package" after the project is built and before it is
        // loaded.
        project.ProjectBusiness["gc.pkg"].SchemaId = "Package";
        work.ChangeProject(project);
        // The StrategicPhase customization is added after ChangeProject, so it is present when the
        // dialog is built.
        work.CustomizationMode.Customizations.Add(new CustomizationItem { Id = "StrategicPhase".ToSchemaId(), Caption = "战略阶段", CustomizationTarget = new[] { "gw-StrategicPhase" } });
        Assert.True(work.TryGetDataItem("chart", out var chartItem));
        var chart = new BaseGanttChartViewModel { MainData = chartItem, EntryElementType = "Class" };
        var main = new Window();
        var lifetime = typeof(Application).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Single(f => f.FieldType == typeof(IApplicationLifetime));
        lifetime.SetValue(Application.Current, new ClassicDesktopStyleApplicationLifetime { MainWindow = main });
        main.Show();
        // The current menu operator is kept here and put back in finally.
        var menu = GlobalInterfaceController.Instance().MenuViewOperate;
        GlobalInterfaceController.Instance().MenuViewOperate = new NoMenu();
        try
        {
            // Opens the CreateNewGanttEleView dialog owned by the main window.
            chart.AddExistDataItem();
            var dialog = main.OwnedWindows.OfType<CreateNewGanttEleView>().Single();
            ((SingleSelectionViewModel)dialog.ViewModel!.UcActualStrategicPhaseView.DataContext!).SelectedDataId = "phase";
            // The confirm button is found by its content "确定" and clicked by raising ClickEvent;
            // RunJobs then runs the UI work that the click queued.
            dialog.GetVisualDescendants().OfType<Button>().Single(b => (b.Content as string) == "确定").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();

            Assert.Equal(new[] { "phase" }, chart.EntryData);
            // The top undo command must be the one step described as "添加数据".
            Assert.Equal("添加数据", WholeCommandService.Instance().WholeHistoryOper.GetTopUndoCommand()?.Description);
        }
        finally
        {
            GlobalInterfaceController.Instance().MenuViewOperate = menu;
            // Clearing the lifetime and closing the window stop later tests in the same process
            // from seeing this window.
            lifetime.SetValue(Application.Current, null);
            main.Close();
        }
    }

    /// <summary>The studio's menu bar, whose undo and redo buttons the recorded step updates.</summary>
    private class NoMenu : IMenuViewOperate
    {
        public void SetButtonState(string btnName, bool enabled = true, bool visible = true) { }
        public void SetUndoRedoToolTip(string toolTip, bool isUndo) { }
        public void ResetButtonCaption(string btnKey, string newCaption, bool visible = true) { }
        public void HidePopup(string name) { }
    }
}
