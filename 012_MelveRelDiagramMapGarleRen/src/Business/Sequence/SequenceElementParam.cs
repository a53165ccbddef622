/*
 * Abstract base joining CreateParam with ICreateParam<T>, leaving each sequence element type to
 * implement CreateElement.
 */
using MelveRel.DiagramMap.GarleRen.Business.Import;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Business.Sequence
{
    public abstract class SequenceElementParam<T> : CreateParam, ICreateParam<T> where T : IElement
    {
        public abstract T? CreateElement(IDiagram dgm);
    }
}
