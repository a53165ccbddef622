/*
 * Joins the inherited line properties with an abstract method that builds an element of type T on
 * a given diagram.
 */
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Business.Import
{
    public abstract class AbstractLineElemParam<T> : BaseLineParam, ICreateParam<T>
    {
        public abstract T CreateElement(IDiagram dgm);
    }
}
