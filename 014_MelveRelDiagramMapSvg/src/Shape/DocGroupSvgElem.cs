/*
 * Extends the folded-corner document shape by reading a subtitle attribute during analysis and
 * appending a newline after the base fold path; Subtitle is only stored here.
 */
using MelveRel.DiagramMap.Svg.Shape;
using Avalonia;

namespace MelveRel.DiagramMap.Svg.Shape
{
    public class DocGroupSvgElem : DocSvgElem
    {
        public string Subtitle {
            get; set; 
        }
        protected override void AnalysisMainBodyOther()
        {
            AnalysisSubtitle();
        }
        private void AnalysisSubtitle()
        {
            Subtitle = Node.GetAttribute("subtitle");
        }

        protected override string FormOtherNode(out string defs)
        {
            string str = base.FormOtherNode(out defs) + "\n";
           
            return str;
        }

    }
}
