/*
 * Supplies the shared behaviour for diagram shapes that carry attached text labels: drawing, hit
 * testing, layout of labels and stereotype decorations, optimal sizing, label updates, and saving
 * and loading. Labels are not stored on the shape. GetAllTextMeta finds them on each call by
 * scanning the owning diagram for text elements whose AttachID equals this shape's ID, and almost
 * every layout, draw and update path goes through that lookup. The layout code reads the scene
 * point array from GetScenePos(false) and treats points 0 and 1 as the ends of the top edge and
 * points 2 and 3 as points on the bottom edge. Stereotype presentation (icon, image, text or none)
 * picks the branch in most layout methods. Sizing results are then pushed back through the
 * diagram's update and border-point calls.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Text;
using Avalonia;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Svg.Skia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using static MelveRel.DiagramMap.Core.Common.CommonFun;

namespace MelveRel.DiagramMap.Core.Model.Shape
{
    /// <summary>
    ///   含有文本标签的形状的抽象类
    /// </summary>
    public class ShapeMeta : Shape, ITextOper
    {
        #region 属性

        /// <summary>
        ///   获得和设置主文本元素
        /// </summary>
        private ITextMeta m_textMeta;          //文本元素
        public ITextMeta TextMeta
        {
            get
            {
                // The cached main label is looked up again when it is missing or no longer flagged
                // as main. The match needs both the Center standard point and the Main type, which
                // is the combination CreateTextElement uses.
                if (m_textMeta == null || !m_textMeta.IsMainText)
                    m_textMeta = GetAllTextMeta().FirstOrDefault(s => s.StandardPointType == StandardPointType.Center && s.TextType == TextMetaType.Main);
                // With no matching attached label, a detached ShapeAttachText is stored and
                // returned, so callers never get null from this getter.
                if (m_textMeta == null)
                    m_textMeta = new ShapeAttachText();
                return m_textMeta;
            }
            set
            {
                m_textMeta = value;
            }
        }

        /// <summary>
        ///   描述超链接的图标
        /// </summary>
        private Bitmap m_hyperlinkImage = null;
        public Bitmap HyperlinkImage
        {
            get { return m_hyperlinkImage; }
            set { m_hyperlinkImage = value; }
        }

        /// <summary>
        ///   描述图片的矩形
        /// </summary>
        private Rect m_imgRc = ExtendClass.EmptyRect;
        public Rect ImgRc
        {
            get { return m_imgRc; }
            set
            {
                // Only a real change does anything. Ports skip the store, and so does a shape with
                // no diagram. DrawStereotypeIcon and DrawStereotypeImage assign this property
                // while painting, so a repaint that moves the picture can trigger the store below.
                if (m_imgRc != value)
                {
                    m_imgRc = value;
                    if(Diagram!=null && this is not IPort)
                    {
                        // The business-store trigger sits between OnUpdateSaveMark(false) and
                        // OnUpdateSaveMark(true). Keep these three calls in this order.
                        Diagram.OnUpdateSaveMark(false);
                        Diagram.TriggerBusinessStore(this, true);
                        Diagram.OnUpdateSaveMark(true);
                    }
                }
            }
        }

        /// <summary>
        ///   边线改变时是否允许调整相关的自动调整线段
        /// </summary>
        protected virtual bool AllowAdjustConnLineWhenBorderChanged { get; set; } = true;
        #endregion

        #region 绘制文本
        /// <summary>
        ///   绘制图形元素
        /// </summary>
        /// <param name="g">绘图面</param>
        /// <param name="dgm">图元模型</param>
        public override void Draw(DrawingContext context, IDiagram dgm)
        {
            // The base shape is painted first, so the labels drawn next appear on top of it.
            base.Draw(context, dgm);

            DrawText(context, dgm);
        }

        /// <summary>
        ///   绘制文本
        /// </summary>
        /// <param name="g">绘图面</param>
        /// <param name="dgm">图元模型</param>
        protected virtual void DrawText(DrawingContext context, IDiagram dgm)
        {
            // Each call rebuilds the label list from the diagram, so labels added or removed since
            // the last frame are picked up. Hidden labels stay in the list but are not painted.
            foreach (var item in GetAllTextMeta())
            {
                if (item.Visible)
                    item.Draw(context, dgm);
            }

            if (SimInfo != null && !string.IsNullOrEmpty(SimInfo.SimName))
            {
                DrawSimulation(context, dgm);
            }
        }

        /// <summary>
        /// 绘制行为实例名称
        /// </summary>
        protected void DrawSimulation(DrawingContext context, IDiagram dgm)
        {
            if (SimInfo != null && !string.IsNullOrEmpty(SimInfo.SimName))
            {
                // One exact back colour is swapped for another fixed colour before painting. This
                // writes to SimInfo itself, so the change lasts after this draw.
                if (SimInfo.SimNameBackColor == Color.FromRgb(255, 200, 0))
                    SimInfo.SimNameBackColor = Color.FromRgb(250, 250, 250);
                // The simulation name is placed relative to the main label's scene rectangle. If
                // the main label has no rectangle, nothing is drawn.
                Rect txtRc = TextMeta.GetSceneRectangle();
                if (txtRc != ExtendClass.EmptyRect)
                {
                    // Moves the main-text box to just under the label, then centres the name's
                    // formatted text on that moved box. Example: main text (10,20,60,14) moves to
                    // Y 35 with centre (40,42). A 30x12 name then gets the box (25,36,30,12).
                    txtRc = txtRc.WithY(txtRc.Bottom + 1);

                    var ft = SimInfo.GetFormattedText(TextMeta.FontPattern);
                    double width = ft.Width;
                    double height = ft.Height;
                    double left = txtRc.Center.X - width / 2;
                    double top = txtRc.Center.Y - height / 2;
                    txtRc = new Rect(left, top, width, height);
                    // Conversion to drawing coordinates uses the shape's own Diagram, not the dgm
                    // argument, so it needs the shape to be attached.
                    txtRc = Diagram.GetDiagramRectangle(txtRc);
                    context.DrawRectangle(SimInfo.SimBrush, SimInfo.Pen, txtRc);
                    context.DrawText(ft, txtRc.TopLeft);
                }
            }
        }
        #endregion

        #region 图形绘制
        /// <summary>
        ///   绘制标记
        /// </summary>
        /// <param name="g">绘图面</param>
        /// <param name="dgm">图元模型</param>
        protected override void DrawRoundMark(DrawingContext graphics, IDiagram dgm)
        {
            base.DrawRoundMark(graphics, dgm);

            // The hyperlink marker is added only when an icon has been assigned, through
            // HyperlinkImage or loaded from saved data.
            if (m_hyperlinkImage != null)
                DrawHyperlinkSign(graphics, dgm);
        }

        /// <summary>
        ///   绘制超链接
        /// </summary>
        /// <param name="g">绘图面</param>
        /// <param name="dgm">图元模型</param>
        protected void DrawHyperlinkSign(DrawingContext g, IDiagram dgm)
        {
            Rect rc = GetHyperLinkCoordRectangle(dgm);
            if (rc != ExtendClass.EmptyRect)
            {
                if (m_hyperlinkImage != null)
                    g.DrawImage(m_hyperlinkImage, new Rect(0, 0, m_hyperlinkImage.Size.Width, m_hyperlinkImage.Size.Height), rc);
            }
        }

        /// <summary>
        ///   绘制超链接超链标记的坐标位置
        /// </summary>
        /// <param name="g">绘图面</param>
        /// <param name="dgm">图元模型</param>
        private Rect GetHyperLinkCoordRectangle(IDiagram dgm)
        {
            Point[] ps = GetScenePos(false);
            // The marker needs at least four scene points. Fewer points give the empty rectangle,
            // which means the marker is neither drawn nor hit.
            if (ps.Length >= 4)
            {
                Point pt = dgm.GetDiagramPtByScenePt(ps[3]);
                // The marker sits 5 units to the right of scene point 3, and 5 units lower while
                // the shape is selected. Example: point 3 mapped to (100,200) gives
                // (105,200,16,16), or (105,205,16,16) when selected.
                Rect rc = new Rect(pt.X + 5, pt.Y + (Selected ? 5 : 0), 16, 16);
                return rc;
            }
            else
                return ExtendClass.EmptyRect;
        }

        /// <summary>
        ///   鼠标是否在图元的区域内
        /// </summary>
        /// <param name="dgm">图元模型</param>
        /// <param name="point">当前鼠标点</param>
        /// <param name="state">鼠标状态</param>
        /// <returns>返回点击的编辑点</returns>
        public override HitTest OnHitTest(IDiagram dgm, Point scenePt, MouseState state)
        {
            //测试点击文字
            foreach (var item in GetAllTextMeta())
            {
                // Visible labels are tested before anything else, so a click on a label inside the
                // shape returns the label's hit result and never the shape's own.
                if (item.Visible)
                {
                    HitTest ht = item.OnHitTest(dgm, scenePt, state);
                    if (ht != null)
                        return ht;
                }
            }

            //测试点击超链标记
            if (m_hyperlinkImage != null && GetHyperLinkCoordRectangle(dgm).Contains(dgm.GetDiagramPtByScenePt(scenePt)))
            {
                // A hit on the hyperlink marker returns the HyperLink code with hand cursors. The
                // test compares in drawing coordinates because the marker rectangle is built in
                // them.
                return new HitTest(scenePt, this, HitTestCode.HyperLink, null, Cursors.Hand, Cursors.Hand);
            }

            // Only when no label or marker is hit does the base shape hit test run.
            return base.OnHitTest(dgm, scenePt, state);
        }

        /// <summary>
        ///   绘制构造型
        /// </summary>
        /// <param name="context">绘图面</param>
        /// <param name="dgm">图元模型</param>
        /// <param name="scenePs">场景坐标点数组</param>
        protected override void DrawStereotype(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            // The incoming points are in drawing coordinates and are converted back to scene
            // points, which every stereotype layout helper expects.
            var scenePs = dgm.GetScenePtsByDiagramPts(screenPs);
            if (Stereotype.VisibleStyle == StereotypeVisibleStyle.Icon || Stereotype.VisibleStyle == StereotypeVisibleStyle.IconAndText)
            {
                IImage icon = Icon == null ? GetIcon() : Icon;
                if (Icon != null)
                    DrawStereotypeIcon(context, dgm, scenePs);
            }
            else if (Stereotype.VisibleStyle == StereotypeVisibleStyle.ShapeImage ||
                     Stereotype.VisibleStyle == StereotypeVisibleStyle.ShapeImageAndText || Stereotype.VisibleStyle == StereotypeVisibleStyle.OnlyShapeImage)
                DrawStereotypeImage(context, dgm, scenePs);

            // Stereotype text is drawn only for IconAndText, ShapeImageAndText and TextOnly, and
            // only when FriendName is non-empty. Icon-only and image-only styles end above.
            if (!string.IsNullOrEmpty(Stereotype.FriendName))
            {
                if (Stereotype.VisibleStyle == StereotypeVisibleStyle.IconAndText || Stereotype.VisibleStyle == StereotypeVisibleStyle.ShapeImageAndText)
                    DrawStereotypeText(context, dgm, scenePs);
                else if (Stereotype.VisibleStyle == StereotypeVisibleStyle.TextOnly)
                {
                    DrawStereotypeText(context, dgm, scenePs);
                }
            }
        }

        /// <summary>
        ///   绘制图标样式的构造型
        /// </summary>
        /// <param name="context">绘图面</param>
        /// <param name="dgm">图元模型</param>
        /// <param name="scenePs">场景坐标点数组</param>
        protected void DrawStereotypeIcon(DrawingContext context, IDiagram dgm, Point[] scenePs)
        {

            // The icon rectangle is computed in scene coordinates and stored in ImgRc before it is
            // converted for drawing. It is the empty rectangle when ExistIcon reports no icon.
            Rect rc = GetStereotypeIconRectangle(scenePs);
            if (ImgRc != rc)
            {
                ImgRc = rc;
            }
            rc = dgm.GetDiagramRectangle(rc);

            // A zero-sized rectangle, such as the empty one, stops drawing. Bitmap icons are drawn
            // with explicit source and destination rectangles, and SVG icons are scaled into the
            // destination.
            if (rc.Width != 0 && rc.Height != 0)
            {
                if (Icon != null)
                {
                    if (Icon is Bitmap)
                        Icon.Draw(context, new Rect(0, 0, Icon.Size.Width, Icon.Size.Height), rc);
                    else if (Icon is SvgImage)
                    {
                        context.DrawImage(Icon, rc);
                    }
                }
            }
        }

        /// <summary>
        ///   绘制构造型图片
        /// </summary>
        /// <param name="context">绘图面</param>
        /// <param name="dgm">图元模型</param>
        /// <param name="scenePs">场景坐标点数组</param>
        private void DrawStereotypeImage(DrawingContext context, IDiagram dgm, Point[] scenePs)
        {
            // As with the icon, the scene rectangle is written to ImgRc first. Then the image from
            // GetImage, if any, is stretched into the converted rectangle.
            Rect rc = GetImageRectangle(dgm, scenePs);
            if (ImgRc != rc)
            {
                ImgRc = rc;
            }
            rc = dgm.GetDiagramRectangle(rc);
            var image = GetImage();
            if (image != null)
                context.DrawImage(image, rc);
        }

        /// <summary>
        ///   绘制构造型文字
        /// </summary>
        /// <param name="context">绘图面</param>
        /// <param name="dgm">图元模型</param>
        /// <param name="scenePs">场景坐标点数组</param>
        protected virtual void DrawStereotypeText(DrawingContext context, IDiagram dgm, Point[] scenePs)
        {
            // Nothing is drawn without stereotype names or scene points. The stacked lines come
            // from Stereotype.FormattedTexts, and the FormattedText check guards them.
            if (Stereotype.Names.IsNotEmpty() && scenePs.IsNotEmpty())
            {
                Rect rect = GetStereotypeTextRectangle(dgm, scenePs);
                if (rect != ExtendClass.EmptyRect)
                {
                    rect = dgm.GetDiagramRectangle(rect);
                    if (Stereotype.FormattedText != null)
                    {
                        double startY = rect.Y;
                        foreach (var text in Stereotype.FormattedTexts)
                        {
                            // Each formatted line is centred horizontally inside the rectangle,
                            // and lines stack downward by their own heights. Example: rectangle X
                            // 10, width 100, line width 40 gives x 40.
                            double x = rect.X + (rect.Width - text.Width) / 2;
                            context.DrawText(text, new(x, startY));
                            startY += text.Height;
                        }
                    }
                }
            }
        }
        #endregion

        #region 构造型呈现区域
        /// <summary>
        ///   获得构造型图标矩形
        /// </summary>
        /// <param name="scenePs">场景坐标点数组</param>
        protected virtual Rect GetStereotypeIconRectangle(Point[] scenePs)
        {
            //构造型的图标长和宽为16
            //构造型与DiagramBounds图元的左边距为1,上边距为1
            if (ExistIcon())
                return new Rect(scenePs[1].X - 1 - 16, scenePs[1].Y + 1, 16, 16);
            else
                return ExtendClass.EmptyRect;
        }

        /// <summary>
        ///   获得构造型图片矩形
        /// </summary>
        /// <param name="dgm">图元模型</param>
        /// <param name="scenePs">场景坐标点数组</param>
        public virtual Rect GetImageRectangle(IDiagram dgm, Point[] scenePs)
        {
            // The image is centred across the top edge and starts at the top of the shape.
            // Example: top edge from X 0 to 100 and an image 40 wide gives x 30.
            if (scenePs.IsNotEmpty())
            {
                //< 图片最大高度/宽度
                Size size = GetImageSize(dgm, scenePs);
                double width = scenePs[1].X - scenePs[0].X;
                double x = scenePs[0].X + (width - size.Width) / 2;
                double y = scenePs[0].Y;
                return new Rect(x, y, size.Width, size.Height);
            }
            else
                return ExtendClass.EmptyRect;
        }
        #region 图片大小变化
        /// <summary>
        ///   获得构造型图片大小(根据矩形大小和最大边长共同来确定大小，图片长宽比例不变)
        /// </summary>
        /// <param name="dgm">图元模型</param>
        /// <param name="scenePs">场景坐标点数组</param>
        private Size GetImageSize(IDiagram dgm, Point[] scenePs)
        {
            // The array is expected to hold at least three points. An empty array gives the empty
            // size, and other short arrays are not checked.
            if (scenePs.Length == 0)
                return ExtendClass.EmptySize;

            double width = scenePs[1].X - scenePs[0].X;
            double height = scenePs[2].Y - scenePs[0].Y;

            // For image styles, the optimal height of the main part plus a 1-unit gap is taken
            // away, so the picture only uses the space above the text block.
            if (Stereotype.VisibleStyle == StereotypeVisibleStyle.ShapeImageAndText || Stereotype.VisibleStyle == StereotypeVisibleStyle.ShapeImage)
            {
                Size textSize = GetMainPartOptimalSize();
                height -= textSize.Height + 1;
            }

            // A bitmap keeps its aspect ratio. An SVG is fitted as a square, and with neither the
            // size is empty.
            if (ExistImage())
            {
                return GetImageSizeWhenIsImage(dgm, scenePs, width, height);
            }
            else if (ExistSvgImage())
            {
                return GetImageSizeWhenIsSvgImage(dgm, width, height);
            }
            else
            {
                return ExtendClass.EmptySize;
            }
        }

        /// <summary>
        ///   当构造型是图片时，获得构造型图片大小
        /// </summary>
        /// <param name="dgm">图元模型</param>
        /// <param name="scenePs">场景坐标点数组</param>
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        protected Size GetImageSizeWhenIsImage(IDiagram dgm, Point[] scenePs, double w, double h)
        {
            double width, height;
            if (Image != null)
            {
                // The ratios say how far the bitmap must shrink to fit each side, and the larger
                // ratio sets the scale. Example: a 100x50 image in a 40x40 area gives ratios 2.5
                // and 1.25, so it becomes 40x20. A 50x100 image becomes 20x40.
                double wDis = Image.Size.Width / w;
                double hDis = Image.Size.Height / h;
                if (wDis < hDis) //图片高度偏大
                {
                    width = Image.Size.Width / hDis;
                    height = Image.Size.Height / hDis;
                }
                else //图片宽度偏大或宽高比例正好一样
                {
                    width = Image.Size.Width / wDis;
                    height = Image.Size.Height / wDis;
                }
            }
            else
            {
                // With no Image, the size falls back to the shape's full width, and a height
                // measured from point 1 to point 2.
                width = scenePs[1].X - scenePs[0].X;
                height = scenePs[2].Y - scenePs[1].Y;
            }
            return new Size(width, height);
        }


        /// <summary>
        ///   当构造型是SVG图片时，获得构造型图片大小
        /// </summary>
        /// <param name="dgm">图元模型</param>
        /// <param name="scenePs">场景点</param>
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        protected Size GetImageSizeWhenIsSvgImage(IDiagram dgm, double w, double h)
        {
            //获得矩形的边长较小的边
            double minBorder = Math.Min(w, h);
            // An SVG uses a square whose side is the shorter available side. Example: w 80, h 50
            // gives 50x50.
            return new Size(minBorder, minBorder);
        }
        #endregion
        /// <summary>
        ///   获得构造型文本矩形
        /// </summary>
        /// <param name="dgm">图元模型</param>
        /// <param name="scenePs">场景坐标点数组</param>
        protected virtual Rect GetStereotypeTextRectangle(IDiagram dgm, Point[] scenePs)
        {
            if (Stereotype != null)
            {
                // Only TextOnly, IconAndText and ShapeImageAndText have a stereotype text area.
                // Every other style, including ones not listed, gives the empty rectangle.
                switch (Stereotype.VisibleStyle)
                {
                    case StereotypeVisibleStyle.TextOnly:
                        return GetStereotypeTextRectWhenTextOnly(dgm, scenePs);
                    case StereotypeVisibleStyle.IconAndText:
                        return GetStereotypeTextRectWhenIconText(dgm, scenePs);
                    case StereotypeVisibleStyle.Icon:
                    case StereotypeVisibleStyle.ShapeImage:
                    case StereotypeVisibleStyle.DoNotDisplay:
                        return ExtendClass.EmptyRect;
                    case StereotypeVisibleStyle.ShapeImageAndText:
                        return GetStereotypeTextRectWhenImageText(dgm, scenePs);
                }
            }
            return ExtendClass.EmptyRect;
        }

        /// <summary>
        ///   当显示类型是文本时获得位置
        /// </summary>
        /// <param name="dgm">图元模型</param>
        /// <param name="ps">场景坐标点数组</param>
        protected virtual Rect GetStereotypeTextRectWhenTextOnly(IDiagram dgm, Point[] ps)
        {
            if (string.IsNullOrEmpty(Stereotype.FriendName))
                return ExtendClass.EmptyRect;
            else
            {
                // The text area is the top edge inset by 1 on each side. Its top is 1 below the
                // shape top plus GetMainTextToTopDis.
                double minX = ps[0].X + 1;
                double maxX = ps[1].X - 1;
                double minY = ps[0].Y + 1 + GetMainTextToTopDis();
                return GetStereotypeTextRectangle(dgm, minX, maxX, minY);
            }
        }

        /// <summary>
        ///   当显示类型是图标和文本时获得位置
        /// </summary>
        /// <param name="dgm">图元模型</param>
        /// <param name="scenePs">场景坐标点数组</param>
        protected virtual Rect GetStereotypeTextRectWhenIconText(IDiagram dgm, Point[] scenePs)
        {
            if (Icon != null)
            {
                double minX = scenePs[0].X + 1;
                // The right limit also reserves the 16-unit icon and a 1-unit gap, matching where
                // GetStereotypeIconRectangle places the icon.
                double maxX = scenePs[1].X - 1 - 16 - 1;
                double minY = scenePs[0].Y + 1 + GetMainTextToTopDis();   //图片与上边的距离 + 图片与主文本的距离
                return GetStereotypeTextRectangle(dgm, minX, maxX, minY);
            }
            else
            {
                // Without an icon, the text takes the layout used for the text-only style.
                return GetStereotypeTextRectWhenTextOnly(dgm, scenePs);
            }
        }
        //获得构造型样式是图像和文本时，构造型显示区域
        protected virtual Rect GetStereotypeTextRectWhenImageText(IDiagram dgm, Point[] ps)
        {
            //获得主文字大小
            Size mainTextSize = new(0, 0);
            // When the main text is empty, a fixed sample string is measured instead, so an empty
            // caption still reserves a line of height.
            if (!string.IsNullOrEmpty(TextMeta.Text))
                mainTextSize = dgm.MeasureString(TextMeta, double.PositiveInfinity);
            else
                mainTextSize = dgm.MeasureString(TextMeta, "杉石", double.PositiveInfinity);
            //获得构造型和标记值的大小
            Size constraintsSize = GetConstraintAndTagValueSize(dgm);
            //矩形的总高度
            double restHeight = constraintsSize.Height == 0 ? 0 : constraintsSize.Height + 1;
            Size stereotypeSize = Stereotype.GetSize();
            double minX = ps[0].X + 1;
            double maxX = ps[1].X - 1;
            // The layout stacks upward from bottom point 3: the constraint and tag block (plus 1
            // when present), then the main text plus 1, then 1 more, then the stereotype. Example:
            // bottom 200, block 28, text 14, stereotype 12 gives 200 - 29 - 15 - 1 - 12 = 143.
            double minY = ps[3].Y - restHeight - (1 + mainTextSize.Height) - 1 - stereotypeSize.Height;
            return GetStereotypeTextRectangle(dgm, minX, maxX, minY);
        }
        /// <summary>
        ///   获得构造型文本矩形(构造型名称位于最上面的部分来获得矩形)
        /// </summary>
        /// <param name="dgm">图元模型</param>
        /// <param name="maxX">文本区域最大的X值</param>
        /// <param name="minX">文本区域最小的X值</param>
        /// <param name="startY">文本区域开始Y的值</param>
        protected Rect GetStereotypeTextRectangle(IDiagram dgm, double minX, double maxX, double startY)
        {
            // The size comes from Stereotype.GetSize only when FriendName is a non-null string. A
            // null FriendName gives the empty size.
            Size fs = (Stereotype.FriendName is string s) ? Stereotype.GetSize() : ExtendClass.EmptySize;
            Rect rect;
            // When the range is wider than the text, the text is centred. Example: range 10 to 110
            // and text 40 wide gives x 40. Otherwise the rectangle takes the whole range and the
            // text is clipped to it.
            if (maxX - minX > fs.Width)
            {
                rect = new Rect(minX + ((maxX - minX) - fs.Width) / 2, startY, fs.Width, fs.Height);
            }
            else
            {
                rect = new Rect(minX, startY, maxX - minX, fs.Height);
            }
            return rect;
        }
        #endregion

        #region 标记文本矩形
        /// <summary>
        ///   获得当前形状的所有文本标签
        /// </summary>
        public List<ITextMeta> GetAllTextMeta()
        {
            // A shape that is not on a diagram has no labels.
            if (Diagram == null)
                return new List<ITextMeta>();
            // Every diagram element, including nested ones (the true argument), is scanned on each
            // call, and a new list is returned each time. Cost grows with diagram size, and this
            // runs for drawing, hit testing and the TextMeta getter.
            return new List<ITextMeta>(Diagram.GetAllElement(true).Where(s => s is ITextMeta t && t.AttachID == ID).Cast<ITextMeta>());
        }

        /// <summary>
        ///  获得文本标签在场景坐标系上的矩形
        /// </summary>
        /// <param name="dgm">图元模型</param>
        /// <param name="txtElem">文本对象</param>
        public virtual Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            // Main labels go through the stereotype-style layout. Other labels start from the
            // whole shape rectangle and are narrowed by type: constraint, tag value or generic
            // alignment.
            if (txtElem.TextType == TextMetaType.Main)
            {
                return GetMainTextRectangle(dgm, txtElem);
            }
            else
            {
                //获得标记文本矩形，要求移动的目的地为形状边框
                Rect rect = GetSceneRectangle();
                if (txtElem.TextType == TextMetaType.Constraint)
                {
                    //获得标记文本矩形，要求移动的目的地为形状边框，同时受条件限制
                    rect = GetConstraintTextMetaRectangle(dgm, txtElem, rect);
                }
                else
                {
                    //获得标记文本矩形，要求移动的目的地为形状边框，同时受标记的限制
                    if (txtElem.TextType == TextMetaType.TagValue)
                        rect = GetTagValueTextMetaRectangle(dgm, txtElem, rect);
                    else
                        rect = GetTextMetaRectangle(dgm, txtElem, rect);
                }
                return rect;
            }
        }


        /// <summary>
        ///  当文本是条件文本时，获得文本元素在场景坐标系上的矩形
        /// </summary>
        /// <param name="dgm">图元模型</param>
        /// <param name="txtElem">文本对象</param>
        /// <param name="rc">矩形</param>
        protected virtual Rect GetConstraintTextMetaRectangle(IDiagram dgm, ITextMeta txtElem, Rect rc)
        {
            // An empty constraint text takes up no space.
            if (string.IsNullOrEmpty(txtElem.FullText))
                return ExtendClass.EmptyRect;
            else
            {
                Rect mainRect = ExtendClass.EmptyRect;
                mainRect = GetMainTextRectangle(dgm, TextMeta);

                Rect newRc = GetTextMetaRectangle(dgm, txtElem, rc);
                // The constraint is positioned by alignment within the shape, then moved to 1 unit
                // below the main text. If it is under 20 units wide, it is stretched to the shape
                // width minus 1 on each side.
                newRc = new Rect(newRc.X, mainRect.Bottom + 1, newRc.Width, newRc.Height);
                //适当微调
                if (newRc.Width < 20)
                {
                    Point[] ps = GetScenePos(false);
                    newRc = new Rect(ps[0].X + 1, newRc.Y, ps[1].X - ps[0].X - 2, newRc.Height);
                }
                return newRc;
            }
        }

        /// <summary>
        ///   当文本不是条件文本时，获得文本元素在场景坐标系上的矩形
        /// </summary>
        /// <param name="dgm">图元模型</param>
        /// <param name="txtElem">文本对象</param>
        /// <param name="rc">矩形</param>
        protected Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem, Rect rc)
        {
            // The text size is measured without a width limit. Alignment is only applied on an
            // axis where the box is larger than the text. Otherwise the text keeps the box's left
            // and top edges.
            Size txtSize = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);
            double txtLeft = rc.X;
            double txtTop = rc.Y;
            if (rc.Width > txtSize.Width)
            {
                switch (txtElem.HorAlign)
                {
                    case StringAlignment.Near:
                        break;
                    case StringAlignment.Center:
                        txtLeft = rc.X + (rc.Width - txtSize.Width) / 2;
                        break;
                    case StringAlignment.Far:
                        txtLeft = rc.Right - txtSize.Width;
                        break;
                }
            }

            if (rc.Height > txtSize.Height)
            {
                // On the vertical axis only Far moves the text, putting it on the box's bottom
                // edge. Near and Center both keep the top.
                switch (txtElem.VerAlign)
                {
                    case StringAlignment.Near:
                        break;
                    case StringAlignment.Center:
                        break;
                    case StringAlignment.Far:
                        txtTop = rc.Bottom - txtSize.Height;
                        break;
                }
            }
            rc = new Rect(txtLeft, txtTop, txtSize.Width, txtSize.Height);
            return rc;
        }

        /// <summary>
        ///  当文本是标记文本时，获得文本元素在场景坐标系上的矩形
        /// </summary>
        /// <param name="dgm">图元模型</param>
        /// <param name="txtElem">文本对象</param>
        /// <param name="rc">矩形</param>
        protected virtual Rect GetTagValueTextMetaRectangle(IDiagram dgm, ITextMeta txtElem, Rect rc)
        {
            double txtTop = rc.Top;
            //判断构造型的条件文本标记
            ITextMeta constrainMeta = GetAllTextMeta().FirstOrDefault(s => s.Visible && s.TextType == TextMetaType.Constraint);
            if (constrainMeta != null)
            {
                txtTop = constrainMeta.GetSceneRectangle().Bottom;
            }
            else
            {
                ITextMeta mainMeta = TextMeta;
                txtTop = mainMeta.GetSceneRectangle().Bottom;
            }
            rc = new Rect(rc.X, txtTop + 1, rc.Width, rc.Height);
            //继续获得标记文本的具体矩形
            return GetTextMetaRectangle(dgm, txtElem, rc);
        }

        /// <summary>
        ///   获得约束文本和标记文本的大小
        /// </summary>
        /// <param name="dgm">图元模型</param>
        protected Size GetConstraintAndTagValueSize(IDiagram dgm)
        {
            // Only visible constraint and tag-value labels count. Heights add up with a 1-unit gap
            // each, and the width is the widest label. Example: labels 30x12 and 50x14 give 50x28.
            // With no such labels the size is empty.
            ITextMeta[] metas = GetAllTextMeta().Where(s => s.Visible && (s.TextType == TextMetaType.Constraint || s.TextType == TextMetaType.TagValue)).ToArray();
            if (metas.IsNotEmpty())
            {
                double height = 0;
                double width = 0;
                foreach (var meta in metas)
                {
                    Size txtSize = meta.GetTextMetaSize(dgm, double.PositiveInfinity, false);
                    height += txtSize.Height + 1;
                    if (width < txtSize.Width)
                        width = txtSize.Width;
                }
                return new Size(width, height);
            }
            else
                return ExtendClass.EmptySize;
        }

        /// <summary>
        ///   获得主文本的场景坐标矩形
        /// </summary>
        /// <param name="dgm">图元模型</param>
        /// <param name="txtElem">文本元素</param>
        protected virtual Rect GetMainTextRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            Point[] ps = GetScenePos(false);
            // Without scene points there is nowhere to place the main text.
            if (ps.IsEmpty())
                return ExtendClass.EmptyRect;

            var style = Stereotype.VisibleStyle;
            // A TextOnly style with no stereotype names is laid out as if no stereotype were
            // shown.
            if (style == StereotypeVisibleStyle.TextOnly && Stereotype.Names.IsEmpty())
                style = StereotypeVisibleStyle.DoNotDisplay;

            switch (style)
            {
                case StereotypeVisibleStyle.DoNotDisplay://当没有构造型时的大小
                    return GetMainTextRectWhenDoNotDisplay(dgm, ps);
                // The frame of a diagram dropped on a canvas shows its stereotype as an icon.
                case StereotypeVisibleStyle.Stereotype_Icon:
                case StereotypeVisibleStyle.Icon:
                    return GetMainTextRectWhenIcon(dgm, ps);
                case StereotypeVisibleStyle.IconAndText:
                    return GetMainTextRectWhenIconText(dgm, ps);
                case StereotypeVisibleStyle.ShapeImage:
                    return GetMainTextRectWhenImage(dgm, ps);
                case StereotypeVisibleStyle.ShapeImageAndText:
                    return GetMainTextRectWhenImageText(dgm, ps);
                case StereotypeVisibleStyle.TextOnly: //当只有构造型名称时的大小
                    return GetMainTextRectWhenTextOnly(dgm, ps);
            }
            // Any style not listed in the switch leaves the main text with the empty rectangle.
            return ExtendClass.EmptyRect;
        }

        /// <summary>
        ///   当符号的构造型样式是图标和文本，获得主文本矩形
        /// </summary>
        /// <param name="dgm">图元模型</param>
        /// <param name="scenePs">场景坐标点数组</param>
        protected virtual Rect GetMainTextRectWhenIconText(IDiagram dgm, Point[] scenePs)
        {
            if (Icon != null)
            {
                Rect sRc = GetStereotypeTextRectWhenIconText(dgm, scenePs);
                double minX = scenePs[0].X + 1 + GetMainTextToLeftDis(0);//左边距
                // The same 16-unit icon plus 1-unit gap is held back on the right as for the
                // stereotype text, so the caption never runs under the icon.
                double maxX = scenePs[1].X - 1 - 16 - 1 - GetMainTextToRightDis(0);
                // The caption starts under the stereotype text rectangle, offset by the top
                // distance.
                double minY = sRc.Bottom + (sRc.Height != 0 ? 0 : 0) + GetMainTextToTopDis();
                return GetMainTextRectangle(dgm, minX, maxX, minY);
            }
            else
            {
                return GetMainTextRectWhenTextOnly(dgm, scenePs);
            }
        }

        //获得图标构造型下，主文本显示区域
        protected virtual Rect GetMainTextRectWhenIcon(IDiagram dgm, Point[] scenePs)
        {
            if (Icon != null)
            {
                double minX = scenePs[0].X + 1 + GetMainTextToLeftDis(0);//左边距
                double maxX = scenePs[1].X - 1 - 16 - 1 - GetMainTextToRightDis(0);
                double minY = scenePs[0].Y + 1 + GetMainTextToTopDis();
                return GetMainTextRectangle(dgm, minX, maxX, minY);
            }
            else
            {
                // Without an icon, the caption uses the no-stereotype layout.
                return GetMainTextRectWhenDoNotDisplay(dgm, scenePs);
            }
        }

        //获得构造型样式是文本时，主文本显示区域
        protected virtual Rect GetMainTextRectWhenTextOnly(IDiagram dgm, Point[] scenePs)
        {
            Rect sRc = GetStereotypeTextRectWhenTextOnly(dgm, scenePs);
            double minX = scenePs[0].X + 1 + GetMainTextToLeftDis(0);
            double maxX = scenePs[1].X - 1 - GetMainTextToRightDis(0);
            double minY;
            // When there is no stereotype text, the caption sits 2 units plus the top distance
            // below the shape top. Otherwise it starts 1 unit under the stereotype text.
            if (sRc == ExtendClass.EmptyRect)
                minY = scenePs[0].Y + 1 + 1 + GetMainTextToTopDis();
            else
                minY = sRc.Bottom + 1;
            return GetMainTextRectangle(dgm, minX, maxX, minY);
        }

        //获得构造型样式是图像和文本时，主文本显示区域
        protected virtual Rect GetMainTextRectWhenImageText(IDiagram dgm, Point[] scenePs)
        {
            double minX = scenePs[0].X + 1;
            double maxX = scenePs[1].X - 1;
            Size mainTextSize = new Size(0, 0);
            // The caption is measured wrapped to the inset width, and then placed above the
            // constraint and tag block, leaving 1 unit to the shape bottom at point 2.
            mainTextSize = dgm.MeasureString(TextMeta, maxX - minX);
            double restHeight = GetConstraintAndTagValueSize(dgm).Height;

            double minY = scenePs[2].Y - 1 - mainTextSize.Height - restHeight;
            return GetMainTextRectangle(dgm, minX, maxX, minY);
        }

        //获得构造型样式是图片时，主文本显示区域
        protected virtual Rect GetMainTextRectWhenImage(IDiagram dgm, Point[] scenePs)
        {
            // The image-only style uses the same caption placement as image-and-text.
            return GetMainTextRectWhenImageText(dgm, scenePs);
        }

        //获得当没有构造型时，主文本显示区域
        protected virtual Rect GetMainTextRectWhenDoNotDisplay(IDiagram dgm, Point[] scenePs)
        {
            double minX = scenePs[0].X + 1 + GetMainTextToLeftDis(0);
            double maxX = scenePs[1].X - 1 - GetMainTextToRightDis(0);
            // The caption area is the top edge inset by 1 plus the left and right distances. Its
            // top is 1 plus the top distance below point 0.
            double minY = scenePs[0].Y + 1 + GetMainTextToTopDis();
            return GetMainTextRectangle(dgm, minX, maxX, minY);
        }

        /// <summary>
        ///   当构造型样式是图标和文本、图标、文本和只有文本时，获得主文本矩形
        /// </summary>
        /// <param name="dgm">图元模型</param>
        /// <param name="maxX">文本区域最大的X值</param>
        /// <param name="minX">文本区域最小的X值</param>
        /// <param name="startY">文本区域开始Y的值</param>
        protected Rect GetMainTextRectangle(IDiagram dgm, double minX, double maxX, double startY)
        {
            // The two branches differ only in horizontal placement. Auto-resize always centres,
            // and fixed size follows TextMeta.HorAlign.
            if (AutoResize)
            {
                return GetMainTextRectangleWhenAutoResize(dgm, minX, maxX, startY);
            }
            else
            {
                return GetMainTextRectangleWhenNoAutoResize(dgm, minX, maxX, startY);
            }
        }

        //当自动调整大小时，获得可以显示主文本的矩形
        protected Rect GetMainTextRectangleWhenAutoResize(IDiagram dgm, double minX, double maxX, double startY)
        {
            Size mainTextSize = GetMainTextSizeBaseCurrSize(dgm, GetScenePos(false));
            if (maxX - minX > mainTextSize.Width)
            {
                // Example: range 0 to 100 and caption 60 wide gives x 20. When the caption is not
                // narrower than the range, it fills the range exactly.
                return new Rect(minX + ((maxX - minX) - mainTextSize.Width) / 2, startY, mainTextSize.Width, mainTextSize.Height);
            }
            else
            {
                return new Rect(minX, startY, maxX - minX, mainTextSize.Height);
            }
        }

        //当没有自动调整大小时，获得可以显示主文本的矩形
        protected Rect GetMainTextRectangleWhenNoAutoResize(IDiagram dgm, double minX, double maxX, double startY)
        {
            Size mainTextSize = GetMainTextSizeBaseCurrSize(dgm, GetScenePos(false));
            if (maxX - minX > mainTextSize.Width)
            {
                // Any alignment other than Center and Near is placed right-aligned against maxX.
                if (TextMeta.HorAlign == StringAlignment.Center)
                    return new Rect(minX + ((maxX - minX) - mainTextSize.Width) / 2, startY, mainTextSize.Width, mainTextSize.Height);
                else if (TextMeta.HorAlign == StringAlignment.Near)
                    return new Rect(minX, startY, mainTextSize.Width, mainTextSize.Height);
                else
                    return new Rect(maxX - mainTextSize.Width, startY, mainTextSize.Width, mainTextSize.Height);
            }
            else
            {
                return new Rect(minX, startY, maxX - minX, mainTextSize.Height);
            }
        }

        /// <summary>
        ///   获得主文本的根据当前大小获得大小
        /// </summary>
        /// <param name="dgm">图元模型</param>
        /// <param name="scenePs">场景坐标点数组</param>
        protected virtual Size GetMainTextSizeBaseCurrSize(IDiagram dgm, Point[] scenePs)
        {
            Size txtSize;
            int widthDis;
            // Auto-wrap measures against the shape width minus 2 and caps the height at the
            // vertical distance from point 1 to point 2 minus 2. Without wrapping, auto-resize
            // measures on one unbounded line, and fixed size caps the width at the shape width
            // minus 2.
            if (AutoResize)
            {
                if (AutoWrap)
                {
                    txtSize = dgm.MeasureString(TextMeta, scenePs[1].X - scenePs[0].X - 2);
                    txtSize = new Size(txtSize.Width, Math.Min(txtSize.Height, scenePs[2].Y - scenePs[1].Y - 2));
                }
                else
                {
                    txtSize = dgm.MeasureString(TextMeta, double.PositiveInfinity);
                }
            }
            else
            {
                if (AutoWrap)
                {
                    txtSize = dgm.MeasureString(TextMeta, scenePs[1].X - scenePs[0].X - 2);
                    txtSize = new Size(txtSize.Width, Math.Min(txtSize.Height, scenePs[2].Y - scenePs[1].Y - 2));
                }
                else
                {
                    Point[] ps = GetScenePos(false);
                    txtSize = dgm.MeasureString(TextMeta, double.PositiveInfinity);
                    txtSize = new Size(Math.Min(ps[1].X - ps[0].X - 2, txtSize.Width), txtSize.Height);
                }
            }
            widthDis = 0;
            // The 2 units added back to the width match the 2 removed from the available width
            // during measuring.
            return new Size(txtSize.Width + 2 + widthDis, txtSize.Height);
        }

        /// <summary>
        ///   得到进行拖拉文本块后实际矩形位置
        /// </summary>
        /// <param name="txtElem">文本对象</param>
        public Rect GetFixTextRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            return ExtendClass.EmptyRect;
        }

        /// <summary>
        ///  清空所有文本标签的编辑点
        /// </summary>
        public void ClearTextPoints(bool containCascadeElem = true)
        {
            foreach (var item in GetAllTextMeta())
            {
                // Each attached label's edit points are cleared, with false passed to ClearPoints.
                item.ClearPoints(false);
            }
        }
        #endregion

        #region 文本编辑
        /// <summary>
        ///   得到文本编辑时矩形的最大大小
        /// </summary>
        /// <param name="dgm">图元模型</param>
        /// <param name="txtElem">文本对象</param>
        public virtual Rect GetMaxRectWhenEditing(IDiagram dgm, ITextMeta txtElem)
        {
            Rect rc = txtElem.GetSceneRectangle();
            // A movable label keeps its own rectangle while being edited. A fixed one gets the
            // full shape width at its own Y and height.
            if (txtElem.AllowMove)
            {
                return rc;
            }
            else
            {
                Rect fullRect = GetSceneRectangle();
                // A shape that is 1 unit tall or less is treated as 15 tall for this purpose,
                // although only its X and width are used in the result.
                if (fullRect.Height <= 1)
                    fullRect = fullRect.WithHeight(15);
                return new Rect(fullRect.X, rc.Y, fullRect.Width, rc.Height);
            }
        }

        /// <summary>
        ///  重置所有附着文本标签的边线点和格式文本
        /// </summary>
        public void ResetAllTextMetasBorderPoints(IDiagram dgm, bool cmdOper = true)
        {
            foreach (var meta in GetAllTextMeta())
            {
                // Each attached label rebuilds its formatted-text border points, with cmdOper
                // passed through to it.
                meta.ResetFormBorderPoints(cmdOper);
            }
            // Ports also drop their cached stereotype formatted text, so it is rebuilt the next
            // time it is used.
            if (this is Port)
                Stereotype.SetFormattedTextIsNull();
        }
        #endregion

        #region SetOptimalSize
        //获得构造型和标记内容都显示下的最佳大小
        //适用于普通形状
        public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.None, double cwidth = 0)
        {
            // Left and right caption distances are added to the content size. When grid alignment
            // is on, both sides round up to the next grid multiple. Example: width 53 with
            // GridSize 10 gives 60. This path reads Diagram.GridSize, so it needs an attached
            // diagram.
            Size targetSize = GetSureOptimalSize( type, cwidth);
            double width = targetSize.Width + GetMainTextToLeftDis(1)/*左边距*/ + GetMainTextToRightDis(1);
            double height = targetSize.Height;
            if (AllowAlignByGrid)
            {
                if (width % Diagram.GridSize != 0)
                    width = ((int)(width / Diagram.GridSize) + 1) * Diagram.GridSize;
                if (height % Diagram.GridSize != 0)
                    height = ((int)(height / Diagram.GridSize) + 1) * Diagram.GridSize;
            }
            return new Size(width, height);
        }
        //确定需要的图形大小
        protected Size GetSureOptimalSize(OptimalSizeType type = OptimalSizeType.None, double cwidth = 0)
        {
            // The result must hold both the attached-element layout and the shape's own content,
            // so each side is the larger of the two. The bottom distance is then added to the
            // height.
            Size optimalSize1 = GetOptimalSizeWhenAttachElement();
            Size optimalSize2 = GetOptimalSizeWhenNoAttachShape(type, cwidth);

            double width = Math.Max(optimalSize1.Width, optimalSize2.Width);
            double height = Math.Max(optimalSize1.Height, optimalSize2.Height) + GetToBottomDis();
            return new Size(width, height);
        }
        //获得当前构造型是不同样式时，主体的最佳大小
        protected virtual Size GetOptimalSizeWhenNoAttachShape(OptimalSizeType type = OptimalSizeType.None, double cwidth = 0)
        {
            // Image styles are sized from the picture plus the text block. All other styles are
            // sized from the text block alone.
            if (Stereotype.VisibleStyle == StereotypeVisibleStyle.ShapeImage ||
                    Stereotype.VisibleStyle == StereotypeVisibleStyle.ShapeImageAndText)
            {
                return GetOptimalSizeWhenVisibleStyleIsImage(Diagram, type);
            }
            else
            {
                return GetOptimalSizeWhenStereotypeIsText(Diagram, type, cwidth);
            }
        }

        /// <summary>
        ///   当构造型是图片时，获得构造型所需要的大小
        /// </summary>
        /// <param name="dgm">图元模型</param>
        private Size GetOptimalSizeWhenVisibleStyleIsImage(IDiagram dgm, OptimalSizeType type = OptimalSizeType.None)
        {
            // A bitmap image is checked first, then an SVG. With neither, the result is the empty
            // size.
            if (ExistImage())
            {
                return GetOptimalSizeWhenStereotypeIsImage(dgm, type);
            }
            else if (ExistSvgImage())
            {
                return GetOptimalSizeWhenStereotypeIsSVGImage(dgm, type);
            }
            else
            {
                return ExtendClass.EmptySize;
            }
        }

        //获得构造型是图片时的最佳大小
        private Size GetOptimalSizeWhenStereotypeIsImage(IDiagram dgm, OptimalSizeType type = OptimalSizeType.None)
        {
            Size mainPartSize = GetMainPartOptimalSize(type);
            Point[] ps = GetScenePos(false);

            // A missing Image counts as 25x25. With type None the picture keeps its own size but
            // no less than 25 on each side. Any other type forces 25x25. Example: a 10x40 image
            // with type None gives 25x40.
            double width = Image == null ? 25 : Image.Size.Width;
            double height = Image == null ? 25 : Image.Size.Height;

            double maxWidth = type == OptimalSizeType.None ? Math.Max(width, 25) : 25;
            double maxHeight = type == OptimalSizeType.None ? Math.Max(height, 25) : 25;

            double totalWidth = Math.Max(maxWidth, mainPartSize.Width);
            // The image sits above the text block, so the heights add up and the width is the
            // larger of the two.
            double totalHeight = mainPartSize.Height + maxHeight;
            return new Size(totalWidth, totalHeight);
        }

        //获得构造型是SVG图片时的最佳大小
        private Size GetOptimalSizeWhenStereotypeIsSVGImage(IDiagram dgm, OptimalSizeType type = OptimalSizeType.None)
        {
            Size mainPartSize = GetMainPartOptimalSize(type);
            Size imageSize;
            // During drag sizing the SVG is fixed at 25x25. Otherwise its square fits the current
            // shape less the text block height and 1 unit, with both sides at least 25.
            if (type != OptimalSizeType.None)
            {
                imageSize = new Size(25, 25);
            }
            else
            {
                Point[] ps = GetScenePos(false);
                double width = ps[1].X - ps[0].X;
                double height = ps[2].Y - ps[1].Y;

                double heightTemp = height - mainPartSize.Height - 1;
                if (heightTemp < 25) heightTemp = 25;
                if (width < 25) width = 25;
                imageSize = GetImageSizeWhenIsSvgImage(dgm, width, heightTemp);
            }
            return new Size(Math.Max(imageSize.Width, mainPartSize.Width), mainPartSize.Height + imageSize.Height);
        }

        //当构造型是文本时，获得当前构造型的大小
        protected virtual Size GetOptimalSizeWhenStereotypeIsText(IDiagram dgm, OptimalSizeType type = OptimalSizeType.None, double cwidth = 0)
        {
            return GetMainPartOptimalSize(type, cwidth);
        }

        //获得主体部分的大小
        protected virtual Size GetMainPartOptimalSize(OptimalSizeType type = OptimalSizeType.None, double width = 0)
        {
            Size stereotypeSize = GetOptimalStereotypeSize();
            // A movable main label does not take part in the shape's size.
            // ExtendClass.Empty(this.Size) is used in place of its measured size.
            Size captionSize = TextMeta.AllowMove ? ExtendClass.Empty(this.Size) : GetOptimalMainTextSize(type, width);
            Size consAndTagSize = GetConstraintAndTagValueSize(Diagram);
            Size otherSize = GetMainOtherTextSize();
            return GetTotalSize(stereotypeSize, captionSize, consAndTagSize, otherSize);
        }


        /// <summary>
        ///   获得当前构造型的最大长度
        /// </summary>
        protected virtual Size GetOptimalStereotypeSize()
        {
            if (Diagram == null)
                return ExtendClass.EmptySize;

            Size size = Stereotype.GetSize();
            if (size != ExtendClass.EmptySize) size = new Size(size.Width, size.Height);//再构造一次，目的是去除精度问题
            return size;
        }

        /// <summary>
        ///   获得主文本的大小
        /// </summary>
        /// <param name="type">最佳大小样式</param>
        /// <param name="cWidth">指定的宽度</param>
        protected virtual Size GetOptimalMainTextSize(OptimalSizeType type, double cWidth = 0)
        {
            if (Diagram == null)
                return ExtendClass.EmptySize;
            // An empty caption is measured as a fixed sample string, so the optimal height never
            // falls to zero because of missing text.
            string mianText = TextMeta.FullText;
            if (string.IsNullOrEmpty(mianText))
                mianText = "杉石";

            Size textSize;
            if (AutoResize)
            {
                if (AutoWrap)
                {
                    // When a point is dragged with auto-resize and auto-wrap on, the text is
                    // measured against the requested width cWidth. With no width given, MinSize is
                    // used.
                    if (type == OptimalSizeType.DragPoint)
                    {
                        if (cWidth != 0)
                        {
                            textSize = Diagram.MeasureString(TextMeta, mianText, cWidth);
                        }
                        else
                        {
                            textSize = MinSize;
                        }
                    }
                    else
                    {
                        Point[] mScenePs = GetScenePos(false);
                        // Other auto-wrap sizing wraps the caption to the current shape width
                        // minus 2.
                        textSize = Diagram.MeasureString(TextMeta, mianText, mScenePs[1].X - mScenePs[0].X - 2);
                    }
                }
                else
                {
                    textSize = Diagram.MeasureString(TextMeta, mianText, double.PositiveInfinity);
                }
            }
            else
            {
                if (AutoWrap)
                {
                    if (type == OptimalSizeType.DragPoint)
                    {
                        // In fixed-size wrapping during a point drag, a zero cWidth keeps
                        // MinSize's width with the one-line height. Any other cWidth uses MinSize
                        // outright.
                        if (cWidth == 0)
                        {
                            Size w = Diagram.MeasureString(TextMeta, mianText, double.PositiveInfinity);
                            textSize = new Size(MinSize.Width, w.Height);
                        }
                        else
                        {
                            textSize = MinSize;
                        }
                    }
                    else if (type == OptimalSizeType.DragUp)
                    {
                        Point[] mScenePs = GetScenePos(false);
                        textSize = Diagram.MeasureString(TextMeta, mianText, mScenePs[1].X - mScenePs[0].X - 2);
                    }
                    else
                    {
                        Point[] mScenePs = GetScenePos(false);
                        textSize = Diagram.MeasureString(TextMeta, mianText, mScenePs[1].X - mScenePs[0].X - 2);
                    }
                }
                else
                {
                    // Fixed size without wrapping uses MinSize during a point drag, and the
                    // current width minus 2 with the measured height on a drag-up. Otherwise the
                    // caption is measured on one unbounded line.
                    if (type == OptimalSizeType.DragPoint)
                        textSize = MinSize;
                    else if (type == OptimalSizeType.DragUp)
                    {
                        textSize = Diagram.MeasureString(TextMeta, mianText, double.PositiveInfinity);
                        textSize = new Size(Size.Width - 2, textSize.Height);
                    }
                    else
                        textSize = Diagram.MeasureString(TextMeta, mianText, double.PositiveInfinity);
                }
            }
            double textWidth = 0;//图片与左边的距离 + 图片与文本的距离
            //当构造型是图片或图标时
            if (Stereotype.VisibleStyle == StereotypeVisibleStyle.Icon
                            || Stereotype.VisibleStyle == StereotypeVisibleStyle.IconAndText)
            {
                // Icon styles take 17 units, the 16-unit icon plus a 1-unit gap. The width is
                // added when the shape grows to fit and taken away when the shape has a fixed
                // size.
                textWidth = 17;
            }
            double mainTextWidth = textSize.Width;
            if (AutoResize)
                mainTextWidth += textWidth;
            else
                mainTextWidth -= textWidth;
            return new Size(mainTextWidth, textSize.Height);
        }
        protected override void SetFormattedTextMaxSizeWhenDragUp()
        {
            // The main label's formatted text is only enlarged, never shrunk. It is reformatted
            // centred when the drag-up size beats the current size in either dimension.
            Size s = GetOptimalMainTextSize(OptimalSizeType.DragUp);
            Size f = TextMeta.GetTextMetaSize(true);
            if (s.Width > f.Width || s.Height > f.Height)
                TextMeta.SetFormattedText(s.Width, s.Height, TextAlignment.Center);
        }
        /// <summary>
        ///   获得当前构造型中其他类型文本的大小(初始化状态下只有构造型的文本不返回大小)
        /// </summary>
        protected virtual Size GetMainOtherTextSize()
        {
            // Subclasses override this to reserve space for extra text. The default adds nothing.
            return ExtendClass.Empty(this.Size);
        }

        //获得总大小，根据当前样式
        //若样式为文本或是图标,那么就需要加上图标或文本的大小，同时，名字与构造型之间需要加上一个1的边距
        //若文本名字为空，那么总大小与构造型的大小一样
        private Size GetTotalSize(Size stereotypeSize, Size captionSize, Size consAndTagSize, Size otherSize)
        {
            // Icon styles widen the stereotype row by the 16-unit icon and a 1-unit gap.
            if (Stereotype.VisibleStyle == StereotypeVisibleStyle.IconAndText ||
                Stereotype.VisibleStyle == StereotypeVisibleStyle.Icon)
                stereotypeSize = new Size(stereotypeSize.Width + 1 + 16, stereotypeSize.Height);
            //SetOptimalStereotypeSize时，调用该方法只有名称时, captionSize为空
            double topWidth = 0;
            if (Stereotype.Names.IsEmpty())
            {
                // Without stereotype names, the stereotype and caption widths add together. With
                // names, the wider of the two is used.
                topWidth = stereotypeSize.Width + captionSize.Width;
            }
            else
            {
                topWidth = Math.Max(stereotypeSize.Width, captionSize.Width);
            }
            double totalWidth = Math.Max(topWidth, consAndTagSize.Width);
            // Height starts at 1, and each non-empty part adds its height plus 1. Example:
            // stereotype 57x12, caption 50x14, no other parts gives height 29 and width 57 + 2 =
            // 59.
            double totalHeight = 1;
            if (stereotypeSize != ExtendClass.EmptySize)
            {
                totalHeight += stereotypeSize.Height + 1;
            }
            if (captionSize != ExtendClass.EmptySize)
            {
                totalHeight += captionSize.Height + 1;
            }
            if (consAndTagSize != ExtendClass.EmptySize)
            {
                totalHeight += consAndTagSize.Height + 1;
            }
            if (otherSize != ExtendClass.EmptySize)
            {
                totalHeight += otherSize.Height + 1;
            }
            return new Size(totalWidth + 2, totalHeight);
        }

        #endregion

        #region 其他
        //边线的点发生改变时调用
        //边线的点可以在拖拉时，也可以是保存后重加载
        protected override void BorderPointChanged(Point[] oldPs, Point[] newPs)
        {
            base.BorderPointChanged(oldPs, newPs);
            // Connector ends are only corrected when the flag is on, both point arrays exist with
            // the same count, and the bounding size changed. A plain move leaves the lines alone.
            if (AllowAdjustConnLineWhenBorderChanged && oldPs != null && newPs != null && oldPs.Length == newPs.Length && !IsSampleSize(oldPs, newPs))
                AdjustConnLineWhenBorderChanged();
            //更改端口文本
            var prots = GetAttachAllElement().Where(s => s is IPort).ToList();
            if (prots.Count > 0)
                ProcessPortTextBorderPoint(prots);

            // For a fixed-size shape that wraps its text, the labels are re-laid-out, and the main
            // text is reformatted to the new shape size. In this branch AutoResize is false, so
            // the alignment is Left.
            if (!AutoResize && AutoWrap)
            {
                ResetAllTextMetasBorderPoints(Diagram, true);
                Size s = Size;
                TextMeta.SetFormattedText(s.Width, s.Height, AutoResize ? TextAlignment.Center : TextAlignment.Left);
            }
        }

        /// <summary>
        ///   判断两组点组成的矩形是否一致
        /// </summary>
        private bool IsSampleSize(Point[] oldPs, Point[] newPs)
        {
            // Compares only the widths and heights of the bounding rectangles, not their
            // positions.
            return oldPs.GetRect().Size == newPs.GetRect().Size;
        }

        //这里只用来处理端口的文本边界点调整
        public void ProcessPortTextBorderPoint(List<IShape> ports)
        {
            // Nothing is done while the diagram is running an undo command.
            if (Diagram.IsOperatingUndoCommand) return;
            // Every element in the list is cast to ShapeMeta, so an element of another type throws
            // InvalidCastException. Each port's own current scene points are sent to
            // Diagram.UpdateBorderPoints.
            foreach (ShapeMeta item in ports)
            {
                Diagram.UpdateBorderPoints(item, item.GetScenePos(false));
            }
        }

        //当边线发生改变时，需要调整与之相关的自动调整线段
        private void AdjustConnLineWhenBorderChanged()
        {
            Point[] ps = GetScenePos(false);
            List<ILine> ls = GetLines();
            foreach (ILine l in ls)
            {
                // Only rectangular connectors are corrected. The endpoint taken is Start when this
                // shape is the line's source, and End otherwise.
                if (l.LineType != LineType.Rectangular)
                    continue;
                IEndPoint point;
                if (l.GetSourceElement() == this)
                    point = l.Start;
                else
                    point = l.End;
                bool adjust = false;
                Point newPt = point.GetCrossPoint(false, false);
                // Borders numbered 0 and 2 are treated as running along X, and the others along Y.
                // A crossing point past either end of its edge has its Distance clamped to 0 or to
                // the edge length. Example: edge from X 100 to 200 and crossing at X 230 gives
                // Distance 100.
                if (point.BorderNo == 0 || point.BorderNo == 2)
                {
                    if (newPt.X < ps[0].X)
                    {
                        Diagram.UpdateValue(l, point, "Distance", 0);
                        adjust = true;
                    }
                    else if (newPt.X > ps[1].X)
                    {
                        Diagram.UpdateValue(l, point, "Distance", ps[1].X - ps[0].X);
                        adjust = true;
                    }
                }
                else
                {
                    if (newPt.Y < ps[0].Y)
                    {
                        Diagram.UpdateValue(l, point, "Distance", 0);
                        adjust = true;
                    }
                    else if (newPt.Y > ps[3].Y)
                    {
                        Diagram.UpdateValue(l, point, "Distance", ps[3].Y - ps[0].Y);
                        adjust = true;
                    }
                }
                if (adjust)
                {
                    // After clamping, the line re-routes around the endpoint, and the endpoint's
                    // cached point is reset to the empty point.
                    l.RevisePoint(point);
                    point.SetPoint(ExtendClass.EmptyPoint, false);
                }
            }
        }
        //当查找构造型发生改变时，请执行该方法
        public override void OnStereotypeNameChanged(string[] oldNames, string[] newNames)
        {
            base.OnStereotypeNameChanged(oldNames, newNames);

            // A changed stereotype name changes the stereotype row size, so the shape is resized
            // through the base optimal-size routine.
            base.SetOptimalSize(SetSizeType.None);
        }

        public override void OnStereotypeVisTypeChanged(StereotypeVisibleStyle type)
        {
            base.OnStereotypeVisTypeChanged(type);
            // A change in stereotype style moves every label, so each one rebuilds its
            // formatted-text border points.
            foreach (var textMeta in GetAllTextMeta())
            {
                //重置格式文本边框点
                textMeta.ResetFormBorderPoints(true);
            }
        }

        #endregion

        #region 记录信息

        /// <summary>
        ///  创建形状的文本附着元素
        /// </summary>
        /// <param name="businessID">文本业务ID</param>
        /// <param name="name">文本名</param>
        /// <param name="text">文本内容</param>
        /// <param name="type">文本的类型</param>
        /// <param name="isFormatDesc">是否格式化描述</param>
        /// <param name="callCreatedEvent">是否触发创建完时的事件</param>
        /// <param name="dics">需要附加到左键时的属性集合</param>
        protected ITextMeta CreateTextElement(string businessID, string name, string text, TextMetaType type, bool isFormatDesc, bool callCreatedEvent, Dictionary<string, object> dics = null)
        {
            // Returns null when the shape has no diagram, so callers must handle a missing label.
            if (Diagram == null)
                return null;
            if (dics == null)
                dics = new Dictionary<string, object>();
            // A non-empty business ID is added to the property dictionary. Dictionary.Add throws
            // if the caller's dictionary already has a BusinessID key.
            if (!string.IsNullOrEmpty(businessID))
                dics.Add(nameof(ITextMeta.BusinessID), businessID);
            // Labels are always created at the Center standard point, which is what the TextMeta
            // getter searches for.
            ITextMeta meta = Diagram.CreateAttachText(this, null, name, text, type, StandardPointType.Center, isFormatDesc, callCreatedEvent, dics);
            return meta;
        }

        protected override void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            // Constraint and hyperlink-image updates are handled here, and every other update type
            // goes to the base class.
            if (content.UpdateType == StereotypeUpdateType.Constraint)
            {
                //更新构造型约束
                UpdateConstraint(dgm, textMetas, content);
            }
            else if (content.UpdateType == StereotypeUpdateType.HyperlinkImage)
            {
                UpdayteHyperlinkImage(dgm, content);
            }
            else
            {
                base.UpdatePropertyValue(dgm, textMetas, content);
            }
        }

        /// <summary>
        ///   当属性类型是构造型时，更新构造型
        /// </summary>
        /// <param name="dgm">图元模型</param>
        /// <param name="textMetas">文本标签数组</param>
        /// <param name="item">用于修改的属性</param>
        private void UpdateConstraint(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            // Only the first property item is used, and an empty item list does nothing.
            if (content.Items.Count == 0)
                return;
            PropertyItem item = content.Items[0];
            if (dgm != null)
            {
                UpdateConstraintWhenHaveDgm(dgm, item);
            }
            else
            {
                UpdateConstraintWhenNoHaveDgm(textMetas, item);
            }
        }

        //当形状有图元模型时，更新构造型
        private void UpdateConstraintWhenHaveDgm(IDiagram dgm, PropertyItem item)
        {
            // The first constraint label found, visible or not, is the one updated or deleted.
            ITextMeta constraintMeta = GetAllTextMeta().FirstOrDefault(s => s.TextType == TextMetaType.Constraint);
            if (item.OperType == OperType.Delete)
            {
                if (constraintMeta != null)
                {
                    dgm.RemoveElement(new IElement[] { constraintMeta });
                }
            }
            else
            {
                if (constraintMeta == null)
                {
                    Dictionary<string, object> dics = new();
                    // A new constraint label is right-aligned, edited right-aligned, and has no
                    // focus border.
                    dics.Add(nameof(constraintMeta.HorAlign), StringAlignment.Far);
                    dics.Add(nameof(constraintMeta.EditAlign), HorizontalAlignment.Right);
                    dics.Add(nameof(ITextMeta.AllowDrawFocusBorder), false);
                    constraintMeta = CreateTextElement(null, item.Name, item.Text, TextMetaType.Constraint, false, true, dics);
                }
                else
                {
                    // Null name or text is stored as an empty string, so the diagram update never
                    // receives null.
                    string name = string.IsNullOrEmpty(item.Name) ? "" : item.Name;
                    string text = string.IsNullOrEmpty(item.Text) ? "" : item.Text;
                    dgm.UpdateValue(constraintMeta, new string[] { nameof(ITextMeta.Name), nameof(ITextMeta.Text) }, new object[] { name, text });
                }
                // Ports skip the resize and label re-layout that follow a constraint change.
                if (this is not Port)
                {
                    base.SetOptimalSize(SetSizeType.None);
                    ResetAllTextMetasBorderPoints(dgm, true);
                }
            }
        }

        //当形状没有图元模型时，更新构造型
        private void UpdateConstraintWhenNoHaveDgm(ITextMeta[] textMetas, PropertyItem item)
        {
        }

        private void UpdayteHyperlinkImage(IDiagram dgm, BusinessUpdateContent content)
        {
            // Only an update with exactly one item is applied. Any other count leaves the image
            // unchanged.
            if (content.Items.Count == 1)
            {
                string str = content.Items[0].Text;
                Bitmap image = null;

                // Non-empty text is converted to a bitmap with CommonFun.ToImage, and empty text
                // clears the image. The value is set through dgm.UpdateValue, not the property
                // directly.
                if (!string.IsNullOrEmpty(str))
                {
                    image = CommonFun.ToImage(str);
                }
                else
                {
                    image = null;
                }
                dgm.UpdateValue(this, nameof(HyperlinkImage), image);
            }
        }
        /// <summary>
        ///   更新标记值
        /// </summary>
        /// <param name="dgm">图元模型</param>
        /// <param name="textMetas">属性标签</param>
        /// <param name="item">用于修改的属性</param>
        protected override void UpdateTagValue(IDiagram dgm, ITextMeta[] textMetas, PropertyItem item)
        {
            bool needResetBorder = false;
            ITextMeta tagValueMeta = GetAllTextMeta().FirstOrDefault(s => s.TextType == TextMetaType.TagValue);
            if (tagValueMeta == null)
            {
                // A missing tag-value label is only created for a non-delete update with non-empty
                // text. Otherwise there is nothing to remove or update.
                if (!string.IsNullOrEmpty(item.Text) && item.OperType != OperType.Delete)
                {
                    Dictionary<string, object> dics = new();
                    // New tag-value labels are right-aligned, cannot be edited or deleted by the
                    // user, and have no drag border.
                    dics.Add("HorAlign", StringAlignment.Far);
                    dics.Add("AllowDrawDragBorder", false);
                    dics.Add("AllowToEdit", false);
                    dics.Add("AllowDelete", false);
                    tagValueMeta = CreateTextElement(item.BusinessID, item.Name, item.Text, TextMetaType.TagValue, item.IsFormatDescrible, true, dics);
                    needResetBorder = true;
                }
            }
            else
            {
                if (item.OperType == OperType.Update)
                {
                    // A formatted description replaces FormatDescribe. Otherwise name and text are
                    // replaced, with null stored as an empty string.
                    if (item.IsFormatDescrible)
                    {
                        dgm.UpdateValue(tagValueMeta, nameof(ITextMeta.FormatDescribe), item.Text);
                    }
                    else
                    {
                        string name = string.IsNullOrEmpty(item.Name) ? "" : item.Name;
                        string text = string.IsNullOrEmpty(item.Text) ? "" : item.Text;
                        dgm.UpdateValue(tagValueMeta, new string[] { nameof(ITextMeta.Name), nameof(ITextMeta.Text) }, new object[] { name, text });
                    }
                    // The label's border points are rebuilt and its formatted text is cleared so
                    // it is measured again. The cast assumes the concrete TextMeta class and
                    // throws for any other ITextMeta.
                    tagValueMeta.ResetFormBorderPoints(true);
                    ((MelveRel.DiagramMap.Core.Model.Text.TextMeta)tagValueMeta).FormattedText = null;
                    needResetBorder = true;
                }
                else if (item.OperType == OperType.Delete)
                {
                    // Tag labels are created with AllowDelete false, so it is switched on first,
                    // or the removal would be refused.
                    tagValueMeta.AllowDelete = true;
                    dgm.RemoveElement(new IElement[] { tagValueMeta });
                    needResetBorder = true;
                }
            }
            // The shape is resized after every tag update, even when nothing changed. Label
            // re-layout runs only when a label was created, changed or removed.
            base.SetOptimalSize(SetSizeType.None);
            if (needResetBorder)
                ResetAllTextMetasBorderPoints(dgm, true);//此处调用了文本的ResetFormBorderPoints,且本身也需要调用
        }
        #endregion

        #region 保存重载
        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);

            // Templates also save the main label's own data under a nested textMeta entry.
            if (isTemplate)
            {
                EntityDefinition mainTxtEd = new EntityDefinition("textMeta", "textMeta");
                entities.Add(mainTxtEd);
                TextMeta.WriteValueTo(mainTxtEd.Entities, isTemplate);
            }

            //记录超链图标
            if (HyperlinkImage != null)
            {
                // The hyperlink icon is saved as PNG base64 under hyperlinkImg, and skipped when
                // the conversion returns null.
                string str = CommonFun.ToBase64(HyperlinkImage, CommonFun.BitmapFormat.Png);
                if (str != null)
                    entities.Add(new EntityDefinition("hyperlinkImg", str));
            }
            // allowChanged is written only when the flag is false. A missing entry on load keeps
            // whatever value the property already has.
            if (!AllowChangeBorderByTextChanged)
            {
                entities.Add(new EntityDefinition("allowChanged", AllowChangeBorderByTextChanged.ToString()));
            }
            AddEntityDefinitionToStereotypeNode(entities);
            // The picture rectangle is saved as X,Y,Width,Height, joined with commas.
            entities.Add(new EntityDefinition("imgRc", ImgRc.X + "," + ImgRc.Y + "," + ImgRc.Width + "," + ImgRc.Height));
        }

        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);

            // The nested main label data is read only for templates and only when a diagram
            // exists, because the TextMeta getter needs the diagram to find the label.
            if (isTemplate && Diagram != null)
            {
                CommonFun.ReadValueFrom(entities, "textMeta", ed =>
                {
                    TextMeta.ReadValueFrom(ed.Entities, isTemplate);
                }, !isTemplate);
            }

            CommonFun.ReadValueFrom(entities, "hyperlinkImg", ed =>
            {
                if (!string.IsNullOrEmpty(ed.Value))
                {
                    // An empty saved value leaves the current hyperlink image in place.
                    HyperlinkImage = CommonFun.ToImage(ed.Value);
                }
            }, !isTemplate);

            CommonFun.ReadValueFrom(entities, "allowChanged", ed =>
            {
                bool allow = false;
                // A value that cannot be parsed gives false.
                bool.TryParse(ed.Value, out allow);
                AllowChangeBorderByTextChanged = allow;
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "imgRc", ed =>
            {
                string[] ss = ed.Value.Split(',');
                // Any entry without exactly four parts is ignored. A part that cannot be parsed
                // becomes 0.
                if (ss.Length == 4)
                {
                    double x = 0, y = 0, w = 0, h = 0;
                    double.TryParse(ss[0], out x);
                    double.TryParse(ss[1], out y);
                    double.TryParse(ss[2], out w);
                    double.TryParse(ss[3], out h);
                    // The field is written directly, not through ImgRc, so loading does not start
                    // the business-store calls in its setter.
                    m_imgRc = new Rect(x, y, w, h);
                }
            }, !isTemplate);
        }

        //写入构造型node节点
        private void AddEntityDefinitionToStereotypeNode(EntityDefinition.Collection entities)
        {
            // Shapes still being created write no stereotype rectangle.
            if (ElementState == ElementState.Creating)
                return;
            bool flg = false;
            // Only styles that show stereotype text record a rectangle. Styles not listed in the
            // switch also leave the flag false.
            switch (Stereotype.VisibleStyle)
            {
                case StereotypeVisibleStyle.IconAndText:
                case StereotypeVisibleStyle.TextOnly:
                case StereotypeVisibleStyle.ShapeImageAndText:
                    flg = true;
                    break;
                case StereotypeVisibleStyle.Icon:
                case StereotypeVisibleStyle.ShapeImage:
                case StereotypeVisibleStyle.DoNotDisplay:
                    flg = false;
                    break;
            }
            if (flg)
            {
                Point[] scenePs = GetScenePos(false);
                Rect rect = ExtendClass.EmptyRect;
                if (!Stereotype.Names.IsEmpty() && !scenePs.IsEmpty() && Diagram != null)
                {
                    rect = GetStereotypeTextRectangle(Diagram, scenePs);
                    // Looks up the stereotype entry through CommonFun.ReadValueFrom and appends a
                    // rect child holding the stereotype text rectangle as X,Y,Width,Height.
                    CommonFun.ReadValueFrom(entities, "stereotype", ed =>
                    {
                        string rectValue = rect.X + "," + rect.Y + "," + rect.Width + "," + rect.Height;
                        ed.Entities.Add(new EntityDefinition("rect", rectValue));
                    }, false);
                }
            }
        }
        #endregion

        #region 其他功能

        /// <summary>
        ///   设置文本是否显示
        /// </summary>
        /// <param name="visible">是否显示</param>
        public void SetTextVisible(bool visible)
        {
            if (TextMeta != null)
            {
                // The diagram update is skipped when visibility already matches.
                if (TextMeta.Visible != visible)
                {
                    Diagram.UpdateValue(TextMeta, nameof(ITextMeta.Visible), visible);
                }
            }
        }
        #endregion

        #region 位置改变
        /// <summary>
        ///   移动完成
        /// </summary>
        /// <param name="ps">场景坐标点数组</param>
        /// <param name="moveh">水平移动距离</param>
        /// <param name="movev">垂直移动距离</param>
        public override void MoveComplete(MovedElement movElem)
        {
            base.MoveComplete(movElem);
            // After a resize by point drag, the shape is refitted, its labels are re-laid-out, and
            // each label's formatted text is redone to its own box, centred.
            if (movElem.IsMovePoint())
            {
                //文本需要拉回来
                SetOptimalSize(movElem.NewPoints.ToArray());
                ResetAllTextMetasBorderPoints(Diagram);
                foreach (var item in GetAllTextMeta())
                {
                    Point[] ps = item.GetScenePos(false);
                    // Each label's box runs from point 0 to point 1 in width and from point 0 to
                    // point 2 in height.
                    item.SetFormattedText(ps[1].X - ps[0].X, ps[2].Y - ps[0].Y, TextAlignment.Center);
                }
            }
        }

        /// <summary>
        ///   设置图形的新边框 
        /// </summary>
        /// <param name="dgm">图元模型</param>
        /// <param name="ps">场景坐标点数组</param>
        private void SetOptimalSize(Point[] ps)
        {
            // When ps equals the current scene points, they go through Diagram.UpdateBorderPoints
            // inside a single Begin/EndCommandSet pair.
            bool flg = CommonFun.Equal(ps, GetScenePos(false));
            if (flg)
            {
                Diagram.BeginCommandSet();
                Diagram.UpdateBorderPoints(this, ps);
                Diagram.EndCommandSet();
            }
        }
        #endregion

        #region 属性构造
        public ShapeMeta() { }
        #endregion
    }
}
