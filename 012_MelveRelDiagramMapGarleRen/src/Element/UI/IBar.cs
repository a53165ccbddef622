namespace MelveRel.DiagramMap.GarleRen.Element.UI
{
    /// <summary>
    /// 条形控件（进度条、滑块），值改变事件的发送者
    /// </summary>
    public interface IBar
    {
    }
}
