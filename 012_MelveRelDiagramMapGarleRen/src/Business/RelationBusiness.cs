/*
 * Builds and maintains a left-to-right relation tree on an IDiagram from a RelationItem hierarchy.
 * CreateRelationLayout flattens the tree into m_list with levels, creates one node per item and a
 * line from each item to its parent, runs the tree layouter, styles the top tiers, hides deep
 * levels and places a legend. Later calls act either on m_list (level visibility, text-cut
 * realignment) or on diagram elements found through BusinessID paths (delete, show, expand).
 * Expanding a node asks the GetChildNRelationItems handler for child items, places them beside the
 * node and lays the diagram out again. m_list, m_legend, m_lineTypes and the cut-text and level
 * settings are shared across these calls, so AddRelationType should run before a layout is
 * created.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;

using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.DiagramMap.Core.Algorithm.Layout;

using MelveRel.DiagramMap.GarleRen.Element.Relation;
using System.Dynamic;

namespace MelveRel.DiagramMap.GarleRen.Business
{
    /// <summary>
    /// Each instance serves one diagram; every RelationNode it creates gets a back-reference
    /// through m_business, which lets node-side actions reach this class.
    /// </summary>
    public class RelationBusiness
    {
        /// <summary>
        /// All creation, removal and lookup go through this diagram; GetMaxTextLengthItem casts it
        /// to Diagram, so that path needs the concrete type.
        /// </summary>
        private IDiagram m_dgm;
        /// <summary>
        /// Reused by CreateRelationLayout only; expanding a node builds a fresh layouter in Layout
        /// instead.
        /// </summary>
        private TreeLayouter m_layer = null;

        /// <summary>
        /// Line styles looked up by PatternID when lines are created, and the default content of
        /// the legend.
        /// </summary>
        private List<RelationLinePattern> m_lineTypes = new List<RelationLinePattern>();
        /// <summary>
        /// The layouter's Space is m_otherHorInterval, so the first two gaps are applied as extra
        /// shifts beyond it, e.g. 120 - 40 = 80 for the root.
        /// </summary>
        private int m_firstHorInterval = 120;        //第一层和第二层的水平间隔
        private int m_secondHorInterval = 80;       //第二层和第三层的水平间隔
        private int m_otherHorInterval = 40;        //其他各层之间的水平间隔          
        private int m_verHeight = 40;               //每个节点之间的垂直高度  

        /// <summary>
        /// Wanted legend visibility, applied again at the end of every AddRelationLegend call.
        /// </summary>
        private bool m_visibleLegend = true;
        private bool m_cutText = false;

        /// <summary>
        /// Compared against RelationItem.Level, where the root is level 0.
        /// </summary>
        private int m_levelCount = 0;                       //显示的层数，如果等于0表示显示所有层 

        /// <summary>
        /// Kept across rebuilds: CreateRelationLayout removes every element except this one.
        /// </summary>
        private RelationLegend m_legend = null;
        /// <summary>
        /// Flattened tree from the last CreateRelationLayout call; index 0 is always the root.
        /// </summary>
        private List<RelationItem> m_list = new List<RelationItem>();

        /// <summary>
        /// Raised from OpenOrCloseNode with the node and whether it is being expanded.
        /// </summary>
        public event Action<RelationNode, bool> OpenOrCloseNodeEventHandle;
        /// <summary>
        /// Only consulted on expand; with no handler attached, expanding creates nothing.
        /// </summary>
        public event Func<RelationNode, RelationItem[]> GetChildNRelationItems;     //等节点打开时，外部加载子节点对象

        public RelationBusiness(IDiagram dgm)
        {
            m_dgm = dgm;
            // Children are placed to the right of their parent, with m_otherHorInterval as the
            // gap.
            m_layer = new TreeLayouter(dgm, LayoutDirectionType.LeftToRight);
            m_layer.Space = m_otherHorInterval;
        }

        //从后台读入关系类型数据
        public void AddRelationType(RelationLinePattern[] styles)
        {
            // Replaces rather than appends, so the legend and any later lines only see the most
            // recent set.
            m_lineTypes.Clear();
            m_lineTypes.AddRange(styles);
        }

        /// <summary>
        /// Order matters: nodes must exist before lines (lines look up item.Node), layout must run
        /// before styling and level hiding, and the legend is placed last so it can sit right of
        /// the laid-out nodes.
        /// </summary>
        public void CreateRelationLayout(RelationItem rootNode, int levelCount = 0, bool cutText = false, bool visibleLegend = true)
        {
            m_levelCount = levelCount;
            m_cutText = cutText;
            m_visibleLegend = visibleLegend;

            m_dgm.BeginCommandSet();
            // The legend is excluded so its position and created state survive the rebuild.
            m_dgm.RemoveElement(false, m_dgm.GetAllElement(false).Where(s => s != m_legend).ToArray());

            m_list.Clear();
            m_list.Add(rootNode);
            // The caller adds the root; FillRelationNode appends all descendants and sets each
            // Level.
            FillRelationNode(rootNode, 0, m_list);                  //首先给list赋值

            CreateRelationNode(m_list);
            CreateRelationLine(m_list);
            // The legend stays hidden through layout and is shown again by AddRelationLegend
            // below.
            if (m_legend != null) m_legend.Visible = false;

            if (m_layer != null) m_layer.Layout();
            SetNodeStyle1(m_list);
            // A level count of 0 means no call, so every node keeps the visibility it was created
            // with.
            if (m_levelCount != 0) SetVisibleLevel(m_levelCount);

            m_dgm.EndCommandSet();

            // Runs after EndCommandSet with expand false, so an existing legend keeps its place
            // and only a new one is positioned.
            AddRelationLegend(false);
        }

        //对RelationItem的list属性赋值  
        private void FillRelationNode(RelationItem item, int currLevel, List<RelationItem> list)
        {
            //这个过程中可以存储层级
            item.Level = currLevel;

            if (item.Items.Count > 0)
            {
                list.AddRange(item.Items);

                int level = currLevel + 1;
                foreach (var s in item.Items)
                {
                    FillRelationNode(s, level, list);
                }
            }
        }

        //创建关系节点        
        private void CreateRelationNode(List<RelationItem> nodes)
        {
            // Every node starts at the same point; the layouter moves them to their real positions
            // afterwards.
            int x = 50;
            int y = 12;

            foreach (var s in nodes)
            {
                CreateRelationNode(s, x, y);
            }
        }

        /// <summary>
        /// Returns null, leaving item.Node unchanged, when the diagram does not return a
        /// RelationNode as the first created element.
        /// </summary>
        private RelationNode CreateRelationNode(RelationItem item, double x, double y)
        {
            ShapeCreatingParam creatingParam = new ShapeCreatingParam(item.ID, item.Name, item.Text, typeof(RelationNode), new Point(x, y));
            // IconID and BusinessID are only passed when present, so shapes without them keep the
            // shape type's own defaults.
            if (item.ImageID != null) creatingParam.InitProperty.Add("IconID", item.ImageID);
            if (item.BusinessID != null) creatingParam.InitProperty.Add("BusinessID", item.BusinessID);

            var elements = m_dgm.CreateShapeElementNoCommand(creatingParam);
            if (elements.Length > 0 && elements[0] is RelationNode element)
            {
                // This link is what CreateRelationLine, SetNodeStyle1 and SetVisibleLevel later
                // use to reach the shape.
                item.Node = element;
                if (m_cutText)
                {
                    // Cutting is only applied when enabled; SetTextLength can switch it later for
                    // all nodes.
                    element.SetTextLengthAndMoveCascadeElement(m_cutText);
                }

                var relationNode = elements[0] as RelationNode;
                if (relationNode != null)
                {
                    // ExistChildNode is copied from the item, so a node can report children that
                    // have not been loaded yet.
                    relationNode.m_business = this;
                    relationNode.ExistChildNode = item.ExistChildNode;
                }

                return relationNode;
            }

            return null;
        }

        //创建关系节点的连线  
        private void CreateRelationLine(List<RelationItem> nodes)
        {
            foreach (RelationItem item in nodes)
            {
                // The root normally has no line description and is skipped here.
                if (item.LineDescribe == null || string.IsNullOrEmpty(item.LineDescribe.PBusinessID)) continue;     //没有连线信息

                RelationNode[] currList = null;
                // Level 0 items may match any node; deeper items only match nodes one level above
                // them.
                if (item.Level == 0)
                {
                    currList = (from s in nodes select s.Node).ToArray();
                }
                else
                {
                    currList = (from s in nodes where s.Level == (item.Level - 1) select s.Node).ToArray();
                }

                // A match needs both the BusinessID and item.Owner's ID to equal the node's, so an
                // item without Owner gets no line.
                var targetShape = currList.FirstOrDefault(s => s != null && s.BusinessID != null && s.BusinessID == item.LineDescribe.PBusinessID && item.Owner != null && item.Owner.ID == s.ID);
                if (targetShape == null) continue;
                var srcShape = item.Node;
                if (srcShape == null) return;

                LineCreatingParam creatingParam1 = new LineCreatingParam(null, item.LineDescribe.Name, item.LineDescribe.Text, typeof(RelationLine), targetShape.ID, srcShape.ID);

                IElement[] elements1 = m_dgm.CreateLineElementNoCommand(creatingParam1);
                if (elements1.Length > 0 && elements1[0] is LineMeta element1)
                {
                    // Line captions are always hidden in this view.
                    element1.TextMeta.Visible = false;

                    // Without a matching pattern the line keeps its default look and stays
                    // movable.
                    var linetype = m_lineTypes.FirstOrDefault(s => s.PatternID == item.LineDescribe.PatternID);
                    if (linetype != null)
                    {
                        element1.LinePattern.LineColor = linetype.LineColor;
                        element1.LinePattern.LineWidth = linetype.LineWidth;
                        element1.LinePattern.DashStyle = CommonFun.GetLineDashStyle(linetype.DashStyle);
                        element1.StartCap.CapType = linetype.StartCapType;
                        element1.EndCap.CapType = linetype.EndCapType;
                        element1.AllowMove = false;
                        element1.AllowPointMove = false;
                    }
                }
            }
        }

        //设置第一层和第二节点的样式
        private void SetNodeStyle1(List<RelationItem> list)
        {
            // m_list always starts with the root here because CreateRelationLayout adds it first.
            var root = list[0].Node;
            if (root == null) return;

            root.FillPattern.FillColor1 = Color.FromRgb(0x77, 0x77, 0x77);
            root.FillPattern.FillColor2 = Color.FromRgb(0x77, 0x77, 0x77);
            root.BorderPattern.LineColor = Color.FromRgb(0x33, 0x33, 0x33);
            root.BorderPattern.LineWidth = 2;
            root.TextMeta.FontPattern.FontColor = Color.FromRgb(0xff, 0xff, 0xff);
            root.TextMeta.FontPattern.FontStyle = FontStyle.Normal;
            root.CornerRadius = 4;

            // Selection is by parent business ID, not by Level, so any item pointing at the root's
            // BusinessID gets this style.
            foreach (var item in list.Where(s => s.LineDescribe != null && s.LineDescribe.PBusinessID == list[0].BusinessID))      //第1层下的节点
            {
                if (item.Node != null)
                {
                    item.Node.FillPattern.FillColor1 = Color.FromRgb(0xcc, 0xcc, 0xcc);
                    item.Node.FillPattern.FillColor2 = Color.FromRgb(0xcc, 0xcc, 0xcc);
                    item.Node.BorderPattern.LineColor = Color.FromRgb(0x33, 0x33, 0x33);
                    item.Node.BorderPattern.LineWidth = 1;
                    item.Node.TextMeta.FontPattern.FontColor = Color.FromRgb(0x33, 0x33, 0x33);
                    item.Node.TextMeta.FontPattern.FontStyle = FontStyle.Normal;
                    item.Node.CornerRadius = 3;
                }
            }

            foreach (var item in list.Where(s => s.LineDescribe != null && s.LineDescribe.PBusinessID != list[0].BusinessID && !string.IsNullOrEmpty(s.LineDescribe.PBusinessID)))    //id或name不匹配的节点
            {
                if (item.Node != null)
                {
                    item.Node.FillPattern.FillColor1 = Color.FromRgb(0xef, 0xef, 0xef);
                    item.Node.FillPattern.FillColor2 = Color.FromRgb(0xef, 0xef, 0xef);
                    item.Node.BorderPattern.LineColor = Color.FromRgb(0x97, 0x97, 0x97);
                    item.Node.BorderPattern.LineWidth = 1;
                    item.Node.TextMeta.FontPattern.FontColor = Color.FromRgb(0x33, 0x33, 0x33);
                    item.Node.TextMeta.FontPattern.FontStyle = FontStyle.Normal;
                    item.Node.CornerRadius = 2;
                }
            }
        }

        //添加图例
        public void AddRelationLegend(bool expand = true)
        {
            // Uses the pattern set from AddRelationType.
            AddRelationLegend(m_lineTypes, expand);
        }

        //添加图例
        public void AddRelationLegend(List<RelationLinePattern> lineTypes, bool expand = true)
        {
            // The legend itself is left out so it does not widen the bounding box it is placed
            // against.
            var elements = m_dgm.GetAllElement(false).Where(s => s is ShapeMeta && !(s is RelationLegend)).ToArray();
            if (m_legend == null)
            {
                var rect = CommonFun.GetRect(elements);
                // With no shapes the legend is created at the display width instead of beside the
                // content.
                double x = (rect == ExtendClass.EmptyRect) ? m_dgm.DisplayWidth : rect.Right + 150;

                // Created through CreateShapeElement, not the NoCommand variant used for nodes and
                // lines.
                var legends = m_dgm.CreateShapeElement(new ShapeCreatingParam(null, null, null, typeof(RelationLegend), new Point(x, 20)));
                if (legends != null && legends.Length > 0)
                {
                    m_legend = (RelationLegend)legends[0];
                    var scenepos = m_legend.GetScenePos(false);
                    var pt = new Avalonia.Point(rect.Right + 50, 15);
                    // Moves by the offset from the legend's first scene point to (rect.Right + 50,
                    // 15).
                    m_legend.MoveElement(pt.X - scenepos[0].X, pt.Y - scenepos[0].Y);
                }
            }
            else m_legend.Visible = true;

            // Creation can yield no element, in which case nothing more is done.
            if (m_legend == null) return;

            m_legend.AddLinePatterns(m_dgm, lineTypes.ToArray());

            if (expand)      //右侧展开
            {
                double legendWidth = m_legend.Size.Width;

                double x = 0;
                if (elements.IsNotEmpty())
                {
                    var rect = CommonFun.GetRect(elements);
                    x = rect.Right + 150;
                }

                m_legend.SetLocation(new Point(x, 10));

            }

            // Applied last so a legend just created or shown above still honours SetLegendVisible.
            if (m_legend.Visible != m_visibleLegend) m_legend.Visible = m_visibleLegend;
        }

        //设置第一层和第二层节点的间距
        private void SetFirstAndTreeNodeInterval(List<RelationItem> list)
        {
            //第1个根节点的横坐标从0开始
            var rootNode = list[0].Node;
            if (rootNode == null) return;

            rootNode.MoveCascadeElementX(m_firstHorInterval - m_otherHorInterval);

            //第2个根节点
            foreach (var node in list[0].Items)
            {
                node.Node?.MoveCascadeElementX(m_secondHorInterval - m_otherHorInterval);
            }

            List<IElement> elements = new List<IElement>();
            rootNode.GetAllChildCascadeElement(elements);
        }

        //设置连线的原子点坐标
        private void SetLineKeyPoint()
        {

        }

        //设置第2层及以下的效果            
        private void SetSecordNodeInterval(bool cutText)
        {
            if (m_list == null) return;

            if (cutText)
            {
                SetSecordNodeIntervalWhenIsCutText();
            }
            else
            {
                SetSecordNodeIntervalWhenNotCutText();
            }
        }

        //设置第2层及以下的效果，headText属性为true
        private void SetSecordNodeIntervalWhenIsCutText()
        {
            var levelOneItems = m_list.Where(s => s.Level == 1);
            foreach (var item in levelOneItems)
            {
                if (item.Items.Count > 0 && item.Node != null)
                {
                    RelationNode curShape = item.Node;
                    RelationNode nextShape = item.Items[0].Node;

                    if (curShape != null && nextShape != null)
                    {
                        Point[] curPts = curShape.GetScenePos();
                        Point[] nextPts = nextShape.GetScenePos();

                        if (nextPts[0].X - curPts[1].X != m_secondHorInterval)
                        {
                            double x = m_secondHorInterval - (nextPts[0].X - curPts[1].X);
                            item.Node.MoveCascadeElementX(x);
                        }
                    }
                }
            }
        }

        //设置第2层及以下的效果                  
        private void SetSecordNodeIntervalWhenNotCutText()
        {

            //某一个串列过长，会影响其他串列
            RelationItem standardItem = GetMaxTextLengthItem(m_list, 1);
            if (standardItem != null && standardItem.Node != null)
            {
                var otherLevelOneItems = m_list.Where(s => s.Level == 1 && s != standardItem);
                if (otherLevelOneItems.Count() > 0)
                {
                    Point[] curPts = standardItem.Node.GetScenePos();

                    foreach (var item in otherLevelOneItems)
                    {
                        if (item.Node != null)
                        {
                            Point[] nextPts = item.Node.GetScenePos();

                            double x = (curPts[1].X) - (nextPts[1].X);
                            item.Node.MoveCascadeElementX(x);
                        }
                    }
                }
            }
        }

        //获取宽度最大的节点信息  
        private RelationItem GetMaxTextLengthItem(List<RelationItem> list, int level)
        {
            var diagram = (Diagram)m_dgm;
            if (diagram.Canvas == null) return null;
            var fontpattern = diagram.Canvas.TextMeta.FontPattern;

            double width = 0;
            RelationItem item = null;
            foreach (var node in list.Where(s => s.Level == level))
            {
                if (node != null && !string.IsNullOrEmpty(node.Text))
                {
                    var size = m_dgm.MeasureString(node.Text, fontpattern);
                    if (width < size.Width)
                    {
                        width = size.Width;
                        item = node;
                    }
                }
            }

            return item;
        }

        //设置线条的边点，使得同一个source点出发的线条都在一起  
        private void SetLineBorderPoint(List<RelationNode> list)
        {
            foreach (var item in list)
            {
                var curPts = item.GetScenePos();
                var absY = (curPts[1].Y + curPts[2].Y) / 2;

                var lines = (item as BaseElement).GetLineWhenIsSrcElement();
                foreach (var line in lines)
                {
                    var target = line.GetTargetElement();
                    if (target != null)
                    {
                        var tagtPts = target.GetScenePos();
                        var absX = (curPts[1].X + tagtPts[0].X) / 2;
                        var absY1 = (tagtPts[0].Y + tagtPts[3].Y) / 2;

                        Avalonia.Point pt1 = new Avalonia.Point(absX, absY);
                        Avalonia.Point pt2 = new Avalonia.Point(absX, absY1);
                        m_dgm.UpdateBorderPoints(line, new Avalonia.Point[] { pt1, pt2 });
                    }
                }
            }
        }

        //设置图例是否可见
        public void SetLegendVisible(bool visible)
        {
            m_visibleLegend = visible;

            var elements = m_dgm.GetAllElement<RelationLegend>(false);
            if (elements.Count > 0)
            {
                m_dgm.UpdateValue(elements[0], "Visible", visible, false);
            }
        }

        //设置显示节点的可见性，如果layerCount=0, 就显示所有层的节点
        public void SetVisibleLevel(int levelCount)
        {
            m_levelCount = levelCount;

            if (m_list != null)
            {
                m_dgm.BeginCommandSet();

                foreach (var item in m_list)
                {
                    bool visible = item.Level <= levelCount ? true : false;
                    // Visible is only written when it changes.
                    if (item.Node != null && item.Node.Visible != visible)
                    {
                        item.Node.Visible = visible;
                    }
                }

                m_dgm.EndCommandSet();

                m_dgm.Invalidate();
            }
        }

        //设置节点的字符长度是否需要裁剪
        public void SetTextLength(bool cutText)
        {
            m_cutText = cutText;

            m_dgm.BeginCommandSet();

            var nodes = m_dgm.GetAllElement<RelationNode>(false);
            foreach (var node in nodes)
            {
                node.SetTextLengthAndMoveCascadeElement(cutText);
            }
            SetSecordNodeInterval(cutText);                             //当设置字符裁剪属性以后，节点的宽度就不一样了，需要重新计算横坐标距离    

            m_dgm.EndCommandSet();
        }

        //删除节点
        public void DeleteNode(bool triggerBusiness)
        {
            if (m_dgm.Selections != null && m_dgm.Selections.Length > 0)
            {
                List<IElement> elements = new List<IElement>();
                foreach (RelationNode node in m_dgm.Selections.Where(s => s is RelationNode))
                {
                    node.GetAllChildCascadeElement(elements);
                    elements.Add(node);

                    //同级节点的子节点是否删除完，改变这些节点中子节点标志
                    SetExistChildNodeMarkWhenDeletingNode(node);
                }

                // Distinct drops duplicates when both a node and one of its descendants are
                // selected.
                m_dgm.RemoveElement(triggerBusiness, elements.Distinct().ToArray());
            }
        }

        #region 根据节点名字来查找节点

        //根据节点名字路径来删除对象
        public void DeleteNode(string[] businessIDs, bool triggerBusiness)
        {
            if (businessIDs.IsNotEmpty())
            {
                var lastNode = FillLastRelationNode(businessIDs);
                if (lastNode != null)
                    DeleteNode(lastNode, triggerBusiness);
            }

        }

        private void DeleteNode(IElement ele, bool triggerBusiness)
        {
            if (ele is RelationNode node)
            {
                List<IElement> elements = new List<IElement>();
                node.GetAllChildCascadeElement(elements);
                elements.Add(node);

                //同级节点的子节点是否删除完，改变这些节点中子节点标志
                SetExistChildNodeMarkWhenDeletingNode(node);

                m_dgm.RemoveElement(triggerBusiness, elements.Distinct().ToArray());
            }
        }

        #endregion

        #region 辅助函数

        //遍历业务属性的子节点      
        private void FillRelationNode(RelationItem item, List<RelationItem> list)
        {
            if (item.Items.Count > 0)
            {
                list.AddRange(item.Items);

                foreach (var s in item.Items)
                {
                    FillRelationNode(s, list);
                }
            }
        }

        //打开或者关闭节点
        internal void OpenOrCloseNode(RelationNode node, bool isExpand, bool operOpenOrCloseEvent)
        {
            if (node != null)
            {
                if (isExpand)
                {
                    if (GetChildNRelationItems != null)
                    {
                        //获得节点的所有子节点
                        var chldItems = GetChildNRelationItems(node);
                        CreateChildNodes(node, chldItems);          //创建子节点
                    }
                }

                if (operOpenOrCloseEvent && OpenOrCloseNodeEventHandle != null)
                {
                    OpenOrCloseNodeEventHandle(node, isExpand);
                }
            }
        }

        //获得节点的完整路径
        public string[] GetBusinessIDS(RelationNode node)
        {
            List<string> list = new List<string>();
            if (node.BusinessID != null) list.Add(node.BusinessID);

            var curline = (node as BaseElement).GetLineWhenIsTrgElement();       //找到当前节点的普通连线
            while (curline.Count == 1)
            {
                var shape = curline[0].GetSourceElement() as IShape;
                if (shape != null)
                {
                    if (shape.BusinessID != null) list.Add(shape.BusinessID);
                    curline = shape.GetLineWhenIsTrgElement();
                }
                else
                {
                    break;
                }
            }

            if (list.Count > 0)
            {
                list.Reverse();
            }

            return list.ToArray();
        }

        #endregion

        #region 右键树型菜单得时候，根据节点的路径找到节点，然后让下层节点都出现

        //根据节点路径设置可见性
        public void SetVisibleNode1(string[] businessIDs, bool lastLevelIsExpand)
        {
            if (businessIDs.IsEmpty()) return;

            var elements = m_dgm.GetAllElement(false);
            for (int i = 0; i < businessIDs.Length; i++)
            {
                RelationNode shape = null;
                var eles = elements.Where(s => s.BusinessID == businessIDs[i]).ToArray();
                if (eles.Length > 1 && businessIDs.Length > 1)
                {
                    eles = elements.Where(s => s.BusinessID == businessIDs[businessIDs.Length - 2]).ToArray();
                    if (eles.Length == 1)
                    {
                        var lines = eles[0].GetLineWhenIsSrcElement();
                        if (lines.Count == 1)
                        {
                            var node = lines[0].GetTargetElement() as RelationNode;
                            if (node != null)
                                eles = new IElement[] { node };
                        }
                    }
                }

                if (eles.Length == 1)
                {
                    shape = eles[0] as RelationNode;
                }

                if (shape != null)
                {
                    shape.Visible = true;

                    if (i == businessIDs.Length - 1)
                    {
                        if (shape != null)
                        {
                            if (lastLevelIsExpand)
                                SetNodeOnLeveExpand(shape);
                            else shape.SetNodeExpand(false);
                        }
                    }
                }
            }
        }

        //根据节点路径设置可见性
        public void SetVisibleNode(string[] businessIDs, bool lastLevelIsExpand)
        {
            if (businessIDs.IsEmpty()) return;

            var nodes = GetRelationNodes(businessIDs);
            if (businessIDs.Length != nodes.Length) return;

            for (int i = 0; i < nodes.Length; i++)
            {
                nodes[i].Visible = true;

                if (i == nodes.Length - 1)
                {
                    RelationNode shape = nodes[i];
                    if (shape != null)
                    {
                        if (lastLevelIsExpand)
                            SetNodeOnLeveExpand(nodes[i]);
                        else shape.SetNodeExpand(false);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the node's existing outgoing lines and their targets; with no outgoing lines the
        /// children are requested through OpenOrCloseNode without raising the event.
        /// </summary>
        private void SetNodeOnLeveExpand(RelationNode node)
        {
            if (node == null) return;

            //找到此节点连接的下层节点，且让这些下层节点以及连线显示出来
            var lines = (node as BaseElement).GetLineWhenIsSrcElement();

            //如果该节点没有子节点，就创建子节点
            if (lines.Count > 0)
            {
                foreach (var line in lines)
                {
                    line.Visible = true;

                    var target = line.GetTargetElement();
                    if (target != null)
                    {
                        target.Visible = true;
                    }
                }
            }
            else     //没有子节点                  
            {
                OpenOrCloseNode(node, true, false);
            }
        }
        #endregion

        #region 创建关系节点子节点

        //创建关系节点的子节点
        private void CreateChildNodes(RelationNode parentNode, RelationItem[] items)
        {
            if (parentNode == null || items.IsEmpty()) return;

            var curPts = parentNode.GetScenePos();
            var startX = curPts[1].X + m_otherHorInterval;

            double height = items.Length * 24 + (items.Length - 1) * m_verHeight;

            var startY = ((curPts[1].Y + curPts[2].Y) / 2) - (height / 2);

            // A temporary item carrying the parent's node and ID lets CreateRelationLine find the
            // parent; the children need an Owner whose ID equals the parent's.
            RelationItem rootItem1 = new RelationItem(parentNode.BusinessID, parentNode.Name, parentNode.Text);
            rootItem1.Node = parentNode;
            rootItem1.ID = parentNode.ID;

            foreach (var item in items)
            {
                rootItem1.Items.Add(item);
                CreateRelationNode(item, startX, startY);
                startY = startY + 24 + m_verHeight;
            }

            //给这些节点创建连线
            List<RelationItem> list = new List<RelationItem>(items);
            // The new items are not added to m_list, so SetVisibleLevel and the text-cut
            // realignment do not see them.
            list.Add(rootItem1);
            CreateRelationLine(list);

            if (m_legend != null) m_legend.Visible = false;
            // A full layout is run with a fresh layouter so the new nodes are placed among the
            // existing ones.
            Layout(null);
            if (m_legend != null) m_legend.Visible = true;
        }

        //布局
        private void Layout(IShape shape)
        {
            TreeLayouter layer = new TreeLayouter(m_dgm, LayoutDirectionType.LeftToRight);
            if (shape == null)
            {
                layer.Layout();
            }
            else
            {
                layer.Layout(shape);

                var eles = m_dgm.GetAllElement(false);
                if (eles.Count > 0)
                {
                    if (eles.ToArray().GetRectangle().Y < 0)
                    {
                        layer.Layout();
                    }
                }
            }
        }

        #endregion  

        #region 删除节点，并更改父节点有无子节点的字段属性

        //当删除节点时，父节点是否含有子节点的属性
        public void SetExistChildNodeMarkWhenDeletingNode(IElement ele)
        {
            if (ele is RelationNode node)
            {
                var lines = node.GetLineWhenIsTrgElement();
                if (lines.Count > 0)
                {
                    RelationNode target = lines[0].GetSourceElement() as RelationNode;
                    if (target != null)
                        target.ExistChildNode = target.GetLineWhenIsSrcElement().Count > 1;
                }
            }
        }

        #endregion

        #region 根据名称列表找到对象

        //根据名称列表找到最后一个节点对象
        private RelationNode FillLastRelationNode(string[] businessIDs)
        {
            if (businessIDs.IsEmpty()) return null;

            var allElemes = m_dgm.GetAllElement(false);
            var eles = allElemes.Where(s => s.BusinessID == businessIDs[businessIDs.Length - 1]).ToArray();
            if (eles.Length == 1)
            {
                return eles[0] as RelationNode;
            }
            else if (eles.Length > 1)
            {
                var rootNode = FindRootNode(allElemes, businessIDs[0]);
                if (rootNode != null)
                {
                    for (int i = 1; i < businessIDs.Length; i++)
                    {
                        if (rootNode != null)
                        {
                            var list = rootNode.GetRelationElementWhenIsSrc();
                            rootNode = list.FirstOrDefault(s => s.BusinessID == businessIDs[i]) as RelationNode;
                        }
                    }
                }

                return rootNode;
            }
            else
            {
                return null;
            }
        }

        //根据名称路径，找到根节点，找到所有节点中业务属性等于specName且没有输入连接的对象
        private RelationNode FindRootNode(List<IElement> allElemes, string businessID)
        {
            var eles = allElemes.Where(s => s.BusinessID == businessID).ToArray();
            if (eles.Length > 1)
            {
                foreach (var ele in allElemes.Where(s => s is RelationNode))
                {
                    if ((ele as BaseElement).GetLineWhenIsTrgElement().Count == 0)
                        return ele as RelationNode;
                }
            }
            else if (eles.Length == 1)
            {
                return eles[0] as RelationNode;
            }

            return null;
        }

        //根据名称路径，把中间的各个节点都找到，只要符合名称路径，就返回该元素
        private RelationNode[] GetRelationNodes(string[] businessIDs)
        {
            List<RelationNode> rList = new List<RelationNode>();

            var allElemes = m_dgm.GetAllElement(false);

            var rootNode = FindRootNode(allElemes, businessIDs[0]);
            if (rootNode != null)
            {
                rList.Add(rootNode);

                for (int i = 1; i < businessIDs.Length; i++)
                {
                    var list = rootNode.GetRelationElementWhenIsSrc();
                    rootNode = list.FirstOrDefault(s => s.BusinessID == businessIDs[i]) as RelationNode;

                    if (rootNode != null)
                    {
                        rList.Add(rootNode);
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return rList.ToArray();
        }

        #endregion
    }
}
