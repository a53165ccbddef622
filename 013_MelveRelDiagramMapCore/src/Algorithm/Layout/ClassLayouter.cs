/*
 * Tree layout for class diagrams, run top to bottom. Two shapes count as related when their
 * connecting line runs from srcShape, taking the line's reversed access type into account.
 */
using Avalonia;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Views;

namespace MelveRel.DiagramMap.Core.Algorithm.Layout
{
    /// <summary>
    /// 类图布局
    /// </summary>
    public class ClassLayouter : TreeLayouter
    {
        public ClassLayouter(IDiagram canvas) : base(canvas, LayoutDirectionType.TopToBottom)
        {
        }

        protected override bool IsRelation(IShape srcShape, IShape trgShape)
        {
            var lines = srcShape.GetLines(trgShape);
            foreach (var linemeta in lines)
            {
                // Only the first line between the two shapes is checked; a reversed access type
                // switches the test to the line's target side.
                if ((m_canvas as Diagram).OnGetLineAcessType(linemeta) == LineAcessType.Reverse) return linemeta.GetTargetElement() == srcShape;
                else return linemeta.GetSourceElement() == srcShape;
            }
            return false;
        }
    }
}
