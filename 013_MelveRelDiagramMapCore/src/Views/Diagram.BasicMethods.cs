/*
 * Handles the diagram's basic editing, coordinate, sizing and loading work. Deletes and text or
 * name edits first pass a diagram-level and an element-level permission check; deletes and the
 * edits from SetElementText are grouped between BeginCommandSet and EndCommandSet. Name and text
 * changes on an element are copied to its attached TextMeta, and the owning shape re-wraps,
 * resizes and re-places its texts. Scene and diagram coordinates differ by the DisMargin offsets
 * and are scaled by ZoomLevel (minus View.Offset where a View exists) for display. Loading caches
 * every element in a Loading state, then completes each, then upgrades elements with no Version,
 * grows the display to fit, and raises LoadDiagramCompleted.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using static System.Net.Mime.MediaTypeNames;
using Avalonia.Platform;
using Avalonia.Media.Imaging;
using Avalonia.Input;
using Avalonia.Media.TextFormatting;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Model.Text;
using Avalonia.Metadata;
using Avalonia.Interactivity;
using Avalonia.Media.Immutable;
using Avalonia.VisualTree;
using Svg;
using System.Threading.Channels;
using System.Data;
using DynamicData;

namespace MelveRel.DiagramMap.Core.Views
{
    /// <summary>
    /// 关系图
    /// </summary>
    public partial class Diagram : UserControl, IDiagram
    {
        #region 关系图基础方法
        //强制增加级联影响的CoordRect
        private void UpdateAloneTextBorderPoints(IElement ele, Point[] oldScenePs, Point[] newScenePs)
        {
            // The same old and new scene points go in for both point pairs, with the final flag
            // false.
            UpdatePureElemBorderPoints(ele, oldScenePs, newScenePs, oldScenePs, newScenePs, false);
        }

        /// <summary>
        /// 关系图删除元素（元素可以自行获取关系图）
        /// </summary>
        /// <param name="eles">undo.redo时relation无需通知，而为其他操作，则需要通知（比如右键等）</param>
        public void RemoveElement(params IElement[] eles)
        {
            // An empty call returns before any permission check or command set is opened.
            if (eles.Length == 0)
                return;

            // A call with only elements always asks for business notification (triggerBusiness
            // true).
            RemoveElement(true, eles);
        }

        public void RemoveElement(bool triggerBusiness, params IElement[] eles)
        {
            // The Canvas shape is filtered out, so it is never deleted; a call that passes only
            // the Canvas does nothing.
            var adjEles = eles.Where(s => !(s is MelveRel.DiagramMap.Core.Model.Shape.Canvas)).ToArray();

            if (adjEles.Length == 0)
                return;

            // A single element with AllowDelete false cancels the whole removal; the other
            // elements are not deleted either.
            foreach (var item in adjEles)
            {
                if (item.AllowDelete == false)
                    return;
            }

            // Both the diagram's own PermissionType flags and the element-level callback must
            // grant Delete.
            if (IsAllowOperationDgm(PermissionType.Delete) &&
                IsAllowOperationElement(adjEles, PermissionType.Delete))
            {
                // The DeleteCommand runs inside a command set, so the whole batch is recorded as
                // one command group.
                BeginCommandSet();

                ICommand restUndo = new DeleteCommand(this, triggerBusiness, adjEles);
                this.ExecuteCommand(restUndo);

                EndCommandSet();
            }
        }

        /// <summary>
        /// 修改元素文本(会自行更新关系图)
        /// </summary>
        //公用方法，修改关系图粘贴时，也要用到
        public void SetElementText(IElement ele, string name, string text)
        {
            // The permission check comes before BeginCommandSet, so a denied edit opens no command
            // set at all.
            if (!IsAllowOperationDgm(PermissionType.Update) || !IsAllowOperationElement(new IElement[] { ele }, PermissionType.Update))
                return; //关系图操作权限

            BeginCommandSet();

            // Name and text are changed inside one command set; both Trigger calls use their
            // default false flag, so no business change events fire from this path.
            if (ele.Name != name)
            {
                TriggerNameChanged(ele, name);
            }

            if (ele.Text != text)
                TriggerTextChanged(ele, text);

            EndCommandSet();
        }

        public void SetElementFormatDescribe(IElement ele, string name, string formatDescribe)
        {
            if (!IsAllowOperationDgm(PermissionType.Update) || !IsAllowOperationElement(new IElement[] { ele }, PermissionType.Update))
                return; //关系图操作权限

            // Null and empty inputs both become "", so the stored values are never null.
            var fmtName = string.IsNullOrEmpty(name) ? "" : name;
            var formatDesc = string.IsNullOrEmpty(formatDescribe) ? "" : formatDescribe;
            // Name and FormatDescribe are written together through one UpdateValue call with
            // parallel name and value arrays.
            UpdateValue(ele, new string[] { nameof(ele.Name), "FormatDescribe" }, new object[] { fmtName, formatDesc }, false);
            // For elements that own a text meta, the FormatDescribe is copied onto that TextMeta
            // so both hold the same format.
            if (ele is ITextOper)
            {
                ITextOper or = ele as ITextOper;
                UpdateValue(or.TextMeta, "FormatDescribe", formatDesc, false);
            }
        }

        /// <summary>
        /// 修改元素文本(会自行更新关系图)
        /// </summary>
        //公用方法，修改关系图粘贴时，也要用到
        public void TriggerTextChanged(IElement ele, string text, bool triggerBusinessTextChanged = false)
        {
            // Null and "" count as equal here, so switching between them makes no update.
            if (ele.Text == text || (string.IsNullOrEmpty(ele.Text) && string.IsNullOrEmpty(text)))
                return;

            // Passing a bool selects the private SetElementText(IElement, string, bool) overload,
            // not the public one that takes a name string.
            SetElementText(ele, text, triggerBusinessTextChanged);

            // The attached TextMeta is updated as well; its own SetElementText call then re-lays
            // out the parent shape.
            if (ele is ITextOper op)
            {
                if (op.TextMeta.Text != text)
                {
                    SetElementText(op.TextMeta, text, triggerBusinessTextChanged);
                }
            }
        }

        /// <summary>
        /// As with text, null and "" count as the same name, so no change is made between them.
        /// </summary>
        public void TriggerNameChanged(IElement ele, string name, bool triggerBusinessNameChanged = false)
        {
            if (ele.Name == name || (string.IsNullOrEmpty(ele.Name) && string.IsNullOrEmpty(name)))
                return;

            // The TextMeta is renamed only when the owner's rename succeeded (permission granted
            // and, when notifying, OnNameChanging approved). It is always renamed with false, so
            // business name events fire once, for the owner only.
            if (SetElementName(ele, name, triggerBusinessNameChanged))
            {
                if (ele is ITextOper tx)
                {
                    if (tx.TextMeta.Name != name)
                    {
                        SetElementName(tx.TextMeta, name, false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the text really changed; it returns false when permission is
        /// denied, the element is null or the text is already equal.
        /// </summary>
        private bool SetElementText(IElement ele, string text, bool triggerBusinessTextChanging)
        {
            if (!IsAllowOperationDgm(PermissionType.Update) || !IsAllowOperationElement(new IElement[] { ele }, PermissionType.Update))
                return false; //关系图操作权限

            if (ele != null && ele.Text != text)
            {
                UpdateValue(ele, nameof(ele.Text), text);
                // When the edited element is a text meta owned by a text operator, its parent's
                // layout has to follow the new text.
                if (ele is ITextMeta tm && tm.Parent is ITextOper)
                {
                    var txo = tm.Parent as ITextOper;
                    IShape sp = tm.Parent as IShape;

                    if (sp != null)
                    {
                        // The wrap width is the shape width minus 2, with no height limit; for
                        // example, a 120-wide shape wraps its text at 118.
                        if (sp.AutoWrap && !(sp is MelveRel.DiagramMap.Core.Model.Shape.DocumentShape)) //手动调整大小的形状不能做自动调整
                            tm.SetFormattedText(sp.Size.Width - 2, double.PositiveInfinity, TextAlignment.Left);

                        // The resize runs before the border reset below, so the text metas are
                        // placed against the shape's final size.
                        if (sp.AllowChangeBorderByTextChanged)
                            sp.SetOptimalSize(SetSizeType.None);
                    }

                    // Every text meta of the parent gets its border points reset, not just the
                    // edited one, because a resize moves all of them.
                    txo.ResetAllTextMetasBorderPoints(this, true);
                }

                if (ele is AloneText aloneText) //独立文本，必须通知，让形状变化
                {
                    aloneText.ResetFormBorderPoints(true);
                }

                // OnTextChanged fires only when the caller asked for business notification.
                if (triggerBusinessTextChanging)
                    OnTextChanged(ele);

                return true;
            }

            return false;
        }

        private bool SetElementName(IElement ele, string name, bool triggerBusinessNameChanging)
        {
            if (!IsAllowOperationDgm(PermissionType.Update) || !IsAllowOperationElement(new IElement[] { ele }, PermissionType.Update))
                return false; //关系图操作权限

            if (ele.Name != name)
            {
                // With notification on, OnNameChanging acts as a veto: false leaves the name
                // unchanged and returns false. OnNameChanged fires only after the value is stored.
                if (triggerBusinessNameChanging)
                {
                    if (OnNameChanging(ele, name))
                    {
                        UpdateValue(ele, nameof(ele.Name), name);
                        OnNameChanged(ele);
                        return true;
                    }
                }
                else
                {
                    UpdateValue(ele, nameof(ele.Name), name);
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// 获取当前鼠标位置
        /// </summary>
        public Point GetMousePos(PointerEventArgs e)
        {
            // The control-relative position is divided by ZoomLevel and rounded with
            // Convert.ToInt32, which rounds halves to even. For example, X 305 at zoom 2 gives
            // 152.5, which becomes 152.
            var p = e.GetPosition(this);
            return new Point(Convert.ToInt32(p.X / ZoomLevel), Convert.ToInt32(p.Y / ZoomLevel));
        }

        /// <summary>
        /// 向缓存内添加元素
        /// </summary>
        public void AddElementToCache(IElement ele)
        {
            if (ele == null) return;

            // AloneText and ShapeMeta get a new stacking index before being cached; other elements
            // keep theirs.
            if (ele is AloneText text)
            {
                SetShapeIndex(text);
            }
            else if (ele is ShapeMeta shape)
            {
                SetShapeIndex(shape);
            }

            DiagramCache.Add(ele);
        }

        private void SetShapeIndex(IShape shape)
        {
            // The new Index is one above the highest Index among cached ShapeMetas, so 0, 3 and 5
            // give 6. With no ShapeMeta in the cache, the index is left as it was.
            var sps = GetAllElement<ShapeMeta>(false);
            if (sps.Count > 0)
            {
                int maxIndex = sps.Select(s => s.Index).Max();
                maxIndex++;
                shape.Index = maxIndex;
            }
        }

        private void AddElementToCache(IElement[] eles)
        {
            foreach (var item in eles)
            {
                AddElementToCache(item);
            }
        }

        /// <summary>
        /// 移动时判断是否是有效移动，偏移量不能小于error
        /// </summary>
        public bool MoveIsValid(int error = 3)
        {
            // Both points must be set. The threshold is strict and either axis is enough: with
            // error 3, a 3-pixel drag on both axes is invalid, while 4 on one axis is valid.
            if (!m_movePoint.IsEmpty() && !m_downPoint.IsEmpty())
            {
                return Math.Abs(m_movePoint.X - m_downPoint.X) > error || Math.Abs(m_movePoint.Y - m_downPoint.Y) > error;
            }

            return false;
        }

        public IElement[] GetAllMainElement()
        {
            // Only shapes, lines and independent texts count as main elements, so attached text
            // metas are excluded.
            return GetAllElement(false).Where(s => s is ShapeMeta || s is LineMeta || s is AloneText).ToArray();
        }

        #endregion 关系图基础方法

        #region 坐标系转换
        /*
         * 关系图内的绘图区又细分出关系图结构和关系图呈现两个概念，其中关系图的数据结构的原点(0,0)不一定在绘图区的原点上，也有可能没有(0,0)点；
         * 而绘图区是必须存在的，已(0,0)为起始点的矩形空间；
         *  一个是抽象的定义，一个只是呈现；
         */

        /// <summary>
        /// 获得关系图数据结构的x坐标
        /// </summary>
        public double GetDiagramXBySceneX(double sceneX)
        {
            // Diagram coordinates are scene coordinates shifted by the left margin. With ToLeft
            // 20, scene X 100 becomes 120, and GetSceneXByDiagramX turns 120 back into 100.
            double diagramX = sceneX + DisMargin.ToLeft;
            return diagramX;
        }

        /// <summary>
        /// 获得绘图区x坐标
        /// </summary>
        public double GetSceneXByDiagramX(double dgmX)
        {
            // The zero start adds nothing, so this is just the inverse shift, dgmX - ToLeft.
            double x = 0;
            return x + dgmX - DisMargin.ToLeft;
        }

        /// <summary>
        /// 获得关系图数据结构的y坐标
        /// </summary>
        public double GetDiagramYBySceneY(double sceneY)
        {
            // The same shift as for X, using the top margin: with ToTop 10, scene Y 50 becomes 60.
            double diagramY = sceneY + DisMargin.ToTop;
            return diagramY;
        }

        /// <summary>
        /// 获得绘图区y坐标
        /// </summary>
        public double GetSceneYByDiagramY(double dgmY)
        {
            double y = 0;
            return y + dgmY - DisMargin.ToTop;
        }

        public Point GetDiagramPtByScenePt(Point scenePt)
        {
            double diagramX = GetDiagramXBySceneX(scenePt.X);
            double diagramY = GetDiagramYBySceneY(scenePt.Y);
            return new Point(diagramX, diagramY);
        }

        public Point GetScenePtByDiagramPt(Point point)
        {
            double sceneX = GetSceneXByDiagramX(point.X);
            double sceneY = GetSceneYByDiagramY(point.Y);
            return new Point(sceneX, sceneY);
        }

        public Point[] GetDiagramPtsByScenePts(Point[] points)
        {
            // The capacity of 4 is only an initial size; arrays of any length are converted point
            // by point.
            List<Point> pts = new List<Point>(4);

            foreach (Point item in points)
            {
                pts.Add(GetDiagramPtByScenePt(item));
            }

            return pts.ToArray();
        }

        public Point[] GetScenePtsByDiagramPts(Point[] points)
        {
            List<Point> pts = new List<Point>(4);

            foreach (Point item in points)
            {
                pts.Add(GetScenePtByDiagramPt(item));
            }

            return pts.ToArray();
        }

        public Rect GetDiagramRectangle(Rect sceneRc)
        {
            // Only the top-left corner is shifted; the size is kept, because the conversion is a
            // pure translation.
            var dgmTl = GetDiagramPtByScenePt(sceneRc.TopLeft);
            sceneRc = new Rect(dgmTl, sceneRc.Size);
            return sceneRc;
        }

        public Rect GetSceneRectangle(Rect coordRect)
        {
            var dgmTl = GetScenePtByDiagramPt(coordRect.TopLeft);
            coordRect = new Rect(dgmTl, coordRect.Size);
            return coordRect;
        }

        //由于Width和Height必须是直接影响控件大小的属性，为了防止scrollviewer里的滚动条出现，
        //因此需要获得缩放后的坐标
        public Point GetScaleScenePt(Point scenePt)
        {
            // Only zoom is applied here, with no margin shift and no view offset.
            return scenePt * ZoomLevel;
        }

        public Point GetScaleDiagramPt(Point scenePt)
        {
            // The point is shifted by the margins, scaled, and then moved by the view's scroll
            // offset when a View exists. For example, scene (100,50) with margins 20 and 10, zoom
            // 2 and offset (30,0) gives (240,120) - (30,0) = (210,120).
            if (View == null)
                return GetDiagramPtByScenePt(scenePt) * ZoomLevel;
            else
                return GetDiagramPtByScenePt(scenePt) * ZoomLevel - View.Offset;
        }

        public List<Point> GetScaleScenePt(Point[] scenePts)
        {
            List<Point> pts = new List<Point>();

            // Each point is only scaled, as in the single-point version.
            foreach (Point item in scenePts)
                pts.Add(item * ZoomLevel);

            return pts;
        }

        public List<Point> GetScaleDiagramPt(Point[] scenePts)
        {
            List<Point> pts = new List<Point>();

            foreach (Point item in scenePts)
            {
                // Same steps per point as the single-point GetScaleDiagramPt: shift, scale, then
                // subtract the view offset when there is one.
                var pt = GetDiagramPtByScenePt(item) * ZoomLevel;
                if (View != null)
                    pt -= View.Offset;

                pts.Add(pt);
            }

            return pts;
        }
        #endregion

        #region 关系图尺寸相关

        /// <summary>
        /// 扩大画布至元素大小
        /// </summary>
        public void ExpandDiagram()
        {
            List<IElement> eles = GetAllElement(false).Where(s => s is IShape).ToList(); //除非数据后台先写好，否则运行过程中第一次不可能有线的
            List<IShape> shapes = new List<IShape>();

            // The Canvas and everything attached to it are taken out of the list, so the bounds
            // below cover only the free shapes.
            if (Canvas != null)
            {
                shapes.Add(Canvas);
                shapes.AddRange(Canvas.GetAttachAllElement());
            }

            foreach (var item in shapes)
            {
                eles.Remove(item);
            }

            // rc is the rectangle CommonFun.GetRect returns for the remaining shapes.
            Rect rc = CommonFun.GetRect(eles.ToArray());

            // Without a Canvas the display size stays unchanged; with one, the fixed-canvas rule
            // is used rather than SetAutosize.
            if (Canvas != null)
            {
                Rect surRc = Canvas.GetSceneRectangle();
                SetNoAutosize(surRc, rc);
            }
        }

        /// <summary>
        /// 根据包含所有元素的矩形计算文档窗口的大小。画布大小自动变化且一定包含所有元素
        /// </summary>
        private void SetAutosize(Rect canvasRc, Rect rc)
        {
            // Each size is the elements' far edge, truncated to int, plus the edge constant; the
            // display therefore tracks the content both up and down.
            var w = (int)rc.Right + ConstantDefine.Ele_To_Dgm_Right_Bottom_Edge;
            var h = (int)rc.Bottom + ConstantDefine.Ele_To_Dgm_Right_Bottom_Edge;
            SetDiagramDisplaySize(w, h);
        }

        /// <summary>
        /// 因为关系图需要基于一个基础公共画布，因此大小不会像autosize一样随关系图动态增加
        /// </summary>
        private void SetNoAutosize(Rect canvasRc, Rect rc)
        {
            // Each axis is handled on its own. If the elements come within
            // Ele_To_Dgm_Right_Bottom_Edge of the canvas edge, that dimension is set to the
            // element edge plus the constant. For example, canvas right 800 and elements right 790
            // trigger this for any constant above 10, giving 790 + constant.
            bool b = false;
            var w = DisplayWidth;
            var h = DisplayHeight;

            if ((canvasRc.Right - rc.Right) < ConstantDefine.Ele_To_Dgm_Right_Bottom_Edge)
            {
                w = (int)rc.Right + ConstantDefine.Ele_To_Dgm_Right_Bottom_Edge;
                b = true;
            }

            if ((canvasRc.Bottom - rc.Bottom) < ConstantDefine.Ele_To_Dgm_Right_Bottom_Edge)
            {
                h = (int)rc.Bottom + ConstantDefine.Ele_To_Dgm_Right_Bottom_Edge;
                b = true;
            }

            if (b)
            {
                SetDiagramDisplaySize(w, h);
                InvalidateVisual();
            }
        }

        public void SetDiagramDisplaySize(int width, int height)
        {
            // result records whether either dimension differs, so a redraw is requested only after
            // a real change.
            bool result = false;

            if (DisplayWidth != width)
            {
                DisplayWidth = width;
                result = true;
            }

            if (DisplayHeight != height)
            {
                DisplayHeight = height;
                result = true;
            }

            if (result)
            {
                InvalidateVisual();
            }
        }

        internal void SetDiagramSize()
        {
            // The control size is the display size plus both margins, times zoom; for example, 800
            // + 20 + 20 at zoom 1.5 gives 1260.
            Width = (DisplayWidth + DisMargin.ToLeft + DisMargin.ToRight) * ZoomLevel;
            Height = (DisplayHeight + DisMargin.ToTop + DisMargin.ToBottom) * ZoomLevel;
        }
        #endregion

        #region 消息代理

        #region 权限
        public bool IsAllowOperationDgm(PermissionType type)//检测关系图操作权限
        {
            // PermissionType is treated as bit flags, and every requested bit must be set. Asking
            // for Update and Delete together needs both.
            return (PermissionType & type) == type;
        }

        public bool IsAllowOperationElement(IElement[] eles, PermissionType type)//检测元素操作权限
        {
            // The element-level decision is left to the OnGetElementPermissionOperation handler.
            return OnGetElementPermissionOperation(eles, type);
        }
        #endregion

        #region 字体
        public Size MeasureString(string text, FontPattern pattern)
        {
            return MeasureString(text, pattern.FontName, pattern.FontSize, double.PositiveInfinity, pattern.FontStyle, pattern.IsBold);
        }

        public Size MeasureString(string text, FontPattern pattern, double widht)
        {
            return MeasureString(text, pattern.FontName, pattern.FontSize, widht, pattern.FontStyle, pattern.IsBold);
        }

        public Size MeasureString(string text, string fontName, double fontSize, double width = double.PositiveInfinity, FontStyle fontStyle = FontStyle.Normal, bool isBold = false)
        {
            // Bold maps to FontWeight.Bold, otherwise Regular; the font style is passed through as
            // given.
            FontWeight fw = isBold ? FontWeight.Bold : FontWeight.Regular;
            Typeface typeface = new Typeface(new FontFamily(fontName), fontStyle, fw); //typeface的创建会消耗大量资源，暂时这种情况还只能创建
            // The text is laid out with invariant culture, left-to-right and no brush; only its
            // size is read. The height is unbounded, so only the width limit causes wrapping.
            FormattedText formattedText = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, fontSize, null)
            {
                MaxTextWidth = width,
                MaxTextHeight = double.PositiveInfinity
            };
            var s1 = formattedText.Width;
            var s2 = formattedText.Height;
            // Each dimension is truncated and then 1 is added, so 32.376 becomes 33, and an exact
            // 32.0 also becomes 33.
            var s = new Size((int)formattedText.Width + 1, (int)formattedText.Height + 1); //advalonia的问题32.3761644881288 calc 32
            //对于换行符+3（中文符号符+1）, \r结尾\r的直接返回上一行的大小了
            return s;
        }

        public Size MeasureString(ITextMeta meta, double width = double.PositiveInfinity)
        {
            // Null is checked on Text but FullText is what gets measured; a null Text gives
            // ExtendClass.EmptySize.
            if (meta.Text != null)
                return MeasureString(meta.FullText, meta.FontPattern.FontName, meta.FontPattern.FontSize, width, meta.FontPattern.FontStyle, meta.FontPattern.IsBold);
            else
                return MelveRel.DiagramMap.Core.Common.ExtendClass.EmptySize;
        }

        public Size MeasureString(ITextMeta meta, string text, double width = double.PositiveInfinity)
        {
            // The supplied text is measured with the meta's font, not the meta's own text.
            return MeasureString(text, meta.FontPattern.FontName, meta.FontPattern.FontSize, width, meta.FontPattern.FontStyle, meta.FontPattern.IsBold);
        }
        #endregion

        #region 业务存储
        public void TriggerBusinessStore(IElement ele, bool force = false)
        {
            // A store notification goes out when forced, or when TriggerBusinessNotify is on and
            // DrawType is Advanced or Simple.
            if (force || (TriggerBusinessNotify && (DrawType == DrawType.Advanced || DrawType == DrawType.Simple)))
            {
                // Text metas whose parent is the Canvas are skipped, even when forced.
                if (ele is ITextMeta text && text.Parent == Canvas) //会反复增加更新
                    return;
                OnModifiedElement(new IElement[] { ele });//一个操作封为一个命令，要可以撤销自然需要先增加命令，为和其他操作使用统一的接口，因此这里的命令可以只放当前元素
            }
        }
        #endregion
        #endregion

        #region 消息
        public Pen GetTipsFramePen(TipsFrameType type)
        {
            switch (type)
            {
                case TipsFrameType.Debug:
                    return TipFrameDebugPen;

                case TipsFrameType.Infor:
                    return TipFrameInforPen;

                case TipsFrameType.Warning:
                    return TipFrameWarnPen;

                case TipsFrameType.Error:
                    return TipFrameErrorPen;

                default:
                    // Any unlisted frame type falls back to a black pen.
                    return Pens.Black;
            }
        }
        #endregion

        #region 导图数据结构转移

        public void ClearElement(bool containCanvas)
        {
            // The current DiagramID and the containCanvas flag are passed on to
            // DiagramCache.Clear.
            DiagramCache.Clear(DiagramID, containCanvas);
        }

        /// <summary>
        /// 设置关系图的信息栏嵌套属性
        /// </summary>
        /// <param name="isNested">是否嵌套</param>
        public void SetMsgBarNestedProperty(bool isNested)
        {
            if (!IsAllowOperationDgm(PermissionType.Update))
                return;

            // The setting is stored in m_dics under "NestedBar" with add-or-overwrite, so repeated
            // calls never fail on a duplicate key. OnDiagramParamChanged fires even when the value
            // is unchanged.
            if (!m_dics.ContainsKey("NestedBar"))
            {
                m_dics.Add("NestedBar", isNested);
            }
            else
            {
                m_dics["NestedBar"] = isNested;
            }

            OnDiagramParamChanged();
        }

        public bool GetMsgBarNestedProperty()
        {
            if (m_dics.ContainsKey("NestedBar"))
            {
                // A missing key reads as false; a present value is cast to bool, so the entry must
                // hold a bool.
                return (bool)m_dics["NestedBar"];
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 设置节点双击后，是否移动关系
        /// </summary>
        /// <param name="otherMsgMove">是否并联</param>
        public void SetMsgMoveProperty(bool otherMsgMove)
        {
            if (!IsAllowOperationDgm(PermissionType.Update))
                return;
            // Same add-or-overwrite pattern as the nested bar setting, under the "MoveDependMsg"
            // key.
            if (!m_dics.ContainsKey("MoveDependMsg"))
            {
                m_dics.Add("MoveDependMsg", otherMsgMove);
            }
            else
            {
                m_dics["MoveDependMsg"] = otherMsgMove;
            }
            OnDiagramParamChanged();
        }

        public bool GetMsgMoveProperty()
        {
            // Reads back "MoveDependMsg", defaulting to false when it was never set.
            if (m_dics.ContainsKey("MoveDependMsg"))
            {
                return (bool)m_dics["MoveDependMsg"];
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region 图结构加载
        /// <summary>
        /// 令主元素显示在绘图区
        /// </summary>
        public void AddElements(IElement[] eles)
        {
            // With no elements or no Canvas, nothing is loaded and LoadDiagramCompleted is not
            // raised.
            if (eles == null || eles.Length == 0)
                return;

            if (Canvas == null) //问题未知，貌似只有第一次会出现，然后添加第一个导图也不会出现，只有第二个导图会出现
                return;

            // ProcessDirtyData may return fewer elements, which is why the length is checked again
            // before eles[0] is read.
            eles = ProcessDirtyData(eles);

            // The diagram takes its DiagramID from the first remaining element.
            if (eles.Length > 0 && DiagramID != eles[0].DiagramID)
            {
                DiagramID = eles[0].DiagramID;
            }

            //step1
            foreach (BaseElement item in eles)
            {
                // Step 1 casts every element to BaseElement. The whole batch is cached in the
                // Loading state before any LoadCompleted runs, so each element can find the others
                // whatever their order.
                item.Diagram = this;
                item.ElementState = ElementState.Loading;//非常重要！！！
                AddElementToCache(item);
            }

            //step2
            foreach (var item in eles)
            {
                // LoadCompleted runs only once the full batch is in the cache and still marked
                // Loading.
                item.LoadCompleted(this);
            }

            //最后一步
            foreach (IElement i in eles)
            {
                // The Loading state is cleared only after every element has completed.
                i.ElementState = ElementState.None;//最后一步把状态恢复正常
            }

            // The upgrade runs before ExpandDiagram, so the display is sized from the upgraded
            // font and text sizes.
            ConvertFromOldToNewVersion();

            ExpandDiagram();

            // Lines are processed, the view is repainted, and the completion event is raised last.
            ProcessLine();
            InvalidateVisual();

            LoadDiagramCompleted?.Invoke();
        }

        //隔版本做一个老版本到新老版本的转化，转化完用版本号标志一次即可
        private void ConvertFromOldToNewVersion()
        {
            // An element counts as old-format when its Version is null or empty. Each such
            // element's Stereotype font grows by 3 points, e.g. 12 becomes 15, and it is marked
            // "3.0" so it is not upgraded again.
            var eles = GetAllElement(false).Where(s => string.IsNullOrEmpty(s.Version)).ToArray();
            if (eles.Length > 0)
            {
                foreach (var ele in eles)
                {
                    ele.Stereotype.FontPattern.FontSize += 3;
                    ((BaseElement)ele).Version = "3.0";
                }

                // Upgraded text metas not attached to the Canvas get a further 3-point increase on
                // their own FontPattern; only main texts also have their style converted.
                var txts = eles.Where(s => s is ITextMeta tx && tx.AttachID != "Canvas").ToArray();
                ProcessFontSize(txts);
                ProcessFontStyle(txts.Where(s => s is ITextMeta tx && tx.IsMainText).ToArray());

                foreach (ITextMeta ele in txts)
                {
                    // Border points are reset at once, because bigger text may change the owning
                    // shape's size.
                    ele.ResetFormBorderPoints(false); //强制立马更新过来，因为可能触发形状大小重设
                    // Non-rotated text wider than its parent shape is reformatted to the shape's
                    // width and keeps its height; main text is centred, other text left-aligned.
                    // For example, a 140-wide text in a 120-wide shape is limited to 120.
                    if (!((ITextMeta)ele).IsRotate)
                    {
                        var ft = ((ITextMeta)ele).FormattedText;
                        if (ft != null)
                        {
                            var ftW = ft.Width;

                            var ps = ele.Parent as IShape;
                            if ( ps != null)
                            {
                                var sz = ps.Size;
                                if (ftW > sz.Width) //只考虑横向
                                {
                                    ((ITextMeta)ele).SetFormattedText(sz.Width, ft.Height, ((ITextMeta)ele).IsMainText ? TextAlignment.Center : TextAlignment.Left);
                                }
                            }
                        }
                    }
                }

                //闭关字体变化造成的坐标大小变化处理
                foreach (var item in eles)
                {
                    // With force false, the upgraded elements are stored only when business
                    // notification is on and DrawType is Advanced or Simple.
                    TriggerBusinessStore(item, false);
                }

                OnDiagramParamChanged();
            }
        }

        private void ProcessFontSize(IElement[] txts)
        {
            // Each text gains 3 points. When its FormatDescribe parses, the parsed body also gains
            // 3 points, and each area's Italic becomes bold and Oblique becomes underline; the
            // result is written back as a string.
            foreach (var ele in txts)
            {
                ((ITextMeta)ele).FontPattern.FontSize += 3;
                if (!string.IsNullOrEmpty(((ITextMeta)ele).FormatDescribe))
                {
                    var parser = TextParser.ToBody(((ITextMeta)ele).FormatDescribe);
                    // When the format string does not parse, FormatDescribe is left as it was.
                    if (parser != null)
                    {
                        parser.FontSize += 3;
                        foreach (var area in parser.Areas)
                        {
                            switch (area.FontStyle)
                            {
                                case FontStyle.Normal:
                                    break;

                                case FontStyle.Italic:
                                    area.IsBold = true;
                                    break;

                                case FontStyle.Oblique:
                                    area.IsUnderline = true;
                                    break;

                                // This case matches only a style value combining both Italic and
                                // Oblique, which sets both flags.
                                case FontStyle.Italic | FontStyle.Oblique:
                                    area.IsBold = true;
                                    area.IsUnderline = true;
                                    break;
                            }
                        }

                        ((ITextMeta)ele).FormatDescribe = parser.ToString();
                    }
                }
            }
        }

        private void ProcessFontStyle(IElement[] txts)
        {
            foreach (var ele in txts)
            {
                // The old style is read first and the font is then set to Normal. An Italic main
                // text ends upright and bold, and an Oblique one upright and underlined.
                var fontstyle = ((ITextMeta)ele).FontPattern.FontStyle;
                ((ITextMeta)ele).FontPattern.FontStyle = FontStyle.Normal;
                switch (fontstyle)
                {
                    case FontStyle.Normal:
                        break;

                    case FontStyle.Italic:
                        ((ITextMeta)ele).FontPattern.IsBold = true;
                        break;

                    case FontStyle.Oblique:
                        ((ITextMeta)ele).FontPattern.IsUnderline = true;
                        break;

                    case FontStyle.Italic | FontStyle.Oblique:
                        ((ITextMeta)ele).FontPattern.IsBold = true;
                        ((ITextMeta)ele).FontPattern.IsUnderline = true;
                        break;
                }
            }
        }
        #endregion
    }
}
