namespace MelveRel.DiagramMap.Core.Views
{
    /// <summary>
    /// 不显示在界面上的图表，用来为概览图装载并绘制另一张图的元素
    /// </summary>
    public class DiagramView : Diagram
    {
    }
}
