/*
 * Draws a radio button as a ring, with a filled inner circle when checked, on top of the check box
 * element. When its checked state changes, it unchecks the other radio buttons in its group. The
 * group is the buttons attached to the same shape when AttachID resolves to a shape, and otherwise
 * every radio button on the diagram without an AttachID.
 */
using System.Linq;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia.Media;
using Avalonia;

namespace MelveRel.DiagramMap.GarleRen.Element.UI
{
    public class SimRadioButton : SimCheckBox
    {
        /// <summary>
        /// When true, each unchecked sibling also runs UpdateChecked. SetChecked(bool, bool) sets
        /// this flag, and it keeps that value for later changes.
        /// </summary>
        bool m_cascade = true;
        public SimRadioButton()
        {
            Text = "radioButton";
        }

        protected override void DrawButtonState(DrawingContext graphics, IDiagram dgm)
        {
            Rect rt = dgm.GetDiagramRectangle(GetCheckBoxRectangle());
            // The ring is inset 3 units inside the check box area, and the dot a further 3 units.
            rt = rt.Inflate(-3);
            graphics.DrawEllipse(null, BorderPattern.Pen, rt);
            if (Checked)
            {
                rt = rt.Inflate(-3);
                graphics.DrawEllipse(BorderPattern.Brush, BorderPattern.Pen, rt);
            }
        }

        protected override void OnCheckedChanged()
        {
            if (Diagram != null)
            {
                var shp = string.IsNullOrEmpty(AttachID) ? null : (Diagram.GetElement(AttachID)) as IShape;
                if (shp != null)
                {
                    this.SetOtherRadioCheckWhenAttachIsNotNull(Diagram, shp);
                }
                else
                {
                    // The attach ID is empty or no shape matches it, so the scope becomes every
                    // unattached radio button on the diagram.
                    this.SetOtherRadioCheckWhenAttachIstNull(Diagram);
                }
            }
        }

        private void SetOtherRadioCheckWhenAttachIsNotNull(IDiagram canvas, IShape attachedMap)
        {
            var es = (attachedMap.GetAttachElement(false));
            foreach (var e in es)
            {
                var r = e as SimRadioButton;
                // Skips itself, so the button just checked stays checked.
                if (r != null && r != this)
                {
                    r.SetChecked(false);
                    if (m_cascade)
                        r.UpdateChecked();
                }
            }
        }

        private void SetOtherRadioCheckWhenAttachIstNull(IDiagram dgm)
        {
            IElement[] list;
            {
                var es = dgm.GetAllElement<SimRadioButton>(false).Where((s) => string.IsNullOrEmpty(s.AttachID)).ToArray();
                list = es;
            }

            foreach (SimRadioButton e in list)
            {
                if (e != this)
                {
                    e.SetChecked(false);
                    if (m_cascade)
                        e.UpdateChecked();
                }
            }
        }

        public void SetChecked(bool check, bool cascadeSet)
        {
            // With cascade off, the plain SetChecked overload is used and OnCheckedChanged is
            // called here directly.
            m_cascade = cascadeSet;
            if (cascadeSet)
            {
                this.Checked = check;
            }
            else
            {
                this.SetChecked(check);
                this.OnCheckedChanged();
            }
        }
    }
}
