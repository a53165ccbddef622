/*
 * Draws a line that, when it is created, cascades into a new module shape of type RelatedID and a
 * relation line of type "10622". The shape is placed 100 units below the line's middle, and the
 * relation line runs from this line to that shape. CreatedElement is overridden with an empty
 * body, so the base version does not run. When the border points change, every attached line that
 * is not a polyline gets its border points updated and is switched to PolyLine.
 */
using System;
using System.Collections.Generic;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.GarleRen.Element.Common;
using static MelveRel.DiagramMap.Core.Common.EntityDefinition;
using MelveRel.DiagramMap.Core.Model.Line;
using Avalonia;
using MelveRel.DiagramMap.Core.Model.Shape;

namespace MelveRel.DiagramMap.GarleRen.Element.BDD
{
    public class AssociatedModuleLine : LineMeta
    {
        /// <summary>
        /// Element type of the module created by the cascade; it can be replaced by the "relatedID"
        /// entry on read.
        /// </summary>
        public string RelatedID { get; set; } = "10060";

        public AssociatedModuleLine()
        {
        }

        /// <summary>
        /// The related module and its relation line are built only when the cascade type is
        /// Create; every other type gets an empty list.
        /// </summary>
        public override List<IElement> GetCascadeElements(IElement[] eles, MovedElement movElem, CascadeElemOperType type)
        {
            if (type == CascadeElemOperType.Created)
            {
                var scenePs = GetScenePos();
                List<IElement> elems = new List<IElement>();
                var a = CreateAssociatedModule(scenePs);
                // With no module created, no relation line is made and the list stays empty.
                if (!a.IsEmpty())
                {
                    elems.AddRange(a);
                    var relLines = CreateAssociatedRelationLine(a[0]);
                    elems.AddRange(relLines);
                }
                return elems;
            }
            return new List<IElement>();
        }

        public override void CreatedElement(IDiagram dgm)
        {
        }

        private IElement[] CreateAssociatedModule(Point[] scenePs)
        {
            if (scenePs.IsEmpty())
            {
                return Array.Empty<IElement>();
            }
            Double x = (scenePs[0].X + scenePs[1].X) / 2;
            // Midpoint of the first two scene points, moved 100 down. Example: (0,0) and (200,0)
            // give (100,100).
            Double y = (scenePs[0].Y + scenePs[1].Y) / 2 + 100;
            // The module shares this line's BusinessID and is created without triggering business
            // handling.
            ShapeCreatingParam shapeParam = new ShapeCreatingParam(null, null, null, this.RelatedID, new Point(x, y)) { BusinessID = this.BusinessID, TriggerBusiness = false, GenCreatingParam = true };
            return Diagram.CreateShapeElement(shapeParam);
        }

        private IElement[] CreateAssociatedRelationLine(IElement trgElem)
        {
            LineCreatingParam lineParam = new LineCreatingParam(null, null, null, "10622", this.ID, trgElem.ID, Array.Empty<Point>()) { TriggerBusiness = false };
            var elems = Diagram.CreateLineElement(lineParam);
            if (!elems.IsEmpty())
            {
                var line = elems[0] as ILine;
                if (line != null)
                {
                    var ps = GetScenePos();
                    // The start distance is half of GeoToolkit.GetDistance over this line's
                    // points. Example: a length of 200 gives 100.
                    var distance = GeoToolkit.GetDistance(ps) / 2;
                    Diagram.UpdateValue(line, line.Start, "Distance", distance, false);
                    ps = trgElem.GetScenePos();
                    // The end distance is half the target's width. Example: x from 0 to 80 gives
                    // 40; it is written only when it differs.
                    var lineDistance = (ps[1].X - ps[0].X) / 2;
                    if (line.End.Distance != lineDistance)
                    {
                        Diagram.UpdateValue(line, line.End, "Distance", lineDistance, false);
                    }
                }
            }
            return elems;
        }

        public override void ReadValueFrom(EntityDefinition.Collection entities, Boolean isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            entities.ReadValueFrom("relatedID", ed => { this.RelatedID = ed.Value; }, !isTemplate);
        }

        protected override void BorderPointChanged(Point[] oldPs, Point[] newPs)
        {
            base.BorderPointChanged(oldPs, newPs);
            foreach (var item in this.GetLines())
            {
                if (item.LineType != LineType.PolyLine)
                {
                    // Border points are refreshed before the type change.
                    this.Diagram.UpdateBorderPoints(item);
                    this.Diagram.UpdateValue(item, nameof(item.LineType), LineType.PolyLine, false);
                }
            }
        }
    }
}
