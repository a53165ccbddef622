/*
 * Attaches Content as the Avalonia tooltip of a given control and opens it at once; a null target
 * does nothing, and one instance can serve different targets.
 */
using Avalonia.Controls;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    /// <summary>
    /// 画布上的悬停提示(术语说明等)：以 Content 为提示内容，挂到目标控件上并打开；
    /// 画布按下鼠标时由 Canvas_PointerPressed 关闭。
    /// </summary>
    public class TooltipWindow
    {
        public object Content { get; set; }

        public void HoverHandled(Control target)
        {
            if (target == null) return;
            ToolTip.SetTip(target, Content);
            ToolTip.SetIsOpen(target, true);
        }
    }
}
