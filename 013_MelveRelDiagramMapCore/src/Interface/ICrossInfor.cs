using MelveRel.DiagramMap.Core.Common;
using Avalonia;
using System.Collections.Generic;

namespace MelveRel.DiagramMap.Core.Interface
{
    /// <summary>
    /// 交叉线信息接口
    /// </summary>
    public interface ICrossInfor
    {
        /// <summary>
        /// All members here are getters, so an implementation reports these capabilities and
        /// callers cannot switch them. GetRayLine's oppsite parameter defaults to false, so
        /// two-argument calls get the unreversed ray. GetRayLines takes a border index and a line
        /// count and returns a list, so its size follows lineCount.
        /// </summary>
        bool AvageLayout { get; }
        /// <summary>
        /// 指示允许交叉至的线
        /// </summary>
        bool AllowCrossWithLine { get; }
        /// <summary>
        /// 指示允许图形交叉连接线
        /// </summary>
        bool AllowChangedConnPoint { get; }

        /// <summary>
        /// 图形获取射线
        /// </summary>
        /// <param name="otherShape"></param>
        /// <returns></returns>
        RayLine GetRayLine(IShape otherShape,IEndPoint ep,bool oppsite=false);
        /// <summary>
        /// 获取与其他图形可接触的边线
        /// </summary>
        /// <returns></returns>
        RayLine[] GetEdgeLine(IShape otherShape);
        /// <summary>
        /// 获取边线BorderNo
        /// </summary>
        /// <returns></returns>
        int[] GetBorderNo();
        /// <summary>
        /// 获取平均分布射线
        /// </summary>
        /// <param name="otherShape"></param>
        /// <param name="borderNo"></param>
        /// <param name="lineCount"></param>
        /// <returns></returns>
        List<RayLine> GetRayLines(IShape otherShape, int borderNo, int lineCount);
        /// <summary>
        /// 获取图形中线交叉点
        /// </summary>
        /// <param name="ray"></param>
        /// <param name="rayIsSrc"></param>
        /// <returns></returns>
        Point[] GetLinePointsCrossWithShape(RayLine ray, bool rayIsSrc);
        /// <summary>
        /// 获取已交叉的线
        /// </summary>
        /// <param name="otherShape"></param>
        /// <param name="rayline"></param>
        /// <returns></returns>
        RayLine[] GetOutLine(IShape otherShape, RayLine rayline);
        /// <summary>
        /// 获取平行线
        /// </summary>
        /// <param name="otherShape"></param>
        /// <param name="outLine"></param>
        /// <returns></returns>
        RayLine GetParallelLine(IShape otherShape, RayLine outLine);
        /// <summary>
        /// 获取与平行线相反的线
        /// </summary>
        /// <param name="paraLine"></param>
        /// <returns></returns>
        RayLine GetOppsiteLine(RayLine paraLine);
    }
}
