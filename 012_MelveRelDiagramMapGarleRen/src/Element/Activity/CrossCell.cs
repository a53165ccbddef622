/*
 * Plain data holder pairing one vertical and one horizontal swimlane with the rectangle where they
 * cross and the elements in it; Area is the bound that EnsureElementInCell keeps elements inside.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using System.Collections.Generic;

namespace MelveRel.DiagramMap.GarleRen.Element.Activity
{
    public class CrossCell
    {
        public string ID { get; set; }
        public VerticalSwimlane VerticalSwimlane { get; set; }
        public HorizontalSwimlane HorizontalSwimlane { get; set; }
        public Rect Area { get; set; }
        public List<IElement> Elements { get; } = new List<IElement>();
    }

}
