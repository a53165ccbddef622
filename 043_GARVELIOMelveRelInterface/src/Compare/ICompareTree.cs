/*
 * Contract for locating, fetching and refreshing comparison tree nodes by data id.
 */
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.Interface.Compare
{
    public interface ICompareTree
    {
        bool FixPositionNode(string dataId);
        DifferentNodeEntity FindNodeEntity(string dataId);
        void RefreshTreeState(string dataId);
    }
}
