/*
 * Ordering link between two occurrence specifications, before and after. Both ends are plain
 * references that stay null until set, and nothing here checks that they differ.
 */
namespace MelveRel.Engine.SequenceEngine.Semantics
{
    public class GeneralOrdering : NamedElement//泛型排序
    {
        public OccurrenceSpecification after = null;
        public OccurrenceSpecification before = null;

        public void setAfter(OccurrenceSpecification specification)
        {
            after = specification;
        }
        public void setBefore(OccurrenceSpecification specification)
        {
            before = specification;
        }
    }
}
