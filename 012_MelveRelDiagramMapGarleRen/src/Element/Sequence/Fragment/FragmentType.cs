/*
 * Combined fragment operators. The stored number is each member's place in this list, so inserting
 * or reordering members changes what saved fragments read back as.
 */
namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Fragment
{
    /// <summary>
    /// 组合片段的操作符（UML InteractionOperatorKind），以数值保存
    /// </summary>
    public enum FragmentType
    {
        WeakSequencing = 0,
        Alternatives,
        Option,
        Break,
        Parallel,
        StrickSequencing,
        Loop,
        CriticalRegion,
        Negative,
        Assertion,
        Ignore,
        Consider,
        InteractionUse,
    }
}
