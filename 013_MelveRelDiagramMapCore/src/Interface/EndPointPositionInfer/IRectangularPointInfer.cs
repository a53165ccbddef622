using MelveRel.DiagramMap.Core.Common;

using Avalonia;


namespace MelveRel.DiagramMap.Core.Interface.EndPointPositionInfer
{
    /// <summary>
    /// 位置推导接口
    /// </summary>
    public interface IRectangularPointInfer : IEndPointPositionInfer
    {
        /// <summary>
        /// 获取边缘射线
        /// </summary>
        RayLine[] GetEdgeRayLine();

        /// <summary>
        /// 获取 与指定图形中心的射线
        /// </summary> 
        RayLine[] GetRayLines(IShape otherShape, Point scenePt);

        /// <summary>
        /// 获取 与指定图形中心的射线
        /// </summary> 
        RayLine GetRayLine(IShape srcShape, Point scenePt);

        /// <summary>
        /// 获取 与指定图形中心的射线
        /// </summary> 
        RayLine GetRayLine(int borderNo, Point scenePt);

        #region 出射线处理（备注：出射线是对对齐的补齐）
        /// <summary>
        /// 获取图形的寄出射线
        /// </summary> 
        RayLine[] GetOutOfLine(IShape otherShape, Point logicMosPt, bool isTrg = true);

        /// <summary>
        /// 获取图形的寄出射线
        /// </summary> 
        RayLine[] GetOutOfLine(RayLine rayline);

        /// <summary>
        /// 获取对应的平行线
        /// </summary> 
        RayLine GetParallelLine(RayLine outLine);

        /// <summary>
        /// 获取平行出射另一侧射线
        /// </summary> 
        RayLine GetOutLineOtherLine(RayLine parallelLine);
        #endregion

        /// <summary>
        /// 获取当点在图形中时的校正之后交点 
        /// </summary> 
        Point GetRevisePointWhenLogMosPtInShape(Point logicMosPt);

        /// <summary>
        /// 获取当点在图形中时需要移动到的边的索引 
        /// </summary> 
        int GetEdgeIndexWhenLogMosPtInShape(Point logicMosPt);

        /// <summary>
        /// 获取自身连接时方位点重置
        /// </summary> 
        Point GetRevisePointWhenSelfConn(Point scenePt);

        /// <summary>
        /// 当无射线交于目标图形时获取问题分担交
        /// </summary> 
        /// <param name="scenePt"></param>
        /// <returns></returns>
        int GetBorderNoWhenPointOutOfShape(Point scenePt);

        /// <summary>
        /// 校正方位二点
        /// </summary> 
        Point ReviseSecordPoint(int borderNo, Point secPt, Point standardPt);

        /// <summary>
        /// 预备重置传入的点
        /// </summary> 
        Point GetRevisePoint(Point scenePt, int borderNo);

        /// <summary>
        /// 允许修改到相邻边
        /// </summary>
        /// <returns></returns>
        bool AllowChangeToNeighbourBorderNo();
    }
}
