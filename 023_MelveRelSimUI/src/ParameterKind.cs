using MelveRel.Engine.CalculateEngine.Calculates.StatisticsAnalysis;

namespace MelveRel.Sim.UI;

/// <summary>
/// 解算参数的种类（SolutionParameter.ParameterKind 的取值）。满足分布（正态/均匀构造型）的参数
/// 取 ModelParameterKind.Normal，求解时每次运行重新抽取随机值；其余种类不在 2、3 之间，不抽取随机值。
/// </summary>
public static class ParameterKind
{
    /// <summary>属性参数</summary>
    public const int AttributeParameter = (int)ModelParameterKind.Value;

    /// <summary>引用参数（非属性元素，如端口、约束参数）</summary>
    public const int ReferenceParameter = (int)ModelParameterKind.Constant;

    /// <summary>满足分布的参数</summary>
    public const int SatisfyParameter = (int)ModelParameterKind.Normal;

    /// <summary>重定义参数</summary>
    public const int RedefinedParameter = 4;
}
