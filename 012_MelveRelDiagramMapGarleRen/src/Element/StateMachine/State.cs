/*
 * Draws and maintains a state-machine state: a regioned rectangle whose top holds the main name
 * text, a stack of behaviour texts (entry, do, internal conversion, delay trigger, exit), an
 * optional bracketed read-only text and an optional two-circle icon. Business updates enter
 * through UpdatePropertyValue, which dispatches on the StateUpdateType to create, update or delete
 * texts, regions, the read-only text or the icon flag, and then invalidates the diagram. Layout is
 * derived from measured text sizes: GetMainPartOptimalSize and GetSecTextSize feed
 * GetTopOfFirstRegion, GetIconRect and GetSecTextMetaRectangle. Changes to text visibility or the
 * icon are followed by RefreshTextsAndRegions when the state has regions. After loading, RevisText
 * gives an UpdateTypeID to stored texts that have 0, so the layout can group them.
 */
using System.Linq;
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.GarleRen.Common;
using System;
using System.Collections.Generic;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.DiagramMap.GarleRen.Element.Common;

using TextType = MelveRel.DiagramMap.Core.Common.TextMetaType;
namespace MelveRel.DiagramMap.GarleRen.Element.StateMachine
{
    /// <summary>
    /// 状态机图（状态机状态）
    /// </summary>
    public class State : RegionizedRectangle, IShrinkage
    {
        private bool m_isExtendState = false;

        /// <summary>
        /// 是否状态的延拓（以只显示文本的形式，呈现最关键的状态信息）
        /// </summary>
        public bool IsExtendState
        {
            get => m_isExtendState;
            set {
                // Only a real change toggles the texts, so setting the same value again makes no
                // diagram updates. Setting true shows every non-main text and setting false hides
                // them.
                if (m_isExtendState != value) {
                    m_isExtendState = value;
                    SetTextMetaVisible(m_isExtendState);
                }
            }
        }

        /// <summary>
        /// 属性类文字的可见性
        /// </summary>
        protected virtual bool PropertyTextVisible
        {
            get {
                // Only the first non-main text is inspected, so its visibility stands for all
                // property texts. With no such text the result is false.
                var dt = GetAllTextMeta().Where(s => !s.IsMainText).FirstOrDefault();
                return dt == null ? false : dt.Visible;
            }
        }

        protected bool m_showIcon;

        /// <summary>
        /// 状态机状态是否显示ICON
        /// </summary>
        public virtual bool ShowIcon
        {
            get => m_showIcon;
            set {
                if (m_showIcon != value) {
                    m_showIcon = value;
                    // With regions, the first region's border and the border points are
                    // recomputed. Without regions, only turning the icon on can grow the state,
                    // and turning it off never shrinks it.
                    if (HasRegions) {
                        RefreshTextsAndRegions();
                    }
                    else if (value) {
                        // The field is already set to true here, so GetIconRect returns the real
                        // icon rectangle rather than the empty one.
                        var rt = GetIconRect(false);
                        var groundY = rt.Bottom + 6;
                        // Keeps 6 units below the icon. For example, with Right 200, Top 100, text
                        // height 30 and Bottom 140, the icon rectangle is (166,136,28,7). Its
                        // bottom is 143, so groundY is 149 and the bottom border moves down by 9.
                        if (Bottom < groundY) {//状态范围，调整包角的底部！
                            MoveBorder(PtLocation.BM, groundY - Bottom);
                        }
                    }
                }
            }
        }

        protected override int MinHeight => 25;//最小高度

        protected override int MinWidth => 60;//最小宽度

        /// <summary>
        /// The line between the main part and the first region is drawn only when property texts or
        /// the icon occupy space above it.
        /// </summary>
        protected override bool ShowBorderOfFirstRegion => PropertyTextVisible || ShowIcon;

    
        public State()
        {
            CascadedCompression = true;
        }

