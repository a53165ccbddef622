using System.Collections.Generic;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.UI.GanttChart.ViewModels;
using MelveRel.AppFrame.Core;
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
            schemas.SchemaDatas.Add(new SchemaDataItem { Id = "gw-" + name, Name = name, NameAs = name, Properties = new List<SchemaPropertyItem>() });
            customizations.Customizations.Add(new CustomizationItem { Id = "c:gw-" + name, CustomizationTarget = new[] { "gw-" + name } });
        }
        work.ChangeSchema(schemas);
        work.ChangeCustomization(customizations);
        work.ChangeProject(new ProjectInstance { ProjectService = new ProjectServiceNode { Key = "gantt" } });
    }

    [AvaloniaFact]
    public void The_milestone_wizard_moves_from_name_to_milestone_types()
    {
        EmptyProject();
        var wizard = new CreateMilestoneWizardViewModel();
        var steps = new List<MilestoneWizardStep>();
        wizard.WizardStepChanged = steps.Add;

        wizard.MilestoneNameIsChecked = true;
        Assert.False(wizard.BtnBackIsEnabled);
        Assert.True(wizard.BtnNextIsEnabled);

        wizard.SelectPhasesIsChecked = true;

        Assert.Equal(new[] { MilestoneWizardStep.MilestoneName, MilestoneWizardStep.SelectPhases }, steps);
        Assert.False(wizard.MilestoneNameIsChecked);
        Assert.True(wizard.BtnBackIsEnabled);
        Assert.False(wizard.BtnNextIsEnabled);
        Assert.Equal("指定实际项目里程碑类型", wizard.TitleViewModel.Title);
    }
}
