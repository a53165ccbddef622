namespace MelveRel.DiagramMap.Svg.Common
{
    /// <summary>
    /// 线型（数值与图文件中 dashStyle 的取值一致）
    /// </summary>
    public enum LineDashStyle
    {
        Solid = 0,
        Dash = 1,
        Dot = 2,
        DashDot = 3,
        DashDotDot = 4,
        Custom = 5,
    }

    /// <summary>
    /// 渐变填充方向（数值与图文件中 fillMode 的取值一致）
    /// </summary>
    public enum LinearGradientMode
    {
        Horizontal = 0,
        Vertical = 1,
        ForwardDiagonal = 2,
        BackwardDiagonal = 3,
    }

    /// <summary>
    /// 文本对齐方式
    /// </summary>
    public enum StringAlignment
    {
        Near = 0,
        Center = 1,
        Far = 2,
    }

    /// <summary>
    /// 提示框类型（数值与图文件中 tipsType 的取值一致）
    /// </summary>
    public enum TipsFrameType
    {
        None = 0,
        Debug = 1,
        Infor = 2,
        Warning = 3,
        Error = 4,
    }

    /// <summary>
    /// 线段类型
    /// </summary>
    public enum SegmentType
    {
        Line = 0,
        HalfCircle = 1,
        Angle = 2,
    }
}
