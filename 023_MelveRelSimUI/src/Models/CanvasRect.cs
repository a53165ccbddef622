using Avalonia;

namespace MelveRel.Sim.UI.Models;

/// <summary>
/// 通用矩形结构体 / General rectangle structure
/// 不依赖Avalonia的Rect，可在非UI层使用
/// Not dependent on Avalonia's Rect, can be used outside UI layer
/// </summary>
public struct CanvasRect
{
    /// <summary>
    /// X坐标 / X coordinate
    /// </summary>
    public double X { get; set; }

    /// <summary>
    /// Y坐标 / Y coordinate
    /// </summary>
    public double Y { get; set; }

    /// <summary>
    /// 宽度 / Width
    /// </summary>
    public double Width { get; set; }

    /// <summary>
    /// 高度 / Height
    /// </summary>
    public double Height { get; set; }

    /// <summary>
    /// 构造函数 / Constructor
    /// </summary>
    public CanvasRect(double x, double y, double width, double height)
    {
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }

    /// <summary>
    /// 转换为Avalonia的Rect / Convert to Avalonia's Rect
    /// </summary>
    public Rect ToAvaloniaRect()
    {
        // Copies the values as they are; Avalonia's Rect may reject negative sizes.
        return new Rect(X, Y, Width, Height);
    }
}
