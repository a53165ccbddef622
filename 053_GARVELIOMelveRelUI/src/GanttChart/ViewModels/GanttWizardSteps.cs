namespace GARVELIO.MelveRel.UI.GanttChart.ViewModels;

/// <summary>
/// 新建甘特元素向导的步骤
/// </summary>
public enum GanttWizardStep
{
    StartDate,
    EndDate,
    ActualStrategicPhasing
}

/// <summary>
/// 新建里程碑向导的步骤
/// </summary>
public enum MilestoneWizardStep
{
    MilestoneName,
    SelectPhases
}
