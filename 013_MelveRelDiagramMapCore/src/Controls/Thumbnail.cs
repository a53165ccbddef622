/*
 * Declares a callback that receives x, y and a zoom value, and the codes naming which corner point
 * or rectangle a hit falls on.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using SkiaSharp;

namespace MelveRel.DiagramMap.Core.Controls
{
    public delegate void ChangeScreenRectangle(double x, double y, double zoom);

    /// <summary>
    /// 视图检查块命中代码
    /// </summary>
    public enum ThumbnailHitTestCode
    {
        /// <summary>
        /// Values count up from zero in declaration order, so RightTopPt is 1 and MainRect is 5.
        /// </summary>
        LeftTopPt = 0,
        RightTopPt,
        RightBottomPt,
        LeftBottomPt,
        OptimalRect,
        MainRect,
    }

}
