/*
 * Draws a decision diamond whose four vertices sit at the midpoints of the bounding box's top,
 * right, bottom and left edges. When the middle-fill flag is set, a smaller black diamond is drawn
 * inside it. Its main text, stereotype icon and text, constraint text and tag-value text are
 * stacked below the shape in that order, each anchored to the item placed before it. End-point
 * placement and cross-point inference come from infer objects created on first access.
 * GetPointCorrection passes the diamond's vertices to GeoToolkit for lines that are not
 * rectangular. The middle-fill flag is saved and read as the "middleFill" entity.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Interface.EndPointPositionInfer;
using MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement;
using MelveRel.DiagramMap.Core.Model.Line.Infer.Moving.Implement;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using System;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Model.Shape
{
    /// <summary>
    /// 菱形(判断)
    /// </summary>
    public class Diamond : ShapeMeta
    {
        #region 重要行为

        /// <summary>
        /// 终端点定位推断
        /// </summary>
        public override IElementEndPointPositionInfer EndPointPostionInfer
        {
            get
            {
                // Built once, on first read, with this shape, and then reused for the shape's
                // lifetime.
                if (m_endPointPostionInfer == null) m_endPointPostionInfer = new CircleInfer(this);
                return m_endPointPostionInfer;
            }
        }
        private IElementEndPointPositionInfer m_endPointPostionInfer = null;

        /// <summary>
        /// 交点定位类
        /// </summary>
        public override ICrossInfor CrossInfer
        {
            get
            {
                // Created lazily like the end-point infer: one instance per shape, made when first
                // needed.
                if (m_crossInfer == null) m_crossInfer = new MiddleCrossInfer(this);
                return m_crossInfer;
            }
        }
        private ICrossInfor m_crossInfer = null;

        #endregion 重要行为




        #region 属性

        /// <summary>
        /// 中间是否填充
        /// 判断分支
        /// </summary>
        private bool m_middleFill = false;

        #endregion 属性



        public Diamond()
        {
            // The border is not resized when the text changes; the text is placed under the shape
            // instead.
            AllowChangeBorderByTextChanged= false;
        }


        /// <summary>
        /// 实际绘制成型状
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dgm"></param>
        /// <param name="screenPs"></param>
        protected override void DrawShape(DrawingContext context, IDiagram dgm, Avalonia.Point[] screenPs)
        {
            // A null brush or pen leaves the fill or the outline undrawn, so IsFill and IsDraw
            // switch each part off on its own.
            IBrush? brush = null;
            if (this.FillPattern.IsFill)
                brush = this.FillPattern.FillBrush;
            IPen? pen = null;
            if (this.BorderPattern.IsDraw)
                pen = this.BorderPattern.Pen;

            var ps = GetBorderPoints(screenPs);
            Avalonia.Media.Geometry border = new PolylineGeometry(ps, true);
            context.DrawGeometry(brush, pen, border);

            // Middle fill moves each vertex a quarter of the box size toward the center, giving a
            // half-size diamond; ps is reused, so the outer points are overwritten. For example, a
            // 100 by 60 box at the origin gives (50,15), (75,30), (50,45), (25,30). The inner
            // diamond is filled black and outlined with the border pen even when IsDraw is off.
            if(m_middleFill)
            {
                double w = screenPs[1].X - screenPs[0].X;
                double h = screenPs[2].Y - screenPs[1].Y;

                ps[0] = new Avalonia.Point(ps[0].X, ps[0].Y + 0.25 * h);
                ps[1] = new Avalonia.Point(ps[1].X - 0.25 * w, ps[1].Y);
                ps[2] = new Avalonia.Point(ps[2].X, ps[2].Y - 0.25 * h);
                ps[3] = new Avalonia.Point(ps[3].X + 0.25 * w, ps[3].Y);
                border = new PolylineGeometry(ps, true);
                context.DrawGeometry(Brushes.Black, BorderPattern.Pen, border);
            }
        }

        /// <summary>
        /// 实际绘制边框
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dgm"></param>
        /// <param name="screenPs"></param>
        protected override void DrawBorder(DrawingContext context, IDiagram dgm, Avalonia.Point[] screenPs)
        {
            // Outline only, with no brush, over the same four vertices DrawShape uses.
            var ps = GetBorderPoints(screenPs);
            Avalonia.Media.Geometry border = new PolylineGeometry(ps, true);
            context.DrawGeometry(null, this.BorderPattern.Pen, border);
        }
        /// <summary>
        /// Vertices are in the order top, right, bottom, left, with the center y taken from the
        /// right side's two corners. For example, a box from (0,0) to (100,60) gives (50,0),
        /// (100,30), (50,60), (0,30).
        /// </summary>
        private Avalonia.Point[] GetBorderPoints(Avalonia.Point[] screenPs)
        {
            Avalonia.Point[] ps = new Avalonia.Point[4];
            double cenX = (screenPs[0].X + screenPs[1].X) / 2d;
            double cenY = (screenPs[1].Y + screenPs[2].Y) / 2d;
            ps[0] = new Avalonia.Point(cenX, screenPs[0].Y);
            ps[1] = new Avalonia.Point(screenPs[1].X, cenY);
            ps[2] = new Avalonia.Point(cenX, screenPs[2].Y);
            ps[3] = new Avalonia.Point(screenPs[0].X, cenY);
            return ps;
        }

        /// <summary>
        /// The distance argument is not used. Border numbers 0 to 3 return the top, right, bottom
        /// and left vertex, and any other number returns the center. With no scene points the
        /// result is the empty point.
        /// </summary>
        public override Avalonia.Point GetDistancePoint(int borderNo, double distance)
        {
            Avalonia.Point[] ps = GetScenePos(false);
            if (ps.Length == 0) return ExtendClass.EmptyPoint;
            double cenX = (ps[1].X + ps[0].X) / 2d;
            double cenY = (ps[2].Y + ps[1].Y) / 2d;
            switch (borderNo)
            {
                case 0:
                    return new Avalonia.Point(cenX, ps[0].Y);
                case 2:
                    return new Avalonia.Point(cenX, ps[2].Y);
                case 1:
                    return new Avalonia.Point(ps[1].X, cenY);
                case 3:
                    return new Avalonia.Point(ps[0].X, cenY);
            }
            return new Avalonia.Point(cenX, cenY);
        }
        /// <summary>
        /// Returns half the bounding-box side for the given border, which is how far along that
        /// side its vertex lies. The value is rounded by Convert.ToInt32 with ties to even, so 12.5
        /// gives 12. The point argument is not used, and unknown borders give 0.
        /// </summary>
        public override int GetPointDistance(int borderNo, Avalonia.Point point)
        {
            Avalonia.Point[] ps = GetScenePos(false);
            switch (borderNo)
            {
                case 0:
                    return Convert.ToInt32((ps[1].X - ps[0].X) / 2d);
                case 2:
                    return Convert.ToInt32((ps[2].X - ps[3].X) / 2d);
                case 1:
                    return Convert.ToInt32((ps[2].Y - ps[1].Y) / 2d);
                case 3:
                    return Convert.ToInt32((ps[3].Y - ps[0].Y) / 2d);
                default:
                    return 0;
            }
        }
        /// <summary>
        /// 素材被添加后执行
        /// 注意，只能添加操作
        /// </summary>
        /// <param name="dgm"></param>
        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);

            //菱形元素的文本元素允许移动。
            TextMeta.AllowMove = true;
        }

        protected override Avalonia.Size GetOptimalMainTextSize(OptimalSizeType type, double cWidth = 0)
        {
            return ExtendClass.Empty(this.Size);
        }

        protected override Avalonia.Rect GetMainTextRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            // The text's top sits on the bottom of the bounding box, and its size is measured with
            // an unbounded width. It is centered on the box's middle unless an end point's cross
            // point maps to index 2 in GeoToolkit.GetNearestIndexWithShape; then its left edge
            // starts at the middle. For example, a box spanning x 0 to 100 with 40-wide text gives
            // x 30, or 50 in that case.
            Avalonia.Point[] ps = GetScenePos(false);
            var eps = this.EndPoints;
            bool isUpEP = false;
            foreach (var ep in eps)
            {
                int i = GeoToolkit.GetNearestIndexWithShape(ps, ep.GetCrossPoint(false, false));
                if (i == 2)
                {
                    isUpEP = true;
                    break;
                }
            }

            double sx = (ps[0].X + ps[1].X) / 2;
            var si = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);
            if (!isUpEP)
            {
                sx -= si.Width / 2d;
            }
            double sy = ps[2].Y;
            return new Avalonia.Rect(sx, sy, si.Width, si.Height);
        }

        protected override Avalonia.Rect GetStereotypeIconRectangle(Avalonia.Point[] scenePs)
        {
            // The icon is anchored to the main text when that is visible and non-empty, otherwise
            // to the shape's own box, and sits one unit below the anchor.
            Avalonia.Point[]? ps = null;
            if (string.IsNullOrEmpty(TextMeta.Text) || !TextMeta.Visible) ps = GetScenePos(false);
            else ps = ((IElement)TextMeta).GetScenePos(false);
            double x, y;
            // With stereotype names, the 16 by 16 icon starts one unit right of the centered
            // stereotype text. For example, an anchor from x 30 to 70 and 20-wide text drawn at 40
            // to 60 put the icon at 61. Without names, the icon itself is centered.
            if (Stereotype.Names.IsNotEmpty())
            {
                var ss2 = Stereotype.GetSize();
                x = (ps[0].X + ps[1].X + ss2.Width) / 2d + 1;
            }
            else
            {
                x = (ps[0].X + ps[1].X - 16d) / 2d;
            }
            y = ps[2].Y + 1;
            return new Avalonia.Rect(x, y, 16d, 16d);
        }

        protected override Avalonia.Rect GetStereotypeTextRectWhenIconText(IDiagram dgm, Avalonia.Point[] ps)
        {
            // Icon-and-text mode places the text exactly as text-only mode does;
            // GetStereotypeIconRectangle puts the icon beside it.
            return GetStereotypeTextRectWhenTextOnly(dgm, ps);
        }

        protected override Avalonia.Rect GetStereotypeTextRectWhenTextOnly(IDiagram dgm, Avalonia.Point[] ps)
        {
            // The stereotype text is centered under the same anchor as the icon, one unit below
            // it.
            if (string.IsNullOrEmpty(TextMeta.Text) || !TextMeta.Visible) ps = GetScenePos(false);
            else ps = ((IElement)TextMeta).GetScenePos(false);
            var ss = Stereotype.GetSize();

            double x = ps[0].X + (ps[1].X - ps[0].X - ss.Width) / 2d;
            return new Avalonia.Rect(x, ps[2].Y + 1, ss.Width, ss.Height);
        }
        protected override Avalonia.Rect GetConstraintTextMetaRectangle(IDiagram dgm, ITextMeta txtElem, Avalonia.Rect rc)
        {
            Avalonia.Point[] ps = GetScenePos(false);
            // Constraint text goes under the stereotype text when names exist and the style shows
            // text, else under the visible main text, else under the shape. It is centered one
            // unit below that anchor, and rc is not used.
            if (Stereotype.Names.IsNotEmpty() && (Stereotype.VisibleStyle == StereotypeVisibleStyle.Both || Stereotype.VisibleStyle == StereotypeVisibleStyle.TextOnly))
                ps = GeoToolkit.GetPoints(GetStereotypeTextRectangle(dgm, GetScenePos(false)));
            else
            {
                if (TextMeta.Visible && !string.IsNullOrEmpty(TextMeta.Text))
                    ps = ((IElement)TextMeta).GetScenePos(false);
            }
            var cs = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);
            Avalonia.Point o = new Avalonia.Point(ps[0].X + (ps[1].X - ps[0].X - cs.Width) / 2d, ps[2].Y + 1);
            return new Avalonia.Rect(o.X, o.Y, cs.Width, cs.Height);
        }

        protected override Avalonia.Rect GetTagValueTextMetaRectangle(IDiagram dgm, ITextMeta txtElem, Avalonia.Rect rc)
        {
            Avalonia.Point[] ps;
            // Tag-value text is centered one unit below the first constraint text meta. Without
            // one, it takes the place a constraint text would take.
            var mt = GetAllTextMeta().FirstOrDefault(s => s.TextType == TextMetaType.Constraint);
            if (mt != null)
            {
                ps = ((IElement)mt).GetScenePos(false);
                var cs = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);
                Avalonia.Point o = new Avalonia.Point(ps[0].X + (ps[1].X - ps[0].X - cs.Width) / 2d, ps[2].Y + 1);
                return new Avalonia.Rect(o.X, o.Y, cs.Width, cs.Height);
            }
            else return GetConstraintTextMetaRectangle(dgm, txtElem, rc);
        }

        public override Avalonia.Point GetPointCorrection(ILine line, IEndPoint ep, Avalonia.Point crossPt)
        {
            // For non-rectangular lines, the end point comes from GeoToolkit.GetCrossPoint, given
            // the diamond's scene vertices, crossPt and the shape's center. Rectangular lines keep
            // the base rule.
            if (line.LineType != LineType.Rectangular)
            {
                Avalonia.Point ctrPt = GetCenterPoint();
                var tps = GetBorderScenePs(GetScenePos(false));
                return GeoToolkit.GetCrossPoint(tps, crossPt, ctrPt);
            }
            return base.GetPointCorrection(line, ep, crossPt);
        }

        /// <summary>
        /// Same vertex construction as GetBorderPoints, in the order top, right, bottom, left,
        /// applied to the scene points passed in.
        /// </summary>
        private Avalonia.Point[] GetBorderScenePs(Avalonia.Point[] scenePs)
        {
            Avalonia.Point[] ps = new Avalonia.Point[4];
            double cenX = (scenePs[0].X + scenePs[1].X) / 2d;
            double cenY = (scenePs[1].Y + scenePs[2].Y) / 2d;
            ps[0] = new Avalonia.Point(cenX, scenePs[0].Y);
            ps[1] = new Avalonia.Point(scenePs[1].X, cenY);
            ps[2] = new Avalonia.Point(cenX, scenePs[2].Y);
            ps[3] = new Avalonia.Point(scenePs[0].X, cenY);
            return ps;
        }



        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            // Stored as bool.ToString(), which writes "True" or "False".
            entities.Add(new EntityDefinition("middleFill", m_middleFill.ToString()));
        }

        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            // bool.TryParse accepts either letter case. A value it cannot parse sets the flag to
            // false rather than keeping the old value.
            CommonFun.ReadValueFrom(entities, "middleFill", (ed) => { bool.TryParse(ed.Value, out m_middleFill); }, !isTemplate);
        }
    }
}