        /// <summary>
        /// Returns where the first region starts. With the icon shown, that is 6 units below the
        /// icon. Otherwise it is the top plus the main text height, plus the stacked behaviour text
        /// height when property texts are visible.
        /// </summary>
        protected override double GetTopOfFirstRegion()
        {
            double top;
            if (ShowIcon) {
                top = GetIconRect(false).Bottom + 6;
            }
            else {
                top = Top;
                top += GetMainPartOptimalSize(OptimalSizeType.Width, 0).Height;
                if (PropertyTextVisible)
                {
                    top += GetSecTextSize().Height;
                }
            }

            return top;
        }

        protected override void DrawShape(DrawingContext graphics, IDiagram diagram, Point[] screenPoints)
        {
            base.DrawShape(graphics, diagram, screenPoints);
            // The separator is drawn only if some non-main text exists other than the state text
            // and state name types. Whether that text is visible is not checked.
            if (ContainSecTextMeta()) DrawTextSeparator(graphics, diagram, screenPoints);
            if (ShowIcon) DrawIcon(graphics, diagram, screenPoints);
        }

        private bool ContainSecTextMeta()
        {
            // Excludes the Ptt_StateText and Ptt_StateName text types, the same filter that
            // RevisText uses when it picks texts to classify.
            return GetAllTextMeta().Where(s => !s.IsMainText && (TextType)s.TextType != TextType.Ptt_StateText && (TextType)s.TextType != TextType.Ptt_StateName).Count() > 0;
        }

        private void DrawTextSeparator(DrawingContext graphics, IDiagram diagram, Point[] screenPoints)
        {
            // The separator sits one main-part height below the top edge. It runs from screen
            // point 0 to the X of screen point 1, which the code uses as the top-left and
            // top-right corners.
            var mainSize = GetMainPartOptimalSize(OptimalSizeType.Width, 0);
            Point pt1 = new Point(screenPoints[0].X, screenPoints[0].Y + mainSize.Height);
            Point pt2 = new Point(screenPoints[1].X, pt1.Y);
            graphics.DrawLine(BorderPattern.Pen, pt1, pt2);
        }

        /// <summary>
        /// 绘制图标
        /// </summary>
        protected virtual void DrawIcon(DrawingContext graphics, IDiagram diagram, Point[] screenPoints)
        {
            // The icon rectangle is converted to diagram coordinates. Two 10-wide ellipses are
            // then placed at its left and right ends and joined at mid-height. With a 28-wide
            // rectangle, the line runs from Left+10 to Left+18.
            Rect rect = diagram.GetDiagramRectangle(GetIconRect(false));
            int radius = Convert.ToInt32(10);
            Rect rectConvert = new Rect(rect.Left, rect.Top, radius, rect.Height);
            Rect rectExit = new Rect(rect.Right - radius, rect.Top, radius, rect.Height);

            graphics.DrawEllipse(null, BorderPattern.Pen, rectConvert);
            graphics.DrawLine(BorderPattern.Pen, new Point(rectConvert.Right, (rectConvert.Top + rectConvert.Bottom) / 2), new Point(rectExit.Left, (rectExit.Top + rectExit.Bottom) / 2));
            graphics.DrawEllipse(null, BorderPattern.Pen, rectExit);
        }

        /// <summary>
        /// Moves one border of the state by distance, through the diagram.
        /// </summary>
        private void MoveBorder(PtLocation location, double distance)
        {
            // Casts the enum to its int value and forwards to the int-taking MoveBorder overload.
            this.MoveBorder((int)location, distance);
        }

        /// <summary>
        /// 获取图标的位置
        /// </summary>
        protected virtual Rect GetIconRect(bool limitReadonlyTextWidth, double readonlyTextWidth = 0)
        {
            // Anchors the icon 34 units left of the right edge and 6 units below all measured
            // text. Without regions, it is also pushed down to at least Bottom-13. Example: with
            // Bottom 160 and Top 100 plus text height 30 plus 6 giving 136, y becomes
            // max(136,147)=147.
            if (ShowIcon) {
                double x = Right - 34;
                double y = Top;
                Size size = GetOptimalAllTextWidth();
                y += size.Height;
                y += 6;

                if (!HasRegions) y = Math.Max(y, Bottom - 13);
                return new Rect(x, y, 28, 7);
            }
            else
                return ExtendClass.EmptyRect;
        }

