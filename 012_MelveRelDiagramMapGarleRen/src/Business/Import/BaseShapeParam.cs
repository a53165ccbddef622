/*
 * Turns imported shape properties into a shape element on a diagram and offers helpers that adjust
 * shapes once they exist. CreateElement turns off diagram alignment and calls CreateShape.
 * CreateShape rejects an attach target that is not a shape, shifts a location lying left of the
 * margin and derives the center from location and size when none is given. It then calls the
 * diagram's shape factory with AutoResize false. Subclasses extend CreateShape or
 * AddElementProperty, while UpdateBorderPoints and the font helpers work on shapes already
 * created.
 */
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Model.Text;
using Avalonia.Media;
using System.Collections.Generic;

namespace MelveRel.DiagramMap.GarleRen.Business.Import
{
    public abstract class BaseShapeParam<T> : AbstractShapeElemParam<T>
    {
        public override T CreateElement(IDiagram dgm)
        {
            // Alignment is switched off before creation and is not switched back on here.
            dgm.AllowAlign = false;
            var shape = CreateShape(dgm);
            if (shape != null)
            {
                return shape;
            }

            return default;
        }

        /// <summary>
        /// 创建图形
        /// </summary>
        protected virtual T CreateShape(IDiagram dgm)
        {
            // An empty AttachID means a free shape. A non-empty one must name an existing shape,
            // otherwise nothing is created.
            if (!string.IsNullOrEmpty(AttachID) && dgm.GetElement(AttachID) is not IShape) return default;

            if (Location.X < dgm.DisMargin.ToLeft)
            {
                // Only a location left of the margin is moved, inward by ToLeft. For example,
                // X 5 with ToLeft 20 gives X 25.
                Location = new(Location.X + dgm.DisMargin.ToLeft, Location.Y);
            }

            // An empty Center means only Location and Size were given, and the center becomes the
            // middle of that box: location (10,20) with size 100x40 gives (60,40).
            var center = Center;

            if (center.IsEmpty())
            {
                center = new(Location.X + Size.Width / 2.0, Location.Y + Size.Height / 2.0);
            }

            var shapeParam = new ShapeCreatingParam(ID, Name, Text, TypeID, center)
            {
                AttachID = AttachID,
                Size = Size,
                BusinessID = BusinessID,
                Tag = Tag
            };

            // AutoResize false goes into the initial properties of every shape created here, ahead
            // of the subclass additions.
            shapeParam.InitProperty.Add("AutoResize", false);
            AddElementProperty(shapeParam.InitProperty);

            var elements = dgm.CreateShapeElement(shapeParam);

            // Only the first created element is returned, and only if it is a T.
            if (!elements.IsEmpty() && elements[0] is T t)
            {
                return t;
            }

            return default;
        }

        protected virtual void AddElementProperty(Dictionary<string, object> dics)
        {
        }

        /// <summary>
        /// Resizes along one axis by moving border points relative to point 0. With isX, points 1
        /// and 2 get X = pts[0].X + value; otherwise points 2 and 3 get Y = pts[0].Y + value.
        /// GetScenePos must return at least four points.
        /// </summary>
        protected void UpdateBorderPoints(IShape shape, double value, bool isX)
        {
            var pts = shape.GetScenePos(false);

            if (isX)
            {
                pts[1] = pts[1].WithX(pts[0].X + value);
                pts[2] = pts[2].WithX(pts[1].X);
            }
            else
            {
                pts[2] = pts[2].WithY(pts[0].Y + value);
                pts[3] = pts[3].WithY(pts[2].Y);
            }

            shape.Diagram.UpdateBorderPoints(shape, pts);
        }

        /// <summary>
        /// Both axes at once: with pts[0] at (10,10), width 50 and height 30, points 1 and 2 move
        /// to X 60 and points 2 and 3 to Y 40.
        /// </summary>
        protected void UpdateBorderPoints(IShape shape, double width, double height)
        {
            var pts = shape.GetScenePos(false);

            pts[1] = pts[1].WithX(pts[0].X + width);
            pts[2] = pts[2].WithX(pts[1].X);
            pts[2] = pts[2].WithY(pts[0].Y + height);
            pts[3] = pts[3].WithY(pts[2].Y);

            shape.Diagram.UpdateBorderPoints(shape, pts);
        }

        /// <summary>
        /// The stereotype gets Arial 9, not bold. Each text meta gets Arial 10 bold if it is the
        /// main text and 9 otherwise, and its parser, when present, gets Arial 9. Compartments of a
        /// BaseMetaClass get Arial 9, with a pattern created where missing; an AloneText only gets
        /// size 9. The element is then stored through the diagram.
        /// </summary>
        public void UpdateFontPattern(IElement ele)
        {
            SetFontPattern(ele.Stereotype.FontPattern, false);

            if (ele is ITextOper textOper)
            {
                foreach (var textMeta in textOper.GetAllTextMeta())
                {
                    SetFontPattern(textMeta.FontPattern, textMeta.IsMainText);
                    var textParser = ((TextMeta)textMeta).TextParser;
                    if (textParser is not null)
                    {
                        textParser.FontName = "Arial";
                        textParser.FontSize = 9f;
                    }
                }
            }

            if (ele is BaseMetaClass metaClzz)
            {
                foreach (var compt in metaClzz.GetVaildCompartment())
                {
                    compt.FontPattern ??= new FontPattern(metaClzz);
                    compt.FontPattern.FontName = "Arial";
                    compt.FontPattern.FontSize = 9f;
                }
            }
            else if (ele is AloneText alone)
            {
                alone.FontPattern.FontSize = 9f;
            }
            ele.Diagram.TriggerBusinessStore(ele);
        }

        /// <summary>
        /// A null pattern is left alone; bold goes with size 10 and regular with size 9.
        /// </summary>
        protected void SetFontPattern(FontPattern fontPattern, bool isBold)
        {
            if (fontPattern == null)
            {
                return;
            }

            fontPattern.FontName = "Arial";
            fontPattern.FontSize = isBold ? 10 : 9;
            fontPattern.IsBold = isBold;
        }
    }
}
