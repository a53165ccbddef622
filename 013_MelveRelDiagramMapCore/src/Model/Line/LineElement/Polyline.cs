/*
 * A line element whose constructor sets the inherited style field to the Polyline line type.
 */
using Avalonia;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line.LineOper;

namespace MelveRel.DiagramMap.Core.Model.Line.LineElement
{
    public class Polyline : LineMeta
    {
        public Polyline()
        {
            m_lineStyle = LineType.Polyline;
        }
    }
}
