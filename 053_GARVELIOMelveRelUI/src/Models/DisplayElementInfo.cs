/*
 * Pairs a diagram shape with its nested sub-entities and a flag; all three are set through the
 * constructor but stay writable, and no argument is checked for null.
 */
using MelveRel.DiagramMap.Core.Interface;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.UI.Models;

public class DisplayElementInfo
{
    public IShape Element { get; set; }

    public List<NestedStructureEntity> SubEntities { get; set; }

    public bool IsExistShape { get; set; }

    public DisplayElementInfo(IShape element, List<NestedStructureEntity> subEntities, bool isExistShape)
    {
        Element = element;
        SubEntities = subEntities;
        IsExistShape = isExistShape;
    }
}
