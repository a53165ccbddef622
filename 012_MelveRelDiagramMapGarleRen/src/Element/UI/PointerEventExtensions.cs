using Avalonia;
using Avalonia.Input;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Element.UI
{
    internal static class PointerEventExtensions
    {
        /// <summary>
        /// The mouse button of a pointer event on the diagram the element is drawn on.
        /// </summary>
        public static MouseButton GetMouseButton(this PointerEventArgs e, IDiagram dgm)
        {
            return ExtendClass.GetMouseButton(e, dgm as Visual);
        }
    }
}
