/*
 * Contract for revoking element additions, modifications and deletions on a relation diagram, plus
 * legend and model removal.
 */
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.Interface
{
    public interface IRelationDiagramOperate
    {
        void RevokeAdd(ElementItem[] elements);
        void RevokeModify(ElementItem[] elements);
        void RevokeDelete(ElementItem[] elements);
        void SetLegend(bool visible);
        void DeleteModelFromMap();
    }
}
