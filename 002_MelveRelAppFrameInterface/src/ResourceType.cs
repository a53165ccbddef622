/*
 * Kinds of resource: plugin, profile, sample or template, numbered 0 to 3 in declaration order.
 */
namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// 资源类型
    /// </summary>
    public enum ResourceType
    {
        Plugin,
        Profile,
        Sample,
        Template,
    }
}
