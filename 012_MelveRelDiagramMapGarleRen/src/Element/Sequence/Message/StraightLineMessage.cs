/*
 * Declares an empty internal class with no members.
 */
namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Message
{
    class StraightLineMessage
    {
    }
}
