/*
 * Contract holding a single operation, CloseDoors, with no arguments.
 */
namespace GARVELIO.MelveRel.Interface
{
    public interface IDoorsOperate
    {
        void CloseDoors();
    }
}