        protected override Size GetOptimalAllTextWidth()
        {
            // The width is the wider of the main part and the behaviour texts. The height is the
            // two heights stacked, because the behaviour texts sit directly under the main part.
            var mainSize = GetMainPartOptimalSize(OptimalSizeType.Width);
            var otherSize = GetSecTextSize();
            double width = Math.Max(mainSize.Width, otherSize.Width);
            double height = mainSize.Height + otherSize.Height;
            return new Size(width, height);
        }

        protected virtual void SetTextMetaVisible(bool visible)
        {
            bool visibleChanged = false;
            // Each change goes through Diagram.UpdateValue, one call per non-main text whose
            // visibility differs.
            foreach (var item in GetAllTextMeta().Where(s => !s.IsMainText))
            {
                if (item.Visible != visible)
                {
                    Diagram.UpdateValue(item, nameof(item.Visible), visible);
                    visibleChanged = true;
                }
            }
            // Regions are refreshed only when the state has regions and at least one text actually
            // changed, because region layout depends on the text height.
            if (HasRegions & visibleChanged) RefreshTextsAndRegions();
        }

        public override void MoveComplete(MovedElement movedElem)
        {
            base.MoveComplete(movedElem);
            // A plain move keeps the shape, so only point moves (resizing) require the first
            // region and borders to be recomputed.
            if (HasRegions && movedElem.IsMovePoint() )
            {
                RefreshTextsAndRegions();
            }
        }

        /// <summary>
        /// 在图元有包含区域中，刷新文本和区域
        /// </summary>
        protected virtual void RefreshTextsAndRegions()
        {
            // FirstRegion may be null. The border flag is applied before any resize so that the
            // recomputed border points reflect it.
            FirstRegion?.ShowBorder(ShowBorderOfFirstRegion);
            if (AutoResize)
            {
                // Region border points are updated before the outer border points. Without
                // AutoResize, the geometry is left as it is and only the separator flag changes.
                UpdateRegionBorderPoints();
                UpdateBorderPoints();
            }
        }

        public void SetState(bool isExtend)
        {
            IsExtendState = isExtend;
        }

        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta textMeta)
        {
            // Main text uses the base layout. Hidden non-main text gets an empty rectangle.
            // Behaviour texts are stacked by GetSecTextMetaRectangle. Other non-main texts, such
            // as the read-only text, fall back to the base layout.
            if (textMeta.IsMainText)
                return base.GetTextMetaRectangle(dgm, textMeta);
            else
            {
                if (!textMeta.Visible) return ExtendClass.EmptyRect;
                if (IsStateUpdateType(textMeta.UpdateTypeID))
                    return GetSecTextMetaRectangle(dgm, textMeta);
                else
                    return base.GetTextMetaRectangle(dgm, textMeta);
            }
        }

        private StateUpdateType[] GetStateUpdateTypes()
        {
            // This order fixes the vertical order of the behaviour text groups in both
            // GetSecTextMetaRectangle and GetSecTextSize.
            return new StateUpdateType[] {
                StateUpdateType.ST_EntryBehavior,
                StateUpdateType.ST_DoBehavior,
                StateUpdateType.ST_InnerConvert,
                StateUpdateType.ST_DelayTrigger,
                StateUpdateType.ST_ExitBehavior,
            };
        }

        private bool IsStateUpdateType(int updateType)
        {
            var types = GetStateUpdateTypes();
            foreach (var item in types)
            {
                if ((int)item == updateType) return true;
            }
            return false;
        }

