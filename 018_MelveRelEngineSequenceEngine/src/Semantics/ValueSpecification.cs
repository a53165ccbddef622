/*
 * Abstract named element serving as base for the literal value classes.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public abstract class ValueSpecification:NamedElement
    {
    
    }
}
