/*
 * Contract for syncing data from SysML to a target and back.
 */
namespace GARVELIO.MelveRel.Interface
{
    public interface ISynDataOperate
    {
        void  SynSysMLToTarget();
        void SynTargetToSysML();
    }
}
