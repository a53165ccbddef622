/*
 * Adds editing and query operations to the diagram control: resizing selected shapes to a common
 * size, zoom and fit-to-view, a key/value store, the diagram's description text, hit and selection
 * queries, temporary line creation, undo and redo replay, copy and paste, font and line-type
 * changes, and a three-way merge of element lists. Most queries read state that mouse handling
 * keeps elsewhere in the class, chiefly m_downHitTest, m_downPoint, m_movePoint, m_creatingElem
 * and the selection. Edits that change several elements go between BeginCommandSet and
 * EndCommandSet, and call UpdateValue only when a value differs, so an unchanged element adds no
 * command.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Model.Text;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;


namespace MelveRel.DiagramMap.Core.Views
{
    /// <summary>
    /// 创建支持显示图的组件
    /// </summary>
    public partial class Diagram : UserControl, IDiagram
    {
        /// <summary>
        /// Resizes the selected shapes, with ports left out, to a common size. For Width or Height
        /// the shape with the largest scene edge sets the target. For Size each shape is stretched
        /// to the largest width and the largest height among the shapes. When sameType is set, only
        /// shapes with the reference shape's TypeID are changed.
        /// </summary>
        private void MakeElementSizeEqualBy(SizeEqualType type, Boolean sameType)
        {
            var shapeElems = m_selections.Where(s => !(s is Port)).ToArray().GetElements<IShape>();
            if (shapeElems.Count == 0) return;
            //1.检查是否有屏蔽的元素包含在A元素中
            foreach (IShape ele in shapeElems)
            {
                if (!String.IsNullOrEmpty(ele.AttachID))
                {
                    var l1 = ele.GetAttachElementToBottom(false);
                    foreach (var l in shapeElems)
                    {
                        if (l1.Contains(l)) { return; }
                    }
                }
            }
            IShape? standardMapElem = null;
            // Size needs no reference shape, so standardMapElem stays null in this branch.
            if (type == SizeEqualType.Size)
            {

            }
            else if (type == SizeEqualType.Width)
            {
                standardMapElem = this.GetMaxEdgeShape(shapeElems, true);
            }
            else if (type == SizeEqualType.Height)
            {
                standardMapElem = this.GetMaxEdgeShape(shapeElems, false);
            }
            BeginCommandSet();
            if (sameType)
            {
                // For Size, standardMapElem is null, so this filter is always empty and the
                // fallback below uses every selected shape.
                var shapeElemsTmp = shapeElems.Where(s => standardMapElem != null && s.TypeID == standardMapElem.TypeID).ToArray();
                if (type == SizeEqualType.Size)
                {
                    if (shapeElemsTmp.Length == 0) shapeElemsTmp = shapeElems.ToArray();
                    this.MakeElementSizeEqual(shapeElemsTmp);
                }
                else this.MakeElementSizeEqual(standardMapElem, shapeElemsTmp, type);
            }
            else
            {
                if (type == SizeEqualType.Size) this.MakeElementSizeEqual(shapeElems.ToArray());
                else this.MakeElementSizeEqual(standardMapElem, shapeElems.ToArray(), type);
            }
            // Closing the command set groups every border update into one command set; Invalidate
            // then redraws the result.
            EndCommandSet();
            Invalidate();
        }

        /// <summary>
        /// Returns the shape with the largest scene width (pts[1].X - pts[0].X) or height (pts[2].Y
        /// - pts[1].Y). The comparison is strict, so on a tie the first shape in the list wins. The
        /// method returns null when the list is empty or every edge is zero or negative.
        /// </summary>
        private IShape? GetMaxEdgeShape(List<IShape> list, Boolean isWidth)
        {
            Double width = 0; IShape? resMaxShape = null;
            foreach (IShape shp in list)
            {
                Point[] pts = shp.GetScenePos(false);
                if (isWidth)
                {
                    if (width < pts[1].X - pts[0].X)
                    {
                        width = pts[1].X - pts[0].X;
                        resMaxShape = shp;
                    }
                }
                else
                {
                    if (width < (pts[2].Y - pts[1].Y))
                    {
                        width = pts[2].Y - pts[1].Y;
                        resMaxShape = shp;
                    }
                }
            }
            return resMaxShape;
        }

        /// <summary>
        /// Measures the same scene edges as GetMaxEdgeShape but returns the largest length. It
        /// starts from 0, so an empty array gives 0.
        /// </summary>
        private Double GetMaxEdgeLength(IShape[] list, Boolean isWidth)
        {
            Double width = 0;
            foreach (IShape shp in list)
            {
                Point[] pts = shp.GetScenePos(false);
                if (isWidth)
                {
                    if (width < pts[1].X - pts[0].X)
                    {
                        width = pts[1].X - pts[0].X;
                    }
                }
                else
                {
                    if (width < (pts[2].Y - pts[1].Y))
                    {
                        width = pts[2].Y - pts[1].Y;
                    }
                }
            }
            return width;
        }
        /// <summary>
        /// Moves only the right edge for Width, or only the bottom edge for Height, so the top-left
        /// corner stays fixed. Example: reference width 120, element width 80 gives changedWidth
        /// 40, so pts[1].X and pts[2].X shift right by 40. The gap is taken from Size, while the
        /// reference shape was picked by scene width.
        /// </summary>
        private void MakeElementSizeEqual(IShape standardMapElem, IShape[] shapeElems, SizeEqualType type)
        {
            Size standarSize = standardMapElem.Size;
            Double standardWidth = standarSize.Width;
            Double standardHeight = standarSize.Height;
            foreach (IShape ele in shapeElems)
            {
                // The reference shape already has the target size and is skipped.
                if (ele == standardMapElem) continue;
                Size eleSize = ele.Size;
                Double changedWidth = type == SizeEqualType.Width ? (standardWidth - eleSize.Width) : 0;
                Double changedHeight = type == SizeEqualType.Height ? (standardHeight - eleSize.Height) : 0;
                if (changedWidth == 0 && changedHeight == 0) { continue; }
                //2.改变size
                Point[] pts = ele.GetScenePos(false);
                if (changedWidth != 0 || changedHeight != 0)
                {
                    pts[1] = pts[1].WithX(pts[1].X + changedWidth);
                    // pts[2] takes its X from the already moved pts[1], and pts[3] then takes its
                    // Y from pts[2], so the four corners stay a rectangle.
                    pts[2] = pts[2].WithX(pts[1].X); pts[2] = pts[2].WithY(pts[2].Y + changedHeight);
                    pts[3] = pts[3].WithY(pts[2].Y);
                    this.UpdateBorderPoints(ele, pts);
                    // The stored end-point positions are cleared after the border moves;
                    // MoveLineWhenShapeMoving then re-routes lines attached to the resized shapes.
                    ele.ClearEndPointPosition();
                }
            }
            //3.对于其他类型的线，进行变换
            MoveLineWhenShapeMoving(shapeElems);
        }

        /// <summary>
        /// Sets every shape to the largest width and height found among them, both measured from
        /// scene points. Example: maxima 100 x 60 and an element of 80 x 60 give pts[1].X =
        /// pts[0].X + 100, while pts[2].Y = pts[1].Y + 60 leaves the height unchanged. The
        /// reference shape is changed too when its Size differs from its scene edges.
        /// </summary>
        private void MakeElementSizeEqual(IShape[] shapeElems)
        {
            Double maxWidth = this.GetMaxEdgeLength(shapeElems, true);
            Double maxHeight = this.GetMaxEdgeLength(shapeElems, false);
            foreach (IShape ele in shapeElems)
            {
                Size eleSize = ele.Size;
                Double changedWidth = maxWidth - eleSize.Width;
                Double changedHeight = maxHeight - eleSize.Height;
                if (changedWidth == 0 && changedHeight == 0) { continue; }
                //2.改变size
                Point[] pts = ele.GetScenePos(false);
                if (changedWidth != 0 || changedHeight != 0)
                {
                    pts[1] = pts[1].WithX(pts[0].X + maxWidth);
                    pts[2] = pts[2].WithX(pts[1].X); pts[2] = pts[2].WithY(pts[1].Y + maxHeight);
                    pts[3] = pts[3].WithY(pts[2].Y);
                    this.UpdateBorderPoints(ele, pts);
                    ele.ClearEndPointPosition();
                }
            }
            //3.对于其他类型的线，进行变换
            MoveLineWhenShapeMoving(shapeElems);
        }






        /// <summary>
        /// 设置显示比率
        /// </summary>
        /// <param name="zoom">显示比率，1->100%, 2->200%, etc</param>
        public void SetZoom(Double zoom)
        {
            // A redraw is requested only when the zoom actually changes.
            if (this.ZoomLevel != zoom)//
            {
                this.ZoomLevel = zoom; base.InvalidateVisual();
            }
        }
        /// <summary>
        /// 获取正在创建的那个元素
        /// </summary>
        public IElement? GetCreatingElement()
        {
            return m_creatingElem;
        }
        /// <summary>
        /// 附加数据: 如果key存在，则更改value，值存在，修改之；否则增加
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void AddKeyValue(String key, Object value)
        {
            // Works as an upsert, so a repeated key replaces the earlier value instead of
            // throwing.
            if (m_dics.ContainsKey(key))
            {
                m_dics[key] = value;
            }
            else
            {
                m_dics.Add(key, value);
            }
        }
        /// <summary>
        /// 根据键获取值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public Object? GetValue(String key)
        {
            // A missing key gives null, the same as a key stored with a null value.
            if (m_dics.ContainsKey(key))
            {
                return m_dics[key];
            }
            else { return null; }
        }
        /// <summary>
        /// 删除一个key和值
        /// </summary>
        /// <param name="key"></param>
        public void DeleteKeyValue(String key)
        {
            // Removing a missing key does nothing.
            if (m_dics.ContainsKey(key))
            {
                m_dics.Remove(key);
            }
        }
        /// <summary>
        /// 设置构图的说明文本
        /// </summary>
        /// <param name="dgmText"></param>
        public void SetDiagramText(String dgmText, Boolean isJsonStr)
        {
            // Without a canvas the call is ignored and nothing is redrawn.
            if (this.Canvas == null) return;
            // A JSON string goes into the text meta's FormatDescribe, when a text meta exists;
            // plain text replaces Canvas.Text.
            if (isJsonStr)
            {
                if (Canvas.TextMeta != null) Canvas.TextMeta.FormatDescribe = dgmText;
            }
            else
            {
                Canvas.Text = dgmText;
            }
            // The text is measured with unlimited width, and DisplayWidth grows to fit it plus 50
            // but never shrinks. Example: a measured width of 730.6 with DisplayWidth 700 gives
            // 730 + 50 = 780, since the Int32 cast truncates the fraction.
            if (Canvas.TextMeta != null)
            {
                Canvas.TextMeta.ResetFormBorderPoints(false);
                Size size = ((TextMeta)Canvas.TextMeta).GetTextMetaSize(this, Double.PositiveInfinity, true);
                if (DisplayWidth < (size.Width + 50))
                {
                    DisplayWidth = (Int32)(size.Width) + 50;
                }
            }
            Invalidate();
        }
        /// <summary>
        /// 获取当前正在移动或者是创建的元素
        /// </summary>
        /// <returns></returns>
        public IElement[] GetCreatingOrMovingElement()
        {
            // An element being created takes precedence; the moving elements are reported only
            // when nothing is being created.
            List<IElement> list = new();
            if (m_creatingElem != null) list.Add(m_creatingElem);
            else
            {
                if (m_downHitTest != null && m_downHitTest.Element != null)//选择或者移动元素时
                {
                    // Moved elements are reported only while the mouse-down hit an element and
                    // MoveIsValid(3) passes. The primary Selection comes first, followed by the
                    // other selected elements when Selection is part of Selections.
                    if (MoveIsValid(3))
                    {
                        if (Selection != null) list.Add(Selection);
                        if (Selections.Contains(Selection))
                        {
                            foreach (var other in Selections)
                            {
                                if (other != Selection) list.Add(other);
                            }
                        }
                    }
                }
            }
            return list.ToArray();
        }
        /// <summary>
        /// 获取鼠标点击的图元
        /// </summary>
        /// <returns></returns>
        public IElement? GetMouseClickElement()
        {
            if (m_downHitTest != null && m_downHitTest.Element != null) return m_downHitTest.Element;
            else return null;
        }
        /// <summary>
        /// 根据点击的点，获取响应的节点核心转换元
        /// </summary>
        /// <returns></returns>
        public IElement? GetElementByMouseMove()
        {
            // Hit-tests every element at the last mouse-move position, first converted from
            // diagram to scene coordinates.
            List<IElement> elements = this.GetAllElement(false);
            HitTest? hitTest = OnHitTest(elements, GetScenePtByDiagramPt(m_movePoint), MouseState.MouseMove);
            return hitTest?.Element;
        }
        /// <summary>
        /// 获取点击区域的图元合集
        /// </summary>
        /// <param name="scenePt"></param>
        public List<IShape> GetShapeElems(Point scenePt)
        {
            // Tests only each shape's scene rectangle against the point, so overlapping and nested
            // shapes are all returned.
            List<IShape> hitedShape = new();
            List<ShapeMeta> eles = this.GetAllElement<ShapeMeta>(false);
            foreach (ShapeMeta ele in eles)
            {
                if (ele.GetSceneRectangle().Contains(scenePt)) hitedShape.Add(ele);
            }
            hitedShape.Sort(new ElementAreaComparer(true));//由小到大排列
            return hitedShape;
        }
        /// <summary>
        /// 获取鼠标移动的所有的元素
        /// </summary>
        /// <returns></returns>
        public MovedElement[] GetMovedElements()
        {
            return m_movElems.ToArray();
        }

        /// <summary>
        /// 创建一条新线
        /// </summary>
        /// <param name="typeID"></param>
        /// <param name="srcID">如果有，则从该线开始</param>
        public void CreateTempLine(String typeID, String? srcID)
        {
            // Creates the line element for the given type and, when it is a line, applies the
            // template style and the start/end exchange flag set by SetLineStartEndExchange. If
            // srcID names an existing element, the line is started from it at the scene position
            // of the last mouse-down.
            CreatingParam = new CreateingParam(typeID, null);
            m_creatingElem = this.CreateElement(typeID, null);
            if (m_creatingElem is ILine line)
            {
                SetElementStyleByTemplate(m_creatingElem);
                line.StartEndExChange = m_startEndExchanged;
                IElement? srcElement = this.GetElement(srcID);
                if (srcElement != null)
                {
                    Point scenePt = GetScenePtByDiagramPt(m_downPoint);
                    CreateLine(line, srcElement, scenePt);
                }
            }
        }
        /// <summary>
        /// 创建一条新线
        /// </summary>
        /// <param name="typeID"></param>
        public void CreateTempLine(String typeID)
        {
            // Starts from whichever element the last mouse-down hit; with no hit element, no line
            // is created.
            if (m_downHitTest != null && m_downHitTest.Element != null)
            {
                this.CreateTempLine(typeID, m_downHitTest.Element.ID);
            }
        }
        /// <summary>
        /// 执行一个命令
        /// </summary>
        /// <param name="cmd"></param>
        public void UndoCommand(ICommand cmd)
        {
            // The command is rebound to this diagram, segments are marked for recalculation, and
            // IsOperatingUndoCommand stays true while Revert runs. The argument must be a Command
            // instance, since the cast would fail otherwise.
            if (cmd.Diagram != this) cmd.Diagram = this;
            this.m_reCalcuSegments = true;
            this.IsOperatingUndoCommand = true;
            ((Command)cmd).Revert();
            this.IsOperatingUndoCommand = false;
        }
        /// <summary>
        /// 执行一个命令
        /// </summary>
        /// <param name="cmd"></param>
        public void RedoCommand(ICommand cmd)
        {
            // Mirrors UndoCommand but calls Execute, so a redone command runs with the same flags
            // set.
            if (cmd.Diagram != this) cmd.Diagram = this;
            this.m_reCalcuSegments = true;
            this.IsOperatingUndoCommand = true;
            ((Command)cmd).Execute();
            this.IsOperatingUndoCommand = false;
        }
        /// <summary>
        /// 拷贝选中的元素
        /// </summary>
        public void Copy()
        {
            if (SupportCopyPaste)
            {
                // Does nothing unless SupportCopyPaste is enabled.
                DiagramCopyPaste.Copy(this);
            }
        }
        /// <summary>
        /// 粘贴选中的元素到指定的位置,主要的触发在键盘的CTRL+v或者是菜单栏中
        /// </summary>
        public void Paste()
        {
            if (SupportCopyPaste)
            {
                // The paste is wrapped in business-operation start and end triggers. m_cpyDownPt
                // is cleared afterwards so a later paste does not reuse the stored point.
                this.OnTriggerBusinessOperStart();
                DiagramCopyPaste.Paste(this, m_cpyDownPt);
                this.OnTriggerBusinessOperEnd(TriggerBusinessOperType.Paste);
                m_cpyDownPt = ExtendClass.EmptyPoint;
            }
        }
        /// <summary>
        /// 获取文本对象
        /// </summary>
        /// <param name="ele"></param>
        /// <returns></returns>
        private ITextMeta? GetMainTextMain(IElement? ele)
        {
            // Gives the element itself when it is a text meta, otherwise the TextMeta of an
            // ITextOper, otherwise null. Each font setter below therefore skips elements that
            // carry no text.
            ITextMeta? textMeta = null;
            if (ele is ITextMeta meta)
            {
                textMeta = meta;
            }
            else if (ele is ITextOper txtOper)
            {
                textMeta = txtOper.TextMeta;
            }
            return textMeta;
        }

        /// <summary>
        /// 设置字体名称
        /// </summary>
        public void SetFont(String fontName)
        {
            this.BeginCommandSet();
            foreach (IElement ele in this.Selections)
            {
                ITextMeta? textMeta = GetMainTextMain(ele);
                if (textMeta != null)
                {
                    if (textMeta.FontPattern.FontName != fontName) this.UpdateValue(textMeta, textMeta.FontPattern, "FontName", fontName);
                }
            }
            this.EndCommandSet();
        }
        /// <summary>
        /// 设置字体大小
        /// </summary>
        public void SetFont(Single fontSize)
        {
            this.BeginCommandSet();
            foreach (IElement ele in this.Selections)
            {
                ITextMeta? textMeta = GetMainTextMain(ele);
                if (textMeta != null)
                {
                    if (textMeta.FontPattern.FontSize != fontSize) this.UpdateValue(textMeta, textMeta.FontPattern, "FontSize", fontSize);
                }
            }
            this.EndCommandSet();
        }

        /// <summary>
        /// 设置字体格式
        /// </summary>
        public void SetFont(AvaloniaFontStyle fontStyle)
        {
            // Each flag is applied, so a style without Italic sets Normal and one without Bold or
            // Underline clears them. Example: Bold | Underline on italic text sets FontStyle to
            // Normal, IsBold to true and IsUnderline to true.
            this.BeginCommandSet();
            foreach (IElement ele in this.Selections)
            {
                ITextMeta? textMeta = GetMainTextMain(ele);
                if (textMeta != null)
                {
                    FontStyle fontSty = FontStyle.Normal;
                    if ((fontStyle & AvaloniaFontStyle.Italic) == AvaloniaFontStyle.Italic) fontSty = FontStyle.Italic;
                    if (textMeta.FontPattern.FontStyle != fontSty) this.UpdateValue(textMeta, textMeta.FontPattern, "FontStyle", fontSty);
                    Boolean isBold = (fontStyle & AvaloniaFontStyle.Bold) == AvaloniaFontStyle.Bold;
                    if (textMeta.FontPattern.IsBold != isBold) this.UpdateValue(textMeta, textMeta.FontPattern, "IsBold", isBold);
                    Boolean isUnderline = (fontStyle & AvaloniaFontStyle.Underline) == AvaloniaFontStyle.Underline;
                    if (textMeta.FontPattern.IsUnderline != isUnderline) this.UpdateValue(textMeta, textMeta.FontPattern, "IsUnderline", isUnderline);
                }
            }
            this.EndCommandSet();
        }
        /// <summary>
        /// 设置斜体
        /// </summary>
        public void SetFontItalic(Boolean italic)
        {
            FontStyle fontSty = FontStyle.Normal;
            if (italic) fontSty = FontStyle.Italic;
            this.BeginCommandSet();
            foreach (IElement ele in this.Selections)
            {
                ITextMeta? textMeta = GetMainTextMain(ele);
                if (textMeta != null)
                {
                    if (textMeta.FontPattern.FontStyle != fontSty) this.UpdateValue(textMeta, textMeta.FontPattern, "FontStyle", fontSty);
                }
            }
            this.EndCommandSet();
        }
        /// <summary>
        /// 设置粗体
        /// </summary>
        public void SetFontBold(Boolean isBold)
        {
            this.BeginCommandSet();
            foreach (IElement ele in this.Selections)
            {
                ITextMeta? textMeta = GetMainTextMain(ele);
                if (textMeta != null)
                {
                    if (textMeta.FontPattern.IsBold != isBold) this.UpdateValue(textMeta, textMeta.FontPattern, "IsBold", isBold);
                }
            }
            this.EndCommandSet();
        }
        /// <summary>
        /// 设置下划线
        /// </summary>
        public void SetFontUnderline(Boolean isUnderline)
        {
            this.BeginCommandSet();
            foreach (IElement ele in this.Selections)
            {
                ITextMeta? textMeta = GetMainTextMain(ele);
                if (textMeta != null)
                {
                    if (textMeta.FontPattern.IsUnderline != isUnderline) this.UpdateValue(textMeta, textMeta.FontPattern, "IsUnderline", isUnderline);
                }
            }
            this.EndCommandSet();
        }
        /// <summary>
        /// 设置选中的线的类型
        /// </summary>
        /// <param name="type"></param>
        public void SetLineType(LineType type)
        {
            // Only selected lines are changed, and lines already of this type add no command.
            this.BeginCommandSet();
            foreach (ILine line in Selections.Where(s => s is ILine))
            {
                if (line.LineType != type) { this.UpdateValue(line, "LineType", type); }
            }
            this.EndCommandSet();
        }
        /// <summary>
        /// 设置线是否起始和结束点交换了
        /// </summary>
        /// <param name="changed"></param>
        public void SetLineStartEndExchange(Boolean changed)
        {
            // Stores the flag only; it takes effect on the next line made by CreateTempLine.
            m_startEndExchanged = changed;
        }

        /// <summary>
        /// 该图中元素充满Size区域
        /// </summary>
        /// <param name="size"></param>
        public void FillDiagram(Size size, FillFullType type = FillFullType.None)
        {
            // With no elements the zoom stays as it is.
            IElement[] elems = GetAllElement(true).ToArray();
            if (elems.Length == 0) return;
            // An empty size means the control's own Width and Height are used, or its laid-out
            // size when they are not set.
            if (size == ExtendClass.EmptySize) size = new Size(Double.IsNaN(base.Width) ? base.Bounds.Width : base.Width, Double.IsNaN(base.Height) ? base.Bounds.Height : base.Height);
            // A GetVisibleSize callback, when set, replaces the given size as the area to fill.
            var maxPt = this.GetMaxEdgeValue(elems); Double diagramW = size.Width, diagramH = size.Height;
            if (GetVisibleSize != null)
            {
                Size visSize = GetVisibleSize.Invoke();
                diagramW = visSize.Width; diagramH = visSize.Height;
            }
            Double radio = 1, nw = 0, nh = 0;
            // The ratio fits the content's far corner plus 10 into the area less the left and top
            // margins. For None the smaller of the two ratios is used so both axes fit. Example:
            // maxPt (790, 390), area 610 x 410, both margins 10 gives rw = 600 / 800 = 0.75 and rh
            // = 400 / 400 = 1, so the zoom is 0.75.
            if (type == FillFullType.None)
            {
                nw = maxPt.X + 10; nh = maxPt.Y + 10;
                Double rw = 1.0 * (diagramW - DisMargin.ToLeft) / nw;
                Double rh = 1.0 * (diagramH - DisMargin.ToTop) / nh;
                radio = rw < rh ? rw : rh;
            }
            else if (type == FillFullType.Width)
            {
                nw = maxPt.X + 10;
                Double rw = 1.0 * (diagramW - DisMargin.ToLeft) / nw;
                radio = rw;
            }
            else if (type == FillFullType.Height)
            {
                nh = maxPt.Y + 10;
                Double rh = 1.0 * (diagramH - DisMargin.ToTop) / nh;
                radio = rh;
            }
            // The ratio is rounded to two decimals, and ZoomChanged fires even when SetZoom finds
            // no change.
            Double radiaNew = Math.Round(radio, 2, MidpointRounding.AwayFromZero);
            SetZoom(radiaNew);
            ZoomChanged?.Invoke(ZoomLevel);
        }
        /// <summary>
        /// Shapes use only their right edge (pts[1].X) and bottom edge (pts[2].Y), while other
        /// elements check every point. Both maxima start at 0, so content lying wholly at negative
        /// coordinates yields 0.
        /// </summary>
        private Point GetMaxEdgeValue(IElement[] eles)
        {
            Double maxX = 0, maxY = 0;
            foreach (IElement ele in eles)
            {
                Point[] pts = ele.GetScenePos(false);
                if (ele is IShape)
                {
                    if (pts.Length != 0)
                    {
                        if (maxX < pts[1].X) maxX = pts[1].X;
                        if (maxY < pts[2].Y) maxY = pts[2].Y;
                    }
                }
                else
                {
                    foreach (var pt in pts)
                    {
                        if (maxX < pt.X) maxX = pt.X;
                        if (maxY < pt.Y) maxY = pt.Y;
                    }
                }
            }
            return new Point(maxX, maxY);
        }

        /// <summary>
        /// 选择包含指定元素的所有的元素: 要求该元素在当前的显示窗口中是可见的
        /// </summary>
        public void SelectSameTypeElement()
        {
            // The type comes from the element under the last mouse-down; without one, the
            // selection is left unchanged.
            String? typeID = m_downHitTest != null && m_downHitTest.Element != null ? m_downHitTest.Element.TypeID : null;
            if (!String.IsNullOrEmpty(typeID))
            {
                List<IElement> sameTypeEles = new();
                foreach (IElement ele in GetValidElement())
                {
                    if (typeID == ele.TypeID)
                    {
                        sameTypeEles.Add(ele);
                    }
                }
                SetElementSelected(sameTypeEles.ToArray(), false, null);
            }
        }
        /// <summary>
        /// 获取所有的可以被点中的元素
        /// </summary>
        private IEnumerable<IElement> GetValidElement()
        {
            List<IElement> elements = this.GetAllElement(false);
            // Only shapes, lines and standalone texts are candidates.
            return elements.Where(s => s is ShapeMeta || s is LineMeta || s is AloneText);//线上的节点是不能够选中的
        }

        /// <summary>
        /// 合并元素
        /// </summary>
        /// <param name="ancestorElems">公共祖先元素，数据库里获取</param>
        /// <param name="srcElems">源元素</param>
        /// <param name="trgElems">目标元素</param>
        /// <returns></returns>
        public IElement[] MergeElement(IElement[] ancestorElems, IElement[] srcElems, IElement[] trgElems)
        {
            // Performs a three-way merge. First the source changes are folded into a copy of the
            // ancestor list through additions, deletions and updates. Then elements from that
            // result that are missing from the target are added to a copy of the target list, and
            // deletions are applied to it. Any empty input gives an empty array.
            if (ancestorElems.IsEmpty() || srcElems.IsEmpty() || trgElems.IsEmpty()) return Array.Empty<IElement>();
            List<IElement[]> arrlist = new List<IElement[]> { ancestorElems, srcElems, trgElems };
            foreach (var arr in arrlist)
            {
                // Every element must be a BaseElement, because the loop casts to it. Elements
                // without a diagram are attached to this one so later steps can reach it.
                foreach (BaseElement element in arr)
                {
                    if (element.Diagram == null)
                    {
                        element.Diagram = this;
                    }
                }
            }
            List<IElement> ancestorList = new List<IElement>(ancestorElems);
            List<IElement> srcList = new List<IElement>(srcElems);
            List<IElement> trgList = new List<IElement>(trgElems);
            var mergeElems1 = this.MergeFirstElement(ancestorList, srcList);
            List<IElement> mergeElems2 = new List<IElement>(mergeElems1);
            var mergeElems = this.MergeLastElement(mergeElems2, trgList);
            // The copied lists leave the caller's arrays unchanged, but the elements themselves
            // are shared, so setting DiagramID here changes the caller's objects as well.
            foreach (var element in mergeElems)
            {
                element.DiagramID = trgElems[0].DiagramID;
            }
            return mergeElems;
        }

        /// <summary>
        /// Changes the ancestor list in place and returns it as an array.
        /// </summary>
        private IElement[] MergeFirstElement(List<IElement> ancestorElems, List<IElement> otherElems)
        {
            this.AdjustAdded(ancestorElems, otherElems);
            this.AdjustDeleted(ancestorElems, otherElems);
            this.AdjustUpdate(ancestorElems, otherElems);
            return ancestorElems.ToArray();
        }

        /// <summary>
        /// Only additions and deletions are applied toward the target, and the returned array is
        /// the changed target list.
        /// </summary>
        private IElement[] MergeLastElement(List<IElement> mergeElems, List<IElement> trgElems)
        {
            this.AdjustAdded(trgElems, mergeElems);
            this.AdjustDeleted(trgElems, mergeElems);
            return trgElems.ToArray();
        }

        /// <summary>
        /// Adds to the first list each element of the second whose ID is missing from the first;
        /// Except also removes duplicate IDs. Example: other holds A, B and a text T attached to B,
        /// while ancestor holds A; B and T are added. For T the AddElemWhenMerge callback is asked
        /// about its owner B instead of T itself.
        /// </summary>
        private void AdjustAdded(List<IElement> ancestorElems, List<IElement> otherElems)
        {
            String[] addedIds = otherElems.Select(s => s.ID).Except(ancestorElems.Select(s => s.ID)).ToArray();
            for (int k = 0; k < addedIds.Length; ++k)
            {
                String id = addedIds[k];
                IElement? other2Ele = null;
                var matchedEle = otherElems.FirstOrDefault(s => s.ID == id);
                // An attached text is judged by its owner element, when that owner is found in the
                // same list.
                if (matchedEle is ITextMeta meta && !String.IsNullOrEmpty(meta.AttachID))
                {
                    other2Ele = otherElems.FirstOrDefault(s => s.ID == meta.AttachID);
                }
                //添加的元素: 主元素 + 附属元素
                Boolean isAdded = true;
                //添加前，可以调用一个方法进行确认
                if (AddElemWhenMerge != null)
                {
                    var temp = other2Ele == null ? matchedEle : other2Ele;
                    if (temp != null) isAdded = AddElemWhenMerge.Invoke(temp);
                }
                //添加真正的操作：
                if (isAdded)
                {
                    // A false answer from the callback skips the element, while the owner passed
                    // to it is never added by this step.
                    if (matchedEle != null) ancestorElems.Add(matchedEle);//需要添加
                }
            }
        }
    }
}
