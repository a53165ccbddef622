/*
 * Defines two content kinds: Project is zero and therefore the default, and Business is one.
 */
namespace MelveRel.AppFrame.Interface
{
    public enum ContentType
    {
        Project = 0,
        Business =1
    }
}
