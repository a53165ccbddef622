/*
 * Defines an unfilled rectangle with a custom-dashed border and text placed at the top left, which
 * sizes itself to the diagram's display area. It is only hit as an element when a point lies on
 * its outline, and then shows a hand cursor; other points fall back to the base shape's hit test.
 * Its text area is the shape's scene rectangle inset by 5 units on every side.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using Avalonia.Media;

namespace MelveRel.DiagramMap.Core.Model.Shape
{
    /// <summary>
    /// 表格
    /// </summary>
    public class RectangleSplitLine : Rectangle
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public RectangleSplitLine()
        {
            // The shape starts with no fill and a custom dash style, so only the outline shows.
            // VisibleOptimalSize and AllowGotoMark are switched off as well.
            this.FillPattern.IsFill = false;
            this.BorderPattern.DashStyle = LineDashStyle.Custom;           //自定义线型样式

            this.VisibleOptimalSize = false;
            this.AllowGotoMark = false;
        }

        /// <summary>
        /// 创建图元前调用
        /// </summary>
        /// <param name="dgm">图形对象</param>
        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);
            //节点图形的文本对象
            this.TextMeta.HorAlign = StringAlignment.Near;
            // Text aligns to the near edge on both axes, and no focus border is drawn around it.
            this.TextMeta.VerAlign = StringAlignment.Near;
            this.TextMeta.AllowDrawFocusBorder = false;
        }

        /// <summary>
        /// 获取最优区域大小的矩形，场景坐标系的矩形
        /// </summary>
        public override Size GetAreaSize()
        {
            // When the shape is attached to a diagram, its size is the diagram's display size
            // minus 1 each way, so 800 by 600 gives 799 by 599. Otherwise the base size is used.
            if (this.Diagram != null)
            {
                return new Size(this.Diagram.DisplayWidth - 1, this.Diagram.DisplayHeight - 1);
            }
            else
            {
                return base.GetAreaSize();
            }
        }

        /// <summary>
        /// 检测指定的坐标是否与此图形相交
        /// </summary>
        /// <param name="scenePt">要检测的坐标，场景坐标系的点</param>
        /// <param name="state">鼠标状态</param>
        /// <returns>HitTest，相交结果</returns>
        public override HitTest OnHitTest(IDiagram dgm, Point scenePt, MouseState state)
        {
            Point[] points = GetScenePos();

            // A point on the outline returns this shape as the hit element with a hand cursor; any
            // other point is left to the base hit test.
            if (GeoToolkit.PtInLine(scenePt, points, true))
                return new HitTest(scenePt, this, HitTestCode.Element, this, Cursors.Hand, Cursors.Hand);
            else
                return base.OnHitTest(dgm, scenePt, state);
        }

        /// <summary>
        /// 获取文本元素的矩形，这里相对父元素保留5个象素
        /// </summary>
        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            Rect r = this.GetSceneRectangle();
            // Inflate(-5) moves each side in by 5, so a 100 by 50 rectangle at (0,0) becomes 90 by
            // 40 at (5,5).
            r = r.Inflate(-5);
            return r;
        }

    }
}
