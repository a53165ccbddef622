/*
 * Shows two diagrams side by side and marks how the new one differs from the old one. AddElements
 * loads the old elements into the left diagram and the new ones into the right diagram. When both
 * sides are given, Compare sorts the element IDs into deleted, added and common sets. Common
 * elements are checked for graphic changes and, through an optional callback, for business
 * changes. Changed or added labels can also mark their parent shape as updated. Differences are
 * then drawn as coloured borders, and both diagrams become read-only. Scrolling and zoom are
 * mirrored between the two views, and double-clicks are passed on with the diagram they came from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using MelveRel.Controls.DiagramComparer.ViewModels;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Text;

namespace MelveRel.Controls.DiagramComparer.Views
{
    public partial class DgmComparer : UserControl
{
        /// <summary>
        /// Holds the border colours for deleted, created and updated elements. It is created once
        /// in the constructor and read only by the colouring methods.
        /// </summary>
        private ComparerParam m_param;
        public ComparerParam Param { get { return m_param; } }

        /// <summary>
        /// Expose the two diagram controls as IDiagram. AddElements puts old elements on the left
        /// and new elements on the right.
        /// </summary>
        public IDiagram LeftDgm { get { return leftDiagram; } }
        public IDiagram RightDgm { get { return rightDiagram; } }

        /// <summary>
        /// 元素业务属性比较委托（仅在图形属性相同时调用），
        /// 值为true代表业务属性不变，元素视为相同；
        /// 值为false代表业务属性改变，直接判断为差异
        /// </summary>
        public event Func<IElement, IElement, bool>? ElementBusinessIsChanged;

        /// <summary>
        /// Rebuilt by each Compare. Deleted IDs are looked up in the left diagram. Added and update
        /// IDs are looked up in the right diagram.
        /// </summary>
        private List<string> m_samepIDs = new List<string>();
        private List<string> m_addedIDs = new List<string>();
        private List<string> m_deleteIDs = new List<string>();
        private List<string> m_updateIDs = new List<string>();

        public DgmComparer()
        {
            // Must run first, because leftDiagram, rightDiagram and the scroll viewers are created
            // here and the lines below use them.
            InitializeComponent();

            m_param = new ComparerParam();

            // Each zoom handler copies the new zoom to the opposite diagram, so both views stay at
            // the same scale.
            leftDiagram.ZoomChanged += new Action<double>(leftDiagram_ZoomChanged);
            rightDiagram.ZoomChanged += new Action<double>(rightDiagram_ZoomChanged);
            leftDiagram.DoubleClickedElement += new Action<IElement>(leftDiagram_DoubleClickedElement);
            rightDiagram.DoubleClickedElement += new Action<IElement>(rightDiagram_DoubleClickedElement);

            // Sets the left and top margins to zero on both diagrams and keeps their existing
            // right and bottom margins.
            leftDiagram.DisMargin = new Margin(0, 0, leftDiagram.DisMargin.ToRight, leftDiagram.DisMargin.ToBottom);
            rightDiagram.DisMargin = new Margin(0, 0, rightDiagram.DisMargin.ToRight, rightDiagram.DisMargin.ToBottom);
        }

        /// <summary>
        /// Either array may be null. A null side is not touched, and the comparison runs only when
        /// both sides are given. Compare uses only the IDs passed in this call, even if a diagram
        /// already held elements.
        /// </summary>
        public void AddElements(IElement[]? oldElems, IElement[]? newElems)
        {
            string[]? srcIDs = null;
            string[]? trgIDs = null;

            if (null != oldElems)
            {
                foreach (var elm in oldElems)
                {
                    // Each element is re-homed to the diagram it is being added to before it is
                    // inserted.
                    elm.DiagramID = LeftDgm.DiagramID;
                }
                LeftDgm.AddElements(oldElems);
                LeftDgm.ExpandDiagram();
                srcIDs = oldElems.Select(s => s.ID).ToArray();
            }
            
            if (null != newElems)
            {
                foreach (var elm in newElems)
                {
                    elm.DiagramID = RightDgm.DiagramID;
                }
                RightDgm.AddElements(newElems);
                RightDgm.ExpandDiagram();
                trgIDs = newElems.Select(s => s.ID).ToArray();
            }

            // For example, old {A,B,C} and new {B,C,D} give deleted {A}, added {D} and common
            // {B,C}.
            if (null != srcIDs && null != trgIDs) Compare(srcIDs, trgIDs);

            //左右对比图原始显示尺寸保持一致
            var dgmW = Math.Max(LeftDgm.DisplayWidth, RightDgm.DisplayWidth);
            LeftDgm.DisplayWidth = dgmW;
            RightDgm.DisplayWidth = dgmW;

            var dgmH = Math.Max(LeftDgm.DisplayHeight, RightDgm.DisplayHeight);
            LeftDgm.DisplayHeight = dgmH;
            RightDgm.DisplayHeight = dgmH;
        }

        /// <summary>
        /// The order matters. The update list must be filled before MergeID, because the merges
        /// check it. Colouring must come after the merge, so parent shapes promoted by the merge
        /// are coloured too.
        /// </summary>
        private void Compare(string[] srcIDs, string[] trgIDs)
        {
            m_samepIDs.Clear();
            m_addedIDs.Clear();
            m_deleteIDs.Clear();
            m_updateIDs.Clear();

            m_deleteIDs.AddRange(srcIDs.Except(trgIDs));
            m_addedIDs.AddRange(trgIDs.Except(srcIDs));
            m_samepIDs.AddRange(srcIDs.Intersect(trgIDs));

            FillUpdateElemList(m_samepIDs.ToArray(), m_updateIDs);

            MergeID();

            UpdateDeletedMapElemColor(m_deleteIDs.ToArray());
            UpdateAddedMapElemColor(m_addedIDs.ToArray());
            UpdateUpdateMapElemColor(m_updateIDs.ToArray());

            //不允许编辑
            LeftDgm.PermissionType = PermissionType.Readonly;
            RightDgm.PermissionType = PermissionType.Readonly;
        }

        /// <summary>
        /// Promotes label changes to their parent shape. Shapes added by the first step are not
        /// labels, so they do not cascade again in MergeUpdateID.
        /// </summary>
        private void MergeID()
        {
            MergeCreateID();
            MergeUpdateID();
            MergeDeleteID();
        }

        //合并新增对象ID
        private void MergeCreateID()
        {
            // For each added non-main label, its parent shape is marked updated, unless that shape
            // is itself new or already listed. An ID missing from the diagram gives null and is
            // skipped.
            foreach (var newID in m_addedIDs.ToArray())
            {
                var elm = RightDgm.GetElement(newID);
                var text = elm as ITextMeta;
                if (null != text && false == text.IsMainText)
                {
                    var part = text.Parent as IShape;
                    if (null != part)
                    {
                        if (false == m_addedIDs.Contains(part.ID) && false == m_updateIDs.ToArray().Contains(part.ID)) { m_updateIDs.Add(part.ID); }
                    }
                }
            }
        }

        //合并变化对象ID
        private void MergeUpdateID()
        {
            // The ToArray snapshot is needed because the loop adds to m_updateIDs, and changing a
            // List while enumerating it would throw. Unlike the create and delete merges, main
            // labels also promote their parent here.
            foreach (var updateID in m_updateIDs.ToArray())
            {
                var elm = RightDgm.GetElement(updateID);
                if (elm is ITextMeta text && text.Parent is IShape part)
                {
                    if (false == m_updateIDs.ToArray().Contains(part.ID)) { m_updateIDs.Add(part.ID); }
                }
            }
        }

        //合并删除对象ID
        private void MergeDeleteID()
        {
            // The parent found here comes from the left diagram, but update IDs are later looked
            // up in the right diagram. A parent that is missing there is skipped during colouring.
            foreach (var deleteID in m_deleteIDs.ToArray())
            {
                var map = LeftDgm.GetElement(deleteID);
                var text = map as ITextMeta;
                if (null != text && false == text.IsMainText)
                {
                    var part = text.Parent as IShape;
                    if (null != part)
                    {
                        if ((false == m_deleteIDs.Contains(part.ID)) && (false == m_updateIDs.ToArray().Contains(part.ID))) { m_updateIDs.Add(part.ID); }
                    }
                }
            }
        }

        /// <summary>
        /// False until a comparison has found at least one difference, including before any
        /// comparison has run.
        /// </summary>
        public bool IsChanged()
        {
            return (m_addedIDs.Count > 0 || m_deleteIDs.Count > 0 || m_updateIDs.Count > 0);
        }

        /// <summary>
        /// 获取更新的元素：依次比较文本元素的位置、构造型、文本内容/边框与填充样式，
        /// 图形属性相同时再比较业务属性
        /// </summary>
        private void FillUpdateElemList(string[] sameIDs, List<string> list)
        {
            // Each check runs only while isSame is still true, so the first difference stops the
            // chain. If the two elements are of different kinds, the result of the earlier checks
            // stands.
            foreach (var sameID in sameIDs)
            {
                var srcElem = LeftDgm.GetElement(sameID);
                if (null == srcElem) continue;

                var trgElem = RightDgm.GetElement(sameID);
                if (null == trgElem) continue;

                bool isSame = true;
                // Positions are compared only for ITextOper and AloneText elements. Both point
                // arrays must match pair by pair.
                if (srcElem is ITextOper || srcElem is AloneText) isSame = IsSamePoint(srcElem.GetScenePos(false), trgElem.GetScenePos(false));

                if (isSame) isSame = IsSameStereotype(srcElem.Stereotype, trgElem.Stereotype);

                if (isSame)
                {
                    if (srcElem is ITextMeta srcText)
                    {
                        if (trgElem is ITextMeta trgText) isSame = IsSameTextMeta(srcText, trgText);
                    }
                    else if (srcElem is IShape srcShape)
                    {
                        if (trgElem is IShape trgShape)
                        {
                            isSame = IsSameBorderPattern(srcShape.BorderPattern, trgShape.BorderPattern);
                            if (isSame) isSame = IsSameFillPattern(srcShape.FillPattern, trgShape.FillPattern);
                        }
                    }
                    else if (srcElem is ILine srcLine)
                    {
                        if (trgElem is ILine trgLine) isSame = IsSameBorderPattern(srcLine.LinePattern, trgLine.LinePattern);
                    }
                }

                // Asked only when the graphics match. A false result marks the element as changed.
                // With several subscribers, the last handler's return value is used.
                if (isSame && null != ElementBusinessIsChanged) isSame = ElementBusinessIsChanged.Invoke(srcElem, trgElem);

                // Records the ID of the right-hand element, which later gets the update colour.
                if (false == isSame) list.Add(trgElem.ID);
            }
        }

        private bool IsSamePoint(Avalonia.Point[] p1s, Avalonia.Point[] p2s)
        {
            // Arrays of different length differ at once. Otherwise each pair is compared with
            // GeoToolkit.IsEqual using a tolerance argument of 0.
            if (p1s.Length != p2s.Length) return false;
            for (int i = 0; i < p1s.Length; i++)
            {
                if (false == GeoToolkit.IsEqual(p1s[i], p2s[i], 0)) { return false; }
            }
            return true;
        }

        private bool IsSameStereotype(Stereotype srcStetype, Stereotype trgStetype)
        {
            // Non-empty name lists must match in order, so ["a","b"] and ["b","a"] differ. Two
            // empty lists pass. One empty and one non-empty list differ.
            if (false == srcStetype.Names.IsEmpty() && false == trgStetype.Names.IsEmpty())
            {
                if (srcStetype.Names.Length != trgStetype.Names.Length) return false;
                for (int i = 0; i < srcStetype.Names.Length; i++)
                {
                    if (srcStetype.Names[i] != trgStetype.Names[i]) return false;
                }
            }
            else if (true == srcStetype.Names.IsEmpty() && true == trgStetype.Names.IsEmpty())
            {
            }
            else
            {
                return false;
            }

            if (srcStetype.VisibleStyle != trgStetype.VisibleStyle) return false;
            if (false == IsSameFontPattern(srcStetype.FontPattern, trgStetype.FontPattern)) return false;
            return true;
        }

        private bool IsSameFontPattern(FontPattern srcFont, FontPattern trgFont)
        {
            if (srcFont.FontName != trgFont.FontName) return false;
            if (srcFont.FontColor != trgFont.FontColor) return false;
            if (srcFont.FontSize != trgFont.FontSize) return false;
            if (srcFont.FontStyle != trgFont.FontStyle) return false;
            return true;
        }

        private bool IsSameBorderPattern(LinePattern srcBorder, LinePattern trgBorder)
        {
            if (srcBorder.LineWidth != trgBorder.LineWidth) return false;
            if (srcBorder.DashStyle != trgBorder.DashStyle) return false;
            if (srcBorder.LineColor != trgBorder.LineColor) return false;
            if (srcBorder.IsDraw != trgBorder.IsDraw) return false;
            return true;
        }

        private bool IsSameFillPattern(FillPattern srcFill, FillPattern trgFill)
        {
            if (srcFill.IsFill != trgFill.IsFill) return false;
            if (srcFill.FillMode != trgFill.FillMode) return false;
            if (srcFill.FillColor1 != trgFill.FillColor1) return false;
            if (srcFill.FillColor2 != trgFill.FillColor2) return false;
            return true;
        }

        private bool IsSameTextMeta(ITextMeta srcText, ITextMeta trgText)
        {
            // A label with an AttachID but no parent counts as unchanged, whatever its text or
            // font.
            if (false == string.IsNullOrEmpty(srcText.AttachID) && null == srcText.Parent) return true;
            
            if (srcText.Text != trgText.Text) return false;
            if (srcText.Prefix != trgText.Prefix) return false;
            if (srcText.Suffix != trgText.Suffix) return false;
            if (false == IsSameFontPattern(srcText.FontPattern, trgText.FontPattern)) return false;
            return true;
        }

        private void UpdateDeletedMapElemColor(string[] ids)
        {
            if (ids.IsEmpty()) return;

            foreach (var uniqueID in ids)
            {
                var elem = LeftDgm.GetElement(uniqueID);

                //颜色只对没依附的标签和图形，依附标签如所属图形不变，视为标签本身不变
                var text = elem as ITextMeta;
                if (null != text)
                {
                    // Enables the border on deleted labels that are non-main and have a parent, or
                    // that are AloneText.
                    if (false == (text.IsMainText || null == text.Parent) || elem is AloneText) text.BorderPattern.IsDraw = true;
                }
            }

            UpateMapElemColor(LeftDgm, ids, Param.DeleteColor);
        }

        private void UpdateAddedMapElemColor(string[] ids)
        {
            if (ids.IsEmpty()) return;

            foreach (var uniqueID in ids)
            {
                var elem = RightDgm.GetElement(uniqueID);

                //颜色只对没依附的标签和图形，依附标签如所属图形不变，视为标签本身不变
                var text = elem as ITextMeta;
                // Only labels whose border is still off are considered. They get a border only if
                // their parent is an ILine or they are AloneText.
                if (null != text && false == text.BorderPattern.IsDraw)
                {
                    if (text.Parent as ILine is ILine || elem is AloneText) text.BorderPattern.IsDraw = true;
                }
            }

            UpateMapElemColor(RightDgm, ids, Param.CreateColor);
        }

        private void UpdateUpdateMapElemColor(string[] ids)
        {
            if (ids.IsEmpty()) return;

            foreach (var uniqueID in ids)
            {
                var elem = RightDgm.GetElement(uniqueID);

                //颜色只对没依附的标签和图形，依附标签如所属图形不变，视为标签本身不变
                var text = elem as ITextMeta;
                if (null != text && false == text.BorderPattern.IsDraw)
                {
                    // Same rule as for added labels, applied to updated labels in the right
                    // diagram.
                    if (text.Parent as ILine is ILine || elem is AloneText) text.BorderPattern.IsDraw = true;
                }
            }

            UpateMapElemColor(RightDgm, ids, Param.UpdateColor);
        }
        
        /// <summary>
        /// Shapes get their border switched on, recoloured and set to width 2. Lines get only
        /// colour and width, and their visibility is not changed. Missing IDs and other element
        /// kinds are left unchanged.
        /// </summary>
        private void UpateMapElemColor(IDiagram dgm, string[] ids, Avalonia.Media.Color borderColor)
        {
            foreach (var updateID in ids)
            {
                var elem = dgm.GetElement(updateID);
                if (null != elem)
                {
                    var part = elem as IShape;
                    if (null != part)
                    {
                        part.BorderPattern.IsDraw = true;
                        part.BorderPattern.LineColor = borderColor;
                        part.BorderPattern.LineWidth = 2;
                        continue;
                    }

                    var line = elem as ILine;
                    if (null != line)
                    {
                        line.LinePattern.LineColor = borderColor;
                        line.LinePattern.LineWidth = 2;
                    }
                }
            }
        }

        private void LeftScroll_ScrollChanged(object sender, Avalonia.Controls.ScrollChangedEventArgs e)
        {
            // Copies this viewer's offset to the other one, so both views show the same region.
            RightScroll.Offset = LeftScroll.Offset;
        }

        private void RightScroll_ScrollChanged(object sender, Avalonia.Controls.ScrollChangedEventArgs e)
        {
            LeftScroll.Offset = RightScroll.Offset;
        }

        private void leftDiagram_ZoomChanged(double zoom)
        {
            // Business notification is switched off around SetZoom, so the mirrored zoom does not
            // raise business notifications, and switched back on afterwards.
            rightDiagram.TriggerBusinessNotify = false;
            rightDiagram.SetZoom(zoom);
            rightDiagram.TriggerBusinessNotify = true;
        }

        private void rightDiagram_ZoomChanged(double zoom)
        {
            leftDiagram.TriggerBusinessNotify = false;
            leftDiagram.SetZoom(zoom);
            leftDiagram.TriggerBusinessNotify = true;
        }

        /// <summary>
        /// Raised with the source diagram, the element ID and the element's BusinessID.
        /// </summary>
        public event Action<IDiagram, string, string>? DoubleClickedElement;

        private void leftDiagram_DoubleClickedElement(IElement element)
        {
            DoubleClickedElement?.Invoke(LeftDgm, element.ID, element.BusinessID);
        }

        private void rightDiagram_DoubleClickedElement(IElement element)
        {
            DoubleClickedElement?.Invoke(RightDgm, element.ID, element.BusinessID);
        }
    }
}
