/*
 * Holds no state; its only member is a parameterless constructor with an empty body.
 */
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Core;

public class Cache
{
    public Cache()
    {
    }
}
