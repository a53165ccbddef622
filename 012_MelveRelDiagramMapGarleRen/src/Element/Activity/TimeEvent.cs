/*
 * Renders an activity-diagram event shape and lays out its text, stereotype and image relative to
 * the element's scene points. When IsAcceptEvent is true, the outline gets a fifth point that cuts
 * a notch into the left side, Extension units deep. Otherwise the shape is a plain four-point
 * polygon. Sizing and text placement follow the same flag: accept events reserve Extension on the
 * left for the notch, and OnTextChanged widens the shape when the text outgrows it. The remaining
 * layout overrides position the stereotype, icon, main text and image starting at the x-coordinate
 * of scene point 1.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using static MelveRel.DiagramMap.Core.Common.ExtendClass;
using MelveRel.DiagramMap.Core.Common;

using TextType = MelveRel.DiagramMap.Core.Common.TextMetaType;
namespace MelveRel.DiagramMap.GarleRen.Element.Activity
{
    /// <summary>
    /// 发送事件/接收事件
    /// </summary>
    public class TimeEvent : Rectangle
    {
        /// <summary>
        /// 为接受事件/发送事件预留的宽度
        /// </summary>
        protected int Extension
        {
            get
            {
                // Fixed horizontal space reserved for the notch. The notch point in
                // BuildBorderPoints sits this far right of point 0, and the text rectangle starts
                // this far right of point 0.
                return 24;
            }
        }

        /// <summary>
        /// 接受事件
        /// </summary>
        public bool IsAcceptEvent { get; set; }

        /// <summary>
        /// 构造方法
        /// </summary>
        public TimeEvent()
        {
            // Defaults are a 1-unit black border and a white-to-grey gradient fill. MinSize of 20
            // by 26 also sets the fixed width used by GetOptimalSize for non-accept events.
            BorderPattern.IsDraw = true;
            BorderPattern.LineColor = Colors.Black;
            BorderPattern.LineWidth = 1;
            FillPattern.IsFill = true;
            FillPattern.FillColor1 = Colors.White;
            FillPattern.FillColor2 = Color.FromRgb(215, 219, 223);
            FillPattern.FillMode = FillPattern.RegionFillMode.Gradient0_90;
            MinSize = new Size(20, 26);
        }
        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);
            // Set after the base call, so border drawing and fill are switched on once creation
            // finishes, whatever the base logic left them as.
            BorderPattern.IsDraw = true;
            FillPattern.IsFill = true;
        }

        #region    绘图-Start

        /// <summary>
        /// 基础绘图
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dgm"></param>
        /// <param name="screenPs"></param>
        protected override void DrawShape(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            if (IsAcceptEvent)
            {
                // The five-point outline puts the notch vertex at index 4, so the polygon closes
                // back to point 0 through the notch.
                var bps = BuildBorderPoints(screenPs); // 多一个点
                IBrush brush = null;
                if (FillPattern.IsFill) brush = FillPattern.FillBrush;
                IPen pen = null;
                if (BorderPattern.IsDraw) pen = BorderPattern.Pen;
                context.DrawPolygon(brush, pen, bps);
            }
            else
            {
                // The non-accept path reorders the corners to 0, 1, 3, 2 before drawing.
                var points = GetPathPoints(screenPs);
                IBrush brush = null;
                if (FillPattern.IsFill)
                {
                    brush = FillPattern.FillBrush;
                }
                IPen pen = null;
                if (BorderPattern.IsDraw)
                {
                    pen = BorderPattern.Pen;
                }
                context.DrawPolygon(brush, pen, points);
            }
        }

        /// <summary>
        /// 绘制边框
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dgm"></param>
        /// <param name="screenPs"></param>
        protected override void DrawBorder(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            Point[] points;
            if (IsAcceptEvent)
            {
                points = BuildBorderPoints(screenPs);
            }
            else
            {
                points = GetPathPoints(screenPs);
            }
            // The border is drawn with no brush, so only the outline is painted, using the same
            // point choice as DrawShape.
            context.DrawPolygon(null, BorderPattern.Pen, points);
        }

        protected override void FillShape(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            // Fill always uses the four-point path, whatever the IsAcceptEvent setting.
            var points = GetPathPoints(screenPs);
            context.DrawPolygon(FillPattern.FillBrush, null, points);
        }
        #endregion


        #region 绘制坐标

        protected override Rect GetConstraintTextMetaRectangle(IDiagram dgm, ITextMeta txtElem, Rect rc)
        {
            // Constraint text with no content gets an empty rectangle and takes no space.
            if (string.IsNullOrEmpty(txtElem.FullText)) return EmptyRect;
            Rect rcMain = new Rect();

            rcMain = GetMainTextRectangle(dgm, TextMeta);

            Size size = txtElem.GetTextMetaSize(dgm, Double.PositiveInfinity, true);
            double x = 0;
            // A narrower constraint text is left-aligned with the main text. A wider one is
            // centred on it. Example: main text at x 10, width 60, and constraint width 100 gives
            // x = 10 + (60 - 100) / 2 = -10.
            if (rcMain.Width > size.Width) x = rcMain.X;
            else x = rcMain.X + (-size.Width + rcMain.Width) / 2;
            // The constraint text sits 1 unit below the main text.
            double y = rcMain.Bottom + 1;
            return new Rect(x, y, size.Width, size.Height);
        }
        /// <summary>
        /// 获取最佳尺寸
        /// </summary>
        /// <param name="type"></param>
        /// <param name="cwidth"></param>
        /// <returns></returns>
        public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.Default, double cwidth = 0)
        {
            if (IsAcceptEvent)
            {
                Size size = Diagram.MeasureString(TextMeta, Double.PositiveInfinity);
                // Width is the unwrapped text width plus Extension on both sides, so text 100 wide
                // gives 148. Height still comes from the base calculation.
                double width1 = size.Width + Extension * 2;
                double height1 = base.GetOptimalSize(type, cwidth).Height;
                return new Size(width1, height1);
            }
            else
            {
                Size size = base.GetOptimalSize(type, cwidth);
                // Non-accept events keep the minimum width of 20 and only grow vertically, to at
                // least 26.
                return new Size(MinSize.Width, Math.Max(MinSize.Height, size.Height));
            }
        }
        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            if (IsAcceptEvent)
            {
                // Scene positions are used here, not the diagram argument's coordinates. The
                // rectangle starts Extension right of point 0, ends at point 1's x, and spans from
                // point 1 down to point 2.
                var ps = GetScenePos();
                double x = ps[0].X + Extension;
                double y = ps[0].Y;
                double width = ps[1].X - ps[0].X - Extension;
                double height = ps[2].Y - ps[1].Y;
                return new Rect(x, y, width, height);
            }
            else
            {
                return base.GetTextMetaRectangle(dgm, txtElem);
            }
        }
        #endregion

        #region 文本显示辅助方法

        protected virtual Point[] BuildBorderPoints(Point[] originalPoints)
        {
            Point[] ps = new Point[5];
            ps[0] = originalPoints[0];
            ps[1] = originalPoints[1];
            ps[2] = originalPoints[2];
            ps[3] = originalPoints[3];
            // The notch vertex is Extension right of point 0, halfway between the y values of
            // points 0 and 3.
            ps[4] = new Point(originalPoints[0].X + Extension, (originalPoints[0].Y + originalPoints[3].Y) / 2);
            return ps;
        }
        protected override void OnTextChanged(string oldText, string newText)
        {
            base.OnTextChanged(oldText, newText);
            if (IsAcceptEvent)
            {
                Point[] ps = GetScenePos();
                Size size = Diagram.MeasureString(TextMeta, Double.PositiveInfinity);
                // The shape only grows and never shrinks. With point 0 at x 0, text width 80 and
                // point 1 at x 90, the required right edge is 104, so points 1 and 2 both move to
                // x 104 before the diagram is updated.
                if (ps[1].X < ps[0].X + size.Width + Extension)
                {
                    ps[1] = new Point(ps[0].X + size.Width + Extension, ps[1].Y);
                    ps[2] = new Point(ps[1].X, ps[2].Y);
                    Diagram.UpdateBorderPoints(this, ps);
                }
            }
        }

        protected virtual Point[] GetPathPoints(Point[] points)
        {
            return new Point[] { points[0], points[1], points[3], points[2] };
        }

        protected virtual bool IsMainText(ITextMeta text)
        {
            // Requires the Default point type and the text type to equal exactly the combined
            // DefinationProperties and Name flags; a text with only one of the flags does not
            // match.
            return text.StandardPointType == StandardPointType.Default &&
                text.TextType == (TextType.DefinationProperties | TextType.Name);
        }

        #endregion

        #region    构造元素图片

        public override Rect GetImageRectangle(IDiagram dgm, Point[] scenePs)
        {
            Size size = GetImageSize(dgm);
            Rect rcStereotype = GetStereotypeTextRectangle(dgm, scenePs);
            // The image is centred horizontally on the stereotype text rectangle, and its top is
            // at point 1's y.
            double x = rcStereotype.X + (rcStereotype.Width - size.Width) / 2;
            double y = scenePs[1].Y;
            return new Rect(x, y, size.Width, size.Height);
        }

        private Size GetImageSize(IDiagram dgm)
        {
            Point[] scenePs = GetScenePos();
            // With no scene points there is nothing to measure, so the size is empty.
            if (scenePs.Length == 0) return EmptySize;
            double fullWidth = scenePs[1].X - scenePs[0].X;
            bool visible = TextMeta.Visible;
            Rect rcMainText = visible ? GetMainTextRectWhenImage(dgm, scenePs) : EmptyRect;
            Rect rcStereotype = GetStereotypeTextRectangle(dgm, scenePs);
            // The available height is the span from point 1 to point 2. The main text height plus
            // a 1-unit gap is subtracted when that text is visible.
            double height = scenePs[2].Y - scenePs[1].Y - (visible ? 1 + rcMainText.Height : 0);
            // A named stereotype shown by name only takes its height plus 1. If the element is not
            // yet registered in the diagram and the style is Any, the height of a fixed
            // two-character sample measured in the element's default font is reserved instead.
            if (!ExtendClass.IsEmpty(Stereotype.Names) && Stereotype.VisibleStyle == StereotypeVisibleStyle.OnlyName)
                height -= 1 + rcStereotype.Height;
            else if (Diagram.GetElement(ID) == null && Stereotype.VisibleStyle == StereotypeVisibleStyle.Any)
            {
                FontPattern fp = new FontPattern(this, null);
                double defaultTextHeight = Diagram.MeasureString("杉石", fp).Height;
                height -= defaultTextHeight;
            }
            // Constraint and tagged-value text also take space below, so their height is removed
            // before the image is sized.
            var constraintHeight = GetConstraintAndTagValueSize(dgm).Height;
            height -= constraintHeight;

            // Raster images and the icon fallback share the same sizing routine. SVG images use
            // their own.
            if (ExistImage()) //绘制图片
            {
                return GetImageSizeWhenIsImage(dgm, scenePs, fullWidth, height);
            }
            else if (ExistSvgImage())
            {
                return GetImageSizeWhenIsSvgImage(dgm, fullWidth, height);
            }
            else //绘制Icon
            {
                return GetImageSizeWhenIsImage(dgm, scenePs, fullWidth, height);
            }
        }

        #endregion

        #region    构造构造型文字坐标－Start

        protected override Rect GetStereotypeIconRectangle(Point[] scenePs)
        {
            if (ExistIcon())
            {
                Point[] ps = GetScenePos();
                // The icon is 16 by 16, placed to the right of point 1 after the stereotype or
                // main text width plus 1-unit gaps.
                double x = ps[1].X + 1;
                double y = ps[1].Y + 1;

                Size size = EmptySize;
                if (Stereotype.VisibleStyle == StereotypeVisibleStyle.TextOnly) size = Stereotype.GetSize();
                else
                {
                    size = TextMeta.GetTextMetaSize(Diagram, Double.PositiveInfinity, true);
                }
                x = x + size.Width + 1;
                return new Rect(x, y, 16, 16);
            }
            else
            {
                return EmptyRect;
            }
        }

        protected override Rect GetStereotypeTextRectWhenIconText(IDiagram dgm, Point[] ps)
        {
            // With icon and text, the stereotype is placed exactly as in text-only mode.
            return GetStereotypeTextRectWhenTextOnly(dgm, ps);
        }

        protected override Rect GetStereotypeTextRectWhenTextOnly(IDiagram dgm, Point[] ps)
        {
            double x = ps[1].X + 1;
            double y = ps[1].Y + 1;
            Size size = Stereotype.GetSize();
            return new Rect(x, y, size.Width, size.Height);
        }


        protected override Rect GetStereotypeTextRectWhenImageText(IDiagram dgm, Point[] ps)
        {
            Size size = Stereotype.GetSize();
            Size szMain = ExtendClass.Empty(this.Size);
            szMain = TextMeta.GetTextMetaSize(dgm, Double.PositiveInfinity, true);
            {
                double width = 0;
                double height = 0;
                foreach (ITextMeta txt in GetAllTextMeta().Where(s => !s.IsMainText))
                {
                    Size sz = txt.GetTextMetaSize(dgm, Double.PositiveInfinity, true);
                    width = Math.Max(width, sz.Width);
                    height += sz.Height + 1;
                }
            }
            // The stereotype is stacked just above the main text at the bottom edge, with 3 units
            // of total spacing. For example, bottom y 100, main height 15 and stereotype height 12
            // give y = 70.
            double y = ps[2].Y - szMain.Height - size.Height - 3;
            Rect rt = new Rect(ps[1].X + 1, y, size.Width, size.Height);
            return rt;
        }
        #endregion

        #region     构造主文字坐标

        protected override Rect GetMainTextRectWhenDoNotDisplay(IDiagram dgm, Point[] scenePs)
        {
            string text = TextMeta.FullText;
            // A null text is measured as the sample string, so the rectangle keeps a usable
            // height.
            if (text == null) text = "杉石";
            Size size = dgm.MeasureString(text, TextMeta.FontPattern);
            Point[] ps = GetScenePos();
            // The text is centred vertically between points 0 and 3, rounded up. For example, y 0
            // and 40 with a height of 15 give ceil(12.5) = 13.
            var y = (int)Math.Ceiling((ps[3].Y + ps[0].Y - size.Height) / 2);
            return new Rect(ps[1].X, y, size.Width, size.Height);
        }
        protected override Rect GetMainTextRectWhenIcon(IDiagram dgm, Point[] scenePs)
        {
            Size size = EmptySize;
            size = TextMeta.GetTextMetaSize(dgm, Double.PositiveInfinity, true);
            double x = scenePs[1].X + 1;
            double y = scenePs[1].Y;
            return new Rect(x, y, size.Width, size.Height);
        }

        protected override Rect GetMainTextRectWhenIconText(IDiagram dgm, Point[] scenePs)
        {
            Rect rcStereotype = GetStereotypeTextRectWhenIconText(dgm, scenePs);
            Size size = EmptySize;
            size = TextMeta.GetTextMetaSize(dgm, Double.PositiveInfinity, true);
            // The text is centred against the stereotype width but never starts left of point 1.
            double x = scenePs[1].X + (rcStereotype.Width - size.Width) / 2;
            if (x < scenePs[1].X) x = scenePs[1].X;
            double y = rcStereotype.Bottom + 1;
            return new Rect(x, y, size.Width, size.Height);
        }

        /// <summary>
        /// 获取显示图片时的主文字坐标
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="scenePs"></param>
        /// <returns></returns>
        protected override Rect GetMainTextRectWhenImage(IDiagram dgm, Point[] scenePs)
        {
            return GetMainTextRectWhenImageText(dgm, scenePs);
        }

        /// <summary>
        /// 获取显示图片时的主文字坐标
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="scenePs"></param>
        /// <returns></returns>
        protected override Rect GetMainTextRectWhenImageText(IDiagram dgm, Point[] scenePs)
        {
            double x = scenePs[1].X + 1;
            string text = TextMeta.FullText;
            // Empty text is measured as the sample string, so an unnamed element still reserves a
            // line.
            if (string.IsNullOrEmpty(text)) text = "杉石";
            Size size = ExtendClass.Empty(Size);
            if (text != null) size = dgm.MeasureString(text, TextMeta.FontPattern);
            double ch = GetConstraintAndTagValueSize(dgm).Height;
            // The text is bottom-aligned: 1 unit above point 2, and above any constraint and tag
            // block.
            double y = scenePs[2].Y - 1 - size.Height - ch;
            return new Rect(x, y, size.Width, size.Height);
        }

        protected override Rect GetMainTextRectWhenTextOnly(IDiagram dgm, Point[] scenePs)
        {
            Rect rcStereotype1 = GetStereotypeTextRectWhenTextOnly(dgm, scenePs);
            double x = scenePs[1].X + 1;
            // The main text starts directly at the stereotype's bottom edge, with no gap.
            double y = rcStereotype1.Bottom + (rcStereotype1.Width == 0 ? 0 : 0); ;
            Size size = new Size(10, 20);
            size = TextMeta.GetTextMetaSize(dgm, Double.PositiveInfinity, true);
            return new Rect(new Point(x, y), size);
        }

        public override Rect GetMaxRectWhenEditing(IDiagram dgm, ITextMeta txtElem)
        {
            // While editing, the text area is limited to the normal text rectangle, which for
            // accept events excludes the notch.
            return this.GetTextMetaRectangle(dgm, txtElem);
        }

        #endregion

        #region 监听属性的更改

        protected override void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            if (content.UpdateType == (int)PropertyUpdateType.TimeEventIsAcceptEvent)
            {
                // The flag is true only when the first item's text is "1". An empty item list
                // gives false.
                var isAcceptEvent = content.Items.Count > 0 && content.Items[0].Text == "1";
                dgm.UpdateValue(this, "IsAcceptEvent", isAcceptEvent, false);
                // After the flag changes, the shape is resized, since optimal width differs
                // between the notched and plain forms.
                SetOptimalSize(SetSizeType.Max);
            }
            else
            {
                base.UpdatePropertyValue(dgm, textMetas, content);
            }
        }
        #endregion
    }
}
