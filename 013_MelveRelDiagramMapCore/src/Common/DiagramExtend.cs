/*
 * Extension methods on IDiagram. One lets scene points be passed one by one; the other changes a
 * property through the diagram and can mute business notifications by toggling the concrete
 * Diagram's TriggerBusinessNotify around the call.
 */
using Avalonia;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 图表接口的便捷调用
    /// </summary>
    public static class DiagramExtend
    {
        /// <summary>
        /// 逐点把场景坐标换成图表坐标
        /// </summary>
        public static Point[] GetDiagramPtsByScenePts(this IDiagram dgm, params Point[] points)
        {
            return dgm.GetDiagramPtsByScenePts(points);
        }

        /// <summary>
        /// 以命令更改属性。autoNotification为false时，这次更改不触发业务通知（图表的
        /// TriggerBusinessNotify在更改期间关闭，之后恢复原值）
        /// </summary>
        public static void UpdateValue(this IDiagram dgm, IElement ele, string propertyName, object newValue, bool autoNotification)
        {
            // Muting needs the concrete Views.Diagram; any other IDiagram is updated with
            // notifications as usual, whatever autoNotification says.
            if (autoNotification || dgm is not Views.Diagram diagram)
            {
                dgm.UpdateValue(ele, propertyName, newValue);
                return;
            }
            // The finally block restores the previous flag rather than true, so nested muted calls
            // and exceptions thrown by UpdateValue both leave the flag as it was.
            bool old = diagram.TriggerBusinessNotify;
            diagram.TriggerBusinessNotify = false;
            try
            {
                dgm.UpdateValue(ele, propertyName, newValue);
            }
            finally
            {
                diagram.TriggerBusinessNotify = old;
            }
        }
    }
}