        private Rect GetSecTextMetaRectangle(IDiagram dgm, ITextMeta textMeta)
        {
            // Starts 1 unit below the main part. It walks the groups in type order, adding the
            // height of every text that precedes the target. Example: one 14-high entry text, then
            // the target as the second do text after a 14-high one, gives y = top + mainHeight + 1
            // + 15 + 15.
            Point[] scenePt = this.GetScenePos();
            var mainSize = GetMainPartOptimalSize(OptimalSizeType.Width);
            // The target is measured at the inner width, which is 2 less than the element width.
            var width = scenePt[1].X - scenePt[0].X - 2;
            double x = scenePt[0].X;
            double y = scenePt[0].Y + mainSize.Height + 1;
            var types = GetStateUpdateTypes();
            foreach (var item in types)
            {
                // For groups before the target's group, height is the whole group's height. For
                // the target's group, it is only the texts with a lower Index.
                var found = FindTextMeta(textMeta, item, out double height);
                y += height;
                if (found)
                {
                    var size = textMeta.GetTextMetaSize(dgm, width);
                    return new Rect(x, y, size.Width, size.Height);
                }
            }
            return ExtendClass.EmptyRect;
        }

        private bool FindTextMeta(ITextMeta textMeta, StateUpdateType type, out double height)
        {
            var scenePt = this.GetScenePos();
            // With AutoResize, texts are measured unwrapped, at infinite width. Otherwise they
            // wrap to the inner width. Each measured text adds 1 unit of spacing.
            var ptWidth = AutoResize ? Double.PositiveInfinity : scenePt[1].X - scenePt[0].X - 2;
            height = 0;
            var allTextMetas = GetAllTextMeta();
            // Texts are matched by UpdateTypeID only, whatever their visibility, and are ordered
            // by Index within the group.
            var list = allTextMetas.Where(s => s.UpdateTypeID == (int)type).OrderBy(s => s.Index);
            foreach (var item in list)
            {
                if (item != textMeta)
                {
                    height += item.GetTextMetaSize(Diagram, ptWidth).Height + 1;
                }
                else
                    return true;
            }
            return false;
        }

        protected virtual bool IsRepeatableState(StateUpdateType stateUpdateType) {
            // Only internal conversion and delay trigger texts may occur several times.
            // GetTextIndex gives these increasing indices, and gives every other type index 0.
            return StateUpdateType.ST_InnerConvert == stateUpdateType || StateUpdateType.ST_DelayTrigger == stateUpdateType;
        }

        #region 状态文本的展示

        protected override Size GetMainOtherTextSize()
        {
            // Measures the single read-only text unwrapped, at infinite width. Without one, the
            // main part gets an empty extra size.
            var textMeta = GetReadonlyTextMeta();
            if (textMeta != null)
                return textMeta.GetTextMetaSize(Diagram, double.PositiveInfinity);
            else
                return ExtendClass.Empty(Size);
        }

        #endregion

        #region 状态更新

        protected override void UpdatePropertyValue(IDiagram diagram, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            // The integer update type is read as a StateUpdateType. Anything not handled here goes
            // to the base class. The diagram is invalidated after every branch.
            var tp = (StateUpdateType)content.UpdateType;
            if (CheckTextState(tp))
                UpdatePropertyText(diagram, textMetas, content);
            else if (StateUpdateType.ST_Region == tp)
                UpdateRegion(diagram, textMetas, content);
            else if (StateUpdateType.ST_ReadonlyText == tp)
                UpdateReadonlyText(diagram, textMetas, content);
            else if (StateUpdateType.ST_SubStateSymobl == tp)
                UpdateSubStateSign(diagram, textMetas, content);
            else
                base.UpdatePropertyValue(diagram, textMetas, content);
            Diagram.Invalidate();
        }

        protected virtual bool CheckTextState(StateUpdateType stateUpdateType) {
            // True for the entry, do, internal conversion, delay trigger and exit types, which are
            // the types also listed by GetStateUpdateTypes.
            return !(StateUpdateType.ST_EntryBehavior != stateUpdateType && StateUpdateType.ST_DoBehavior != stateUpdateType && StateUpdateType.ST_InnerConvert != stateUpdateType && StateUpdateType.ST_DelayTrigger != stateUpdateType) || StateUpdateType.ST_ExitBehavior == stateUpdateType;
        }

        /// <summary>
        /// 更新状态文本
        /// </summary>
        protected virtual void UpdatePropertyText(IDiagram diagram, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            // Without a diagram, the update is ignored.
            if (diagram != null)
                UpdatePropertyTextWithDiagram(diagram, textMetas, content);
        }

