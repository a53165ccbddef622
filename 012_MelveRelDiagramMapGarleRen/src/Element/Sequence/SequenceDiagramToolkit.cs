/*
 * Provides sequence-diagram helpers on IDiagram for reading the nested-activation setting and
 * announcing newly created elements.
 */
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;

using System.Linq;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence
{
    public static class SequenceDiagramToolkit
    {
        /// <summary>
        /// A null diagram counts as having auto-insertion turned on.
        /// </summary>
        public static bool IsAutoInsertNestedActivation(this IDiagram diagram)
        {
            return (null == diagram) || diagram.GetMsgBarNestedProperty();
        }

        public static void NotifyCreation(this IDiagram diagram, params IElement[] elements)
        {
            // Null entries are dropped first; the notification is skipped when the diagram is null
            // or no elements remain.
            elements = elements.Filter(e => null != e)?.ToArray();
            if (null != diagram && null != elements && 0 < elements.Length)
            {
                diagram.OnCreatedElement(elements);
            }
        }
    }
}
