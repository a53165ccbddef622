/*
 * Text element for a shape's stereotype. The text comes from the node's name attribute and is
 * wrapped in guillemets when rendered. Split runs the base split first, then reads visibleType.
 */
using System.Collections.Generic;

namespace MelveRel.DiagramMap.Svg.Text
{
    public class ShapeSterotypeTextElem:BaseTextSvgElem
    {
        public int VisibleType { get; set; }

        protected override void Split()
        {
            base.Split();

            AnaysisVisibleType();
        }

        protected override void AnalysisText()
        {
            // A missing or empty name leaves Text as it was.
            var name = Node.GetAttribute("name");
            if (!string.IsNullOrEmpty(name))
            {
                Text = name;
            }
        }

        protected void AnaysisVisibleType()
        {
            var vt = Node.GetAttribute("visibleType");
            // A value that is absent or not an integer leaves VisibleType unchanged.
            if (!string.IsNullOrEmpty(vt))
            {
                if (int.TryParse(vt, out int val))
                {
                    VisibleType = val;
                }
            }
        }

        protected override string GetTextString()
        {
            string l = "«";
            string r = "»";

            List<string> ws = new List<string>();
            // Each comma-separated name gets its own guillemets, so "a,b" becomes «a» and «b»,
            // which are passed to FormTspanTextString.
            if (Text.Contains(','))
            {
                var tx = Text.Split(',');
                foreach(var t in tx)
                {
                    ws.Add(l + t + r);
                }
                return FormTspanTextString(ws.ToArray());
            }

           return l + Text + r;
        }
    }
}
