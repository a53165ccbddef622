/*
 * Fixed height (24) and width (100) constants for relation elements.
 */
namespace MelveRel.DiagramMap.GarleRen.Element.Relation;
public class RelationConstantDefine
{
        public const int Height = 24;
        public const int Width = 100;
}
