/*
 * Draws mock user-interface widgets as diagram elements: a window frame with a caption bar and
 * close, maximize and minimize glyphs, a group box, a label, single- and multi-line text fields,
 * and a panel. Each constructor sets default size and colours, and the base classes call the
 * overrides for drawing, text placement, hit testing, saving and loading, and property updates. In
 * SimFrame the caption rectangle built from scene positions feeds both header drawing and the body
 * rectangle, while the two button flags drive drawing, persistence and property updates. The
 * frame, group box and panel answer hit tests only in design mode.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Model.Text;
using Avalonia;
using Avalonia.Media;
using System;

namespace MelveRel.DiagramMap.GarleRen.Element.UI
{
    public class SimFrame : BaseUI
    {
        /// <summary>
        /// 按钮边长
        /// </summary>
        int _buttonLength = 8;

        /// <summary>
        /// 窗口右部标识距离
        /// </summary>
        int _toRight = 12;

        /// <summary>
        /// 按钮之间的间距
        /// </summary>
        int _buttonInterval = 25;

        /// <summary>
        /// 可视可最小化按钮
        /// </summary>
        bool m_visMinBox = true;

        /// <summary>
        /// 可视可最大化按钮
        /// </summary>
        bool m_visMaxBox = true;

        /// <summary>
        /// 标题头高度
        /// </summary>
        int m_frameHeight = 30;

        /// <summary>
        /// 标题距左部的距离
        /// </summary>
        int _txtToLeft = 10;

        /// <summary>
        /// 标题头颜色
        /// </summary>
        Color m_captionColor = Color.FromRgb(75, 120, 187);

        /// <summary>
        /// Built from m_captionColor on the first read of CaptionBrush and reused for every later
        /// draw.
        /// </summary>
        Brush m_captionBrush = null;

        /// <summary>
        /// The setter only stores the flag, and DrawFrameHeader reads it on the next draw;
        /// UpdatePropertyValue passes this property's name as a string to dgm.UpdateValue.
        /// </summary>
        public bool VisibleMaxBox
        {
            get { return m_visMaxBox; }
            set
            {
                if (m_visMaxBox != value)
                {
                    m_visMaxBox = value;
                }
            }
        }

        public bool VisibleMinBox
        {
            get { return m_visMinBox; }
            set
            {
                if (m_visMinBox != value)
                {
                    m_visMinBox = value;
                }
            }
        }

        public IBrush CaptionBrush
        {
            get
            {
                if (m_captionBrush == null) m_captionBrush = new SolidColorBrush(m_captionColor);
                return m_captionBrush;
            }
        }

        /// <summary>
        /// Both fill colours are equal, so the body looks solid whatever the fill mode; the minimum
        /// size of 150x50 stays above the 30-unit caption height.
        /// </summary>
        public SimFrame()
            : base()
        {
            this.DefaultWidth = 500;
            this.DefaultHeight = 300;
            FillPattern.FillColor1 = Color.FromRgb(247, 247, 247);
            FillPattern.FillColor2 = Color.FromRgb(247, 247, 247);
            BorderPattern.LineColor = Color.FromRgb(160, 160, 160);
            MinSize = new Size(150, 50);
        }

        /// <summary>
        /// Order matters: a white background when fill is off, then the base shape, then the
        /// caption bar on top, and the title text last so it sits above the caption fill.
        /// </summary>
        protected override void DrawShape(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            if (!FillPattern.IsFill)
            {
                FillShapeWhenNoIsFill(context, screenPs);
            }
            base.DrawShape(context, dgm, screenPs);

            var headerRc = GetCaptionRectangle();

            DrawFrameHeader(context, dgm, headerRc);

            this.DrawText(context, dgm);
        }

        /// <summary>
        /// With no points nothing is drawn; otherwise the bounding rectangle of the points is
        /// filled white.
        /// </summary>
        static void FillShapeWhenNoIsFill(DrawingContext graphics, Point[] screenPs)
        {
            if ((screenPs == null) || (screenPs.Length == 0))
                return;
            graphics.FillRectangle(Brushes.White, GeoToolkit.GetRect(screenPs));
        }

        /// <summary>
        /// headerRc is in scene coordinates, so every rectangle and point is converted through dgm
        /// before drawing.
        /// </summary>
        void DrawFrameHeader(DrawingContext graphics, IDiagram dgm, Rect headerRc)
        {
            var rc = dgm.GetDiagramRectangle(new Rect(headerRc.X, headerRc.Y, headerRc.Width, headerRc.Height));
            // Shrinks the caption by 1 on each side so its fill stays inside the element border.
            rc.Inflate(-1);
            graphics.FillRectangle(CaptionBrush, rc);
            // Close button position, e.g. header from X 0 to 500: x = 500 - 12 - 8 = 480, and y =
            // top + (30 - 8) / 2 = top + 11 in integer division, which centres the 8-unit square
            // in the caption.
            double x = headerRc.Right - _toRight - _buttonLength, y = headerRc.Top + (m_frameHeight - _buttonLength) / 2;

            //画Close按钮
            Point pt1 = new Point(x, y);
            // pt1 and pt2 are opposite corners of the close square; the second line from pt3 to
            // pt4 joins the other two corners, giving an X.
            Point pt2 = new Point(pt1.X + _buttonLength, y + _buttonLength);
            Point dr1 = dgm.GetDiagramPtByScenePt(pt1);
            Point dr2 = dgm.GetDiagramPtByScenePt(pt2);
            
            graphics.DrawLine(Pens.White, dr1, dr2);

            Point pt3 = new Point(pt1.X, pt2.Y);
            Point pt4 = new Point(pt2.X, pt1.Y);
            Point dr3 = dgm.GetDiagramPtByScenePt(pt3);
            Point dr4 = dgm.GetDiagramPtByScenePt(pt4);

            graphics.DrawLine(Pens.White, dr3, dr4);

            //画最大化按钮
            x -= _buttonLength + _buttonInterval;
            // x has already moved 33 units left of the close button, e.g. 447. It moves again only
            // when the maximize box is drawn, so a hidden maximize box lets the minimize glyph
            // take its slot (447 instead of 414).
            if (m_visMaxBox)
            {
                Rect sr = dgm.GetDiagramRectangle(new Rect(x, y, _buttonLength, _buttonLength));
                graphics.DrawRectangle(Pens.White, sr);
                x -= _buttonLength + _buttonInterval;
            }

            //画最小化按钮
            if (m_visMinBox)
            {
                // Minimize is a horizontal line across the square's vertical middle, y + 4 for an
                // 8-unit button.
                Point pt5 = new Point(x, y + (_buttonLength / 2));
                Point pt6 = new Point(x + _buttonLength, pt5.Y);
                Point dr5 = dgm.GetDiagramPtByScenePt(pt5);
                Point dr6 = dgm.GetDiagramPtByScenePt(pt6);

                graphics.DrawLine(Pens.White, dr5, dr6);
            }
        }

        /// <summary>
        /// The title starts 17 units from the left when the stereotype is shown beside the name or
        /// in the name panel, otherwise 10. Its width is never more than half the element width.
        /// </summary>
        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            bool vis = Stereotype.VisibleStyle == StereotypeVisibleStyle.Outside_ElementName || Stereotype.VisibleStyle == StereotypeVisibleStyle.NamePanel;
            Point[] p = GetScenePos(false);
            double x = p[0].X + (vis ? 17 : _txtToLeft);
            // Empty text gets a fixed 15-unit box with y = top + (30 - 15) / 2 = top + 7 in
            // integer division.
            if (string.IsNullOrEmpty(txtElem.Text))
            {
                double y = p[0].Y + (m_frameHeight - 15) / 2;
                var txtRc = new Rect(x, y, (p[1].X - p[0].X) / 2, 15);
                return txtRc;
            }
            var sz = dgm.MeasureString(txtElem.Text, txtElem.FontPattern);
            // Centres the measured height in the caption, e.g. height 16 gives top + 7.
            double y1 = p[0].Y + (m_frameHeight - sz.Height) / 2;

            // Element width 500 and measured width 300 give min(301, 250) = 250.
            var txtRc1 = new Rect(x, y1, Math.Min(sz.Width + 1, (p[1].X - p[0].X) / 2), sz.Height);//绘制界面 + 1
            return txtRc1;
        }

        /// <summary>
        /// The width spans the first two scene points; the height is always the fixed caption
        /// height, not the element height.
        /// </summary>
        internal Rect GetCaptionRectangle()
        {
            Point[] p = GetScenePos(false);
            var rect = new Rect(p[0].X, p[0].Y, p[1].X - p[0].X, m_frameHeight);
            return rect;
        }

        /// <summary>
        /// Moves the top to the caption bottom and subtracts the caption height, so top and height
        /// shift together and the bottom edge stays put.
        /// </summary>
        internal Rect GetBodyRectangle()
        {
            var rect = GetSceneRectangle();
            var header = GetCaptionRectangle();
            
            rect = rect.WithY(header.Bottom);
            rect = rect.WithHeight(rect.Height - header.Height);
            return rect;
        }

        /// <summary>
        /// The flags follow the base entries as bool.ToString text under keys that ReadValueFrom
        /// looks up.
        /// </summary>
        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            entities.Add(new EntityDefinition("visMaxBox", m_visMaxBox.ToString()));
            entities.Add(new EntityDefinition("visMinBox", m_visMinBox.ToString()));
        }

        /// <summary>
        /// A value bool.TryParse rejects leaves the current flag unchanged.
        /// </summary>
        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            CommonFun.ReadValueFrom(entities, "visMaxBox", ed =>
            {
                bool v;
                if (bool.TryParse(ed.Value, out v))
                    m_visMaxBox = v;
            }, !isTemplate);

            CommonFun.ReadValueFrom(entities, "visMinBox", ed =>
            {
                bool v;
                if (bool.TryParse(ed.Value, out v))
                    m_visMinBox = v;
            }, !isTemplate);
        }

        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);
            // White title text contrasts with the blue caption fill.
            TextMeta.FontPattern.FontColor = Colors.White;
        }

        /// <summary>
        /// An empty item list or any first item other than "0" means visible, e.g. "1" shows the
        /// box and "0" hides it. With a diagram the change goes through dgm.UpdateValue by property
        /// name; without one the property is set directly.
        /// </summary>
        protected override void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            if (content.UpdateType == CustomNodeUpdateType.FrameWindow_VisibleMaxBox 
                || content.UpdateType == CustomNodeUpdateType.FrameWindow_VisibleMinBox)
            {
                bool vis = content.Items.Count == 0 || content.Items[0].Text != "0";
                if (dgm != null)
                {
                    string name = content.UpdateType == CustomNodeUpdateType.FrameWindow_VisibleMaxBox ? "VisibleMaxBox" : "VisibleMinBox";
                    dgm.UpdateValue(this, name, vis);
                }
                else
                {
                    if (content.UpdateType == CustomNodeUpdateType.FrameWindow_VisibleMaxBox)
                        this.VisibleMaxBox = vis;
                    else
                        this.VisibleMinBox = vis;
                }
            }
            else
            {
                base.UpdatePropertyValue(dgm, textMetas, content);
            }
        }

        /// <summary>
        /// A non-empty icon rectangle keeps its y and size but moves to 1 unit right of the
        /// element's left edge; an empty one is returned unchanged.
        /// </summary>
        protected override Rect GetStereotypeIconRectangle(Point[] scenePs)
        {
            Rect rc = base.GetStereotypeIconRectangle(scenePs);
            if (rc != ExtendClass.EmptyRect)
            {
                double x = scenePs[0].X + 1;
                double y = rc.Y + 0;
                rc = new Rect(x, y, rc.Width, rc.Height);
            }
            return rc;
        }

        /// <summary>
        /// The passed type is ignored: the inner-top styles are replaced with Outside_ElementName,
        /// and any other style calls the base with Outside_ElementName.
        /// </summary>
        public override void OnStereotypeVisTypeChanged(StereotypeVisibleStyle type)
        {
            if (Stereotype.VisibleStyle == StereotypeVisibleStyle.InnerLeftTop || Stereotype.VisibleStyle == StereotypeVisibleStyle.InnerRightTop)
            {
                this.SetStereotypeVisibleStyle(StereotypeVisibleStyle.Outside_ElementName, false);
            }
            else
            {
                base.OnStereotypeVisTypeChanged(StereotypeVisibleStyle.Outside_ElementName);
            }
        }

        /// <summary>
        /// Outside design mode no hit test result is returned.
        /// </summary>
        public override HitTest OnHitTest(IDiagram dgm, Point scenePt, MouseState state)
        {
            if (dgm.DesignMode) return base.OnHitTest(dgm, scenePt, state);
            return null;
        }


        /// <summary>
        /// Only leaving design mode changes anything, turning the border white.
        /// </summary>
        public override void DesignModeChanged(bool designMode)
        {
            if (!designMode)
            {
                BorderPattern.LineColor = Colors.White;
            }
        }
    }

    /// <summary>
    /// 组合框节点
    /// </summary>
    public class SimGroupBox : BaseUI
    {
        /// <summary>
        /// m_toEdge insets the border from the sides and bottom; m_toTop sets the border top and
        /// the vertical centre of the caption text.
        /// </summary>
        int m_toEdge = 5;
        int m_toTop = 10;

        public override int DefaultWidth { get; set; } = 300;
        public override int DefaultHeight { get; set; } = 130;

        public SimGroupBox()
        {
            DefaultWidth = 300;
            DefaultHeight = 130;
            FillPattern.FillColor1 = Color.FromRgb(247, 247, 247);
            FillPattern.FillColor2 = Color.FromRgb(247, 247, 247);
            this.BorderPattern.LineColor = Color.FromRgb(170, 170, 170);
            AllowChangeBorderByTextChanged = false;
            //最小大小
            MinSize = new Size(150, 50);
        }

        /// <summary>
        /// The border starts 10 units below the top and is inset 5 units elsewhere. Points 0 to 300
        /// by 0 to 130 give a rectangle at (5, 10) that is 290 wide and 130 - 10 - 5 = 115 high,
        /// drawn unfilled with corner radius 3. The height uses screenPs[2].Y - screenPs[1].Y.
        /// </summary>
        protected override void DrawBorder(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            int edge = m_toEdge;
            int m_toTop = this.m_toTop;
            var rect = new Rect(screenPs[0].X + edge, screenPs[0].Y + m_toTop, screenPs[1].X - screenPs[0].X - edge * 2, screenPs[2].Y - screenPs[1].Y - m_toTop - edge);
            context.DrawRectangle(null, BorderPattern.Pen, rect, radiusX:3, radiusY:3);
        }

        /// <summary>
        /// The caption text box is filled with the element's own background colour, and
        /// GetTextMetaRectangle centres it on the border's top line.
        /// </summary>
        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);
            TextMeta.FillPattern.FillColor1 = Color.FromRgb(247, 247, 247);
            TextMeta.FillPattern.FillColor2 = Color.FromRgb(247, 247, 247);
            TextMeta.FillPattern.IsFill = true;
        }

        /// <summary>
        /// Only main text that is not null gets a rectangle. It starts 15 units from the left edge,
        /// and its width is the measured width + 1 capped at the element width minus 30, e.g. 300
        /// wide gives at most 270.
        /// </summary>
        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            if (txtElem.IsMainText && txtElem.Text != null)
            {
                var sz = dgm.MeasureString(txtElem.Text, txtElem.FontPattern);
                var sps = this.GetScenePos(false);
                var txtPos = new Point((int)sps[0].X + m_toEdge, (int)sps[0].Y + m_toTop);

                double w = sz.Width + 1;
                double mw = (sps[1].X - sps[0].X) - (m_toEdge * 3) * 2;
                w = Math.Min(w, mw);

                // Subtracting half the text height centres the text on the border top at m_toTop.
                return new Rect(sps[0].X + m_toEdge * 3, sps[0].Y + m_toTop - sz.Height / 2, w, sz.Height);
            }
            return ExtendClass.EmptyRect;
        }


        /// <summary>
        /// GroupBox_Visible shows or hides the caption text with the same "0" rule as SimFrame.
        /// Without a diagram the change applies only when exactly one text meta is passed.
        /// </summary>
        protected override void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            if (content.UpdateType == CustomNodeUpdateType.GroupBox_Visible)
            {

                bool vis = content.Items.Count == 0 || content.Items[0].Text != "0";
                if (dgm != null)
                {
                    dgm.UpdateValue(TextMeta, "Visible", vis);
                }
                else
                {
                    if (textMetas != null && textMetas.Length == 1)
                    {
                        textMetas[0].Visible = vis;
                    }
                }
            }
            else
            {
                base.UpdatePropertyValue(dgm, textMetas, content);
            }
        }

        public override HitTest OnHitTest(IDiagram dgm, Point scenePt, MouseState state)
        {
            if (dgm.DesignMode) return base.OnHitTest(dgm, scenePt, state);
            return null;
        }
    }

    /// <summary>
    /// 文本标签
    /// </summary>
    public class SimLabel : AloneText
    {
        /// <summary>
        /// The default and minimum size are both 40x16, and the text starts as "Label", left
        /// aligned and vertically centred.
        /// </summary>
        public SimLabel()
            : base()
        {
            DefaultWidth = 40;
            DefaultHeight = 16;
            SetText("", "Label", false);
            FillPattern.IsFill = true;
            
            FillPattern.FillColor1 = Color.FromRgb(247, 247, 247);
            FillPattern.FillColor2 = Color.FromRgb(247, 247, 247);
            HorAlign = StringAlignment.Near;
            VerAlign = StringAlignment.Center;
            EditAlign = Avalonia.Layout.HorizontalAlignment.Left;
            MinSize = new Size(40, 16);
        }

        /// <summary>
        /// Editing is allowed only outside design mode.
        /// </summary>
        public override void DesignModeChanged(bool designMode)
        {
            AllowToEdit = !designMode;
        }

        public override void LoadCompleted(IDiagram dgm)
        {
            base.LoadCompleted(dgm);
        }
    }

    /// <summary>
    /// 单行编辑框(文本框)
    /// </summary>
    public class SimTextField : AloneText
    {
        /// <summary>
        /// A fixed 80x16 single-line box with a white fill and a drawn border.
        /// </summary>
        public SimTextField()
            : base()
        {
            DefaultWidth = 80;
            DefaultHeight = 16;
            SetText("", "Text", false);
            BorderPattern.IsDraw = true;
            FillPattern.IsFill = true;
            FillPattern.FillColor1 = Color.FromRgb(255, 255, 255);
            FillPattern.FillColor2 = Color.FromRgb(255, 255, 255);
            HorAlign = StringAlignment.Near;
            VerAlign = StringAlignment.Center;
            EditAlign = Avalonia.Layout.HorizontalAlignment.Left;
            AutoResize = false;
            AutoWrap = false;
        }

        /// <summary>
        /// Set again after the base load step so the element ends loading fixed-size and unwrapped.
        /// </summary>
        public override void LoadCompleted(IDiagram dgm)
        {
            base.LoadCompleted(dgm);
            AutoResize = false;
            AutoWrap = false;
        }
    }

    /// <summary>
    /// 多行编辑框(文本域)
    /// </summary>
    public class SimTextArea : AloneText
    {
        /// <summary>
        /// A 200x100 box with white fill and grey border, its text aligned to the top left.
        /// </summary>
        public SimTextArea()
            : base()
        {
            DefaultWidth = 200;
            DefaultHeight = 100;
            BorderPattern.IsDraw = true;
            HorAlign = StringAlignment.Near;
            VerAlign = StringAlignment.Near;
            FillPattern.IsFill = true;
            FillPattern.FillColor1 = Color.FromRgb(255, 255, 255);
            FillPattern.FillColor2 = Color.FromRgb(255, 255, 255);
            BorderPattern.LineColor = Color.FromRgb(170, 170, 170);
        }

        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);
            // Dark grey text colour is applied once the element is created.
            FontPattern.FontColor = Color.FromRgb(42, 42, 42);
        }
    }

    /// <summary>
    /// 面板
    /// </summary>
    public class SimPanel : BaseUI
    {
        public SimPanel()
            : base()
        {
            FillPattern.FillColor1 = Color.FromRgb(247, 247, 247);
            FillPattern.FillColor2 = Color.FromRgb(247, 247, 247);
            BorderPattern.LineColor = Color.FromRgb(170, 170, 170);
        }

        /// <summary>
        /// Always returns an empty rectangle, so the panel gives its text no area.
        /// </summary>
        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            return ExtendClass.EmptyRect;
        }

        /// <summary>
        /// As in the frame, outside design mode no hit test result is returned.
        /// </summary>
        public override HitTest OnHitTest(IDiagram dgm, Point scenePt, MouseState state)
        {
            if (dgm.DesignMode) return base.OnHitTest(dgm, scenePt, state);
            return null;
        }
    }
}
