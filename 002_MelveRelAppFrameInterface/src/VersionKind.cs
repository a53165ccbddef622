/*
 * Three version kinds, EA, SE and SA, numbered 0 to 2 in declaration order.
 */
namespace MelveRel.AppFrame.Interface
{
    public enum VersionKind
    {
        EA,
        SE,
        SA
    }
}
