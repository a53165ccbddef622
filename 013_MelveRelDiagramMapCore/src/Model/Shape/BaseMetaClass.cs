/*
 * Draws and manages a rectangle shape made of a main text part with a stack of compartments below
 * it. Each compartment lists the text metas whose UpdateTypeID equals its TypeID, except the
 * compartment with type ID 262145, which is sized by the BaseMetaClass shapes attached inside it.
 * Drawing, hit testing, text placement and sizing each recompute the layout the same way: they
 * walk the visible compartments in array order from the bottom of the main part and add each one's
 * optimal height, so these paths must stay in step. Business updates enter through
 * UpdatePropertyValue, change compartments, text items or child shapes mostly through
 * Diagram.UpdateValue, and then reset the text positions and grow the border.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Text;
using System.Linq.Expressions;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using MelveRel.DiagramMap.Core.Core;
using Avalonia.Input;
using Avalonia.Input.Raw;

namespace MelveRel.DiagramMap.Core.Model.Shape
{
    public class BaseMetaClass : Rectangle, IShrinkage
    {
        #region 参数
        /// <summary>
        /// Created on first read of PartTextFont and used both to draw and to measure compartment
        /// names, so drawn and computed heights use the same font.
        /// </summary>
        private MelveRel.DiagramMap.Core.Common.FontPattern m_partTextFont;
        /// <summary>
        /// Side length of the square marks in scene units; GetSignRectangle puts left marks just
        /// outside the left edge and right marks starting at the right edge.
        /// </summary>
        private int m_signSize = 8;
        /// <summary>
        /// Vertical offset added below each mark's reference height, on top of the main text's top
        /// distance.
        /// </summary>
        private int m_toTop = 10;
        protected int m_imageSize = 16;
        /// <summary>
        /// Stays null until first read; the Compartments getter replaces null with an empty array,
        /// so callers can iterate without a null check.
        /// </summary>
        private Compartment[] m_compartments = null;
        private TextMetaIndexComparer m_textMetaComparer = null;
        /// <summary>
        /// True means compartments are drawn. Setting IsExtendState runs ExtendStateChanged on a
        /// real change, but ReadValueFrom writes this field directly and so skips that step.
        /// </summary>
        private bool m_isExtendState = true;
        /// <summary>
        /// When set, DrawBorder adds inner vertical lines and the text and split-line layout is
        /// inset by m_dis on both sides.
        /// </summary>
        private bool m_isActiveState = false;
        /// <summary>
        /// Inset in scene units used when the active state is on, for example the extra border
        /// lines sit 5 units inside each side edge.
        /// </summary>
        private int m_dis = 5;
        /// <summary>
        /// Master switch for the selection marks. Drawing and OnMouseUp check it, but OnHitTest
        /// does not.
        /// </summary>
        private bool m_visibleMark = true;
        private bool m_visLeftMainMark = true;
        private bool m_visLeftSecMark = true;
        private bool m_visRightMainMark = true;
        private bool m_visRightSecMark = true;
        /// <summary>
        /// Template parameter text built by UpdateTempParams by joining lines with CRLF. It is
        /// persisted as "tempParams" only when non-empty.
        /// </summary>
        private string m_templateParams = null;
        private bool m_stereotypePartConvert = false;
        /// <summary>
        /// Kind of business operation that the last mark click produced. MouseDownMark sets it,
        /// OnMouseUp reports it to the diagram and then resets it to None.
        /// </summary>
        private TriggerBusinessOperType m_operType = TriggerBusinessOperType.None;

        /// <summary>
        /// When true and the shape is attached to a BaseMetaClass parent, AddParentStructpartment
        /// pulls it into the parent's 262145 compartment, and the layout code counts it among the
        /// structure's children.
        /// </summary>
        public bool AllowAddedToParentStruct { get; set; } = true;
        /// <summary>
        /// When false, CorrectMovedDeltaPoint clamps whole-shape drags so that a child cannot leave
        /// its parent's structure rectangle.
        /// </summary>
        public bool AllowDagOutFromStruct { get; set; } = false;
        #endregion

        #region 属性
        public bool StereotypePartConvert
        {
            get { return m_stereotypePartConvert; }
            set { m_stereotypePartConvert = value; }
        }

        /// <summary>
        /// The setter does not lay anything out again; UpdateActiveState follows a change with
        /// ResetAllTextMetasBorderPoints so the text insets pick up the new m_dis.
        /// </summary>
        public bool IsActiveState
        {
            get { return m_isActiveState; }
            set
            {
                if (m_isActiveState != value)
                {
                    m_isActiveState = value;
                }
            }
        }

        /// <summary>
        /// Lazily created comparer that GetSecTextRectangle uses to sort a compartment's text metas
        /// into their vertical order.
        /// </summary>
        private TextMetaIndexComparer TextMetaComparer
        {
            get
            {
                if (m_textMetaComparer == null)
                    m_textMetaComparer = new TextMetaIndexComparer();
                return m_textMetaComparer;
            }
        }

        /// <summary>
        /// Owned by this shape (passed as the owner argument) and given a grey default colour of
        /// 128,128,128 for compartment names.
        /// </summary>
        public FontPattern PartTextFont
        {
            get
            {
                if (m_partTextFont == null)
                {
                    m_partTextFont = new FontPattern(this, null);
                    m_partTextFont.FontColor = Color.FromRgb(128, 128, 128);
                }
                return m_partTextFont;
            }
        }

        /// <summary>
        /// The array order is the vertical drawing order. AddCompartmentToMetaClass keeps the
        /// 262145 compartment last so structure children sit below every text compartment.
        /// </summary>
        public Compartment[] Compartments
        {
            get
            {
                if (m_compartments == null)
                    m_compartments = Array.Empty<Compartment>();
                return m_compartments;
            }
            set
            {
                m_compartments = value;
            }
        }

        /// <summary>
        /// Only a real change calls ExtendStateChanged, which shows or hides every compartment
        /// inside one command set.
        /// </summary>
        public bool IsExtendState
        {
            get { return m_isExtendState; }
            set
            {
                if (m_isExtendState != value)
                {
                    m_isExtendState = value;
                    ExtendStateChanged(m_isExtendState);
                }
            }
        }

        public bool VisibleMark
        {
            get { return m_visibleMark; }
            set
            {
                if (m_visibleMark != value)
                {
                    m_visibleMark = value;
                }
            }
        }

        public bool VisibleLeftMainMark
        {
            get { return m_visLeftMainMark; }
            set
            {
                if (m_visLeftMainMark != value)
                {
                    m_visLeftMainMark = value;
                }
            }
        }

        public bool VisibleLeftSecMark
        {
            get { return m_visLeftSecMark; }
            set
            {
                if (m_visLeftSecMark != value)
                {
                    m_visLeftSecMark = value;
                }
            }
        }

        public bool VisibleRightMainMark
        {
            get { return m_visRightMainMark; }
            set
            {
                if (m_visRightMainMark != value)
                {
                    m_visRightMainMark = value;
                }
            }
        }

        public bool VisibleRightSecMark
        {
            get { return m_visRightSecMark; }
            set
            {
                if (m_visRightSecMark != value)
                {
                    m_visRightSecMark = value;
                }
            }
        }

        /// <summary>
        /// Ture:创建结构组件
        /// </summary>
        public bool VisibleStruct { get; set; }
        #endregion

        /// <summary>
        /// When data is dragged onto this shape, DrawShape outlines this compartment's BigRect
        /// inflated by 2 instead of drawing the selection marks.
        /// </summary>
        public Compartment CurrCompartment { get; set; }

        public BaseMetaClass()
        {
            // Sets the distance to the edge of the attached element to 2 for every instance.
            ToAttachElemEdgeDistance = 2;
        }

        #region override void DrawShape(DrawingContext context, IDiagram dgm)
        protected override void DrawShape(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            // Compartment layout is computed in scene coordinates, so the screen points are
            // converted once here, and each helper converts back to diagram points before it
            // draws.
            base.DrawShape(context, dgm, screenPs);
            Point[] scenePs = dgm.GetScenePtsByDiagramPts(screenPs);

            // When the stereotype is shown as a shape image the compartments are not laid out at
            // all. A collapsed shape (IsExtendState false) also skips them.
            if (Stereotype.VisibleStyle != StereotypeVisibleStyle.ShapeImageAndText && Stereotype.VisibleStyle != StereotypeVisibleStyle.ShapeImage && IsExtendState)
            {
                // only shape stereotype can not hide compartment
                DrawCompartment(context, dgm, scenePs);
            }

            // The drop-target outline takes priority over the selection marks, and the marks
            // appear only when the diagram grants Update permission.
            if (IsDragingDataToAttachCurrent && CurrCompartment != null)
            {
                var bigRect = CurrCompartment.BigRect;
                bigRect = bigRect.Inflate(2);
                context.DrawRectangle(global::MelveRel.DiagramMap.Core.Common.Pens.Black2, bigRect, 0);
            }
            else if (Selected && VisibleMark)
            {
                //鼠标选中时才绘制
                if ((dgm.PermissionType & PermissionType.Update) == PermissionType.Update)
                {
                    if (ExtendClass.IsNotEmpty(scenePs))
                    {
                        // The main marks are anchored at the top edge, so GetSignRectangle places
                        // them at top + m_toTop + main text top distance.
                        DrawMainSign(context, scenePs, scenePs[0].Y);
                    }
                }
            }

            if (!String.IsNullOrEmpty(m_templateParams))
                DrawTemplateParam(context, dgm);
        }

        #endregion

        protected override void DrawBorder(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            base.DrawBorder(context, dgm, screenPs);
            // Draws two extra vertical lines m_dis inside the side edges from top to bottom. For
            // example, with a left edge at 100 and a right edge at 300, the lines are at 105 and
            // 295.
            if (BorderPattern.IsDraw && IsActiveState)
            {
                Point[] ps = GetScenePos(false);
                Point p1 = Diagram.GetDiagramPtByScenePt(new Point(ps[0].X + m_dis, ps[0].Y));
                Point p2 = Diagram.GetDiagramPtByScenePt(new Point(ps[0].X + m_dis, ps[3].Y));
                context.DrawLine(BorderPattern.Pen, p1, p2);
                p1 = Diagram.GetDiagramPtByScenePt(new Point(ps[1].X - m_dis, ps[1].Y));
                p2 = Diagram.GetDiagramPtByScenePt(new Point(ps[1].X - m_dis, ps[2].Y));
                context.DrawLine(BorderPattern.Pen, p1, p2);
            }
        }

        #region override void DrawText(DrawingContext graphics, IDiagram dgm)
        protected override void DrawText(DrawingContext graphics, IDiagram dgm)
        {
            // In the shape-image styles there are no compartments, so only the main text, the
            // visible constraint and tag value texts and the simulation name are drawn;
            // compartment texts are left out.
            if (Stereotype.VisibleStyle == StereotypeVisibleStyle.ShapeImageAndText || Stereotype.VisibleStyle == StereotypeVisibleStyle.ShapeImage)
            {
                TextMeta.Draw(graphics, dgm);

                ITextMeta[] metas = GetAllTextMeta().Where(s => s.Visible && (s.TextType == TextMetaType.Constraint || s.TextType == TextMetaType.TagValue)).ToArray();
                if (metas.Length != 0)
                {
                    foreach (ITextMeta item in metas)
                        item.Draw(graphics, dgm);
                }
                if (SimInfo != null && !String.IsNullOrEmpty(SimInfo.SimName))
                {
                    DrawSimulation(graphics, dgm);
                }
            }
            else
                base.DrawText(graphics, dgm);
        }
        #endregion

        #region 绘制类型

        #region void DrawCompartment(DrawingContext graphics, IDiagram dgm, Point[] scenePs)
        /// <summary>
        /// Each compartment is drawn at a running height that starts below the main part plus the
        /// top text distance. For example, top 100, main part 30 and distance 4 put the first
        /// compartment at 134; if it measures 40, the next starts at 174.
        /// </summary>
        private void DrawCompartment(DrawingContext graphics, IDiagram dgm, Point[] scenePs)
        {
            if (scenePs.Length == 0) return;
            Compartment[] parts = GetVaildCompartment();   // Get visible compartment parts.
            if (parts.Length == 0) return;
            double startHeight = scenePs[0].Y + GetMainPartOptimalSize().Height + GetMainTextToTopDis();
            // Draw every parts
            for (int i = 0; i < parts.Length; i++)
            {
                // The start is saved before the increment so that BigRect can span from this
                // compartment's top to the next one's top; GetCompartment later hit-tests against
                // BigRect.
                double startH = startHeight;
                DrawCompartment(graphics, parts[i], startHeight, scenePs);                              //绘制
                startHeight += GetCompartmentOptimalSize(parts[i], startHeight).Height;  //获取下一行的高度
                parts[i].BigRect = new Rect(scenePs[0].X, startH, scenePs[1].X - scenePs[0].X, startHeight - startH);
            }

            if (parts.Length != 0)
                DrawImage(graphics, parts);
        }

        //绘制区块
        protected virtual void DrawCompartment(DrawingContext graphics, Compartment category, double startHeight, Point[] ps)
        {
            // Returns at once when the start is at or below the bottom edge. The name is drawn
            // centred, 1 unit below the split line, and only when it fits fully above the bottom;
            // a null formatted text returns before the compartment's marks are drawn.
            if (startHeight >= ps[2].Y) return;
            DrawCompartmentSplitLine(graphics, category, startHeight, ps);

            if (!String.IsNullOrEmpty(category.Name) && category.VisibleName)
            {
                FormattedText txt = category.GetFormattedText(PartTextFont);
                if (txt == null) return;
                double offset = startHeight + 1;
                if (offset + txt.Height > ps[2].Y) return;
                Rect textBound = new Rect(ps[0].X + (ps[1].X - ps[0].X - txt.Width) / 2, offset, txt.Width, txt.Height);
                Rect diagRect = Diagram.GetDiagramRectangle(textBound);
                graphics.DrawText(txt, diagRect.TopLeft);   // draw part Name
                // Stores the name's scene rectangle on the compartment for later lookups.
                category.Rect = textBound;
            }
            DrawCompartSign(graphics, category, ps, startHeight);
        }

        //绘制区块分割线
        protected virtual void DrawCompartmentSplitLine(DrawingContext graphics, Compartment category, double startHeight, Point[] ps)
        {
            // Records the compartment's offset from the shape top as a whole number. The split
            // line is inset by the left and right text distances for this TypeID and by m_dis when
            // the active state is on.
            category.ToTop = Convert.ToInt32(startHeight - ps[0].Y);
            int dis = IsActiveState ? m_dis : 0;
            Point leftPos = Diagram.GetDiagramPtByScenePt(new Point(ps[0].X + dis + GetMainTextToLeftDis(category.TypeID), startHeight));
            Point rightPos = Diagram.GetDiagramPtByScenePt(new Point(ps[1].X - dis - GetMainTextToRightDis(category.TypeID), startHeight));
            graphics.DrawLine(BorderPattern.Pen, leftPos, rightPos);
        }
        #endregion

        #region void DrawMainSign(DrawingContext graphics, Point[] scenePs, double startHeight)
        /// <summary>
        /// 绘制主标记
        /// </summary>
        private void DrawMainSign(DrawingContext graphics, Point[] scenePs, double startHeight)
        {
            //鼠标选中时才绘制
            if (VisibleMark && Selected)
            {
                // The Selected and VisibleMark test is repeated here, so this method does nothing
                // when it is called on an unselected shape.
                if (VisibleLeftMainMark) DrawLeftMainSign(graphics, scenePs, startHeight);
                if (VisibleRightMainMark) DrawRightMainSign(graphics, scenePs, startHeight);
            }
        }

        /// <summary>
        /// 绘制左侧主标记
        /// </summary>
        private void DrawLeftMainSign(DrawingContext graphics, Point[] scenePs, double startHeight)
        {
            // Draws a box with three 1×1 dots, 2 units apart, across its vertical middle; only the
            // last dot is filled. For a box at x=92, the dots are at 94, 96 and 98.
            Rect rc = Diagram.GetDiagramRectangle(GetSignRectangle(scenePs, startHeight, true));
            graphics.DrawRectangle(Common.Pens.Black, rc, 0);

            rc = new Rect(rc.X, rc.Y + rc.Height / 2, 1, 1);
            int dis = 2;
            rc = new Rect(rc.X + dis, rc.Y, rc.Width, rc.Height);
            graphics.DrawEllipse(null, Common.Pens.Black, rc);
            rc = new Rect(rc.X + dis, rc.Y, rc.Width, rc.Height);
            graphics.DrawEllipse(null, Common.Pens.Black, rc);
            rc = new Rect(rc.X + dis, rc.Y, rc.Width, rc.Height);
            graphics.DrawEllipse(Brushes.Black, Common.Pens.Black, rc);
        }

        /// <summary>
        /// 绘制右侧主标记
        /// </summary>
        private void DrawRightMainSign(DrawingContext graphics, Point[] scenePs, double startHeight)
        {
            // Draws a circle one unit larger than the mark rectangle, with a plus sign inset by 2
            // units.
            Rect rc = Diagram.GetDiagramRectangle(GetSignRectangle(scenePs, startHeight, false));
            rc = rc.Inflate(1);
            graphics.DrawEllipse(Brushes.White, Common.Pens.Black, rc);
            graphics.DrawLine(Common.Pens.Black, new Point(rc.X + 2, rc.Y + rc.Height / 2), new Point(rc.Right - 2, rc.Y + rc.Height / 2));
            graphics.DrawLine(Common.Pens.Black, new Point(rc.X + rc.Width / 2, rc.Y + 2), new Point(rc.X + rc.Width / 2, rc.Bottom - 2));
        }
        #endregion

        #region void DrawCompartSign(DrawingContext graphics, Compartment category, Point[] ps, double startHeight)
        /// <summary>
        /// 绘制区块标记
        /// </summary>
        private void DrawCompartSign(DrawingContext graphics, Compartment category, Point[] ps, double startHeight)
        {
            if (VisibleMark)
            {
                //鼠标选中时才绘制
                if (Selected)
                {
                    // The top text distance is taken off here because GetSignRectangle adds it
                    // back, so compartment marks sit at the main part's bottom + m_toTop +
                    // distance, which is the same place GetHitTestMark and MouseDownMark compute.
                    startHeight -= GetMainTextToTopDis();
                    if (VisibleLeftSecMark) DrawCompartSign(graphics, ps, startHeight, true, false);
                    // The right "add" mark is left off for the 262145 compartment and whenever the
                    // diagram does not allow adding default compartment values.
                    if (category.TypeID != 262145 && Diagram.AllowAddCompartmentDefaultValue() && VisibleRightSecMark) DrawCompartSign(graphics, ps, startHeight, false, true);
                }
            }
        }

        /// <summary>
        /// Draws a white circle with a minus sign; addVerLine adds the vertical stroke and turns it
        /// into a plus sign.
        /// </summary>
        private void DrawCompartSign(DrawingContext graphics, Point[] scenePs, double startHeight, bool isLeft, bool addVerLine)
        {
            Rect rc = Diagram.GetDiagramRectangle(GetSignRectangle(scenePs, startHeight, isLeft));
            graphics.DrawEllipse(Brushes.White, Common.Pens.Black, rc);
            graphics.DrawLine(Common.Pens.Black, new Point(rc.X + 2, rc.Y + rc.Height / 2), new Point(rc.Right - 2, rc.Y + rc.Height / 2));
            if (addVerLine)
                graphics.DrawLine(Common.Pens.Black, new Point(rc.X + rc.Width / 2, rc.Y + 2), new Point(rc.X + rc.Width / 2, rc.Bottom - 2));
        }
        #endregion

        #region private void DrawImage(DrawingContext graphics, Compartment[] parts)
        private void DrawImage(DrawingContext graphics, Compartment[] parts)
        {
        }
        #endregion

        #region private void DrawTemplateParam(DrawingContext graphics, IDiagram dgm)
        private void DrawTemplateParam(DrawingContext graphics, IDiagram dgm)
        {
        }
        #endregion

        #endregion

        #region 获取几何对象

        #region 形状标记
        protected virtual Rect GetSignRectangle(Point[] scenePs, double startHeight, bool isLeft)
        {
            // For example, with a left edge at 100, a right edge at 300, startHeight 50 and a top
            // distance of 4, the left mark is (92, 64, 8, 8) and the right mark is (300, 64, 8,
            // 8).
            double x = isLeft ? (scenePs[0].X - m_signSize) : scenePs[1].X;
            double y = startHeight + m_toTop + GetMainTextToTopDis();
            return new Rect(x, y, m_signSize, m_signSize);
        }
        #endregion

        #region 区块
        /// <summary>
        /// 获取可见的区块
        /// </summary>
        public virtual Compartment[] GetVaildCompartment()
        {
            // A visible compartment is kept when it is the 262145 compartment or when at least one
            // visible text meta targets its TypeID. Skipped compartments get ToTop 0 and an empty
            // Rect, so their stored position no longer points at a drawn place.
            List<Compartment> list = new List<Compartment>();
            foreach (var part in Compartments)
            {
                if (part.Visible)
                {
                    if (part.TypeID == 262145)
                        list.Add(part);
                    else if (GetAllTextMeta().FirstOrDefault(s => s.UpdateTypeID == part.TypeID && s.Visible) != null)
                        list.Add(part);
                    else
                    {
                        part.ToTop = 0;
                        part.Rect = ExtendClass.EmptyRect;
                    }
                }
                else
                {
                    part.ToTop = 0;
                    part.Rect = ExtendClass.EmptyRect;
                }
            }
            return list.ToArray();
        }
        #endregion
        #endregion

        #region  获取TextElement矩形框

        /// <summary>
        /// 获取TextMeta的全局位置
        /// </summary>
        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            // Routes by text type; Sec texts and any other unlisted type are placed inside their
            // compartment by GetSecTextRectangle.
            Rect rc;
            if (txtElem.TextType == TextMetaType.Main) //如果是页面对象获自带显示文本，就使用Shape的方法
                rc = base.GetTextMetaRectangle(dgm, txtElem);
            else if (txtElem.TextType == TextMetaType.Constraint)
            {
                rc = GetConstraintTextMetaRectangle(dgm, txtElem, ExtendClass.EmptyRect);
            }
            else if (txtElem.TextType == TextMetaType.TagValue)
            {
                rc = GetTagValueTextMetaRectangle(dgm, txtElem, ExtendClass.EmptyRect);
            }
            else if (txtElem.TextType == TextMetaType.Metaclas)
            {
                rc = GetMetaclassRectangle(dgm);
            }
            else
                rc = GetSecTextRectangle(txtElem);
            return rc;
        }

        /// <summary>
        /// 获取约束的的位置
        /// </summary>
        protected override Rect GetConstraintTextMetaRectangle(IDiagram dgm, ITextMeta txtElem, Rect r)
        {
            // A constraint is placed directly under the main text's scene rectangle. If it comes
            // out narrower than 20, it is widened to the full shape width less 1 unit on each
            // side.
            if (String.IsNullOrEmpty(txtElem.FullText)) return ExtendClass.EmptyRect;
            Rect mainTxtRc = TextMeta.GetSceneRectangle();
            double y = mainTxtRc.Bottom;
            Rect rc = GetTextMetaRectangle(txtElem, y);
            if (rc.Width < 20)
            {
                Point[] ps = GetScenePos();
                rc = new Rect(ps[0].X + 1, rc.Y, ps[1].X - ps[0].X - 2, rc.Height);
            }
            return rc;
        }

        protected override Rect GetTagValueTextMetaRectangle(IDiagram dgm, ITextMeta txtElem, Rect r)
        {
            if (String.IsNullOrEmpty(txtElem.FullText)) return ExtendClass.EmptyRect;
            // The tag value stacks under the first visible constraint with text. Without one, it
            // takes the spot a constraint would have under the main text.
            ITextMeta constraintMeta = GetAllTextMeta().FirstOrDefault(s => s.TextType == TextMetaType.Constraint && s.Visible && !String.IsNullOrEmpty(s.Text));
            if (constraintMeta == null)
            {
                return GetConstraintTextMetaRectangle(dgm, txtElem, r);
            }
            else
            {
                Rect constraintRc = GetConstraintTextMetaRectangle(dgm, constraintMeta, r);
                double y = constraintRc.Bottom;
                return GetTextMetaRectangle(txtElem, y);
            }
        }

        private Rect GetTextMetaRectangle(ITextMeta txtElem, double y)
        {
            Size size = GetTextMetaOptimalSize(txtElem, 0);
            var ps = GetScenePos();
            double x;
            // Far alignment right-aligns inside the right inset, Near alignment starts 1 unit plus
            // the left inset from the left edge, and any other alignment centres on the shape.
            if (txtElem.HorAlign == StringAlignment.Far) x = ps[1].X - size.Width - (IsActiveState ? m_dis : 0) - GetMainTextToRightDis(txtElem.UpdateTypeID);
            else if (txtElem.HorAlign == StringAlignment.Near) x = ps[0].X + 1 + (IsActiveState ? m_dis : 0) + GetMainTextToLeftDis(txtElem.UpdateTypeID);
            else x = (ps[0].X + ps[1].X) / 2 - size.Width / 2;
            // Text that would run past the bottom edge is clipped when AllowWrap is on and dropped
            // otherwise. For example, with the bottom at 400, y at 390 and a height of 20,
            // wrapping gives a height of 10.
            if (y + size.Height > ps[2].Y)
            {
                if (AllowWrap)
                    return new Rect(x, y, size.Width, ps[2].Y - y);
                else
                    return ExtendClass.EmptyRect;
            }
            else
            {
                double width = 0;
                // Constraint and tag value texts keep their own width, capped at the inner width
                // (shape width − 2); compartment texts always take the full inner width.
                if (txtElem.TextType == TextMetaType.Constraint || txtElem.TextType == TextMetaType.TagValue)
                {
                    width = size.Width;
                    if (ps[1].X - ps[0].X - 2 < size.Width) width = ps[1].X - ps[0].X - 2;
                }
                else
                {
                    width = ps[1].X - ps[0].X - 2;
                }
                return new Rect(x, y, width, size.Height);
            }
        }

        /// <summary>
        /// 获取第二文本框的矩形
        /// </summary>
        private Rect GetSecTextRectangle(ITextMeta txtElem)
        {
            // Walks the same visible compartments in the same order as DrawCompartment to find the
            // meta's compartment start. A meta whose UpdateTypeID matches no visible compartment
            // gets an empty rectangle.
            var ps = GetScenePos();
            if (!ExtendClass.IsEmpty(ps))
            {
                Size mainSz = GetMainPartOptimalSize();
                double startHeight = ps[0].Y + mainSz.Height + GetMainTextToTopDis();
                Compartment[] parts = GetVaildCompartment();   // Get visible compartment parts.
                foreach (var part in parts)
                {
                    if (txtElem.UpdateTypeID == part.TypeID)
                    {
                        return GetSecTextRectangle(part, txtElem, ps, startHeight);
                    }
                    else
                    {
                        startHeight += GetCompartmentOptimalSize(part, startHeight).Height;  //获取下一行的高度
                    }
                }
            }
            return ExtendClass.EmptyRect;
        }

        private Rect GetSecTextRectangle(Compartment part, ITextMeta txtElem, Point[] ps, double startHeight)
        {
            // The +1 matches the 1-unit gap DrawCompartment leaves below the split line; a visible
            // name then takes its height plus another 1.
            startHeight++;
            if (part.VisibleName)
            {
                FormattedText txt = part.GetFormattedText(PartTextFont);
                if (txt != null)
                {
                    Size sz = part.GetSize(PartTextFont);
                    startHeight += sz.Height + 1;
                }
            }

            var metas = new List<ITextMeta>();
            metas.AddRange(GetAllTextMeta().Where(s => s.UpdateTypeID == part.TypeID));
            // Sorting by the comparer gives the stacking order; each text before the target pushes
            // it down by its height + 1, the same step GetTextCompartmentOptimalSize uses.
            metas.Sort(TextMetaComparer);
            int dis = IsActiveState ? m_dis : 0;
            foreach (ITextMeta item in metas)
            {
                var size = GetTextMetaOptimalSize(item, 0);
                if (item == txtElem)
                    return GetTextMetaRectangle(item, startHeight);
                else
                    startHeight += size.Height + 1;
            }
            return ExtendClass.EmptyRect;
        }

        private Rect GetMetaclassRectangle(IDiagram dgm)
        {
            // The metaclass indicator is centred under the main text's rectangle, 1 unit below it.
            ITextMeta metaclassIndicateMeta = GetAllTextMeta().FirstOrDefault(s => s.TextType == TextMetaType.Metaclas);
            if (metaclassIndicateMeta != null)
            {
                var elementRc = GetTextMetaRectangle(dgm, TextMeta);
                var metaclassIndicateSize = metaclassIndicateMeta.GetTextMetaSize(true);
                double x = elementRc.X + elementRc.Width / 2;
                return new Rect(x - metaclassIndicateSize.Width / 2, elementRc.Bottom + 1, metaclassIndicateSize.Width, metaclassIndicateSize.Height);
            }
            else
                return ExtendClass.EmptyRect;
        }
        #endregion

        #region 获取OptimalSize

        protected override Size GetOptimalSizeWhenStereotypeIsText(IDiagram dgm, OptimalSizeType type = OptimalSizeType.None, double cwidth = 0)
        {
            // The height grows by every visible compartment's height and the width becomes the
            // widest part. For example, a base of 120×30 with compartments of 80×40 and 150×60
            // gives 150×130.
            Size sz = base.GetOptimalSizeWhenStereotypeIsText(dgm, type, cwidth);
            double height = sz.Height;
            double width = sz.Width;
            var ps = GetScenePos(false);
            if (!ExtendClass.IsEmpty(ps))
            {
                double startHeight = ps[0].Y + height;
                Compartment[] parts = GetVaildCompartment();   // Get visible compartment parts.
                foreach (var part in parts)
                {
                    sz = GetCompartmentOptimalSize(part, startHeight, cwidth);
                    startHeight += sz.Height;  //获取下一行的高度
                    if (width < sz.Width) width = sz.Width;
                }
                return new Size(width, startHeight - ps[0].Y);
            }
            else
            {
                return sz;
            }
        }

        private Size GetTextMetaOptimalSize(ITextMeta meta, double cwidth = 0)
        {
            if (meta != null && !String.IsNullOrEmpty(meta.FullText))
            {
                Size txtSz;
                var ps = GetScenePos();
                // A non-empty FormatDescribe is always measured unwrapped. Otherwise an explicit
                // cwidth wraps to that width, and with cwidth 0 AutoWrap wraps to the current
                // shape width. The result gets 2 units of width padding.
                if (String.IsNullOrEmpty(meta.FormatDescribe))
                {
                    if (cwidth == 0)
                    {
                        if (AutoWrap)
                        {
                            txtSz = meta.GetTextMetaSize(Diagram, ps[1].X - ps[0].X);
                        }
                        else
                        {
                            txtSz = meta.GetTextMetaSize(Diagram);
                        }
                    }
                    else
                    {
                        txtSz = meta.GetTextMetaSize(Diagram, cwidth);
                    }
                }
                else
                {
                    txtSz = meta.GetTextMetaSize(Diagram);
                }
                return new Size(txtSz.Width + 2, txtSz.Height);
            }
            else
            {
                return ExtendClass.EmptySize;
            }
        }

        /// <summary>
        /// 获取指定区块绘制区域大小
        /// </summary>
        private Size GetCompartmentOptimalSize(Compartment part, double startHeight, double cwidth = 0)
        {
            // The 262145 compartment is sized from the shapes attached to it; every other
            // compartment is sized from its text.
            if (part.TypeID == 262145)
            {
                return GetStructureOptimalSize(startHeight);
            }
            else
            {
                return GetTextCompartmentOptimalSize(part, cwidth);
            }
        }

        private Size GetStructureOptimalSize(double startHeight)
        {
            // With no attached non-port BaseMetaClass shapes, the structure keeps a fixed 20-unit
            // height. Otherwise it reaches from the shape's left edge and startHeight to 1 unit
            // past the children's bounding box.
            var attachElement = GetAttachElement(false).Where(s => s is BaseMetaClass && !(s is Port));
            if (attachElement.Count() == 0)
                return new Size(0, 20);

            Rect attachRc = CommonFun.GetRect(attachElement.ToArray());
            double height = 0;
            double width = 0;
            var ps = GetScenePos();
            // For example, with a left edge at 100, startHeight 200 and children bounded at right
            // 250 and bottom 320, the size is 151 × 121.
            width = attachRc.Right + 1 - ps[0].X;
            height = attachRc.Bottom + 1 - startHeight;

            return new Size(width, height);
        }

        private Size GetTextCompartmentOptimalSize(Compartment part, double cwidth)
        {
            if (!part.Visible) return ExtendClass.EmptySize;

            var metas = GetAllTextMeta().Where(s => s.UpdateTypeID == part.TypeID);
            if (metas.Count() == 0) return ExtendClass.EmptySize;
            double width = 0;
            // The height starts at 1 for the gap under the split line; the name and each text meta
            // then add their height + 1. For example, a name 12 high and two 14-high metas give
            // 1+13+15+15 = 44. Every meta targeting the compartment is counted, visible or not.
            double height = 1;

            if (part.VisibleName)
            {
                FormattedText txt = part.GetFormattedText(PartTextFont);
                if (txt != null)
                {
                    Size sz = part.GetSize(PartTextFont);
                    height += sz.Height + 1;
                    if (width < sz.Width) width = sz.Width;
                }
            }

            Point[] ps = GetScenePos();
            foreach (var meta in metas)
            {
                Size size = GetTextMetaOptimalSize(meta, cwidth);
                height += size.Height + 1;
                if (width < size.Width) width = size.Width;
            }
            int dis = IsActiveState ? m_dis : 0;
            // Adds 2 units of padding plus m_dis on both sides when the active state is on.
            return new Size(width + 2 + (2 * dis), height);
        }
        #endregion

        #region 获取IShrinkage接口的实现
        /// <summary>
        /// Returns the area from the top of the first IsStructpartment compartment down to the
        /// bottom edge; the loop breaks before adding that compartment's height. If there is none,
        /// it starts after all compartments. The width is the widest part seen.
        /// </summary>
        protected Rect GetStructureRect()
        {
            var sz = base.GetOptimalSizeWhenStereotypeIsText(Diagram);
            double height = sz.Height;
            double width = sz.Width;
            var ps = GetScenePos(false);
            if (ps.Length == 0) return ExtendClass.EmptyRect;
            double startHeight = ps[0].Y + height;
            Compartment[] parts = GetVaildCompartment();   // Get visible compartment parts.
            foreach (var part in parts)
            {
                sz = GetCompartmentOptimalSize(part, startHeight);
                if (width < sz.Width) width = sz.Width;
                if (part.IsStructpartment)
                {
                    break;
                }
                else
                {
                    startHeight += sz.Height;  //获取下一行的高度
                }
            }
            return new Rect(ps[0].X, startHeight, width, ps[2].Y - startHeight);
        }
        #endregion

        #region 鼠标相关

        #region HitTest OnHitTest(IDiagram dgm, Point scenePt, MouseState state)
        public override HitTest OnHitTest(IDiagram dgm, Point scenePt, MouseState state)
        {
            if (Visible)
            {
                Point[] ps = GetScenePos(false);
                if (!ExtendClass.IsEmpty(ps))
                {
                    // The main marks are tested whenever the shape is visible; selection and
                    // VisibleMark are not checked here. They report RoundMark, while the
                    // compartment marks below report Element.
                    Rect rc = GetSignRectangle(ps, ps[0].Y, true);
                    if (rc.Contains(scenePt))
                    {
                        return new HitTest(scenePt, this, HitTestCode.RoundMark, this, Common.Cursors.Hand, Common.Cursors.Hand);
                    }
                    rc = GetSignRectangle(ps, ps[0].Y, false);
                    if (rc.Contains(scenePt))
                    {
                        return new HitTest(scenePt, this, HitTestCode.RoundMark, this, Common.Cursors.Hand, Common.Cursors.Hand);
                    }

                    HitTest markHitTest = GetHitTestMark(ps, scenePt);
                    if (markHitTest != null) return markHitTest;
                }
            }
            return base.OnHitTest(dgm, scenePt, state);
        }

        private HitTest GetHitTestMark(Point[] ps, Point scenePt)
        {
            // The start omits the top text distance on purpose, because GetSignRectangle adds it
            // back; this keeps the hit rectangles aligned with the marks that DrawCompartSign
            // draws.
            double startHeight = ps[0].Y + GetMainPartOptimalSize().Height;
            Compartment[] parts = GetVaildCompartment();   // Get visible compartment parts.

            foreach (var part in parts)
            {
                if (GetSignRectangle(ps, startHeight, true).Contains(scenePt))
                {
                    return new HitTest(scenePt, this, HitTestCode.Element, this, MelveRel.DiagramMap.Core.Common.Cursors.Hand, MelveRel.DiagramMap.Core.Common.Cursors.Hand);
                }
                if (GetSignRectangle(ps, startHeight, false).Contains(scenePt))
                {
                    return new HitTest(scenePt, this, HitTestCode.Element, this, MelveRel.DiagramMap.Core.Common.Cursors.Hand, MelveRel.DiagramMap.Core.Common.Cursors.Hand);
                }
                Size sz = GetCompartmentOptimalSize(part, startHeight);
                startHeight += sz.Height;  //获取下一行的高度
            }
            return null;
        }
        #endregion

        #region void OnMouseDown(PointerEventArgs e)
        public override void OnMouseDown(PointerPressedEventArgs e)
        {
            base.OnMouseDown(e);
        }
        #endregion

        #region void OnMouseUp(MouseEventArgs e)
        public override void OnMouseUp(PointerReleasedEventArgs e)
        {
            base.OnMouseUp(e);
            // A click on a main mark only raises the menu event. Otherwise the compartment mark
            // handling runs between the business-operation start and end notifications and inside
            // one command set, even when no mark is hit, in which case None is reported.
            if (VisibleMark)
            {
                if ((Diagram.PermissionType & PermissionType.Update) == PermissionType.Update)
                {
                    var ps = GetScenePos();
                    var scenePt = Diagram.GetScenePtByDiagramPt(Diagram.GetMousePos(e));

                    bool isExist = VisibleMenu(Diagram, ps, scenePt);
                    if (isExist) return;
                    Diagram.OnTriggerBusinessOperStart();
                    Diagram.BeginCommandSet();
                    MouseDownMark(Diagram, ps, scenePt);
                    Diagram.EndCommandSet();
                    Diagram.OnTriggerBusinessOperEnd(m_operType);
                    // Reset so that the next click starts with no operation kind.
                    m_operType = TriggerBusinessOperType.None;
                }
            }
        }
        #endregion

        #region private bool VisibleMenu(IDiagram dgm, Point[] ps, Point scenePt)
        /// <summary>
        ///左键菜单
        /// </summary>
        private bool VisibleMenu(IDiagram dgm, Point[] ps, Point scenePt)
        {
            // The left main mark raises the left-mark click and the right one raises the
            // right-mark click, each with the point converted to diagram coordinates; the return
            // value tells OnMouseUp to stop.
            if (ps.Length == 0) return false;
            if (GetSignRectangle(ps, ps[0].Y, true).Contains(scenePt))
            {
                var pt = dgm.GetDiagramPtByScenePt(scenePt);
                dgm.OnClickClassLeftMark(this, pt);
                return true;
            }
            else
            {
                if (GetSignRectangle(ps, ps[0].Y, false).Contains(scenePt))
                {
                    var pt = dgm.GetDiagramPtByScenePt(scenePt);
                    dgm.OnClickedClassRightMark(this, pt);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        #endregion

        #region private void MouseDownMark(IDiagram dgm, Point[] ps, Point scenePt)
        private void MouseDownMark(IDiagram dgm, Point[] ps, Point scenePt)
        {
            if (ps.Length == 0) return;
            // Only the first compartment whose mark contains the point is handled. The left mark
            // hides the compartment (for a structure compartment, its attached shapes too) and the
            // right mark asks the diagram to add a default value.
            double startHeight = ps[0].Y + GetMainPartOptimalSize().Height;
            Compartment[] parts = GetVaildCompartment();   // Get visible compartment parts.

            foreach (var part in parts)
            {
                if (GetSignRectangle(ps, startHeight, true).Contains(scenePt))
                {
                    if (part.IsStructpartment)
                    {
                        SetStructElementVisible(false);
                        dgm.UpdateValue(this, part, "Visible", false, false);
                    }
                    else
                    {
                        UpdateCompartmentWhenHaveDgm(dgm, false, part);
                    }
                    m_operType = TriggerBusinessOperType.Delete;
                    break;
                }
                if (GetSignRectangle(ps, startHeight, false).Contains(scenePt))
                {
                    dgm.OnAddCompartmentDefaultValue(this, part);
                    m_operType = TriggerBusinessOperType.Create;
                    break;
                }
                Size sz = GetCompartmentOptimalSize(part, startHeight);
                startHeight += sz.Height;  //获取下一行的高度
            }
        }
        #endregion
        #endregion

        //创建后触发--创建结构Map条目
        public override void CreatedElement(IDiagram dgm)
        {
            // With VisibleStruct set, a new shape shows its 262145 compartment straight away; a
            // shape created inside a BaseMetaClass parent also joins the parent's structure.
            base.CreatedElement(dgm);
            if (VisibleStruct)
            {
                SetStructpartmentVisible(true);
            }

            var parentMetaClass = Parent as BaseMetaClass;
            if (parentMetaClass != null)
            {
                AddParentStructpartment();
            }
        }

        #region WriteValueTo / ReadValueFrom
        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            // The extend state is left out of templates, the active flag is written only when
            // true, and template params and visStruct are written only when set.
            if (!isTemplate)
                entities.Add(new EntityDefinition("extendState", m_isExtendState.ToString()));
            if (m_isActiveState)
                entities.Add(new EntityDefinition("isActive", m_isActiveState.ToString()));
            entities.Add(new EntityDefinition("addedToParentStruct", AllowAddedToParentStruct.ToString()));
            entities.Add(new EntityDefinition("dragOutStruct", AllowDagOutFromStruct.ToString()));
            if (Compartments.Length != 0)
            {
                // write compartments
                var comparts = new EntityDefinition("compartments", "compartments");
                entities.Add(comparts);
                foreach (Compartment part in Compartments)
                {
                    EntityDefinition entDef = new EntityDefinition("compartment", "compartment");
                    comparts.Entities.Add(entDef);
                    part.WriteValueTo(entDef.Entities, isTemplate);
                }
            }
            if (!String.IsNullOrEmpty(m_templateParams)) entities.Add(new EntityDefinition("tempParams", m_templateParams));
            if (VisibleStruct) entities.Add(new EntityDefinition("visStruct", VisibleStruct.ToString()));
        }

        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            // bool.TryParse yields false on bad text, so a malformed value reads as false. The
            // fields are assigned directly, so no state-change handling runs during loading.
            CommonFun.ReadValueFrom(entities, "extendState", ed => { bool.TryParse(ed.Value, out bool val); m_isExtendState = val; }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "isActive", ed => { bool.TryParse(ed.Value, out bool val); m_isActiveState = val; }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "addedToParentStruct", ed => { bool.TryParse(ed.Value, out bool val); AllowAddedToParentStruct = val; }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "dragOutStruct", ed => { bool.TryParse(ed.Value, out bool val); AllowDagOutFromStruct = val; }, !isTemplate);
            if (!isTemplate)
            {
                CommonFun.ReadValueFrom(entities, "compartments", ed =>
                {
                    List<Compartment> list = new List<Compartment>();
                    foreach (EntityDefinition item in ed.Entities)
                    {
                        // Each compartment starts from an empty name and TypeID 0 and then reads
                        // its own values; the loaded list replaces the existing array.
                        // Compartments are only read when not loading a template.
                        Compartment part = new Compartment("", 0);
                        part.ReadValueFrom(item.Entities, isTemplate);
                        list.Add(part);
                    }
                    Compartments = list.ToArray();
                }, !isTemplate);
            }
            CommonFun.ReadValueFrom(entities, "tempParams", ed =>
            {
                m_templateParams = ed.Value;
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "visStruct", ed => { bool.TryParse(ed.Value, out bool val); VisibleStruct = val; }, !isTemplate);
        }
        #endregion
        public override void LoadCompleted(IDiagram dgm)
        {
            base.LoadCompleted(dgm);
        }

        protected override void SizeChangedWhenLoadCompleted(Size oldSz, Size newSz)
        {
            // Only growth moves the children: a taller shape after loading pushes the attached
            // shapes down by the height difference.
            if (newSz.Height > oldSz.Height)
            {
                double deltaY = newSz.Height - oldSz.Height;
                // 高度改变的高于文本原来高度，则文本以及挂载的元素移动
                AttachEleMoveWhenStereotypeNameChanged(deltaY);
            }
        }

        protected override void AttachEleMoveWhenStereotypeNameChanged(double deltaY)
        {
            // Moves each attached non-port BaseMetaClass down by deltaY, then extends this shape's
            // bottom to 10 past their bounding box if they overflow. For example, children at
            // bottom 300 moved by 12 end at 312, and a bottom edge of 305 becomes 322.
            var attachEles = GetAttachAllElement().Where(s => s is BaseMetaClass && !(s is IPort)).ToArray();
            foreach (var attachEle in attachEles)
            {
                var ps = attachEle.GetScenePos(false);
                for (var i = 0; i < ps.Length; i++)
                {
                    ps[i] = new Point(ps[i].X, ps[i].Y + deltaY);
                }
                Diagram.UpdateBorderPoints(attachEle, ps);
            }

            Rect attachRc = CommonFun.GetRect(attachEles);
            var ps1 = GetScenePos(false);
            if (ps1.Length == 0) return;
            if (ps1[2].Y < attachRc.Bottom)
            {
                ps1[2] = new Point(ps1[2].X, attachRc.Bottom + 10);
                ps1[3] = new Point(ps1[3].X, ps1[2].Y);
                Diagram.UpdateBorderPoints(this, ps1);
            }
        }

        #region UpdatePropertyValue
        protected override void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            // Dispatches by update type; any type not handled here goes to the base class.
            if (content.UpdateType == (int)GUID.MapClass_OperComparts)
            {
                OperMetaClass(dgm, textMetas, content);
            }
            else if (content.UpdateType == (int)GUID.MapClass_Visible)
            {
            }
            else if (content.UpdateType == (int)GUID.MapClass_ActionType)
            {
                UpdateActiveState(dgm, textMetas, content);
            }
            else if (content.UpdateType == (int)GUID.MapClass_CreateMapElement)
            {
                CreateMapElement(dgm, content.Items.ToArray());
            }
            else if (content.UpdateType == (int)GUID.MapClass_UpdateTempParams)
            {
                UpdateTempParams(dgm, textMetas, content);
            }
            else if (content.UpdateType == (int)GUID.MapClass_UpdateTextMetaCompart)
            {
                UpdateTextMetaCompart(dgm, textMetas, content);
            }
            else if (content.UpdateType == (int)GUID.MapClass_RequireCompart)
            {
                UpdateMetaclass(dgm, textMetas, content);
            }
            else
                base.UpdatePropertyValue(dgm, textMetas, content);
        }

        private void OperMetaClass(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            // UpdateSecType 0 adds compartments from the items, the Operproper code reorders
            // items, and any other value is taken as a compartment TypeID: without items it shows
            // or hides that compartment, with items it edits that compartment's text items.
            if (content.UpdateSecType == 0)
            {
                OperCompartment(dgm, content);
            }
            else if (content.UpdateSecType == (int)GUID.MapClasspart_Operproper)
            {
                SortItems(dgm, textMetas, content);
            }
            else
            {
                if (content.Items == null || content.Items.Count == 0)
                    //处理【Map条目值域】：/_partment 的模板元素
                    UpdateCompartmentVisible(dgm, content);
                else
                    //处理【Map条目值域】：*|*子项
                    OperCompartmentItems(dgm, textMetas, content);//操作条目
            }
        }

        private void UpdateActiveState(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            // Requires exactly one item; text that does not parse gives false. With a diagram the
            // change goes through UpdateValue and the text positions are reset; without one, only
            // the field is set.
            if (content.Items.Count != 1) return;
            var item = content.Items[0];
            bool isActive = false;
            _ = bool.TryParse(item.Text, out isActive);
            if (dgm != null)
            {
                dgm.UpdateValue(this, "IsActiveState", isActive, false);
                ResetAllTextMetasBorderPoints(dgm);
            }
            else
                m_isActiveState = isActive;
        }

        private void OperCompartment(IDiagram dgm, BusinessUpdateContent content)
        {
            List<Compartment> compartList = new List<Compartment>();
            foreach (PropertyItem item in content.Items)
            {
                // The item name carries the compartment TypeID; names that do not parse, or parse
                // to 0, are skipped, and a null text becomes an empty name. Nothing is applied
                // without a diagram.
                int.TryParse(item.Name, out int id);
                if (id != 0)
                {
                    string text = item.Text ?? "";
                    compartList.Add(new Compartment(text, id));
                }
            }
            if (dgm != null)
                UpdateCompartmentWhenHaveDgm(dgm, null, compartList.ToArray());
        }

        /// <summary>
        /// 修改构件解析
        /// </summary>
        private void UpdateCompartmentWhenHaveDgm(IDiagram dgm, bool? visible, params Compartment[] comparts)
        {
            // A tri-state switch: true shows, false hides, and null adds the compartments. The
            // attached shapes are realigned with the structure afterwards in every case.
            if (comparts == null || comparts.Length == 0) return;
            if (visible != null)
            {
                if (visible.Value)
                {
                    VisibleCompartment(dgm, comparts);
                }
                else
                {
                    HideCompartment(dgm, comparts);
                }
            }
            else
            {
                AddCompartmentToMetaClass(dgm, comparts);
            }
            AdjustAttachElement();
        }

        /// <summary>
        /// 设置拥有的构件属性可见。
        /// </summary>
        private void VisibleCompartment(IDiagram dgm, params Compartment[] comparts)
        {
            // TypeIDs this shape does not have yet are collected and passed to UpdateValue as the
            // Compartments value. Existing ones have their text metas (or, for a structure
            // compartment, their attached shapes) made visible before the compartment itself.
            List<Compartment> list = new List<Compartment>();
            foreach (var part in comparts)
            {
                Compartment pment = Compartments.FirstOrDefault(s => s.TypeID == part.TypeID);
                if (pment == null)
                {
                    // Add compartment to element
                    list.Add(part);
                }
                else
                {
                    // update exist compartment to visible
                    if (pment.IsStructpartment)
                    {
                        SetStructElementVisible(true);
                    }
                    else
                    {
                        foreach (ITextMeta meta in GetAllTextMeta().Where(s => s.UpdateTypeID == pment.TypeID))
                        {
                            if (!meta.Visible) dgm.UpdateValue(meta, "Visible", true, false);
                        }
                    }
                    if (!pment.Visible) dgm.UpdateValue(this, pment, "Visible", true, false);
                }
            }
            if (list.Count > 0) dgm.UpdateValue(this, "Compartments", list.ToArray(), false);

            var structPm = Compartments.FirstOrDefault(s => s.IsStructpartment);
            if (structPm != null)
            {
                AdjustAttachElement();
            }
            // Showing any compartment also forces the expanded state, grows the border to the new
            // natural size and recomputes the text positions.
            dgm.UpdateValue(this, "IsExtendState", true, false);
            ExpandBound();
            ResetAllTextMetasBorderPoints(dgm, true);
        }
        private void HideCompartment(IDiagram dgm, params Compartment[] comparts)
        {
            // For each known TypeID, its text metas are hidden first; the structure check uses the
            // flag of the compartment that was passed in, and then the shape's own compartment is
            // marked invisible.
            foreach (var part in comparts)
            {
                var cp = Compartments.FirstOrDefault(s => s.TypeID == part.TypeID);
                if (cp != null)
                {
                    // 隐藏已经存在的构件
                    foreach (ITextMeta meta in GetAllTextMeta().Where(s => s.UpdateTypeID == cp.TypeID))
                    {
                        if (meta.Visible) dgm.UpdateValue(meta, "Visible", false, false);
                    }
                    if (part.IsStructpartment)
                        SetStructElementVisible(false);

                    if (cp.Visible) dgm.UpdateValue(this, cp, "Visible", false, false);
                }
            }
            ResetAllTextMetasBorderPoints(dgm, true);
            AdjustAttachElement();
        }
        private void AddCompartmentToMetaClass(IDiagram dgm, params Compartment[] comparts)
        {
            // New compartments are added hidden, and TypeIDs that already exist are ignored.
            List<Compartment> addition = new List<Compartment>();
            foreach (var part in comparts)
            {
                var cp = Compartments.FirstOrDefault(s => s.TypeID == part.TypeID);
                if (cp == null)
                {
                    part.Visible = false;
                    addition.Add(part);
                }
            }
            if (addition.Count > 0)
            {
                var parts = Compartments.Concat(addition.ToArray()).ToArray();
                var structPt = parts.FirstOrDefault(s => s.TypeID == 262145);
                // Keeps the 262145 compartment last. For example, [A, S] plus [B] becomes [A, S,
                // B] and is then reordered to [A, B, S].
                if (structPt != null && parts[parts.Length - 1] != structPt)
                {
                    var pp = new List<Compartment>(parts);
                    pp.Remove(structPt);
                    pp.Add(structPt);
                    parts = pp.ToArray();
                }
                dgm.UpdateValue(this, "Compartments", parts, false);
            }
        }

        private void UpdateCompartmentVisible(IDiagram dgm, BusinessUpdateContent content)
        {
            //处理【Map条目值域】：/_partment 的模板元素
            Compartment part = Compartments.FirstOrDefault(s => s.TypeID == content.UpdateSecType);
            if (part != null)
            {
                if (content.Visible)
                {
                    VisibleCompartment(dgm, part);
                }
                else
                {
                    HideCompartment(dgm, part);
                }
            }
        }

        /// <summary>
        /// 扩大边界
        /// </summary>
        private void ExpandBound()
        {
            // Only grows, never shrinks. For example, a width of 100 with a natural width of 140
            // moves the right edge to left + 140. The height is measured against ps[1].Y, the
            // top-right corner. A change also clears end-point positions and asks a BaseMetaClass
            // parent to grow in cascade.
            bool isSizeChanged = false;
            var sz = GetOptimalSize(OptimalSizeType.Nature);
            var ps = GetScenePos(false);
            if (ps[1].X - ps[0].X < sz.Width)
            {
                // X方向扩展
                ps[1] = new Point(ps[0].X + sz.Width, ps[1].Y);
                ps[2] = new Point(ps[1].X, ps[2].Y);
                isSizeChanged = true;
            }
            if (ps[2].Y - ps[1].Y < sz.Height)
            {
                // Y方向扩展
                ps[2] = new Point(ps[2].X, ps[1].Y + sz.Height);
                ps[3] = new Point(ps[3].X, ps[2].Y);
                isSizeChanged = true;
            }
            if (isSizeChanged)
            {
                Diagram.UpdateBorderPoints(this, ps);
                ClearEndPointPosition();
                var parentMetaClass = Parent as BaseMetaClass;
                if (parentMetaClass != null)
                {
                    parentMetaClass.ExpandShapeCascade(this);
                }
            }
        }

        private void OperCompartmentItems(IDiagram dgm, IElement[] textMetas, BusinessUpdateContent content)
        {
            Compartment partment = null;
            // The compartment is looked up on the diagram's own instance of this element rather
            // than on this object.
            if(dgm.GetElement(ID) is BaseMetaClass meta)
                partment = meta.Compartments.FirstOrDefault(s => s.TypeID == content.UpdateSecType);
            if (partment == null) return;
            AddOrUpdateOrDeleteItemStart(dgm, textMetas, content);
            List<PropertyItem> addPms = new List<PropertyItem>();
            List<PropertyItem> updatePms = new List<PropertyItem>();
            List<PropertyItem> deletePms = new List<PropertyItem>();
            // Items are split by operation. Adds run before updates, and deletes, the end hook and
            // diagram expansion run only when a diagram is present.
            addPms.AddRange(content.Items.Where(s => s.OperType == OperType.Add).ToArray());
            updatePms.AddRange(content.Items.Where(s => s.OperType == OperType.Update).ToArray());
            deletePms.AddRange(content.Items.Where(s => s.OperType == OperType.Delete).ToArray());
            var textTxts = textMetas.Cast<ITextMeta>().Where(s => s.UpdateTypeID == partment.TypeID).ToArray();
            string partId = partment.TypeID.ToString();
            if (addPms.Count > 0)
            {
                AddPropertyItems(dgm, partment, addPms.ToArray());
            }
            if (updatePms.Count > 0)
            {
                UpdatePropertyItemsWhenHaveDgm(dgm, partment, updatePms.ToArray());
            }
            if (dgm != null)
            {
                if (deletePms.Count > 0)
                    DeletePropertyItemWhenHaveDgm(dgm, partment, deletePms.ToArray());
                AddOrUpdateOrDeleteItemEnd(dgm, textMetas, content);
                dgm.ExpandDiagram();
            }
        }

        /// <summary>
        /// Overridable no-op called before any item change in a compartment edit.
        /// </summary>
        protected virtual void AddOrUpdateOrDeleteItemStart(IDiagram dgm, IElement[] textMetas, BusinessUpdateContent content)
        {

        }

        /// <summary>
        /// Overridable no-op called after deletes, and only when a diagram is present.
        /// </summary>
        protected virtual void AddOrUpdateOrDeleteItemEnd(IDiagram dgm, IElement[] textMetas, BusinessUpdateContent content)
        {

        }

        private void AddPropertyItems(IDiagram dgm, Compartment partment, PropertyItem[] items)
        {
            if (items.Length == 0) return;
            // A single item whose BusinessID already has a text in this compartment is treated as
            // an update instead of a duplicate add.
            if (items.Length == 1)
            {
                var metas = GetAllTextMeta();
                var txtMetas = metas.Where(s => s.UpdateTypeID == partment.TypeID).ToArray();
                if (!String.IsNullOrEmpty(items[0].BusinessID) && txtMetas.FirstOrDefault(s => s.BusinessID == items[0].BusinessID) != null)
                {
                    UpdatePropertyItemsWhenHaveDgm(dgm, partment, items);
                    return;
                }
            }
            //判断是否有文本框存在
            AddPropertyItemsWhenHaveDgm(dgm, partment, items);
            // Only a visible compartment changes the shape's extent, so the border, text
            // positions, structure children and crossing lines are adjusted only then.
            if (partment.Visible)
            {
                ExpandBound();
                ResetAllTextMetasBorderPoints(dgm, true);
                AdjustAttachElement();
                ReviseLineWhenCross();
            }
        }

        protected virtual void AddPropertyItemsWhenHaveDgm(IDiagram dgm, Compartment partment, PropertyItem[] items)
        {
            if (items == null || items.Length == 0) return;
            int index = 0;
            string partId = partment.TypeID.ToString();
            var metas = GetAllTextMeta();
            var txtMetas = metas.Where(s => s.UpdateTypeID == partment.TypeID).ToArray();
            if (txtMetas == null) return;
            if (txtMetas.Length != 0)
                index = txtMetas.Select(s => ((AttachText)s).Index).ToArray().Max();
            foreach (PropertyItem item in items)
            {
                if (!String.IsNullOrEmpty(item.BusinessID) && txtMetas.FirstOrDefault(s => s.BusinessID == item.BusinessID) != null)
                {
                    // Items whose BusinessID is already present are skipped, so repeating an add
                    // does not duplicate text.
                    continue;
                }
                else
                {
                    ITextMeta newMeta = CreateTextElement(item.BusinessID, item.Name, item.Text, TextMetaType.Sec, item.IsFormatDescrible, true);
                    if (newMeta != null)
                    {
                        // The index is only consumed when a text was actually created; new texts
                        // follow the compartment's visibility and are left-aligned.
                        index++;
                        newMeta.Index = index;
                        newMeta.UpdateTypeID = partment.TypeID;
                        newMeta.SelfUpdateTypeID = item.SelfUpdateTypeID;
                        newMeta.HorAlign = StringAlignment.Near;
                        newMeta.VerAlign = StringAlignment.Center;
                        newMeta.Visible = partment.Visible;
                        newMeta.SetTextFix(item.Prefix, item.Suffix);
                        AddTextMetaComplete(newMeta);
                        dgm.OnCreatedElement(new IElement[] { newMeta }, false);
                    }
                }
            }
        }

        private void AdjustBorderWhenAddTextMeta()
        {
            var attachElement = GetAttachElement(false);
            if (attachElement.Count > 0)
            {
                // Modify element size
                Rect attachRc = CommonFun.GetRect(attachElement.ToArray());
                Point[] ps = GetScenePos();
                if (attachRc.Bottom + 10 > ps[2].Y)
                {
                    AdjusttBorderPoint(this, 0, attachRc.Bottom + 10);
                }
            }
        }

        /// <summary>
        /// Overridable hook called for each new text meta before the diagram is told it was
        /// created.
        /// </summary>
        protected virtual void AddTextMetaComplete(ITextMeta meta)
        {
        }

        #region AdjustAttachElement
        private void AdjustAttachElement()
        {
            var structRc = GetStructureRect();
            var attachElements = GetAttachElement(false).Where(s => (s as BaseMetaClass) is BaseMetaClass eleMetaClass && eleMetaClass.AllowAddedToParentStruct && !(s is Port)).ToArray();//挂接的图元
            if (attachElements.Length == 0)
            {
                return;
            }

            Rect attachRc = CommonFun.GetRect(attachElements);   //挂接图元的外接矩形
            // Computes how far to move the children so that their bounding box top sits 2 units
            // plus one line of PartTextFont text below the structure rectangle's top. For example,
            // a top at 200 with text 14 high targets 216, so a box top at 230 gives dy = −14.
            double dy = structRc.Y + 2 + Diagram.MeasureString("示例", PartTextFont.FontName, PartTextFont.FontSize).Height - attachRc.Y;
            if (dy == 0) return;

            // Every attached BaseMetaClass moves by the same dy, not only those used for the
            // measurement, so the children keep their relative layout.
            IEnumerable<IElement> classes = GetAttachElement(false).Where(s => s is BaseMetaClass);
            foreach (IElement item in classes)
            {
                item.MoveElement(0, dy);
            }
            List<ILine> lines = new List<ILine>();
            foreach (IElement element in classes)
            {
                lines.AddRange(element.GetLines());
            }
            // A line shared by two moved children is moved once; lines without key points are left
            // to follow their end points.
            foreach (ILine item in lines.Distinct())
            {
                if (item.GetKeyPoints().Length != 0) item.MoveElement(0, dy);
            }
        }
        #endregion

        #region ReviseLineWhenCross
        /// <summary>
        /// 类复制到构件，构件高度扩大时，可能构件和线交叉，需要调整线的形状，保证线和类不交叉
        /// </summary>
        private void ReviseLineWhenCross()
        {
            var ps = GetScenePos(false);
            foreach (var endPt in EndPoints)
            {
                if (endPt.Line != null)
                {
                    // A line crossing the border at two or more points passes through the shape,
                    // so it is rerouted toward its other end point.
                    var ps1 = GeoToolkit.GetCrossPoints(ps, endPt.Line.GetScenePos(false));
                    if (ps1.Length > 1)
                    {
                        var other = endPt.GetOtherEndPoint();
                        if (other != null)
                        {
                            endPt.Line.ReviseLine(other);
                        }
                    }
                }
            }
        }
        #endregion

        private void UpdatePropertyItemsWhenHaveDgm(IDiagram dgm, Compartment partment, PropertyItem[] items)
        {
            // Works on the diagram's instance of this element and closes any open editor first. A
            // format-describe item stores its text as the format description and clears the plain
            // text; a plain item does the reverse.
            BaseMetaClass meta = dgm.GetElement(ID) as BaseMetaClass;
            if (meta == null) return;
            dgm.HideEditor();
            string partId = partment.TypeID.ToString();
            var metas = meta.GetAllTextMeta().Where(s => s.UpdateTypeID == partment.TypeID);
            foreach (PropertyItem item in items)
            {
                // Matching is by BusinessID within the compartment; items with no matching text
                // are ignored.
                var prop = metas.FirstOrDefault(s => s.BusinessID == item.BusinessID);
                if (prop != null)
                {
                    if (item.IsFormatDescrible)
                    {
                        prop.SetFormatDescribe(item.Name, item.Text);
                        prop.SetText(item.Name, string.Empty);
                    }
                    else
                    {
                        prop.SetText(item.Name, item.Text);
                        prop.SetFormatDescribe(item.Name, "");
                    }
                }
            }
            ResetAllTextMetasBorderPoints(dgm, true);
            SetOptimalSize(SetSizeType.None);
            meta.ExpandBound();
        }
        private void UpdatePropertyItemsWhenNoDgm(ITextMeta[] textMetas, Compartment partment, PropertyItem[] items)
        {
            foreach (PropertyItem item in items)
            {
                var prop = textMetas.FirstOrDefault(s => s.BusinessID == item.BusinessID);
                if (prop != null)
                {
                    if (item.IsFormatDescrible)
                    {
                        prop.SetFormatDescribe(item.Name, item.Text);
                    }
                    else
                    {
                        prop.SetText(item.Name, item.Text);
                    }
                }
                else
                {
                    //UpdateBusinessID
                    var cp = Compartments.FirstOrDefault(s => s.TypeID == partment.TypeID);
                    if (cp != null && cp.Items.Count > 0)
                    {
                        var cpm = cp.Items.FirstOrDefault(s => s.BusinessID == item.BusinessID);
                        if (cpm != null)
                        {
                            cpm.Name = item.Name;
                            cpm.Text = item.Text;
                            break;
                        }
                    }
                }
            }
        }

        private void DeletePropertyItemWhenHaveDgm(IDiagram dgm, Compartment partment, PropertyItem[] items)
        {
            if (dgm != null)
            {
                List<IElement> removeTxtMetas = new List<IElement>();
                // Matching texts are collected and removed in one RemoveElement call, and the
                // layout is refreshed afterwards.
                var metas = GetAllTextMeta().Where(s => s.UpdateTypeID == partment.TypeID);
                foreach (PropertyItem item in items)
                {
                    var prop = metas.FirstOrDefault(s => s.BusinessID == item.BusinessID);
                    if (prop != null)
                    {
                        removeTxtMetas.Add(prop);
                    }
                }
                dgm.RemoveElement(removeTxtMetas.ToArray());
                ResetAllTextMetasBorderPoints(dgm, true);
                AdjustAttachElement();
            }
        }

        private void SortItems(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            // Without a diagram, the given text metas are changed directly; with one, each change
            // goes through UpdateValue.
            if (dgm == null)
            {
                SortItemsWhenHaveNoDgm(textMetas, content);
            }
            else
            {
                SortItemsWhenHaveDgm(dgm, content);
            }
        }

        private void SortItemsWhenHaveDgm(IDiagram dgm, BusinessUpdateContent content)
        {
            var metas = GetAllTextMeta();
            if (content.SortedBusinessIDs != null && content.SortedBusinessIDs.Length != 0)
            {
                // Each matched text's Index becomes its position in the list. For example,
                // ["b","a"] gives b Index 0 and a Index 1. The search covers all text metas of the
                // shape, and IDs that are not found are skipped.
                for (int i = 0; i < content.SortedBusinessIDs.Length; i++)
                {
                    var m = metas.FirstOrDefault(s => s.BusinessID == content.SortedBusinessIDs[i]);
                    if (m != null)
                    {
                        dgm.UpdateValue(m, "Index", i, false);
                    }
                }
                ResetAllTextMetasBorderPoints(dgm, true);
            }
        }

        private void SortItemsWhenHaveNoDgm(ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            if (content.SortedBusinessIDs != null && content.SortedBusinessIDs.Length != 0)
            {
                for (int i = 0; i < content.SortedBusinessIDs.Length; i++)
                {
                    var m = textMetas.FirstOrDefault(s => s.BusinessID == content.SortedBusinessIDs[i]);
                    if (m != null)
                    {
                        m.Index = i;
                    }
                }
            }
        }

        private void CreateMapElement(IDiagram dgm, PropertyItem[] items)
        {
            if (dgm == null) return;
            // An empty item list removes every attached non-port BaseMetaClass; otherwise the
            // structure is shown, the border is grown, and the items are created in rows of two.
            if (items == null || items.Length == 0)
            {
                //remove exist
                var attshs = this.GetAttachElement<BaseMetaClass>().Where(s => !(s is Port)).ToArray();
                var attshsList = new List<BaseMetaClass>(attshs);
                dgm.RemoveElement(attshsList.ToArray());
                return;
            }
            SetStructpartmentVisible(true);
            double[] heights = ExtendBorderWhenCreateMapElementToStructPart(dgm, items);
            CreateShapeElement(dgm, items, heights);
        }

        private void CreateShapeElement(IDiagram dgm, PropertyItem[] items, double[] heights)
        {
            Point[] pss = GetScenePos();
            double xx = pss[0].X + 10, y = GetStartY();
            for (int num = heights.Length, i = 0; i < num; i++)
            {
                // Item 2i goes on the left of row i and item 2i+1 on its right. y moves by half
                // the row height to reach the row centre, because CreateShape positions by centre.
                y += heights[i] / 2;
                //计算Border的宽度， 如果Border的高度不够扩大Border
                //根据x,y坐标创建对象
                Size sz = ExtendClass.EmptySize;
                var t = items[i * 2];
                if (!string.IsNullOrEmpty(t.TypeID))
                {
                    sz = CustomizationCache.GetTemplateElementSize(t.TypeID);
                }
                // Centring on left + 10 + width/2 puts the left shape's left edge 10 units inside
                // the border.
                xx = pss[0].X + 10 + sz.Width / 2;
                var e1 = CreateShape(dgm, items[i * 2], xx, y);
                // Thrown when the diagram creates no shape for the item.
                if (e1 == null) throw new Exception("图元创建不成功，请检查模板");
                IElement e2 = null;
                Size sz1 = ExtendClass.EmptySize;
                if (i * 2 + 1 != items.Length)
                {
                    var t1 = items[i * 2 + 1];
                    if (!string.IsNullOrEmpty(t1.TypeID)) sz1 = CustomizationCache.GetTemplateElementSize(t1.TypeID);
                    // The right shape starts 20 units after the left one, and the border is first
                    // widened to 10 units past where its right edge will be.
                    double exX = e1.GetScenePos(false)[1].X + 20 + sz1.Width + 10;
                    ExtendBorderWhenCreateElement(dgm, exX, true);
                    xx = e1.GetScenePos(false)[1].X + 20 + sz1.Width / 2;
                    e2 = CreateShape(dgm, items[i * 2 + 1], xx, y);
                    if (e2 == null) throw new Exception("图元创建不成功，请检查模板");
                }
                Rect rightTop;
                if (e2 != null)
                    rightTop = CommonFun.GetRect(new IElement[] { e1, e2 });
                else
                    rightTop = CommonFun.GetRect(new IElement[] { e1 });
                // The next row starts 10 units below the lowest shape in this row.
                y = rightTop.Bottom + 10;

                if (i < heights.Length - 1)
                {
                    double ey = heights[i + 1] + 10;
                    ExtendBorderWhenCreateElement(dgm, ey, false);
                }
            }
        }

        private void ExtendBorderWhenCreateElement(IDiagram dgm, double endValue, bool isX)
        {
            // Grows only: the right edge when isX is set, otherwise the bottom; a smaller value
            // leaves the border as it is.
            Point[] ps = GetScenePos(false);
            if (isX)
            {
                if (endValue > ps[1].X)
                {
                    ps[1] = new Point(endValue, ps[1].Y);
                    ps[2] = new Point(ps[1].X, ps[2].Y);
                    dgm.UpdateBorderPoints(this, ps);
                }
            }
            else
            {
                if (endValue > ps[2].Y)
                {
                    ps[2] = new Point(ps[2].X, endValue);
                    ps[3] = new Point(ps[3].X, ps[2].Y);
                    dgm.UpdateBorderPoints(this, ps);
                }
            }
        }

        /// <summary>
        /// 创建单个图元
        /// </summary>
        private IElement CreateShape(IDiagram dgm, PropertyItem item, double x, double y)
        {
            // Setting AttachID to this shape's ID makes the created shape a child of it, and the
            // business ID is passed on as an initial property. Only the first created element is
            // returned.
            ShapeCreatingParam parm = new ShapeCreatingParam(null, item.Name, item.Text, string.IsNullOrEmpty(item.TypeID) ? "" : item.TypeID, new Point(x, y)) { AttachID = ID };
            if (!String.IsNullOrEmpty(item.BusinessID)) parm.InitProperty.Add("BusinessID", item.BusinessID);
            IElement[] ele = dgm.CreateShapeElement(parm);
            return ele == null || ele.Length == 0 ? null : ele[0];
        }

        /// <summary>
        /// 加入结构条目，Border改变，原因结构条目的添加
        /// </summary>
        private double[] ExtendBorderWhenCreateMapElementToStructPart(IDiagram dgm, PropertyItem[] items)
        {
            // Grows the border before any child is created. The needed height is the row heights
            // plus 10 units for every gap, ends included. For example, rows of 40 and 30 need 70 +
            // 3×10 = 100 below the start.
            Point[] ps = GetScenePos(false);
            double xx = ps[0].X, startHeight = GetStartY();
            double dy, dx;
            double[] heights = GetRowHeight(items);
            dx = GetExtendWidth(items);
            bool extendBorder = false;
            //1.changed x
            if (ps[1].X - ps[0].X < dx)  //border的宽度小于创建元素所需的最小宽度
            {
                ps[1] = new Point(ps[0].X + dx, ps[1].Y);

                ps[2] = new Point(ps[1].X, ps[2].Y);
                extendBorder = true;
            }
            //2.change Y
            dy = heights.Sum() + (heights.Length + 1) * 10;

            if (ps[2].Y - startHeight < dy)  //border的高度小于创建元素所需的最小高度
            {
                ps[2] = new Point(ps[2].X, startHeight + dy);     //高度大于border的Y值，重置高度
                ps[3] = new Point(ps[3].X, ps[2].Y);
                extendBorder = true;
            }
            if (extendBorder)
            {
                // A port's border-number handling is turned off during the resize and turned back
                // on afterwards; the parent then grows in cascade.
                Port port = this as Port;
                if (port != null) port.AllowChangeBorderNo = false;
                dgm.UpdateBorderPoints(this, ps);
                if (port != null) port.AllowChangeBorderNo = true;
                if (AttachElem is BaseMetaClass classElement) //传递给上一级结构
                    classElement.ExpandShapeCascade(this);
            }
            return heights;
        }

        /// <summary>
        /// 根据挂接的元素获取，图形创建开始的高度位置
        /// </summary>
        /// <returns></returns>
        private double GetStartY()
        {
            // New children start 10 units below existing children, or, with none, directly below
            // this shape's natural optimal height.
            double startHeight = 0;
            var metaItems = new List<PropertyItem>();
            var attshs = this.GetAttachElement<BaseMetaClass>().Where(s => !(s is Port)).ToList();
            if (attshs.Count > 0)
            {
                var aRc = CommonFun.GetRect(attshs.ToArray());
                startHeight = aRc.Bottom + 10;
            }
            else
            {
                Size size = GetOptimalSize(OptimalSizeType.Nature);
                var ps = GetScenePos(false);
                startHeight = ps[0].Y + size.Height;
            }
            return startHeight;
        }

        /// <summary>
        /// 获取每一行的之间距离
        /// </summary>
        private double[] GetRowHeight(PropertyItem[] items)
        {
            Size sz1 = ExtendClass.EmptySize, sz2 = ExtendClass.EmptySize;
            // Rows = ceil(items/2); for example, 5 items give 3 rows, the last holding one item.
            // Each row takes the taller of its pair, and an item with no TypeID counts as zero
            // size.
            int equals = (int)Math.Ceiling((float)items.Length / 2);
            List<double> list = new List<double>(equals);
            for (int i = 0; i < equals; i++)
            {
                sz1 = ExtendClass.EmptySize;
                sz2 = ExtendClass.EmptySize;
                int index = i * 2;
                var t = items[index];
                if (!string.IsNullOrEmpty(t.TypeID))
                {
                    sz1 = CustomizationCache.GetTemplateElementSize(t.TypeID);
                }

                if ((index + 1) < items.Length)
                {
                    var t1 = items[index + 1];
                    if (!string.IsNullOrEmpty(t1.TypeID))
                    {
                        sz2 = CustomizationCache.GetTemplateElementSize(t1.TypeID);
                    }
                }
                list.Add(Math.Max(sz1.Height, sz2.Height));
            }
            return list.ToArray();
        }

        /// <summary>
        /// 当每一行有2个Item的时候，移动X的距离
        /// </summary>
        private double GetExtendWidth(PropertyItem[] items)
        {
            int equals = (int)Math.Ceiling((float)items.Length / 2);
            double maxWidth = 0;
            for (int i = 0; i < equals; i++)
            {
                Size sz1 = ExtendClass.EmptySize, sz2 = ExtendClass.EmptySize;
                int index = i * 2;
                var t = items[index];
                if (!string.IsNullOrEmpty(t.TypeID))
                {
                    sz1 = CustomizationCache.GetTemplateElementSize(t.TypeID);
                }

                if ((index + 1) < items.Length)
                {
                    var t1 = items[index + 1];
                    if (!string.IsNullOrEmpty(t1.TypeID))
                    {
                        sz2 = CustomizationCache.GetTemplateElementSize(t1.TypeID);
                    }
                }
                double tmp = sz1.Width + sz2.Width;
                maxWidth = Math.Max(tmp, maxWidth);
            }
            // The 40 covers the 10-unit left margin, the 20-unit gap and the 10-unit right margin
            // that CreateShapeElement uses. For example, widths 60 and 80 need 180.
            maxWidth = maxWidth + 40;
            return maxWidth;
        }

        private void UpdateCompartColor(IDiagram dgm, BusinessUpdateContent content)
        {
            int partID = content.UpdateSecType;
            var part = Compartments.FirstOrDefault(s => s.TypeID == partID);
            if (part != null)
            {
                foreach (ITextMeta meta in GetAllTextMeta().Where(s => s.TypeID == partID.ToString()))
                {

                }
            }
        }

        private void UpdateTempParams(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            string txt = null;
            foreach (PropertyItem item in content.Items)
            {
                // Joins the item texts with CRLF and drops the trailing pair. For example,
                // ["T","U"] gives "T\r\nU"; no items leaves the value null.
                txt = txt + item.Text + "\r\n";
            }
            if (!String.IsNullOrEmpty(txt))
            {
                txt = txt.Substring(0, txt.Length - 2);
            }
            m_templateParams = txt;
            if (dgm != null)
            {
                // With a diagram present, asks it to store the business data for this shape.
                dgm.TriggerBusinessStore(this, false);
            }
        }

        #region void UpdateTextMetaCompart(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        private void UpdateTextMetaCompart(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            // Moves text items between compartments; each item's Text holds the target TypeID and
            // its BusinessID picks the text.
            if (dgm == null)
            {
                UpdateTextMetaCompartWhenNoDgm(textMetas, content.Items.ToArray());
            }
            else
            {
                UpdateTextMetaCompartWhenHaveDgm(dgm, content.Items.ToArray());
            }
        }
        private void UpdateTextMetaCompartWhenHaveDgm(IDiagram dgm, PropertyItem[] items)
        {
            var txtMetas = GetAllTextMeta().ToArray();
            UpdateTextMetaCompart(dgm, txtMetas, items);
            ResetAllTextMetasBorderPoints(dgm, true);
            dgm.Invalidate();
        }

        private void UpdateTextMetaCompart(IDiagram dgm, ITextMeta[] textMetas, PropertyItem[] items)
        {
            foreach (PropertyItem item in items)
            {
                if (String.IsNullOrEmpty(item.Text)) continue;
                int.TryParse(item.Text, out int partID);
                // Text that does not parse, or parses to 0, is skipped. A moved text is appended
                // after the target compartment's last index.
                if (partID == 0) continue;
                string id = item.BusinessID;
                var txtElem = textMetas.FirstOrDefault(s => s.BusinessID == id);
                if (txtElem != null)
                {
                    if (dgm != null)
                    {
                        var index = GetTextMetaIndex(textMetas, partID);
                        dgm.UpdateValue(txtElem, new string[] { "UpdateTypeID", "Index" }, new object[] { partID, index }, false);
                    }
                    else
                    {
                        txtElem.UpdateTypeID = partID;
                        txtElem.Index = GetTextMetaIndex(textMetas, partID);
                    }
                }
            }
        }

        private int GetTextMetaIndex(ITextMeta[] textMetas, int trgPartID)
        {
            // Returns one past the highest Index in the target compartment, or 1 when it is empty.
            // For example, indexes 1 and 2 give 3.
            int index = 0;
            var metas = textMetas.Where(s => s.UpdateTypeID == trgPartID).ToArray();
            if (!ExtendClass.IsEmpty(metas)) index = metas.Max(s => s.Index);
            index++;
            return index;
        }
        private void UpdateTextMetaCompartWhenNoDgm(ITextMeta[] textMetas, PropertyItem[] items)
        {
            UpdateTextMetaCompart(null, textMetas, items);
        }
        #endregion

        private void UpdateMetaclass(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            // Only a single-item request carries text. With more items the text stays empty, which
            // removes an existing indicator or creates one with no text.
            if (content.Items.Count == 0 || dgm == null) return;
            string txt = string.Empty;
            if (content.Items.Count == 1)
            {
                txt = content.Items[0].Text;
            }
            var metaclassIndicateMeta = GetAllTextMeta().FirstOrDefault(s => s.TextType == TextMetaType.Metaclas);
            if (metaclassIndicateMeta != null)
            {
                if (String.IsNullOrEmpty(txt) || content.Items[0].OperType == OperType.Delete)
                {
                    dgm.RemoveElement(metaclassIndicateMeta);
                }
                else
                {
                    dgm.SetElementText(metaclassIndicateMeta, metaclassIndicateMeta.Name, txt);
                }
            }
            else
            {
                // The indicator is created as a centred attached text that cannot be edited,
                // selected, focused or deleted by the user.
                Dictionary<string, object> extend = new Dictionary<string, object>() {
                    {"AllowToEdit",false}, {"AllowSelected",false}, {"AllowDrawFocusBorder",false}, {"AllowDelete", false }
                };
                metaclassIndicateMeta = dgm.CreateAttachText(this, null, null, txt, TextMetaType.Metaclas, StandardPointType.Center, false, false, extend);
                if (metaclassIndicateMeta != null)
                {
                    dgm.OnCreatedElement(new IElement[] { metaclassIndicateMeta }, false);
                }
            }

            // The indicator changes the main part's height, so the size and every text position
            // are recomputed.
            SetOptimalSize(SetSizeType.None);
            ResetAllTextMetasBorderPoints(dgm, true);
            dgm.Invalidate();
        }
        #endregion

        #region public int[] GetDisplayTypeID()
        public int[] GetDisplayTypeID()
        {
            // Unlike GetVaildCompartment, this returns every visible compartment, whether or not
            // it has visible text.
            return Compartments.Where(s => s.Visible).Select(s => s.TypeID).ToArray();
        }
        #endregion

        public override void OnAttachIDChanged(string oldAttachID, string newAttachID)
        {
            base.OnAttachIDChanged(oldAttachID, newAttachID);
            // Re-attaching to a new parent pulls this shape into that parent's structure.
            if (oldAttachID == newAttachID) return;
            AddParentStructpartment();
        }

        #region void AddParentStructpartment()
        private void AddParentStructpartment()
        {
            // Ports never join a structure; a diagram, a non-empty AttachID and the allow flag are
            // also required.
            if (!(this is Port) && Diagram != null && !String.IsNullOrEmpty(AttachID) && AllowAddedToParentStruct)
            {
                BaseMetaClass parentMeta = Parent as BaseMetaClass;
                if (parentMeta == null) return;
                parentMeta.SetStructpartmentVisible(true);
                AdjustElementToParentStructpartment(parentMeta);
            }
        }

        private void SetStructpartmentVisible(bool visible)
        {
            // Creates the 262145 compartment with its name hidden when it is missing and appends
            // it, then sets its visibility and that of the attached shapes.
            var structPart = Compartments.FirstOrDefault(s => s.TypeID == 262145);
            if (structPart == null)
            {
                structPart = new Compartment("结构", 262145) { VisibleName = false };
                List<Compartment> tmList = new List<Compartment>(Compartments) { structPart };
                Diagram.UpdateValue(this, "Compartments", tmList.ToArray(), false);
            }
            // 隐藏结构构件
            if (structPart.Visible != visible && Diagram != null) Diagram.UpdateValue(this, structPart, "Visible", visible, false);
            SetStructElementVisible(visible);
        }
        #endregion

        #region 调整EndPath 和 Size
        private void AdjustElementToParentStructpartment(BaseMetaClass parentMeta)
        {
            // Grows the parent so that the computed structure area fits, then moves this shape
            // into it.
            Rect pStructRc = parentMeta.GetCurrentStructureRectangleWhenAttached(this);
            AdjusttBorderPoint(parentMeta, pStructRc.Right, pStructRc.Bottom);
            MoveElementToParentStructpartment(parentMeta, pStructRc);
        }
        private Rect GetCurrentStructureRectangleWhenAttached(IShape shape)
        {
            Point[] ps = GetScenePos();
            double sTop = GetStructpartmentStartHeight();
            int disLR = GetMainTextToLeftDis(262145) + GetMainTextToRightDis(262145);
            Rect rc = new Rect(ps[0].X, sTop, ps[1].X - ps[0].X - disLR, ps[2].Y - sTop);
            // If the shape already lies inside the parent's current structure area, that area is
            // returned unchanged.
            if (rc.Contains(shape.GetSceneRectangle()))
            {
                return rc;
            }

            Size st = GetStructNameSize();
            Point[] shapePs = shape.GetScenePos(false);

            var attachElements = GetAttachElement<BaseMetaClass>().Where(s => s != shape && !(s is IPort)).ToArray();//挂接的图元
            if (attachElements.Length != 0)
            {
                Rect attachRc = CommonFun.GetRect(attachElements);
                Rect parentRc = GetSceneRectangle();
                double aright = attachRc.Right + 1 - ps[0].X > parentRc.Width ? attachRc.Right + 1 - ps[0].X : parentRc.Width;
                // With existing children, the area is wide enough for them and for the new shape
                // plus 10 units each side, and tall enough for them, the name, a 2+10 gap and the
                // new shape plus 10.
                double ar = 10 + (shapePs[1].X - shapePs[0].X) + 10;
                aright = Math.Max(aright, ar);
                double extra = attachRc.Height + st.Height + 2 + 10;
                extra += 10 + (shapePs[2].Y - shapePs[1].Y);
                return new Rect(ps[0].X, sTop, aright, extra);
            }
            else
            {
                // Without other children, for example a name 14 high and a 60×40 shape give a
                // width of 10+60+10 = 80 and a height of 1+14+1+40+10 = 66.
                double extra = 1 + st.Height + 1 + (shapePs[2].Y - shapePs[1].Y) + 10;
                double aright = 10 + (shapePs[1].X - shapePs[0].X) + 10;
                return new Rect(ps[0].X, sTop, aright, extra);
            }
        }

        private Size GetStructNameSize()
        {
            var part = Compartments.FirstOrDefault(s => s.TypeID == 262145);
            if (part == null) return ExtendClass.EmptySize;
            // An empty structure name is replaced with the default name before measuring, which
            // changes the compartment itself.
            if (String.IsNullOrEmpty(part.Name)) part.Name = "结构";
            return part.GetSize(PartTextFont);
        }

        protected double GetStructpartmentStartHeight()
        {
            Point[] ps = GetScenePos();
            if (ps.Length == 0) return 0;
            Size sz = GetMainPartOptimalSize();
            double startHeight = ps[0].Y + sz.Height;
            foreach (Compartment part in GetVaildCompartment().Where(s => s.TypeID != 262145))
            {
                sz = GetCompartmentOptimalSize(part, startHeight);
                startHeight += sz.Height;  //获取下一行的高度
            }
            return startHeight;
        }
        private void AdjusttBorderPoint(BaseMetaClass parentMeta, double right, double bottom)
        {
            // The guard reads this shape's AutoResize and AllowWrap flags, while the border that
            // grows is the one passed in.
            if (!AutoResize && !AllowWrap) return;
            bool changedBorder = false;

            Point[] ps = parentMeta.GetScenePos(false);
            int dis = GetMainTextToRightDis(Compartments.Length != 0 ? Compartments[0].TypeID : 0);
            // Grows only: the right edge moves to `right` plus the right text distance, and the
            // bottom moves to `bottom`. A resized shape that is itself attached asks its own
            // parent to grow in cascade.
            if (right > ps[1].X - dis)
            {
                ps[1] = new Point(right + dis, ps[1].Y);
                ps[2] = new Point(ps[1].X, ps[2].Y);
                changedBorder = true;
            }
            if (bottom > ps[2].Y)
            {
                ps[2] = new Point(ps[2].X, bottom);
                ps[3] = new Point(ps[3].X, bottom);
                changedBorder = true;
            }
            if (changedBorder)
            {
                Port port = parentMeta as Port;
                if (port != null) port.AllowChangeBorderNo = false;
                Diagram.UpdateBorderPoints(parentMeta, ps);
                if (port != null) port.AllowChangeBorderNo = true;
                if (!String.IsNullOrEmpty(parentMeta.AttachID))
                {
                    BaseMetaClass pparentMeta = parentMeta.Parent as BaseMetaClass;
                    if (pparentMeta != null)
                    {
                        pparentMeta.ExpandShapeCascade(parentMeta);
                    }
                }
            }
        }
        private void MoveElementToParentStructpartment(BaseMetaClass parentMeta, Rect pStructRc)
        {
            // Only moves vertically, and only when the shape is not already inside the structure
            // area.
            if (pStructRc.Contains(GetSceneRectangle())) return;
            double startHeight = parentMeta.GetStructpartmentStartHeight();
            Point[] ppps = parentMeta.GetScenePos(false);
            Size st = GetStructNameSize();
            Point[] ps = GetScenePos();
            var attachElements = parentMeta.GetAttachElement<BaseMetaClass>().Where(s => s != this).ToArray();//挂接的图元
            if (attachElements.Length != 0)
            {
                Rect attachRc = CommonFun.GetRect(attachElements);
                // Moves the shape to 10 units below the other children, or to 2 units below the
                // structure start when there are none. For example, children ending at 300 and a
                // top at 150 give a move of 160.
                double my = attachRc.Bottom + 10 - ps[0].Y;
                MoveElement(0, my);
            }
            else
            {
                double my = startHeight + 1 + 1-ps[0].Y;
                MoveElement(0, my);
            }
        }
        private Rect GetCurrentStructureRectangle(bool currStruct)
        {
            Point[] ps = GetScenePos();
            Size sz = GetMainPartOptimalSize();
            double startHeight = ps[0].Y + sz.Height + GetMainTextToTopDis();
            foreach (Compartment part in GetVaildCompartment().Where(s => s.TypeID != 262145))
            {
                sz = GetCompartmentOptimalSize(part, startHeight);
                startHeight += sz.Height;  //获取下一行的高度
            }

            Rect rc;
            int disLR = GetMainTextToLeftDis(262145) + GetMainTextToRightDis(262145);
            // currStruct limits the area to the current border. Otherwise the area grows to cover
            // the attached children plus the name and a 12-unit margin.
            if (currStruct)
            {
                rc = new Rect(ps[0].X + GetMainTextToLeftDis(262145), startHeight, ps[1].X - ps[0].X - disLR, ps[2].Y - startHeight);
            }
            else
            {
                var attachElements = this.GetAttachElement<BaseMetaClass>().ToArray();//挂接的图元
                if (attachElements.Length != 0)
                {
                    Size st = Diagram.MeasureString("结构", PartTextFont.FontName, PartTextFont.FontSize);
                    Rect attachRc = CommonFun.GetRect(attachElements);
                    Rect parentRc = GetSceneRectangle();
                    double aright = attachRc.Right + 1 - ps[0].X > parentRc.Width ? attachRc.Right + 1 - ps[0].X : parentRc.Width;
                    aright = aright - disLR;
                    double extra = attachRc.Height + st.Height + 2 + 10;
                    double siz = parentRc.Height - startHeight;
                    double height = extra > siz ? extra : siz;
                    rc = new Rect(ps[0].X + GetMainTextToLeftDis(262145), startHeight, aright, height);
                }
                else
                    rc = new Rect(ps[0].X + GetMainTextToLeftDis(262145), startHeight, ps[1].X - ps[0].X - disLR, ps[2].Y - startHeight);
            }
            return rc;
        }

        private void SetStructElementVisible(bool visible)
        {
            // Ports whose AttachID equals this shape's ID are left alone; every other attached
            // element has its visibility set through UpdateValue.
            foreach (IElement item in GetAttachAllElement().Where(s =>
            {
                if (s is Port)
                {
                    Port attachPort = s as Port;
                    if (attachPort != null && s.AttachID != ID) return true;
                    return false;
                }
                else
                    return true;
            }
            ))
            {
                if (item.Visible != visible) Diagram.UpdateValue(item, "Visible", visible, false);
            }
        }
        #endregion

        #region 鼠标事件
        public override Point CorrectMovedDeltaPoint(IDiagram dgm, MovedElement movEle, Point deltaPoint)
        {
            Point mp = deltaPoint;
            // A whole-shape move (no moved points) of a child that may not leave its structure is
            // clamped first; then come point-drag limits, the base correction and the parent's
            // hook, in that order.
            if (movEle.MovedPoints.Count == 0 && !AllowDagOutFromStruct && Parent != null && AllowAddedToParentStruct && !(this is Port))
            {
                mp = ControlElementInStructpartment(mp);
            }

            mp = GetDeltaPointWhenDragPoint(movEle, mp);

            mp = base.CorrectMovedDeltaPoint(dgm, movEle, mp);
            BaseMetaClass parentMeta = Parent as BaseMetaClass;
            if (parentMeta != null)
            {
                mp = parentMeta.MainMetaClassControlChildMovedDeltaPoint(dgm, movEle, mp);
            }
            return mp;
        }

        /// <summary>
        /// 拖拽线的点时候控制距离
        /// </summary>
        private Point GetDeltaPointWhenDragPoint(MovedElement movEle, Point deltaPoint)
        {
            // Dragging corner 0 or 1 may not move the top edge down past 5 units above the
            // children. For example, a structure start of 200 and children at 230 allow at most 25
            // units.
            if (movEle.MovedPoints.Count == 1)
            {
                int index = movEle.MovedPoints[0].Index;
                if (index == 0 || index == 1)
                {
                    var attachElements = GetAttachElement<BaseMetaClass>().Where(s => (s as BaseMetaClass) is BaseMetaClass eleMetaClass && eleMetaClass.AllowAddedToParentStruct && !(s is Port)).ToList();//挂接的图元
                    if (attachElements.Count > 0)
                    {
                        Rect attachRc = CommonFun.GetRect(attachElements.ToArray());
                        double startHeight = GetStructpartmentStartHeight();
                        double mys = attachRc.Y - startHeight - 5;
                        if (deltaPoint.Y > mys)
                        {
                            deltaPoint = deltaPoint.WithY(mys);
                        }
                    }
                }
            }
            return deltaPoint;
        }

        /// <summary>
        /// Overridable hook that lets a parent adjust a child's move; the default changes nothing.
        /// </summary>
        protected virtual Point MainMetaClassControlChildMovedDeltaPoint(IDiagram dgm, MovedElement movEle, Point deltaPoint)
        {
            return deltaPoint;
        }

        private Point ControlElementInStructpartment(Point deltaPoint)
        {
            BaseMetaClass parentClassElement = Parent as BaseMetaClass;
            if (parentClassElement != null)
            {
                Rect structRc = parentClassElement.GetCurrentStructureRectangle(true);
                double dx = deltaPoint.X;
                double dy = deltaPoint.Y;
                Point[] ps = GetScenePos();
                // Each edge is kept 1 unit inside the parent's structure area. For example, a left
                // edge at 110 moved by −20 against an area starting at 100 becomes −9, landing at
                // 101.
                if (ps[0].X - 1 + deltaPoint.X < structRc.Left) dx = structRc.Left - ps[0].X + 1;
                if (ps[1].X + 1 + deltaPoint.X > structRc.Right) dx = structRc.Right - ps[1].X - 1;
                if (ps[0].Y + deltaPoint.Y < structRc.Top + 1) dy = structRc.Top + 1 - ps[0].Y;
                if (ps[2].Y + 1 + deltaPoint.Y > structRc.Bottom) dy = structRc.Bottom - ps[2].Y - 1;
                deltaPoint = new Point(dx, dy);
            }
            return deltaPoint;
        }
        #endregion

        #region ExtendStateChanged(bool isExtendState)
        protected void ExtendStateChanged(bool isExtendState)
        {
            // Nothing happens without a diagram, so the flag can be set before the shape joins
            // one.
            if (Diagram != null)
            {
                Diagram.BeginCommandSet();
                if (isExtendState)
                    VisibleCompartment(Diagram, Compartments.ToArray());
                else
                    HideCompartment(Diagram, Compartments.ToArray());
                Diagram.EndCommandSet();
            }
        }
        #endregion
        #region 属性命令方法

        #region bool IsExistStrtuctElement()
        public bool IsExistStrtuctElement()
        {
            // True when any attached non-port BaseMetaClass allows joining the parent structure.
            return this.GetAttachElement<BaseMetaClass>().Where(s => s.AllowAddedToParentStruct && !(s is Port)).Any();
        }
        #endregion

        #region void SetCompartVisible(bool vis)
        public void SetCompartVisible(bool vis)
        {
            // Unlike ExtendStateChanged, this does not open its own command set.
            if (vis) VisibleCompartment(Diagram, Compartments.ToArray());
            else HideCompartment(Diagram, Compartments.ToArray());
        }
        #endregion

        #region void void SetCompartNameVisible(int partTypeID, bool vis) 
        public void SetCompartNameVisible(int partTypeID, bool vis)
        {
            var part = Compartments.FirstOrDefault(s => s.TypeID == partTypeID);
            if (part != null)
            {
                // A name change alters compartment heights, so the text positions and structure
                // children are realigned.
                Diagram.UpdateValue(this, part, "VisibleName", vis, false);
                ResetAllTextMetasBorderPoints(Diagram, true);
                AdjustAttachElement();
            }
        }
        #endregion

        #region bool GetCompartNameVisible(int partTypeID)
        public bool GetCompartNameVisible(int partTypeID)
        {
            var part = Compartments.FirstOrDefault(s => s.TypeID == partTypeID);
            if (part != null)
            {
                return part.VisibleName;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.None, double cwidth = 0)
        protected override Size GetMainPartOptimalSize(OptimalSizeType type = OptimalSizeType.None, double width = 0)
        {
            // A visible metaclass indicator widens the main part to its width + 2 and adds its
            // height plus 1 below the main text.
            Size sz = base.GetMainPartOptimalSize(type, width);
            var mateclassIndicate = GetAllTextMeta().FirstOrDefault(s => s.TextType == TextMetaType.Metaclas && s.Visible);
            if (mateclassIndicate != null)
            {
                var mateclassIndicateSize = ElementExtend.GetTextMetaSize(mateclassIndicate, true);
                sz = new Size(Math.Max(mateclassIndicateSize.Width + 2, sz.Width), sz.Height + mateclassIndicateSize.Height + 1);
            }
            return sz;
        }

        public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.None, double cwidth = 0)
        {
            Size sz = base.GetOptimalSize(type, cwidth);
            // Counts visible attached shapes when this shape allows structure joining, and counts
            // non-general ports whether visible or not.
            List<IShape> attachToParent = GetAttachElement(false).Where(s => s.Visible && ((s is BaseMetaClass && AllowAddedToParentStruct) && !(s is Port)) || (s is Port port && !port.IsGenearnalPort())).ToList();
            if (attachToParent.Count > 0)
            {
                double interval = 10;
                // Adds a bottom margin: 10 units by default, or the port's height + 1 when a port
                // on border 0 is attached inside; for example, a 16-unit port adds 17.
                Port port = attachToParent.FirstOrDefault(s => s is Port && (s as Port).BorderNo == 0) as Port;
                if (port != null)
                {
                    if (port.PortAttachType == PortAttachType.Half) interval = 10;
                    else if (port.PortAttachType == PortAttachType.Inner) interval = port.Size.Height + 1;
                }
                return new Size(sz.Width, sz.Height + interval);
            }
            else
            {
                return sz;
            }
        }
        #endregion

        #region 父类是BaseDiagramType
        public override void SetTagValueShow(bool vis)
        {
            // Toggles the centred tag value text and then recomputes every text position.
            var txt = GetAllTextMeta().FirstOrDefault(s => s.StandardPointType == StandardPointType.Center && s.TextType == TextMetaType.TagValue);
            if (txt != null)
            {
                Diagram.UpdateValue(txt, "Visible", vis, false);
                var sz = GetOptimalSize();
                ResetAllTextMetasBorderPoints(Diagram, true);
            }
        }

        public bool GetTagValueShow()
        {
            var txt = GetAllTextMeta().FirstOrDefault(s => s.StandardPointType == StandardPointType.Center && s.TextType == TextMetaType.TagValue);
            if (txt != null) return txt.Visible;
            return false;
        }
        #endregion
        #endregion

        #region public override void OnStereotypeVisTypeChanged(StereotypeVisibleStyle style)
        public override void OnStereotypeVisTypeChanged(StereotypeVisibleStyle style)
        {
            // With StereotypePartConvert set, the shape-image styles are changed to the matching
            // icon styles before the base handling runs.
            if (StereotypePartConvert)
            {
                if (style == StereotypeVisibleStyle.ShapeImage)
                {
                    style = StereotypeVisibleStyle.Icon;
                    Diagram.UpdateValue(this, Stereotype, "VisibleStyle", style, false);
                }
                else if (style == StereotypeVisibleStyle.ShapeImageAndText)
                {
                    style = StereotypeVisibleStyle.IconAndText;
                    Diagram.UpdateValue(this, Stereotype, "VisibleStyle", style, false);
                }
            }

            base.OnStereotypeVisTypeChanged(style);
            // A shape-image style cannot show compartments, so the shape is collapsed.
            if ((style == StereotypeVisibleStyle.ShapeImage || style == StereotypeVisibleStyle.ShapeImageAndText) && IsExtendState)
            {
                //去掉Compartment 区块，自动重新计算TextMeta位置
                Diagram.UpdateValue(this, "IsExtendState", false, false);
            }
            //根据方式调节扩大边界
            ResetAllTextMetasBorderPoints(Diagram, true);

            foreach (ITextMeta meta in GetAllTextMeta())
            {
                var sz = meta.GetScenePos(false);
            }
            Size size;
            if (style == StereotypeVisibleStyle.ShapeImage || style == StereotypeVisibleStyle.ShapeImageAndText)
                size = GetOptimalSize(OptimalSizeType.Nature);
            else
                size = GetOptimalSize(OptimalSizeType.Nature);
            // With AutoResize or AllowWrap on, the border grows, never shrinks, to the natural
            // optimal size, and a port is told its new size.
            if (AutoResize || AllowWrap)
            {
                Point[] ps = GetScenePos(false);
                if (ps.Length == 0) return;
                bool changedBorder = false;
                if (ps[1].X - ps[0].X < size.Width)
                {
                    // X方向扩展
                    ps[1] = new Point(ps[0].X + size.Width, ps[1].Y);
                    ps[2] = new Point(ps[1].X, ps[2].Y);
                    changedBorder = true;
                }
                if (ps[2].Y - ps[1].Y < size.Height)
                {
                    // Y方向扩展
                    ps[2] = new Point(ps[2].X, ps[1].Y + size.Height);
                    ps[3] = new Point(ps[3].X, ps[2].Y);
                    changedBorder = true;
                }
                if (changedBorder)
                {
                    Diagram.UpdateBorderPoints(this, ps);
                    Port port = this as Port;
                    if (port != null)
                    {
                        port.OnSizeChanged(new Size(ps[1].X - ps[0].X, ps[2].Y - ps[1].Y));
                    }
                }
            }
        }



        #endregion

        #region 属性操作
        public void SetAllowDagOutFromStruct(bool allDragOut)
        {
            // Goes through UpdateValue rather than setting the property directly.
            Diagram.UpdateValue(this, "AllowDagOutFromStruct", allDragOut, false);
        }

        public void SetAllowAddedToParentStruct(bool allow)
        {
            Diagram.UpdateValue(this, "AllowAddedToParentStruct", allow, false);
        }
        #endregion

        /// <summary>
        /// 添加新的区块
        /// </summary>
        /// <param name="part"></param>
        public virtual void AddCompartment(Compartment part)
        {

        }

        #region 外部扩展方法
        /// <summary>
        /// 动态设定RequireID标记
        /// </summary>
        /// <param name="id"></param>
        public void DynamicSetRequireID(string id)
        {
            // Writes Id="value" into the first text whose Index is 1, looked up across every text
            // meta of the shape.
            var meta = GetAllTextMeta().FirstOrDefault(s => s.Index == 1);
            if (meta != null)
            {
                Diagram.UpdateValue(meta, "Text", "Id=\"" + id + "\"", false);
            }
        }

        public void DynamicSetRequireText(string text)
        {
            // Writes Text="value" into the first text whose Index is 2.
            var meta = GetAllTextMeta().FirstOrDefault(s => s.Index == 2);
            if (meta != null)
            {
                Diagram.UpdateValue(meta, "Text", "Text=\"" + text + "\"", false);
            }
        }

        public void SetState(bool isExtend)
        {
            // Goes through UpdateValue, so the IsExtendState setter shows or hides the
            // compartments.
            Diagram.UpdateValue(this, "IsExtendState", isExtend, false);
        }
        #endregion

        public Compartment GetCompartment(Point point)
        {
            // Uses the BigRect values in scene coordinates that the last DrawCompartment pass
            // stored; the first visible compartment containing the point wins.
            foreach (Compartment part in GetVaildCompartment())
            {
                if (part.BigRect.Contains(point))
                {
                    return part;
                }
            }
            return null;
        }

        #region public override void ChildrenTextMetaElementDeleted(ITextMeta textMeta)
        public override void ChildrenTextMetaElementDeleted(ITextMeta textMeta)
        {
            ResetAllTextMetasBorderPoints(Diagram, true);
        }
        #endregion

        protected override void BorderPointChanged(Point[] oldPs, Point[] newPs)
        {
            base.BorderPointChanged(oldPs, newPs);
            // With wrapping on and auto-resize off, a border change alters the wrap width, so the
            // positions are recomputed and each cached FormattedText is cleared so that it is
            // measured again.
            if (!AutoResize && AutoWrap)
            {
                ResetAllTextMetasBorderPoints(Diagram, true);
                foreach (var meta in GetAllTextMeta())
                {
                    meta.FormattedText = null;
                }
            }
        }

        public void SetMetaclassVisible(bool visible)
        {
            var metaclassIndicateMeta = GetAllTextMeta().FirstOrDefault(s => s.TextType == TextMetaType.Metaclas);
            if (metaclassIndicateMeta != null)
            {
                // Acts only on a real change and only with a diagram; the indicator affects the
                // main part's size, so the size and text positions are recomputed.
                if (metaclassIndicateMeta.Visible != visible)
                {
                    var dgm = Diagram;
                    if (dgm != null)
                    {
                        dgm.UpdateValue(metaclassIndicateMeta, "Visible", visible, false);
                        ResetAllTextMetasBorderPoints(dgm, true);
                        this.SetOptimalSize(SetSizeType.None);
                        dgm.Invalidate();
                    }
                }
            }
        }
    }
}
