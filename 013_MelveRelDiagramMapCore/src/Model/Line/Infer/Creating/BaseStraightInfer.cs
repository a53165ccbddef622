/*
 * Places straight-line endpoints on one element. Both cross-point overrides return the empty
 * point. A helper clips a line aimed from the image centre at another point against the text box,
 * or else the image box.
 */
using Avalonia;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating
{
    /// <summary>
    /// 直线端点位置推导实现基类;
    /// </summary>
    public class BaseStraightInfer : EndPointPositionInfer
    {
        /// <summary>
        /// 用指定的元素创建一个新的实现类;
        /// </summary>
        /// <param name="ele"></param>
        public BaseStraightInfer(IElement ele) : base(ele)
        { }

        /// <summary>
        /// 获取端点的交叉位置;
        /// </summary>
        /// <param name="dgm">图表对象;</param>
        /// <param name="ep">端点;</param>
        /// <param name="realValue"></param>
        /// <returns></returns>
        public override Point GetCrossPoint(IDiagram dgm, IEndPoint ep, bool realValue = true)
        {
            // Returns the empty point instead of the base class's ep.GetCrossPoint result.
            return ExtendClass.EmptyPoint;
        }

        /// <summary>
        /// 获取临时端点的交叉位置;
        /// </summary>
        /// <param name="dgm">图表对象;</param>
        /// <param name="tempEp">临时端点;</param>
        /// <param name="point"></param>
        /// <returns></returns>
        public override Point GetTempCrossPoint(IDiagram dgm, IEndPoint tempEp, Point point)
        {
            // Returns the empty point rather than passing point through as the base class does.
            return ExtendClass.EmptyPoint;
        }

        /// <summary>
        /// 获取直线点与外边框矩形的交汇点;
        /// </summary>
        /// <param name="dgm">图表对象;</param>
        /// <param name="rcElem">矩形对象;</param>
        /// <param name="otherPoint">直线的另一个端点；</param>
        /// <returns></returns>
        public Point GetCrossPointWhenShowImage(IDiagram dgm, Rectangle rcElem, Point otherPoint)
        {
            //有文本域时；
            Rect imgRc = rcElem.GetImageRectangle(dgm, rcElem.GetScenePos(false));
            // The segment always starts at the image rectangle's centre, even when the crossing is
            // taken on the text rectangle.
            Point rcCenter = imgRc.GetCenterPt();
            Rect rcRev;
            Point cross= ExtendClass.EmptyPoint;
            ITextOper txtShape = Element as ITextOper;
            if (txtShape != null && txtShape.TextMeta.Visible)
            {
                rcRev = txtShape.TextMeta.GetSceneRectangle();
                cross = GetCrossPointWithRc(rcRev,rcCenter, otherPoint);
            }
            // Falls back to the image box when there is no visible text or no crossing was found
            // with the text box; an image box with empty size is replaced by the shape's scene
            // rectangle.
            if (cross.IsEmpty())
            {
                rcRev = rcElem.GetImageRectangle(dgm, rcElem.GetScenePos(false));
                if (rcRev.Size.IsEmpty() && Element is IShape shape) rcRev = shape.GetSceneRectangle();
                cross = GetCrossPointWithRc(rcRev, rcCenter, otherPoint);
            }
            return cross;

        }

        /// <summary>
        /// 获取坐标点与矩形的交点;
        /// </summary>
        /// <param name="rc">矩形;</param>
        /// <param name="centerPt">交汇点一端的坐标点；</param>
        /// <param name="otherPoint">交汇点另一端的坐标点；</param>
        /// <returns></returns>
        private Point GetCrossPointWithRc(Rect rc, Point centerPt, Point otherPoint)
        {
            // The rectangle is turned into its corner points so GeoToolkit can intersect the
            // segment from centerPt to otherPoint with its outline.
            Point[] pts = GeoToolkit.GetPoints(rc);
            Point cross = GeoToolkit.GetCrossPoint(pts, centerPt, otherPoint, false);

            return cross;
        }
    }
}
