namespace GARVELIO.MelveRel.UI.GanttChart.ViewModels;

/// <summary>
/// 战略阶段甘特图：每行是一个实际战略阶段，条目取其 startDate/endDate，新建时按阶段向导创建；
/// 这些正是基类的行为，这里只给出图类型对应的视图模型
/// </summary>
public class StrategicPhasingViewModel : BaseGanttChartViewModel
{
}