        protected virtual void UpdatePropertyTextWithDiagram(IDiagram diagram, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            var items = content.Items;
            if (items != null && items.Count > 0)
            {
                foreach (var item in items)
                {
                    var stateUpdateType = (StateUpdateType)content.UpdateType;
                    // Add and Update share one path, which creates the text when no match exists
                    // and otherwise updates it. Other operation types are ignored.
                    switch (item.OperType)
                    {
                        case OperType.Add:
                        case OperType.Update:
                            CreateTextElem(item, stateUpdateType);
                            break;
                        case OperType.Delete:
                            DeleteTextElem(item.BusinessID, stateUpdateType);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 创建文本图元
        /// </summary>
        protected virtual ITextMeta CreateTextElem(PropertyItem item, StateUpdateType updateType) {
            // A text is identified by the pair of business ID and update type, so one business ID
            // may own texts of different types.
            var textMeta = GetAllTextMeta().FirstOrDefault(s => s.BusinessID == item.BusinessID && s.UpdateTypeID == (int)updateType);
            if (textMeta == null)
            {
                // For repeatable types, the index is the number of texts already of that type. For
                // example, two existing internal conversions give index 2. Other types get 0.
                int index = GetTextIndex(updateType);
                Dictionary<string, object> dic = new Dictionary<string, object> {
                    { "AllowToEdit", true },
                    { "UpdateTypeID", (int)updateType },
                    { "Index", index },
                };
                // FixedText is stored only when non-empty.
                if (!string.IsNullOrEmpty(item.FixedText)) dic.Add("FixedText", item.FixedText);
                textMeta = CreateTextElement(item.BusinessID, item.Name, item.Text, TextMetaType.Mtt_SelfDef, item.IsFormatDescrible, true, dic);
            }
            else
            {
                if (textMeta.BusinessID != item.BusinessID)
                    Diagram.UpdateValue(textMeta, "BusinessID", item.BusinessID);
                // The new content is applied either as a formatted description or as plain text,
                // depending on the item flag.
                if (item.IsFormatDescrible)
                    Diagram.SetElementFormatDescribe(textMeta, item.Name, item.Text);
                else
                    Diagram.SetElementText(textMeta, item.Name, item.Text);
            }
            // After any text change, text border points and the optimal size are recomputed. Every
            // end point is then set to ExtendClass.EmptyPoint.
            ResetAllTextMetasBorderPoints(Diagram);
            SetOptimalSize(SetSizeType.SetAll);
            foreach (var endPoint in EndPoints)
            {
                endPoint.SetPoint(ExtendClass.EmptyPoint);
            }
            return textMeta;
        }

        private int GetTextIndex(StateUpdateType updateType)
        {
            if (IsRepeatableState(updateType))
            {
                return GetAllTextMeta().Where(s => s.UpdateTypeID == (int)updateType).Select(s => s.Index).Count();
            }
            else
                return 0;
        }

        /// <summary>
        /// 删除文本图元
        /// </summary>
        protected virtual void DeleteTextElem(string businessId, StateUpdateType updateType)
        {
            // Removes at most one text, the first one matching both business ID and update type.
            // An unknown ID does nothing.
            var textMeta = GetAllTextMeta().FirstOrDefault(s => s.BusinessID == businessId && s.UpdateTypeID == (int)updateType);
            if (textMeta != null) Diagram.RemoveElement(textMeta);
        }

        /// <summary>
        /// 区域相关的更新
        /// </summary>
        protected virtual void UpdateRegion(IDiagram diagram, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            var items = content.Items;
            if (items != null && items.Count > 0)
            {
                foreach (var regionItem in items)
                {
                    // Items that are null or have an empty business ID are skipped. Only Add and
                    // Delete are acted on, so Update items have no effect.
                    if (string.IsNullOrEmpty(regionItem?.BusinessID)) continue;//区域业务标识
                    switch (regionItem.OperType)
                    {
                        case OperType.Add:
                            CreateRegion(regionItem.BusinessID);
                            break;
                        case OperType.Delete:
                            RemoveRegion(regionItem.BusinessID);
                            break;
                    }
                }
            }
        }

        protected virtual void RemoveRegion(string businessId)
        {
            // Without regions, the lookup is skipped. An unknown business ID does nothing.
            if (HasRegions)
            {
                var region = GetRegionByBusinessId(businessId);
                if (region != null) RemoveRegion(region);
            }
        }

        #region 1组逻辑相关的类的更新

        /// <summary>
        /// 独立文本内容的更新
        /// </summary>
        protected virtual void UpdateReadonlyText(IDiagram diagram, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            // Only the first item is used, since a state holds at most one read-only text. The
            // layout is refreshed after the add, update or delete.
            var item = content.Items?.FirstOrDefault();
            if (item != null && diagram != null)
            {
                switch (item.OperType)
                {
                    case OperType.Add:
                    case OperType.Update:
                        CreateReadonlyTextMeta(item);
                        break;
                    case OperType.Delete:
                        RemoveReadonlyText();
                        break;
                }
                RefreshTextsAndRegions();
            }
        }

        /// <summary>
        /// 获取只读的业务文本
        /// </summary>
        private ITextMeta GetReadonlyTextMeta()
        {
            // Read-only text is identified only by its ST_ReadonlyText update type.
            return GetAllTextMeta().FirstOrDefault(s => s.UpdateTypeID == (int)StateUpdateType.ST_ReadonlyText);
        }

        /// <summary>
        /// 创建只读的业务文本
        /// </summary>
        protected virtual void CreateReadonlyTextMeta(PropertyItem item)
        {
            var textMeta = GetReadonlyTextMeta();
            if (textMeta == null)
            {
                // The text is created once, with Near alignment and wrapped in "[" and "]". It can
                // be neither edited nor deleted by the user, and is not a formatted description.
                // Later calls only replace its text.
                Dictionary<string, object> dic = new Dictionary<string, object> {
                    { "AllowToEdit", false },
                    { "AllowToDelete", false },
                    { "Prefix", "[" },
                    { "Suffix", "]" },
                    { "ExtensionType", TextExtensionType.Dg_SelfDef },
                    { "HorAlign", StringAlignment.Near },
                    { "VerAlign", StringAlignment.Near },
                    { "UpdateTypeID", (int)StateUpdateType.ST_ReadonlyText },
                };
                textMeta = CreateTextElement(item?.BusinessID, item?.Name, item?.Text, TextMetaType.Mtt_SelfDef, false, false, dic);
            }
            else
            {
                // This branch reads item without a null check, unlike the creation branch.
                Diagram.SetElementText(textMeta, item.Name, item.Text);
            }
        }

        protected virtual void RemoveReadonlyText()
        {
            var textMeta = GetAllTextMeta().FirstOrDefault(s => s.UpdateTypeID == (int)StateUpdateType.ST_ReadonlyText);
            if (textMeta != null)
            {
                Diagram.RemoveElement(textMeta);
            }
        }

        /// <summary>
        /// 是否为子状态符号
        /// </summary>
        protected virtual void UpdateSubStateSign(IDiagram diagram, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            var item = content.Items?.FirstOrDefault();
            if (item != null)
            {
                // Add shows the icon and every other operation hides it. The change is written
                // through diagram.UpdateValue on the ShowIcon property.
                bool isSubState = item.OperType == OperType.Add;
                diagram.UpdateValue(this, nameof(ShowIcon), isSubState);
            }
        }
        #endregion

        #endregion

        #region 持久化保存

        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            // The field is set directly, bypassing the ShowIcon setter, so loading does not move
            // the bottom border or refresh regions. Values that fail to parse leave the field
            // unchanged.
            CommonFun.ReadValueFrom(entities, "showIcon", (ed) =>
            {
                if (bool.TryParse(ed.Value, out bool value))
                    m_showIcon = value;
            }, !isTemplate);
        }

        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            // Written under the same "showIcon" key that ReadValueFrom reads.
            entities.Write("showIcon", m_showIcon);
        }

        #endregion

        #region 下面是后续补充的代码

        public override void LoadCompleted(IDiagram dgm)
        {
            base.LoadCompleted(dgm);
            // Must run after base loading, when the texts exist, so that they receive the
            // UpdateTypeID used for grouping.
            RevisText();// 由于实体定义里没有UpdateTypeID，因此须由代码手工修改
        }

        private void RevisText() {
            var metaList = GetAllTextMeta();
            // Only texts whose UpdateTypeID is still 0 are changed. The type is inferred from the
            // text prefix, for example "do", "exit" or "entry". Anything unmatched becomes
            // ST_Region.
            var targetMetaList = metaList.Where(s => !s.IsMainText && (TextType)s.TextType != TextType.Ptt_StateText && (TextType)s.TextType != TextType.Ptt_StateName);
            foreach (var item in targetMetaList)
            {
                if (item.UpdateTypeID == 0 && item.Text != null)
                {
                    if (item.Text.StartsWith("运行行为") || item.Text.StartsWith("行动行为") || item.Text.StartsWith("do")) {
                        item.UpdateTypeID = (int)StateUpdateType.ST_DoBehavior;
                    }
                    else if (item.Text.StartsWith("出口行为") || item.Text.StartsWith("exit")) {
                        item.UpdateTypeID = (int)StateUpdateType.ST_ExitBehavior;
                    }
                    else if (item.Text.StartsWith("入口行为") || item.Text.StartsWith("entry")) {
                        item.UpdateTypeID = (int)StateUpdateType.ST_EntryBehavior;
                    }
                    else if (item.Text.StartsWith("内部转换") || item.Text.StartsWith("内部转换")) {
                        item.UpdateTypeID = (int)StateUpdateType.ST_InnerConvert;
                    }
                    else if (item.Text.StartsWith("打开") || item.Text.StartsWith("延迟")) {
                        item.UpdateTypeID = (int)StateUpdateType.ST_DelayTrigger;
                    }
                    else {
                        item.UpdateTypeID = (int)StateUpdateType.ST_Region;
                    }
                    
                    // The inferred value is set on the item and also passed to
                    // Diagram.UpdateValue, with the final argument false.
                    Diagram.UpdateValue(item, "UpdateTypeID", item.UpdateTypeID, false);
                }
            }
        }

        private Size GetSecTextSize()
        {
            var types = GetStateUpdateTypes();
            double maxWidth = 0;
            // Starts at 1 and adds each text's unwrapped height plus 1. The width gets 2 extra.
            // Example: texts of 40x14 and 60x14 give a size of (62,31). With no behaviour texts,
            // the size is (2,1).
            double height = 1;
            var metaList = GetAllTextMeta();
            var targetMetaList = metaList.Where(s => types.Contains((StateUpdateType)s.UpdateTypeID));
            foreach (var item in targetMetaList) {
                var size = item.GetTextMetaSize(Diagram, double.PositiveInfinity);
                maxWidth = Math.Max(maxWidth, size.Width);
                height += size.Height + 1;
            }
            Size res = new Size(maxWidth + 2, height);
            return res;
        }

        /// <summary>
        /// 添加区域并触发加入输出状态
        /// </summary>
        private void AddRegionAndToAttachRegion(bool triggerTypeChanged, State currState, State trgState)
        {
            // When triggerTypeChanged is set, the creating element type is switched first and
            // restored to currState.TypeID at the end.
            if (triggerTypeChanged) {
                (Diagram as Diagram).OnCreatingElementTypeChanged("2400");
            }
            (Diagram as Diagram).OnTriggerBusinessOperStart();
            // The region creation and the attach are grouped in one command set, between the
            // business operation start and end notifications.
            Diagram.BeginCommandSet();
            
            // A region is created in trgState. If that succeeds, currState is attached to it at
            // its current scene position.
            var region = trgState.CreateRegion();
            if (region != null)
            {
                var pts = currState.GetScenePos();
                currState.SetAttachID(region.ID, pts);//加入已知区域
            }
            Diagram.EndCommandSet();

            (Diagram as Diagram).OnTriggerBusinessOperEnd(TriggerBusinessOperType.AttachTrigger);
            if (triggerTypeChanged) {
                (Diagram as Diagram).OnCreatingElementTypeChanged(currState.TypeID);
            }
        }

        #endregion
    }
}
