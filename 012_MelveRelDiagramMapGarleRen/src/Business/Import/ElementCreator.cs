/*
 * Extension methods that run an import parameter's creation while the diagram holds the key
 * "import" with value "1". The key is removed in finally, so it is cleared even when creation
 * throws. The generic and shape variants switch off alignment first, but the line variant does
 * not. ImportCompleted walks every ellipse and re-fits the end of each line that touches it.
 */
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;

namespace MelveRel.DiagramMap.GarleRen.Business.Import
{
    public static class ElementCreator
    {
        public static T CreateElement<T>(this IDiagram diagram, ICreateParam<T> param)
        {
            diagram.AllowAlign = false;

            try
            {
                diagram.AddKeyValue("import", "1");
                return param.CreateElement(diagram);
            }
            finally
            {
                diagram.DeleteKeyValue("import");
            }
        }

        public static T CreateShapeElement<T>(this IDiagram diagram, AbstractShapeElemParam<T> param)
        {
            diagram.AllowAlign = false;
            try
            {
                diagram.AddKeyValue("import", "1");
                return param.CreateElement(diagram);
            }
            finally
            {
                diagram.DeleteKeyValue("import");
            }
        }
        public static T CreateLineElement<T>(this IDiagram diagram, AbstractLineElemParam<T> param)
        {
            try
            {
                diagram.AddKeyValue("import", "1");
                return param.CreateElement(diagram);
            }
            finally
            {
                diagram.DeleteKeyValue("import");
            }
        }

        public static void ImportCompleted(IDiagram dgm)
        {
            var ellipses = dgm.GetAllElement<Ellipse>();
            foreach (var ellipse in ellipses)
            {
                foreach (var line in ellipse.GetLines())
                {
                    // The end revised is Start when the ellipse is the line's source and End
                    // otherwise.
                    line.RevisePoint(line.GetSourceElement() == ellipse ? line.Start : line.End);
                }
            }
        }
    }
}
