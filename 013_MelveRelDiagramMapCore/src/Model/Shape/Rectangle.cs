/*
 * Draws a rectangle, optionally with rounded corners, and saves its corner radius along with the
 * shape's other stored values. Border and fill both take the bounding rectangle of the screen
 * points and apply CornerRadius to it. Endpoint positions for connections come from a
 * RectangleConnInfer that is built on first use.
 */
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Interface.EndPointPositionInfer;
using MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement;

namespace MelveRel.DiagramMap.Core.Model.Shape
{
    /// <summary>
    /// 矩形
    /// </summary>
    public class Rectangle : ShapeMeta
    {
        public int CornerRadius
        {
            get; set;
        } = 0;

        /// <summary>
        /// Stays null until EndPointPostionInfer is first read. Setting it to null makes the next
        /// read build a new RectangleConnInfer.
        /// </summary>
        private IElementEndPointPositionInfer m_endPointPostionInfer = null;

        /// <summary>
        /// 矩形闭合区域线段信息
        /// </summary>
        public override IElementEndPointPositionInfer EndPointPostionInfer
        {
            get
            {
                if (m_endPointPostionInfer == null)
                {
                    m_endPointPostionInfer = new RectangleConnInfer(this);
                }
                return m_endPointPostionInfer;
            }
            set
            {
                m_endPointPostionInfer = value;
            }
        }

        protected override void DrawBorder(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            // The bounding rectangle of the screen points is drawn with CornerRadius as its corner
            // radius, so the default of 0 gives square corners.
            Rect r = GeoToolkit.GetRect(screenPs);
            context.DrawRectangle(BorderPattern.Pen, r, (float)CornerRadius);

        }

        protected override void FillShape(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            Rect r = GeoToolkit.GetRect(screenPs);
            context.FillRectangle(FillPattern.FillBrush, r, (float)CornerRadius);
        }

        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            // A zero radius is not written, so a saved square rectangle carries no cornerRadius
            // entry.
            if (CornerRadius != 0)
                entities.Add(new EntityDefinition("cornerRadius", CornerRadius.ToString()));
        }

        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            entities.ReadValueFrom("cornerRadius", (ed) =>
            {
                int cerad = 0;
                // Text that is not an integer reads as radius 0, because int.TryParse writes 0 on
                // failure.
                int.TryParse(ed.Value, out cerad);
                CornerRadius = cerad;
            }, !isTemplate);
        }
    }
}
