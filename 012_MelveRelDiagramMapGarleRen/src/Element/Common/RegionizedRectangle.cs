/*
 * Implements an abstract rectangle shape that owns a vertical stack of Region elements, kept as a
 * doubly linked chain. The chain's head and tail are stored as element IDs, persisted, and
 * resolved lazily through Diagram.GetElement. Regions are stacked beneath the main part, starting
 * at Top plus the main part's optimal height; each spans the shape's width, keeps its own height,
 * and the last region's bottom is reconciled with the shape's bottom. Adding or removing regions
 * relinks the chain, renumbers RegionIndex, resets compression flags, restacks the regions and
 * then adjusts the outline. Border-point drags are clamped against the optimal extents of the
 * regions and the main text, and when a drag completes the first or last region absorbs the size
 * change.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Model;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.GarleRen.Element.Common
{
    public abstract class RegionizedRectangle : Core.Model.Shape.Rectangle
    {
        /// <summary>
        /// Cached head of the chain. It is cleared whenever FirstRegionID is assigned, so the next
        /// FirstRegion read looks it up again by ID.
        /// </summary>
        private Region? m_firstRegion = null;

        /// <summary>
        /// Paired with m_newText; both are reset in OnTextChanged before the base handler runs.
        /// </summary>
        protected bool m_hasNewText = false;

        private Region? m_lastRegion = null;

        protected string? m_newText = null;

        #region 属性
        /// <summary>
        /// Lower bound for the height; DefaultOptimalBottom and DefaultOptimalTop are derived from
        /// it.
        /// </summary>
        protected virtual int MinHeight { get => 25; }

        /// <summary>
        /// Lower bound for the width, enforced by the Width setter and by the DefaultOptimalLeft
        /// and DefaultOptimalRight limits.
        /// </summary>
        protected virtual int MinWidth { get => 60; }

        /// <summary>
        /// Persisted under "cascadedCompression" by ReadValueFrom and WriteValueTo.
        /// </summary>
        protected virtual bool CascadedCompression { get; set; } = false;

        /// <summary>
        /// Bottom edge when only the minimum height is kept. For example, Top 100 and MinHeight 25
        /// give 125. GetOptimalBottomOfTexts never returns less than this.
        /// </summary>
        protected virtual double DefaultOptimalBottom { get => Top + MinHeight; }

        /// <summary>
        /// Left edge that still leaves MinWidth measured from Right. GetOptimalLeftOfTexts never
        /// returns more than this, so a left-edge drag cannot squeeze the width below MinWidth.
        /// </summary>
        protected virtual double DefaultOptimalLeft { get => Right - MinWidth; }

        protected virtual double DefaultOptimalRight { get => Left + MinWidth; }

        protected virtual double DefaultOptimalTop { get => Bottom - MinHeight; }

        public virtual bool HasRegions { get => FirstRegion != null; }

        /// <summary>
        /// Assigning a new ID drops the cached Region, so FirstRegion never returns an object for
        /// an older ID.
        /// </summary>
        public string? FirstRegionID
        {
            get => m_firstRegionID;
            set
            {
                m_firstRegion = null;
                m_firstRegionID = value;
            }
        }

        private string? m_firstRegionID = null;

        /// <summary>
        /// The lookup is done only when the cache is empty, an ID is set and Diagram is available.
        /// If the element is missing or not a Region, null is returned and the lookup is retried on
        /// the next read.
        /// </summary>
        public virtual Region? FirstRegion
        {
            get
            {
                if (m_firstRegion == null && !string.IsNullOrEmpty(m_firstRegionID) && Diagram != null)
                {
                    m_firstRegion = Diagram.GetElement(m_firstRegionID) as Region;
                }
                return m_firstRegion;
            }
        }

        /// <summary>
        /// Same caching rule as FirstRegionID: the setter invalidates m_lastRegion so the tail is
        /// re-resolved.
        /// </summary>
        public string? LastRegionID
        {
            get => m_lastRegionID;
            set
            {
                m_lastRegion = null;
                m_lastRegionID = value;
            }
        }

        private string? m_lastRegionID = null;

        public Region? LastRegion
        {
            get
            {
                if (m_lastRegion == null && !string.IsNullOrEmpty(m_lastRegionID) && Diagram != null)
                {
                    m_lastRegion = Diagram.GetElement(m_lastRegionID) as Region;
                }
                return m_lastRegion;
            }
        }

        /// <summary>
        /// Counts regions by walking Next links from FirstRegion; LastRegion is not consulted, so
        /// the result reflects the links as they currently are.
        /// </summary>
        public virtual int RegionCount
        {
            get
            {
                int count = 0;
                for (var cur = FirstRegion; cur != null; cur = cur.Next)
                {
                    count++;
                }
                return count;
            }
        }

        /// <summary>
        /// Each read builds a new array: RegionCount walks the chain once to size the list, and a
        /// second walk fills it in order. With no regions, an empty array is returned.
        /// </summary>
        public virtual Region?[] Regions
        {
            get
            {
                if (HasRegions)
                {
                    var list = new List<Region?>(RegionCount);
                    for (var cur = FirstRegion; cur != null; cur = cur.Next)
                    {
                        list.Add(cur);
                    }
                    return list.ToArray();
                }
                else
                    return Array.Empty<Region>();
            }
        }

        /// <summary>
        /// Equal to the border line width. GetLeftOfRegion adds it once and GetRegionWidth
        /// subtracts it on both sides.
        /// </summary>
        public virtual int MarginOfRegion { get => BorderPattern.LineWidth; }

        /// <summary>
        /// 取得/设置元素的外包宽度，如果超过最小值，则更新周围多边形的边界点而改变大小
        /// </summary>
        public double Width
        {
            get => Size.Width;
            set
            {
                // The width of the optimal extent, measured from Left, is rounded to an int. The
                // requested value is also rounded, and the largest of these and MinWidth wins.
                // Example: Left 0, optimal right 80, MinWidth 60, request 50 gives 80.
                int optWidth = Convert.ToInt32(GetOptimalRight() - Left);
                value = CommonUtils.Max(optWidth, MinWidth, Convert.ToInt32(value));
                if (value != Size.Width)
                {
                    // Corners are ordered top-left, top-right, bottom-right, bottom-left. Only the
                    // right-hand corners 1 and 2 move, so the left edge stays put.
                    Avalonia.Point[] pts = GetScenePos(false);
                    pts[1] = pts[1].WithX(pts[0].X + value);
                    pts[2] = pts[2].WithX(pts[3].X + value);
                    Diagram.UpdateBorderPoints(this, pts);
                    // The outline is changed first, because the regions are restacked using the
                    // new Size.Width.
                    UpdateRegionBorderPoints();
                }
            }
        }

        /// <summary>
        /// Passed as the type ID when CreatePureRegion asks the diagram for a new shape, so an
        /// override changes what kind of region gets created.
        /// </summary>
        protected virtual string RegionTypeId { get => "2400"; }
        #endregion 属性

        public RegionizedRectangle()
        {
            ToAttachElemEdgeDistance = 0;
        }

        /// <summary>
        /// Regions start right under the main part. For example, Top 100 with a main part optimal
        /// height of 40 gives 140.
        /// </summary>
        protected virtual double GetTopOfFirstRegion()
        {
            double y = Top;
            Avalonia.Size sz = GetMainPartOptimalSize();
            y += sz.Height;
            return y;
        }

        #region 区域
        /// <summary>
        /// 返回元素中区域的左边界
        /// </summary>
        /// <returns>区域的左边界坐标</returns>
        public virtual double GetLeftOfRegion()
        {
            // Taken from corner 0 of the outline rather than Left, shifted inward by the margin.
            return GetScenePos(false)[0].X + MarginOfRegion;
        }

        /// <summary>
        /// 判断元素是否包含由区域参数指定的区域
        /// </summary>
        /// <returns>
        ///  如果元素包含由区域参数指定的区域，返回True，否则返回False
        /// </returns>
        public virtual bool ContainsRegion(Region region)
        {
            // The cheap Parent test runs first, but the region must also be reachable through the
            // Next links, so a region that is attached but not linked gives false.
            if (region != null && HasRegions && region.Parent == this)
            {
                for (Region? cur = FirstRegion; cur != null; cur = cur.Next)
                {
                    if (region == cur)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The region is created with a business-event notification, then linked and laid out
        /// through AddRegion. Null is returned if the diagram creates nothing or the first created
        /// element is not a Region.
        /// </summary>
        public virtual Region? CreateRegion(string? businessId = null, string? id = null, string? name = null, string? text = null)
        {
            Region? rgn = CreatePureRegion(businessId, true, id, name, text);
            if (rgn != null)
                AddRegion(rgn);
            return rgn;
        }

        /// <summary>
        /// notifyCreation 驱动元素 IDiagram.TriggerBusinessEvent
        /// </summary>
        protected Region? CreatePureRegion(string? businessId = null, bool notifyCreation = true, string? id = null, string? name = null, string? text = null)
        {
            // A missing or empty ID is replaced by a new GUID string.
            if (string.IsNullOrEmpty(id))
                id = Guid.NewGuid().ToString();
            // The initial center is horizontally midway across the outline and 30 units below the
            // top of the first region. AttachID ties the new element to this shape.
            ShapeCreatingParam par = new ShapeCreatingParam(id, name, text, RegionTypeId, null, GetDefaultRegionCenter(GetScenePos(false)))
            {
                AttachID = ID,
                TriggerBusiness = notifyCreation,
                BusinessID = businessId
            };
            IElement[] createes = Diagram.CreateShapeElement(par);
            return createes.Length > 0 ? createes[0] as Region : null;
        }

        public virtual void AddRegion(Region region)
        {
            if (region != null)
            {
                // All chain, size and border updates between Begin and End are grouped into one
                // command set in the diagram.
                Diagram.BeginCommandSet();
                BuildChain(region);
                UpdateTheFirstRegionHeight();
                FirstRegion?.ShowBorder(ShowBorderOfFirstRegion);
                // When the diagram holds a "DynCreateNode" value, restacking and outline
                // adjustment are skipped; UpdateHeightAndRegions applies the same rule.
                if (Diagram.GetValue("DynCreateNode") == null)
                {
                    UpdateRegionBorderPoints();
                    UpdateBorderPoints();
                }
                Diagram.EndCommandSet();
            }
        }

        /// <summary>
        /// 把区域加入链表中
        /// </summary>
        protected virtual void BuildChain(Region region)
        {
            // A region that is already in the chain is ignored, so adding it twice leaves the
            // links unchanged.
            if (region == null || ContainsRegion(region))
                return;
            // The current tail is read before LastRegionID is replaced, so the new region is
            // linked after the old tail.
            var last = LastRegion;
            if (last != null)
                last.InsertNext(region);
            Diagram.UpdateValue(this, nameof(LastRegionID), region.ID);
            // FirstRegion is null only when the chain was empty, in which case the new region
            // becomes both head and tail.
            if (FirstRegion == null)
                Diagram.UpdateValue(this, nameof(FirstRegionID), region.ID);
            UpdateRegionIndex();
            SetCompressibilityOfRegions();
            // The former tail is no longer last, so its corner radius is reset;
            // UpdateCornerRadiusOrRegions gives the rounded bottom only to the last region.
            if (region.Prev != null)
                region.Prev.ResetCornerRadius();
        }

        /// <summary>
        ///  更新周围多边形第一个区域的高度
        /// </summary>
        public virtual void UpdateTheFirstRegionHeight()
        {
            // This runs only for a single region. The region is stretched from the top of the
            // first region down to the shape's Bottom, and only when it is shorter than that span.
            // Example: Top 100, main height 40, Bottom 200, region height 30 puts the region at
            // 140–200.
            if (RegionCount == 1)
            {
                double regionTop = GetTopOfFirstRegion();
                double y = Bottom;

                if (FirstRegion != null && FirstRegion.Size.Height < y - regionTop)
                {
                    var pt = FirstRegion.GetScenePos(false);
                    pt[0] = pt[0].WithY(regionTop);
                    pt[1] = pt[1].WithY(regionTop);
                    pt[2] = pt[2].WithY(y);
                    pt[3] = pt[3].WithY(y);
                    Diagram.UpdateBorderPoints(FirstRegion, pt);
                }
            }
        }

        /// <summary>
        /// 返回具有指定标识的区域
        /// </summary>
        /// <param name="businessId">指定区域的唯一标记</param>
        /// <returns>返回具有指定标识的区域，如果没有指定的区域，返回null</returns>
        public virtual Region? GetRegionByBusinessId(string? businessId)
        {
            // Returns the first region in chain order whose BusinessID matches. A null or empty ID
            // gives null.
            if (!string.IsNullOrEmpty(businessId) && HasRegions)
            {
                for (var cur = FirstRegion; cur != null; cur = cur.Next)
                {
                    if (businessId == cur.BusinessID)
                        return cur;
                }
            }
            return null;
        }

        protected void RemoveRegion(Region region)
        {
            // Nothing happens for a region that is not linked here. The chain is closed first,
            // then the element is removed, then the regions are restacked before the outline is
            // reconciled.
            if (ContainsRegion(region))
            {
                UnBuildChain(region);
                FirstRegion?.ShowBorder(ShowBorderOfFirstRegion);
                Diagram.RemoveElement(region);
                UpdateRegionBorderPoints();
                UpdateBorderPoints();
            }
        }

        /// <summary>
        /// 移除连续的区域 但不能把所有区域移除
        /// </summary>
        protected void RemoveContinuousRegions(Region[] regions)
        {
            // The array must be a run of neighbours in chain order. The Prev of its first entry
            // and the Next of its last entry are joined to each other. Example: for A-B-C-D,
            // removing [B,C] sets A.NextId to D and D.PrevId to A.
            if (regions.IsEmpty())
                return;
            Region? first = regions[0].Prev;
            Region? last = regions[regions.Length - 1].Next;
            // When the run starts at the head or ends at the tail, the shape's head or tail ID
            // moves to the surviving neighbour, which is null if there is none.
            if (FirstRegion == regions[0])
                Diagram.UpdateValue(this, nameof(FirstRegionID), last?.ID);
            if (LastRegion == regions[regions.Length - 1])
                Diagram.UpdateValue(this, nameof(LastRegionID), first?.ID);
            if (first != null)
            {
                Diagram.UpdateValue(first, nameof(Region.NextId), last?.ID);
            }
            if (last != null)
            {
                Diagram.UpdateValue(last, nameof(Region.PrevId), first?.ID);
            }
            // Indexes and compression flags are recomputed after relinking and before the elements
            // are removed.
            UpdateRegionIndex();
            SetCompressibilityOfRegions();
            FirstRegion?.ShowBorder(ShowBorderOfFirstRegion);
            Diagram.RemoveElement(regions);
            UpdateRegionBorderPoints();
            UpdateBorderPoints();
        }

        protected void UpdateRegionBorderPoints()
        {
            if (HasRegions)
            {
                // Every region gets the shape's full width and keeps its own height. y
                // accumulates, so the regions sit edge to edge. Example: start 140 with heights 30
                // and 50 gives 140–170 and 170–220.
                double width = Size.Width;
                double y = GetTopOfFirstRegion();
                for (Region? rgn = FirstRegion; rgn != null; rgn = rgn.Next)
                {
                    var pts = GetBorderPointsOfRegion(y, width, rgn.Size.Height);
                    // The diagram update is skipped when the corners already match, but text
                    // metadata is reset for every region on each pass.
                    if (!GeoToolkit.IsEqual(pts, rgn.GetScenePos(false)))
                    {
                        Diagram.UpdateBorderPoints(rgn, pts);
                    }
                    rgn.ResetAllTextMetasBorderPoints(Diagram);
                    y += rgn.Size.Height;
                }
            }
        }

        public virtual void UpdateBorderPoints()
        {
            // Reconciles the shape's bottom edge with the last region's bottom. Nothing happens
            // while the diagram holds an "import" value.
            if (HasRegions && LastRegion != null && Diagram.GetValue("import") == null)
            {
                double pointy = Bottom;
                double tmpy = LastRegion.Bottom;
                if (pointy != tmpy)
                {
                    // The outline's bottom corners 2 and 3 take the larger of the two bottoms.
                    // Example: region bottom 180 and shape bottom 200 leave the outline at 200.
                    double newy = Math.Max(pointy, tmpy);
                    var pts = GetScenePos(false);
                    pts[2] = pts[2].WithY(newy);
                    pts[3] = pts[3].WithY(newy);
                    if (!GeoToolkit.IsEqual(GetScenePos(false), pts))
                        Diagram.UpdateBorderPoints(this, pts);
                    if (tmpy != pointy)
                    {
                        // The last region's bottom corners are set to pointy, the shape bottom
                        // read before the outline update above. In the example, this stretches the
                        // region from 180 down to 200.
                        var pts2 = LastRegion.GetScenePos(false);
                        pts2[2] = pts2[2].WithY(pointy);
                        pts2[3] = pts2[3].WithY(pointy);
                        Diagram.UpdateBorderPoints(LastRegion, pts2);
                    }
                    // When this shape is attached to another Shape, ExpandShapeCascade is called
                    // after the bottom changes.
                    if (AttachElem is Shape parent)
                    {
                        ExpandShapeCascade(null);
                    }
                }
            }
        }

        internal virtual void AddEventHandlers(Region region)
        {

        }

        /// <summary>
        /// Gives each region its zero-based position along the Next links. A value is written only
        /// when it differs, which avoids needless diagram updates.
        /// </summary>
        public void UpdateRegionIndex()
        {
            if (FirstRegion == null)
                return;
            Region cur = FirstRegion;
            int i = 0;
            while (cur != null)
            {
                if (cur.RegionIndex != i)
                    Diagram.UpdateValue(cur, "RegionIndex", i);
                cur = cur.Next!;
                i++;
            }
        }

        protected virtual List<Region> GetAttrachedRegions()
        {
            // Uses the stored RegionIndex of the attached elements rather than the chain links, so
            // it works even when the head and tail IDs are not yet set.
            return GetAttachElement<Region>().OrderBy(region => region.RegionIndex).ToList();
        }

        protected virtual Avalonia.Point[] GetBorderPointsOfRegion(double regionTop, double regionWidth, double regionHeight)
        {
            // The corners are returned in the same top-left, top-right, bottom-right, bottom-left
            // order as GetScenePos.
            double x = Left;

            return new Avalonia.Point[]
            {
                new Avalonia.Point(x, regionTop),
                new Avalonia.Point(x+regionWidth, regionTop),
                new Avalonia.Point(x+regionWidth, regionTop+regionHeight),
                new Avalonia.Point(x, regionTop+regionHeight)
            };
        }

        protected virtual Avalonia.Point GetDefaultRegionCenter(Avalonia.Point[] scenePoints)
        {
            // Passing null makes GetTopOfRegion return the top of the first region. The new center
            // is placed 30 units below that.
            double y = GetTopOfRegion(null);
            return new Avalonia.Point((scenePoints[0].X + scenePoints[1].X) / 2, y + 30);
        }

        protected virtual double GetOptimalBottomOfRegions()
        {
            // The last region's optimal bottom bounds the whole stack. Without regions, the main
            // text's bound is used.
            if (LastRegion != null)
                return LastRegion.OptimalBottom;
            else
                return GetOptimalBottomOfTexts();
        }

        protected virtual double GetOptimalLeftOfRegions()
        {
            Region? rgn = FirstRegion;
            // Starts at Right and keeps the smallest OptimalLeft of any region. With no regions,
            // the result is Right, which puts no limit on a left-edge drag.
            double len = Right;
            while (rgn != null)
            {
                double optLeft = rgn.OptimalLeft;
                if (optLeft < len)
                    len = optLeft;
                rgn = rgn.Next;
            }
            return len;
        }

        protected virtual double GetOptimalRightOfRegions()
        {
            // Starts at Left and keeps the largest OptimalRight. With no regions, the result is
            // Left, so it never wins in the max taken by callers.
            double len = Left;
            for (Region? rgn = FirstRegion; rgn != null; rgn = rgn.Next)
            {
                double optRight = rgn.OptimalRight;
                if (optRight > len)
                    len = optRight;
            }
            return len;
        }

        /// <summary>
        /// 获取周围多边形中的区域宽度
        /// </summary>
        /// <returns>区域的宽度</returns>
        public virtual double GetRegionWidth()
        {
            var pts = GetScenePos(false);
            // The outline's width between corners 0 and 1, minus the margin on both sides.
            // Example: width 200 with a line width of 2 gives 196.
            return pts[1].X - pts[0].X - MarginOfRegion * 2;
        }

        protected virtual double GetTopOfRegion(Region? region)
        {
            // A region begins at the bottom-left Y of its predecessor. The head, or a null
            // argument, begins at GetTopOfFirstRegion.
            if (region != null && region.Prev != null)
                return region.Prev.GetScenePos(false)[3].Y;
            else
                return GetTopOfFirstRegion();
        }

        protected virtual void RelocateAttachedElements(Core.Common.MovedElement movElem, bool horizontal, double distance)
        {
            if (HasRegions)
            {
                // Each region moves its own attached elements by the same distance. The final
                // argument is passed as false here, unlike the vertical call in MoveComplete.
                for (Region? cur = FirstRegion; cur != null; cur = cur.Next)
                {
                    cur.MoveAttachedElements(movElem, horizontal, distance, false);
                }
            }
        }

        internal virtual void RemoveEventHandlers(Region region)
        {

        }

        protected virtual void SetCompressibility(Region? region)
        {
            if (region != null)
            {
                // Every region gets CompressTop true. CompressBottom is true only for the tail,
                // and only when there is more than one region. Both flags are written in one
                // UpdateValue call, and only when either differs.
                bool isRegionLast = LastRegion == region && FirstRegion != region;
                if (!region.CompressTop || region.CompressBottom != isRegionLast)
                {
                    Diagram.UpdateValue(region, new[] { nameof(Region.CompressTop), nameof(Region.CompressBottom) }, new object[] { true, isRegionLast });
                }
            }
        }

        protected virtual void SetCompressibilityOfRegions()
        {
            if (HasRegions)
            {
                for (Region? cur = FirstRegion; cur != null; cur = cur.Next)
                {
                    SetCompressibility(cur);
                }
            }
        }

        protected virtual void UnBuildChain(Region region)
        {
            // The shape's ends are moved past the region before its own links are broken, so Next
            // and Prev are still readable here. Indexes and compression are recomputed once the
            // chain closes over the region.
            if (FirstRegion == region)
                Diagram.UpdateValue(this, nameof(FirstRegionID), region.Next?.ID);
            if (LastRegion == region)
                Diagram.UpdateValue(this, nameof(LastRegionID), region.Prev?.ID);
            region.BreakLink();
            UpdateRegionIndex();
            SetCompressibilityOfRegions();
        }
        #endregion 区域

        #region 文本
        /// <summary>
        /// 返回周围多边形可放置所有文本的左边界
        /// </summary>
        /// <returns>合适的左边界坐标</returns>
        protected double GetOptimalLeftOfTexts()
        {
            // GetOptimalAllTextWidth returns a Size; its Width is used here and its Height by the
            // top and bottom variants. Example: Right 300, text width 120 gives 180.
            // DefaultOptimalLeft is 240, and the smaller value, 180, is returned.
            var len = Right - GetOptimalAllTextWidth().Width;
            return Math.Min(len, DefaultOptimalLeft);
        }

        /// <summary>
        /// 返回周围多边形可放置所有文本的右边界
        /// </summary>
        /// <returns>合适的右边界坐标</returns>
        protected double GetOptimalRightOfTexts()
        {
            // Example: Left 0, text width 40 gives 40. DefaultOptimalRight is 60, and the larger
            // value, 60, is returned, so MinWidth is kept.
            var len = Left + GetOptimalAllTextWidth().Width;
            return Math.Max(len, DefaultOptimalRight);
        }

        /// <summary>
        /// 返回周围多边形可放置所有文本的上边界
        /// </summary>
        /// <returns>合适的上边界坐标</returns>
        protected double GetOptimalTopOfTexts()
        {
            // The smaller of the text-derived top and the MinHeight-derived top is returned, so
            // the height never drops below MinHeight.
            var len = Bottom - GetOptimalAllTextWidth().Height;
            return Math.Min(len, DefaultOptimalTop);
        }

        /// <summary>
        /// 返回周围多边形可放置所有文本的下边界
        /// </summary>
        /// <returns>合适的下边界坐标</returns>
        protected double GetOptimalBottomOfTexts()
        {
            // The larger of the text-derived bottom and DefaultOptimalBottom is returned, so text
            // height and MinHeight both hold.
            var len = Top + GetOptimalAllTextWidth().Height;
            return Math.Max(len, DefaultOptimalBottom);
        }

        protected virtual Avalonia.Size GetOptimalAllTextWidth()
        {
            return GetMainPartOptimalSize();
        }
        #endregion 文本

        #region 调整
        public override Avalonia.Point CorrectMovedDeltaPoint(IDiagram dgm, Core.Common.MovedElement movElem, Avalonia.Point deltaPoint)
        {
            // Deltas on other hit types, and empty deltas, go to the base. Border-point drags,
            // including moves with no hit-test result, are clamped here.
            if ((movElem.HitTest != null && movElem.HitTest.Code != Core.Common.HitTestCode.BorderPoint) || deltaPoint.IsEmpty())
                return base.CorrectMovedDeltaPoint(dgm, movElem, deltaPoint);
            else
                return MovingBorderPoint(movElem, deltaPoint);
        }

        protected virtual Avalonia.Point MovingBorderPoint(Core.Common.MovedElement movElem, Avalonia.Point deltaPoint)
        {
            // Each axis is clamped on its own, and a zero component is passed through unchanged.
            double deltaX = deltaPoint.X;
            double deltaY = deltaPoint.Y;
            if (deltaX != 0)
                deltaX = MovingBorderPointHorizontally(movElem, deltaX);
            if (deltaY != 0)
                deltaY = MovingBorderPointVertically(movElem, deltaY);
            return new Avalonia.Point(deltaX, deltaY);
        }

        protected virtual double MovingBorderPointHorizontally(Core.Common.MovedElement movElem, double deltaX)
        {
            double x = movElem.GetOriginalX();
            int index = movElem.MovedPoints[0].Index;
            // Corners 0 and 3 are on the left. Only a rightward, shrinking move is limited, to the
            // smaller of the regions' and the text's optimal left. Example: x 100, delta 80, limit
            // 150 gives delta 50. Growing moves are not clamped.
            if (deltaX > 0 && (index == 0 || index == 3))
            {
                //最终的左边界为p1.X + deltaX
                double optLeftOfRegion = GetOptimalLeftOfRegions();
                double optLeftOfText = GetOptimalLeftOfTexts();
                var len = Math.Min(optLeftOfRegion, optLeftOfText);
                if (len < x + deltaX)
                    deltaX = len - x;
            }
            else if (deltaX < 0 && (index == 1 || index == 2))
            {
                //最终的右边界为p1.X + deltaX
                double optRightOfRegion = GetOptimalRightOfRegions();
                double optRightOfText = GetOptimalRightOfTexts();
                var len = Math.Max(optRightOfRegion, optRightOfText);
                if (len > x + deltaX)
                    deltaX = len - x;
            }
            return deltaX;
        }

        protected virtual double MovingBorderPointVertically(Core.Common.MovedElement movElem, double deltaY)
        {
            int index = movElem.MovedPoints[0].Index;
            if (deltaY > 0 && (index == 0 || index == 1))
            {
                //最终的上边界为p1.Y + deltaY
                double maxHeight;
                // When regions exist, the room for moving the top down is the first region's spare
                // height, not the main text's. Example: first region Top 140, OptimalTop 160,
                // requested 35 gives 20.
                if (FirstRegion != null)
                    maxHeight = FirstRegion.OptimalTop - FirstRegion.Top;
                else
                    maxHeight = GetOptimalTopOfTexts() - Top;
                if (deltaY > maxHeight)
                    deltaY = maxHeight;
            }
            else if (deltaY < 0 && (index == 2 || index == 3))
            {
                //最终的下边界为p1.Y + deltaY
                double maxHeight;
                // maxHeight is zero or negative here. Example: last region Bottom 220,
                // OptimalBottom 190 gives −30, so a requested −50 becomes −30.
                if (LastRegion != null)
                    maxHeight = LastRegion.OptimalBottom - LastRegion.Bottom;
                else
                    maxHeight = GetOptimalBottomOfTexts() - Bottom;
                if (deltaY < maxHeight)
                    deltaY = maxHeight;
            }
            return deltaY;
        }

        public override void MoveComplete(MovedElement movElem)
        {
            if (HasRegions && movElem.HitTest != null && movElem.HitTest.Code == HitTestCode.BorderPoint)
            {
                int index = movElem.MovedPoints[0].Index;
                // The change is measured on the dragged corner only, as new position minus
                // original position.
                Avalonia.Point delta = movElem.NewPoints[index] - movElem.OrignalPoints[index];
                if (!delta.IsEmpty())
                {
                    // Bottom corners resize the last region and top corners resize the first
                    // region, so the stack absorbs the outline change at the dragged edge.
                    if (index == 2 || index == 3)
                    {
                        if (LastRegion != null)
                            ModifyRegion(LastRegion, delta, index);
                    }
                    else
                    {
                        if (FirstRegion != null)
                            ModifyRegion(FirstRegion, delta, index);
                    }
                    // After one region is resized, all regions are restacked from the new top and
                    // width.
                    UpdateRegionBorderPoints();
                    // A left-edge drag shifts each region's attached elements back by the
                    // horizontal delta, and a top-edge drag does the same vertically for the first
                    // region only.
                    if (index == 0 || index == 3)
                        RelocateAttachedElements(movElem, true, -1 * delta.X);
                    if (index == 0 || index == 1)
                        FirstRegion?.MoveAttachedElements(movElem, false, -1 * delta.Y, true);
                }
            }
        }

        /// <summary>
        /// 调整区域
        /// </summary>
        /// <param name="region">区域</param>
        /// <param name="deltaPt">指定点的偏移量</param>
        /// <param name="index">发生变化的点的索引</param>
        private void ModifyRegion(Region region, Avalonia.Point deltaPt, int index)
        {
            double deltaX = deltaPt.X;
            double deltaY = deltaPt.Y;
            // Moving a left or top corner outward gives a negative delta. It is negated so the
            // region's right side or bottom grows by the same amount. Example: top dragged up by
            // 10 makes the region 10 taller; restacking from the raised top then keeps its bottom
            // where it was.
            if (index == 0 || index == 3)
                deltaX = -deltaX;
            if (index == 0 || index == 1)
                deltaY = -deltaY;
            var pts = region.GetScenePos(false);
            // Only corners 1, 2 and 3 of the region change; corner 0 stays put, and the restack
            // that follows sets the final position.
            if ((LastRegion == region && (index == 2 || index == 3))
                || (FirstRegion == region && (index == 0 || index == 1)))//修改左右边界和上边界或下边界
            {
                pts[1] = pts[1].WithX(pts[1].X + deltaX);
                pts[2] = pts[2].WithX(pts[2].X + deltaX);
                pts[2] = pts[2].WithY(pts[2].Y + deltaY);
                pts[3] = pts[3].WithY(pts[3].Y + deltaY);
                Diagram.UpdateBorderPoints(region, pts);
            }
        }
        #endregion 调整

        public override Avalonia.Size GetOptimalSize(Core.Common.OptimalSizeType type = Core.Common.OptimalSizeType.Default, double cwidth = 0)
        {
            // The size spans from Left and Top to the optimal right and bottom. The type and
            // cwidth arguments are not used here.
            double x = GetOptimalRight();
            double y = GetOptimalBottom();
            return new Avalonia.Size(x - Left, y - Top);
        }

        /// <summary>
        /// 已经获取到合适大小
        /// </summary>
        protected override void SetOptimalSizeComplete()
        {
            // Snaps the last region's bottom corners to the shape's Bottom. Its right-side X
            // values are overwritten, but the UpdateRegionBorderPoints call that follows
            // recomputes each rectangle from Left and Size.Width, keeping the new height.
            if (LastRegion != null)
            {
                double y = Bottom;
                double left = Left;
                var pts = LastRegion.GetScenePos(false);
                if (pts[2].Y != y)
                {
                    pts[1] = pts[1].WithX(left);
                    pts[2] = pts[2].WithX(left);
                    pts[2] = pts[2].WithY(y);
                    pts[3] = pts[3].WithY(y);
                    Diagram.UpdateBorderPoints(LastRegion, pts);
                }
                UpdateRegionBorderPoints();
            }
        }

        public override void LoadCompleted(IDiagram dgm)
        {
            base.LoadCompleted(dgm);
        }

        protected override void DrawShape(DrawingContext graphics,  IDiagram dgm, Avalonia.Point[] screenPs)
        {
            base.DrawShape(graphics, dgm, screenPs);
            // Corner radii are reassigned on every draw, so the rounded bottom follows whichever
            // region is currently last.
            UpdateCornerRadiusOrRegions();
        }

        protected virtual void UpdateCornerRadiusOrRegions()
        {
            if (LastRegion != null)
            {
                // The tail takes the shape's radius, and the region just above it gets 0, so only
                // one region draws a rounded bottom.
                LastRegion.CornerRadiusBottom = CornerRadius;
                if (LastRegion.Prev != null)
                    LastRegion.Prev.CornerRadiusBottom = 0;
            }
        }

        protected override void OnTextChanged(string? oldText, string? newText)
        {
            // Any pending text held in m_newText is discarded once a real text change arrives.
            m_hasNewText = false;
            m_newText = null;
            base.OnTextChanged(oldText, newText);
        }

        public override HitTest? OnHitTest(IDiagram dgm, Avalonia.Point scenePt, MouseState state)
        {
            // The shape's own hit test always runs. A region that reports a hit, taken in chain
            // order, takes priority over it; otherwise the shape's result is returned.
            HitTest? hit = base.OnHitTest(dgm, scenePt, state);
            for (Region? cur = FirstRegion; cur != null; cur = cur.Next)
            {
                HitTest? rgnHit = cur.OnHitTest(dgm, scenePt, state);
                if (rgnHit != null)
                {
                    return rgnHit;
                }
            }
            return hit;
        }

        protected virtual double GetOptimalBottom()
        {
            // With regions, the last region's optimal bottom bounds the shape; without them, the
            // main text does.
            if (HasRegions)
                return GetOptimalBottomOfRegions();
            else
                return GetOptimalBottomOfTexts();
        }

        protected virtual double GetOptimalRight()
        {
            double right = GetOptimalRightOfRegions();
            double rightOfTexts = GetOptimalRightOfTexts();
            // DefaultOptimalRight is repeated here even though GetOptimalRightOfTexts already
            // applies it; the largest of the three values is used.
            return CommonUtils.Max(DefaultOptimalRight, right, rightOfTexts);
        }

        /// <summary>
        /// 粘贴元素调用
        /// </summary>
        public override void PastedElement(IDiagram dgm)
        {
            // After pasting, the head and tail IDs are rebuilt from the attached regions, ordered
            // by ElementYComparer. The regions' own links are not touched here.
            var regions = GetAttrachedRegions();
            if (regions != null && regions.Count > 0)
            {
                regions.Sort(new ElementYComparer());
                Diagram.UpdateValue(this, nameof(FirstRegionID), regions[0].ID);
                Diagram.UpdateValue(this, nameof(LastRegionID), regions[regions.Count - 1].ID);
            }
        }

        public override void OnStereotypeVisTypeChanged(StereotypeVisibleStyle type)
        {
            base.OnStereotypeVisTypeChanged(type);
            // GetTopOfFirstRegion depends on the main part's optimal size, so the regions are
            // restacked after the base handles the change.
            UpdateRegionBorderPoints();
        }

        public override void OnStereotypeNameChanged(string[]? oldNames, string[]? newNames)
        {
            base.OnStereotypeNameChanged(oldNames, newNames);
            UpdateRegionBorderPoints();
        }

        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            entities.ReadValueFrom("cascadedCompression", ed =>
            {
                if (bool.TryParse(ed.Value, out bool value))
                    CascadedCompression = value;
            }, !isTemplate);
            // The IDs go straight into the backing fields. The Region objects are then resolved on
            // first access to FirstRegion or LastRegion, once Diagram is set.
            m_firstRegionID = entities.ReadString("firstRegionID", isTemplate);
            m_lastRegionID = entities.ReadString("lastRegionID", isTemplate);
        }

        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            entities.Write("cascadedCompression", CascadedCompression);
            // Empty IDs are not written, so a shape with no regions saves no head or tail entries;
            // cascadedCompression is written in every case.
            if (!string.IsNullOrEmpty(m_firstRegionID))
                entities.Add(new EntityDefinition("firstRegionID", m_firstRegionID));
            if (!string.IsNullOrEmpty(m_lastRegionID))
                entities.Add(new EntityDefinition("lastRegionID", m_lastRegionID));
        }

        public void ResetBorderAndRegionBorder()
        {
            // The regions are restacked first, because UpdateBorderPoints compares the shape's
            // Bottom with the tail's new bottom.
            UpdateRegionBorderPoints();
            UpdateBorderPoints();
        }

        /// <summary>
        /// Repeats AddRegion's layout steps without linking the chain or opening a command set, and
        /// obeys the same "DynCreateNode" condition.
        /// </summary>
        public virtual void UpdateHeightAndRegions()
        {
            UpdateTheFirstRegionHeight();
            FirstRegion?.ShowBorder(ShowBorderOfFirstRegion);
            if (Diagram.GetValue("DynCreateNode") == null)
            {
                UpdateRegionBorderPoints();
                UpdateBorderPoints();
            }
        }

        public override List<IShape> GetDragPointControlRangeElements()
        {
            var attach = GetAttachAllElement();
            var selRgn = GetAttachElement();
            // When both lookups return the same number of elements, the direct attachments are
            // returned. Otherwise, the elements found only by GetAttachAllElement are returned.
            if (attach.Count == selRgn.Count)
            {
                return selRgn;
            }
            else
            {
                return attach.Except(selRgn).ToList();
            }
        }

        /// <summary>
        /// Passed to the head region's ShowBorder after each add or remove, and in
        /// UpdateHeightAndRegions.
        /// </summary>
        protected abstract bool ShowBorderOfFirstRegion { get; }
    }
}
