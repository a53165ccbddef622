/*
 * Enumerates four parameter effects; an unset Parameter.effect holds create.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public enum ParameterEffectKind
    {
        create,
        read,
        update,
        delete
    }
}
