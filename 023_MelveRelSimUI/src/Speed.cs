/*
 * A single static value shared by all callers in the process, readable and writable anywhere.
 */
namespace MelveRel.Sim.UI;

/// <summary>
/// 仿真动画速度：每一步高亮停留的毫秒数，由工具栏的动画速度滑块设置（滑块初值 90）
/// </summary>
public static class Speed
{
    public static int AnimationSpeed { get; set; } = 90;
}
