/*
 * Declares a window that can be closed; ISimulationUiOperate extends this contract.
 */
namespace MelveRel.Sim.Interfaces
{
    public interface IUiWindowService
    {
        void CloseWindow();
    }
}
