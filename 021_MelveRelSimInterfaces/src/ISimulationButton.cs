/*
 * Defines the tool-bar operations, from compile to stop, and the panel areas that a tool bar can
 * show or hide. It also declares the one call that sets an area's visibility.
 */
using System;

namespace MelveRel.Sim.Interfaces
{
    public enum OperateType
    {
        Compile,
        Run,
        Pause,
        Continue,
        Stop
    }

    public enum OperateArea
    {
        Session,
        Console,
        Variable,
        BreakPoint,
        Trigger,
        Watch,

        // Names the tool bar and the panels use for the areas above.
        会话 = Session,
        /// <summary>
        /// Each alias shares the value of its base area. Enum.ToString on a shared value may return
        /// any of the names for that value, so compare values rather than names.
        /// </summary>
        控制台 = Console,
        变量 = Variable,
        属性页 = Variable,
        断点 = BreakPoint,
        BreakpointSetting = BreakPoint,
        触发器 = Trigger,
        监视 = Watch,
        WatchPanel = Watch
    }

    public interface ISimulationButton
    {
        /// <summary>
        /// Passing an alias selects the same area as its base name.
        /// </summary>
        void SetOperateAreaVisible(OperateArea operateArea, bool visible);

    }
}
