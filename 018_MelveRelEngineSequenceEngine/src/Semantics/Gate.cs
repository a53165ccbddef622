namespace MelveRel.Engine.SequenceEngine.Semantics
{
    /// <summary>
    /// Marker subtype of MessageEnd.
    /// </summary>
    public class Gate : MessageEnd
    {
    }
}
