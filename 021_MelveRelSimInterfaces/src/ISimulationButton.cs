using System;

namespace MelveRel.Sim.Interfaces
{
    /// <summary>
    /// Run controls, matching the Build, Start, Pause, Continue and Stop members of
    /// ISimulationUiOperate.
    /// </summary>
    public enum OperateType
    {
        Compile,
        Run,
        Pause,
        Continue,
        Stop
    }

    /// <summary>
    /// Panels whose visibility SetOperateAreaVisible toggles.
    /// </summary>
    public enum OperateArea
    {
        Session,
        Console,
        Variable,
        BreakPoint,
        Trigger,
        Watch
    }

    public interface ISimulationButton
    {
        void SetOperateAreaVisible(OperateArea operateArea, bool visible);

    }
}
