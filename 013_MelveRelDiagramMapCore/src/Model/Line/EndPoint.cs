/*
 * Models one end of a diagram line. The end is tied to an element by ID and holds the border
 * number and the distance along that border where it touches the element. The element is looked up
 * lazily through the line's diagram and cached; changing the ID moves this end point between the
 * old and new elements' EndPoints collections and tells the line about it. The drawn position is
 * computed from the attached element's position infer, either the rectangular or the straight one
 * depending on the line type, and cached in m_point. The cache is cleared when the border or
 * distance changes and the line asks for that. The class also reads and writes its state as entity
 * definitions. It also places this end's text labels as rectangles stacked around the cross point.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Model.Line
{
    /// <summary>
    /// 线端点接口
    /// </summary>
    public class EndPoint : IEndPoint
    {
        #region Private Field

        /// <summary>
        /// The line that owns this end. Setting it through the Line property also updates
        /// m_isEmpty.
        /// </summary>
        ILine m_line = null;
        /// <summary>
        /// Defaults to true; WriteValueTo only writes it when it is false.
        /// </summary>
        public bool AllowMove { get; set; } = true;

        /// <summary>
        /// Cached cross point. EmptyPoint means nothing is computed yet, and GetCrossPoint
        /// recomputes whenever it holds that value.
        /// </summary>
        Point m_point = ExtendClass.EmptyPoint;

        /// <summary>
        /// The attach ID is the source of truth. m_attachElem is a lazily resolved cache of it that
        /// the AttachID setter clears.
        /// </summary>
        string m_attachID = null;
        public IElement m_attachElem = null;

        /// <summary>
        /// -1 means no border is recorded, and WriteValueTo then omits both borderNo and distance.
        /// </summary>
        int m_borderNo = -1;
        double m_distance = 0.0;

        /// <summary>
        /// True after the parameterless constructor or after Line is set to null.
        /// </summary>
        bool m_isEmpty = false;

        /// <summary>
        /// Created on the first read of Stereotype.
        /// </summary>
        Stereotype m_stereotype = null;

        #endregion Private Field


        #region Interface IEndPoint

        /// <summary>
        /// 端点的附着元素ID
        /// </summary>
        public string AttachID
        {
            get
            {
                return m_attachID;
            }
            set
            {
                // The old element must be read before the cache is cleared, so that its EndPoints
                // collection can still be updated.
                var oldAttach = AttachElem;

                m_attachID = value;
                // Clearing the cache makes the next AttachElem read look up the new ID in the
                // diagram.
                m_attachElem = null;

                var attach = AttachElem;//防止开始节点和结束节点是同一个节点的情况
                // Moves this end point from the old element's EndPoints to the new one's and may
                // notify the line. Nothing happens when both elements have the same ID.
                ReplaceAttachElement(oldAttach, attach);
            }
        }

        public string AttachIDSec { get; set; }
        /// <summary>
        /// Not cached: every read looks the ID up again. It returns null when there is no line, no
        /// diagram or no ID.
        /// </summary>
        public IElement AttachSecElem
        {
            get
            {
                if (Line != null && Line.Diagram != null && !string.IsNullOrEmpty(AttachIDSec))
                {
                    return Line.Diagram.GetElement(AttachIDSec);
                }

                return null;
            }
        }

        public int BorderNo
        {
            get => m_borderNo;
            set
            {
                // The guard makes sure the point and the attached texts are reset only when the
                // value really changes.
                if (m_borderNo != value)
                {
                    m_borderNo = value;

                    // Expects Line to be a Model.Line.Line. When that line sets
                    // ClearTempClickEndPoint, the cached point is dropped so the next
                    // GetCrossPoint recomputes it for the new border.
                    if ((Line as Model.Line.Line).ClearTempClickEndPoint)
                        m_point = ExtendClass.EmptyPoint;
                    // Makes every text attached to this end recompute its border points.
                    BorderNoChanged();
                }
            }
        }

        public double Distance
        {
            get => m_distance;
            set
            {
                if (m_distance != value)
                {
                    m_distance = value;

                    // Same reset as in BorderNo: the cached point is dropped only if the line asks
                    // for it.
                    if ((Line as Model.Line.Line).ClearTempClickEndPoint)
                        m_point = ExtendClass.EmptyPoint;

                    BorderNoChanged();
                }
            }
        }

        /// <summary>
        ///     端线端点是入对线; true:Input,false:Output
        /// </summary>
        public bool IsInput { get; set; }

        /// <summary>
        /// Raw access to the cached point. Unlike SetPoint, the setter stores the value whether or
        /// not an element is attached.
        /// </summary>
        public Point Point
        {
            get => m_point;
            set => m_point = value;
        }

        public IElement AttachElem
        {
            get
            {
                // Looks up only when the cache is empty and an ID exists. A lookup that returns
                // null leaves the cache empty, so the next read tries again.
                if (Line != null && Line.Diagram != null && !string.IsNullOrEmpty(AttachID) && m_attachElem == null)
                {
                    m_attachElem = Line.Diagram.GetElement(AttachID);
                }

                return m_attachElem;
            }
            // Sets only the cache. It changes neither AttachID nor any element's EndPoints
            // collection.
            set
            {
                m_attachElem = value;
            }
        }

        public ILine Line
        {
            get
            {
                return m_line;
            }
            set
            {
                m_line = value;

                m_isEmpty = m_line == null;
            }
        }

        public Stereotype Stereotype
        {
            get
            {
                // The location type is chosen from IsInput when the stereotype is created.
                // Changing IsInput later does not update it.
                if (m_stereotype == null)
                {
                    m_stereotype = new Stereotype(Line);
                    m_stereotype.LocType = IsInput ? StereotypeLocType.LineInputEndPointBottom : StereotypeLocType.LineOutputEndPointBottom;
                }

                return m_stereotype;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return m_isEmpty;
            }
        }


        /// <summary>
        ///     根据点位置计算并返回连接线交叉点
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public Point GetTempCrossPoint(Point point)
        {
            // Uses the infer's temporary calculation for a candidate point. realValue keeps its
            // default of false, so the result is also passed through the element's point
            // correction and stored in m_point.
            return GetCrossPoint((dgm, infer) => infer.GetTempCrossPoint(dgm, this, point));
        }

        /// <summary>
        ///     获取端点交叉点
        /// </summary>
        /// <returns></returns>
        public Point GetCrossPoint(bool readValue = false, bool reCalcu = false)
        {
            // Recomputes only when no point is cached or reCalcu is true. readValue goes both to
            // the infer and to realValue, so when it is true the correction step is skipped.
            if(m_point == ExtendClass.EmptyPoint | reCalcu)
                m_point = GetCrossPoint((dgm, infer) => infer.GetCrossPoint(dgm, this, readValue), readValue);
            return m_point;
        }

        public void SetPoint(Point point, bool deepSet = false)
        {
            // With no attached element, the point is stored only when deepSet is true. The
            // non-short-circuit | always reads AttachElem, which may run the lookup.
            if (AttachElem != null | deepSet)
                m_point = point;
        }

        #endregion Interface IEndPoint



        #region Private Method

        /// <summary>
        /// Picks the rectangular infer for rectangular lines and the straight infer for all others.
        /// If the chosen infer is null, m_point keeps its old value, but the correction below still
        /// runs. With no line, element or infer container, it returns the cached point unchanged.
        /// </summary>
        Point GetCrossPoint(Func<IDiagram, Interface.EndPointPositionInfer.IEndPointPositionInfer, Point> func, bool realValue = false)
        {
            if (Line != null && AttachElem != null && AttachElem.EndPointPostionInfer != null)
            {
                if(Line.LineType == LineType.Rectangular)
                {
                    if (AttachElem.EndPointPostionInfer.RectangularInfer != null)
                    {
                        m_point = func.Invoke(AttachElem.Diagram, AttachElem.EndPointPostionInfer.RectangularInfer);
                    }
                }
                else
                {
                    if (AttachElem.EndPointPostionInfer.StraightInfer != null)
                    {
                        m_point = func.Invoke(AttachElem.Diagram, AttachElem.EndPointPostionInfer.StraightInfer);
                    }
                }

                if(!realValue)
                    m_point = AttachElem.GetPointCorrection(Line,this,m_point);
            }

            return m_point;
        }
        #endregion Private Method


        /// <summary>
        /// Creates a fresh placeholder Line but marks the end as empty. Clone uses this constructor
        /// and then replaces m_line directly.
        /// </summary>
        public EndPoint()
        {
            m_line = new Model.Line.Line();
            m_isEmpty = true;
        }

        public EndPoint(ILine owner)
        {
            m_line = owner;
            m_isEmpty = false;
        }

        #region IEndPoint
        public IEndPoint GetOtherEndPoint()
        {
            if (Line == null)
                return null;

            // IsInput true means this is the start end, so the other end is Line.End. ToString
            // follows the same mapping.
            return IsInput ? Line.End : Line.Start;
        }
        #endregion IEndPoint
        #region Method

        /// <summary>
        /// Returns the cached point without computing anything, so it may be EmptyPoint.
        /// </summary>
        public Point GetTempPoint()
        {
            return m_point;
        }

        /// <summary>
        /// Re-resolves the element from the diagram, then makes this instance the element's only
        /// registered end for this line and direction. It requires Line and Line.Diagram whenever
        /// AttachID is not null.
        /// </summary>
        public void AddEndPontToAttachElem()
        {
            if (AttachID == null)
                return;

            var elem = Line.Diagram.GetElement(AttachID);

            // Replaces the cache directly instead of going through AttachID, so no attach-change
            // notification is raised.
            if (elem != AttachElem)
                AttachElem = elem;

            if (Line != null && AttachElem != null)
            {
                // update binding element
                var endPoint = AttachElem.EndPoints.FirstOrDefault(s => s.IsInput == IsInput && s.Line != null && s.Line.ID == Line.ID);
                if (endPoint != null)
                {
                    AttachElem.EndPoints.Remove(endPoint);
                }
            }

            if (AttachElem != null && !AttachElem.EndPoints.Contains(this))
            {
                AttachElem.EndPoints.Add(this);
            }
        }

        /// <summary>
        /// Stores the given point, derives a border and distance from the attached element, and
        /// writes any changed value through the diagram's UpdateValue instead of the setters.
        /// </summary>
        public void ChangedEndPointLocation(Point point)
        {
            m_point = point;

            if (AttachElem != null)
            {
                var borderNo = AttachElem.GetBorderNo(point);
                var distance = AttachElem.GetPointDistance(borderNo, point);

                // If the diagram holds a different ILine instance with the same ID, this end
                // switches to that instance, so the updates target the diagram's copy.
                if ((Line.Diagram.GetElement(Line.ID) is ILine temp) && temp != Line)
                {
                    Line = temp;
                }

                if (BorderNo != borderNo)
                {
                    ((IDiagramFun)Line.Diagram).UpdateValue(Line, this, nameof(BorderNo), borderNo);
                }

                if (Distance != distance)
                {
                    ((IDiagramFun)Line.Diagram).UpdateValue(Line, this, nameof(Distance), distance);
                }
            }
        }

        #endregion Method

        #region Interface IReadWriteEntity

        /// <summary>
        /// Writes attachID only if set, borderNo and distance only when BorderNo is not -1, and
        /// allowMove only when false. The point is written only when no element is attached, as
        /// invariant-culture "x,y"; for example, (12.5, 40) becomes "12.5,40".
        /// </summary>
        public void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            if (!string.IsNullOrEmpty(m_attachID))
                entities.Add(new EntityDefinition("attachID", m_attachID));
            if (BorderNo != -1)
            {
                entities.Add(new EntityDefinition("borderNo", BorderNo.ToString()));
                entities.Add(new EntityDefinition("distance", Distance.ToString()));
            }
            entities.Add(new EntityDefinition("isInput", IsInput.ToString()));
            if (!AllowMove)
                entities.Add(new EntityDefinition("allowMove", AllowMove.ToString()));

            if (AttachElem == null)
                entities.Add(new EntityDefinition("point", m_point.X.ToString(CultureInfo.InvariantCulture) + "," + m_point.Y.ToString(CultureInfo.InvariantCulture)));
        }

        public void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            // Assigns fields directly instead of through the properties, so neither the AttachID
            // bookkeeping nor BorderNoChanged runs. AddEndPontToAttachElem can register the end
            // with its element afterwards.
            CommonFun.ReadValueFrom(entities, "attachID", ed => m_attachID = ed.Value, true);
            // int.TryParse sets the result to 0 when parsing fails.
            CommonFun.ReadValueFrom(entities, "borderNo", ed => { int borderNo = 0; int.TryParse(ed.Value, out borderNo); m_borderNo = borderNo; }, true);
            CommonFun.ReadValueFrom(entities, "distance", ed => { int distance = 0; int.TryParse(ed.Value, out distance); m_distance = distance; }, true);
            // bool.TryParse overwrites the out value with false when parsing fails, so the initial
            // true does not survive bad input.
            CommonFun.ReadValueFrom(entities, "isInput", ed => { bool isInput = true; bool.TryParse(ed.Value, out isInput); IsInput = isInput; }, true);
            CommonFun.ReadValueFrom(entities, "allowMove", ed => { bool _val = true; bool.TryParse(ed.Value, out _val); AllowMove = _val; }, true);
            CommonFun.ReadValueFrom(entities, "point", ed =>
            {
                var pts = ed.Value.Split(',');
                // Only a value with exactly two parts is used; anything else leaves m_point
                // unchanged. A part that fails to parse becomes 0.
                if (pts.Length == 2)
                {
                    double x = 0;
                    double.TryParse(pts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x);
                    double y = 0;
                    double.TryParse(pts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y);
                    m_point = new Point(x, y);
                }
            }, true);
        }

        #endregion Interface IReadWriteEntity

        #region Interface IAttach

        public void Dispose()
        {
        }

        /// <summary>
        ///     端点附着元素改变, 更新新旧附着元素的端点集合引用;
        /// </summary>
        /// <param name="oldAttach"></param>
        /// <param name="newAttach"></param>
        void ReplaceAttachElement(IElement oldAttach, IElement newAttach)
        {
            // Same ID means the attachment did not really change, so the collections stay as they
            // are and no notification is sent.
            if (oldAttach != null && newAttach != null && oldAttach.ID == newAttach.ID)
                return;

            if (oldAttach != null && oldAttach.EndPoints.Contains(this))
                oldAttach.EndPoints.Remove(this);
            if (newAttach != null && !newAttach.EndPoints.Contains(this))
                newAttach.EndPoints.Add(this);

            if (Line != null)
            {
                // Expects Line to be a BaseElement. While its business-notification flag is set,
                // the attach change is not reported.
                bool bindingNo = (Line as BaseElement).m_currNotifingByBusiness;

                // Reports only when a diagram exists, no undo command is running, and the end
                // either had an old element or the line is in the None state. So a first attach
                // while the line is in another state is not reported.
                if (Line.Diagram != null && !Line.Diagram.IsOperatingUndoCommand && !bindingNo && (oldAttach != null || Line.ElementState == ElementState.None))
                    Line.EndPointAttachChanged(this, oldAttach, newAttach);
            }
        }

        #endregion Interface IAttach

        /// <summary>
        /// Picks a reference point: the first key point for the start end, the last one for the
        /// other end. If there are no key points, it takes the opposite end's element center or
        /// that end's cross point. Border and distance are recomputed against that point. Points
        /// come from the line parameter, while updates go through the Line property.
        /// </summary>
        public void ReCalcuBorderNoAndPercent(ILine line)
        {
            if (AttachElem == null)
                return;

            var points = line.GetKeyPoints();

            Point tempEndPoint;

            if (IsInput)
            {
                if (points.Length > 0)
                {
                    tempEndPoint = points[0];
                }
                else
                {
                    if (line.End.AttachElem != null)
                        tempEndPoint = line.End.AttachElem.GetCenterPoint(line.End);
                    else
                        tempEndPoint = line.End.GetCrossPoint();
                }
            }
            else
            {
                if (points.Length > 0)
                {
                    tempEndPoint = points[points.Length - 1];
                }
                else
                {
                    if (line.Start.AttachElem != null)
                        tempEndPoint = line.Start.AttachElem.GetCenterPoint(line.Start);
                    else
                        tempEndPoint = line.Start.GetCrossPoint();
                }
            }

            // The border number is taken first because the distance is measured along that border.
            var borderNo = AttachElem.GetBorderNo(tempEndPoint);
            var distance = AttachElem.GetPointDistance(borderNo, tempEndPoint);

            if (borderNo != BorderNo)
                ((IDiagramFun)Line.Diagram).UpdateValue(Line, this, nameof(BorderNo), borderNo);
            
                if (distance != Distance)
                ((IDiagramFun)Line.Diagram).UpdateValue(Line, this, nameof(Distance), distance);
        }

        #region System.Object
        public override string ToString()
        {
            // Start when IsInput, the same mapping GetOtherEndPoint uses.
            return IsInput ? "Start" : "End";
        }
        #endregion System.Object

        #region 文字元素相关
        /// <summary>
        ///     得到文本元数据所在矩形;
        /// </summary>
        /// <param name="txtElem"></param>
        /// <returns></returns>
        public Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            // Stays EmptyRect unless the end is attached to an IShape.
            var gp = ExtendClass.EmptyRect;

            if (AttachElem is IShape shape)
            {
                // Expects every text passed in to be a LineAttachText.
                var lineAttacgText = txtElem as Model.Text.LineAttachText;
                // The main text is placed at the top of the end's text block; every other type is
                // stacked below it by GetOtherRectangle.
                if (lineAttacgText.TextType == TextMetaType.Main)
                {
                    gp = GetTextRectangle(dgm,txtElem);
                }
                else
                {
                    gp = GetOtherRectangle(dgm, txtElem);
                }

                // Moves the rectangle out of the way of this end's fixed text, if the line has
                // any.
                gp = AdjustLocByEndPointFixText(shape, gp);
            }

            return gp;
        }

        /// <summary>
        ///     调整文本位置根据端点固定文本
        /// </summary>
        /// <param name="shape"></param>
        /// <param name="rc"></param>
        /// <returns></returns>
        Rect AdjustLocByEndPointFixText(IShape shape, Rect rc)
        {
            // An empty rectangle is returned unchanged.
            if (rc == ExtendClass.EmptyRect)
                return rc;

            string fixText = null;

            Model.Line.Line line = Line as Model.Line.Line;
            if (IsInput)
            {
                fixText = line.StartFixText;
            }
            else
            {
                fixText = line.EndFixText;
            }

            if (string.IsNullOrEmpty(fixText))
                return rc;

            // Measures the fixed text, which sets the size of the shift.
            var fixTxtSize = line.GetEndPointFixTextRectangle(this, fixText);

            if (!string.IsNullOrEmpty(fixText))
            {
                var borderNo = BorderNo;
                // Rectangular lines keep the stored BorderNo. Other line types take the border
                // nearest the current cross point.
                var point = GetCrossPoint();
                if (!(Line.LineType == LineType.Rectangular))
                    borderNo = shape.GetBorderNo(point);

                // Borders 0 and 2 shift up by the fixed text's height. Borders 1 and 3 shift up by
                // half that height on rectangular lines; on other lines they shift sideways by its
                // width, right for 1 and left for 3. Example: fixed text 30x10 and rc at (100,50)
                // give (100,40) for border 0 and (130,50) for border 1 on a straight line.
                switch (borderNo)
                {
                    case 0:
                        rc = new Rect(rc.X, rc.Y - fixTxtSize.Height, rc.Width, rc.Height);
                        break;
                    case 1:
                    case 3:
                        if (line.LineType == LineType.Rectangular)
                            rc = new Rect(rc.X, rc.Y - fixTxtSize.Height / 2.0, rc.Width, rc.Height);
                        else
                        {
                            if (borderNo == 1)
                                rc = new Rect(rc.X + fixTxtSize.Width, rc.Y, rc.Width, rc.Height);
                            else
                                rc = new Rect(rc.X - fixTxtSize.Width, rc.Y, rc.Width, rc.Height);
                        }
                        break;
                    case 2:
                        rc = new Rect(rc.X, rc.Y - fixTxtSize.Height, rc.Width, rc.Height);
                        break;
                }
            }

            return rc;
        }

        /// <summary>
        /// Width is the widest text and height is the sum of all heights, each measured with
        /// unlimited width, so the result is the size of this end's stacked text block.
        /// </summary>
        public Size GetAllTextSize()
        {
            var metas = GetEndPointAllTextMeta();

            double width = 0, height = 0;

            foreach (var txtMeta in metas)
            {
                var txtSize = txtMeta.GetTextMetaSize(Line.Diagram, double.PositiveInfinity, true);
                if (txtSize.Width > width)
                    width = txtSize.Width;

                height += txtSize.Height;
            }

            return new Size(width, height);
        }

        ITextMeta[] GetEndPointAllTextMeta()
        {
            var type = IsInput ? StandardPointType.LineInputEndPoint : StandardPointType.LineOutputEndPoint;

            // Expects Line to implement ITextOper. Only texts whose standard point type matches
            // this end are kept.
            return (Line as Interface.ITextOper).GetAllTextMeta().Where(s => s.StandardPointType == type).ToArray();
        }

        /// <summary>
        ///     获取文字矩形
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="txtElem"></param>
        /// <returns></returns>
        Rect GetTextRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            // Centers the text horizontally on the cross point and puts its top half the block
            // height above it, so the whole stack is centered vertically. Example: point
            // (200,100), block height 40 and text 60x12 give (170,80,60,12).
            var allTxtSize = GetAllTextSize();

            var size = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);
            var point = GetCrossPoint();

            return new Rect(point.X - size.Width / 2.0, point.Y - allTxtSize.Height / 2.0, size.Width, size.Height);
        }

        /// <summary>
        ///     获取元数据矩形-默认为构造型
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="txtElem"></param>
        /// <returns></returns>
        Rect GetStereotypeRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            // Chooses the shape edge nearest m_point, which the preceding GetCrossPoint has just
            // refreshed. It stacks the text on that edge with 1-unit gaps: above the other and
            // main texts for the top edge, above the main text for the right and left edges, and
            // just below the point for the bottom edge.
            if (!(AttachElem is IShape))
                return ExtendClass.EmptyRect;

            var txtSize = GetTextSize(dgm, txtElem);
            var point = GetCrossPoint();
            var rt = ExtendClass.EmptyRect;

            var borderNo = GeoToolkit.GetNearestIndexWithShape(AttachElem.GetScenePos(), m_point);
            switch (borderNo)
            {
                case 0://top
                    var otherSize = GetOtherTextSize(dgm);
                    var size = GetTextSize(dgm);
                    // Example: point.Y 100, other texts 20 high, main text 12 and this text 10
                    // give y = 100-1-20-1-12-1-10 = 55.
                    var y = point.Y - 1 - otherSize.Height - 1 - size.Height - 1 - txtSize.Height;
                    rt = new Rect(point.X + 1, y, txtSize.Width, txtSize.Height);
                    break;
                case 1://right
                    var size1 = GetTextSize(dgm);
                    var y1 = point.Y - 1 - size1.Height - 1 - txtSize.Height;
                    rt = new Rect(point.X + 1, y1, txtSize.Width, txtSize.Height);
                    break;
                case 2://bottom
                    var y2 = point.Y + 1;
                    rt = new Rect(point.X + 1, y2, txtSize.Width, txtSize.Height);
                    break;
                case 3://left
                    var size3 = GetTextSize(dgm); 
                    var y3 = point.Y - 1 - size3.Height - 1 - txtSize.Height;
                    rt = new Rect(point.X - 1 - txtSize.Width, y3, txtSize.Width, txtSize.Height);
                    break;
            }

            return rt;
        }

        Rect GetOtherRectangle1(IDiagram dgm, ITextMeta txtElem)
        {
            // Like GetStereotypeRectangle, but for the other texts: each one is offset by the
            // sizes of its neighbors, above the point on the top edge and below it on the other
            // edges.
            if (!(AttachElem is IShape))
                return ExtendClass.EmptyRect;

            var txtSize = GetTextSize(dgm, txtElem);

            var point = GetCrossPoint();
            var rt = ExtendClass.EmptyRect;

            var borderNo = GeoToolkit.GetNearestIndexWithShape(AttachElem.GetScenePos(), m_point);
            switch (borderNo)
            {
                case 0://top
                    var otherSize = GetOtherTextSize(dgm,txtElem,false);
                    var y = point.Y - 1 - otherSize.Height - 1 - txtSize.Height;
                    rt = new Rect(point.X + 1, y, txtSize.Width, txtSize.Height);
                    break;
                case 1://right
                    var otherSize1 = GetOtherTextSize(dgm,txtElem,true);
                    var y1 = point.Y + 1 + otherSize1.Height;
                    rt = new Rect(point.X + 1, y1, txtSize.Width, txtSize.Height);
                    break;
                case 2://bottom
                    var size = GetStereotypeSize(dgm); 
                    var size1 = GetTextSize(dgm);
                    var size2 = GetOtherTextSize(dgm, txtElem,true);
                    // On the bottom edge the text goes below the stereotype, the main text and the
                    // preceding other texts, each followed by a 1-unit gap.
                    var y2 = point.Y + 1 + size.Height + 1+size1.Height+1+ size2.Height;
                    rt = new Rect(point.X + 1, y2, txtSize.Width, txtSize.Height);
                    break;
                case 3://left
                    var size3 = GetOtherTextSize(dgm, txtElem,true);
                    var y3 = point.Y + 1 + size3.Height;
                    rt = new Rect(point.X - 1 - txtSize.Width, y3, txtSize.Width, txtSize.Height);
                    break;
            }

            return rt;
        }

        /// <summary>
        /// Uses the same centered block as GetTextRectangle. The text starts below the block top by
        /// the height of the texts ahead of it, including the main text. Example: point.Y 100,
        /// block 40 and 22 ahead give startY 100-20+22 = 102.
        /// </summary>
        Rect GetOtherRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            if (!(AttachElem is IShape))
                return ExtendClass.EmptyRect;

            var allOtherSize = GetAllTextSize();
            var txtSize = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);
            var point = GetCrossPoint();
            var itemOtherSize = GetOtherTextSize(dgm, txtElem);

            var startY = point.Y - allOtherSize.Height / 2.0 + itemOtherSize.Height;


            return new Rect(point.X - txtSize.Width / 2.0, startY, txtSize.Width, txtSize.Height);
        }

        /// <summary>
        ///     获取文本矩形框大小
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="txtElem"></param>
        /// <returns></returns>
        Size GetTextSize(IDiagram dgm,ITextMeta txtElem)
        {
            // A null text has EmptySize, so it adds nothing to a stack.
            if (txtElem == null)
                return ExtendClass.EmptySize;

            return txtElem.GetTextMetaSize(dgm, double.PositiveInfinity,true);
        }

        /// <summary>
        ///     获取主文字矩形大小
        /// </summary>
        /// <param name="dgm"></param>
        /// <returns></returns>
        Size GetTextSize(IDiagram dgm)
        {
            // Expects Line to be a LineMeta and its texts to be LineAttachText. The first main
            // text of this end is used.
            var lineMeta = Line as LineMeta;
            var type = IsInput ? StandardPointType.LineInputEndPoint : StandardPointType.LineOutputEndPoint;
            var txtElem = lineMeta.GetAllTextMeta().FirstOrDefault(s => (s as Model.Text.LineAttachText).StandardPointType == type && s.TextType == TextMetaType.Main);
            if (txtElem != null)
            {
                return GetTextSize(dgm, txtElem);
            }

            return ExtendClass.EmptySize;
        }

        /// <summary>
        ///     获取构造型矩形大小
        /// </summary>
        /// <param name="dgm"></param>
        /// <returns></returns>
        Size GetStereotypeSize(IDiagram dgm)
        {
            var lineMeta = Line as LineMeta;
            var type = IsInput ? StandardPointType.LineInputEndPoint : StandardPointType.LineOutputEndPoint;
            // Same lookup as GetTextSize, but for this end's first stereotype text.
            var txtElem = lineMeta.GetAllTextMeta().FirstOrDefault(s => (s as Model.Text.LineAttachText).StandardPointType == type && s.TextType == TextMetaType.Stereotype);
            if (txtElem != null)
            {
                return GetTextSize(dgm, txtElem);
            }

            return ExtendClass.EmptySize;
        }

        /// <summary>
        ///     获取其它要素的位置矩形大小
        /// </summary>
        /// <param name="dgm"></param>
        /// <returns></returns>
        Size GetOtherTextSize(IDiagram dgm)
        {
            double width = 0.0;
            double height = 0.0;

            var lineMeta = Line as LineMeta;
            var type = IsInput ? StandardPointType.LineInputEndPoint : StandardPointType.LineOutputEndPoint;
            // Other texts are all of this end's texts except the main and stereotype ones. Each
            // one adds its height plus a 1-unit gap.
            var txtElems = lineMeta.GetAllTextMeta().Where(s => (s as Model.Text.LineAttachText).StandardPointType == type && s.TextType != TextMetaType.Main && 
                            s.TextType != TextMetaType.Stereotype).ToArray();

            foreach (var txtElem in txtElems)
            {
                var size = GetTextSize(dgm, txtElem);
                if (width < size.Width)
                    width = size.Width;

                height += size.Height + 1;
            }

            return new Size(width,height);
        }

        /// <summary>
        ///     获取其它要素的矩形位置大小
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="txtMeta">文本实体</param>
        /// <param name="isTop">true:上面，false:下面</param>
        /// <returns></returns>
        Size GetOtherTextSize(IDiagram dgm, ITextMeta txtMeta,bool isTop)
        {
            double width = 0.0;
            double height = 0.0;

            var lineMeta = Line as LineMeta;
            var type = IsInput ? StandardPointType.LineInputEndPoint : StandardPointType.LineOutputEndPoint;
            var txtElems = lineMeta.GetAllTextMeta().Where(s => (s as Model.Text.LineAttachText).StandardPointType == type &&    s.TextType != TextMetaType.Main &&
                                                               s.TextType != TextMetaType.Stereotype).ToArray();

            // When isTop is true, it sums the texts before txtMeta in list order. Otherwise it
            // walks backward from the last text down to index 1, summing the texts after txtMeta.
            if (isTop)
            {
                foreach (var txtElem in txtElems)
                {
                    if (txtElem == txtMeta)
                        break;

                    var size = GetTextSize(dgm, txtElem);
                    if (width < size.Width)
                        width = size.Width;

                    height += size.Height + 1;
                }
            }
            else
            {
                for (int i = txtElems.Length - 1; i > 0; i--)
                {
                    if (txtElems[i] == txtMeta)
                        break;

                    var size = GetTextSize(dgm, txtElems[i]);
                    if (width < size.Width)
                        width = size.Width;

                    height += size.Height + 1;
                }
            }

            return new Size(width, height);
        }

        /// <summary>
        /// Sums the heights, without gaps, of the non-main texts that come before txtMeta. It then
        /// adds the main text's height when the main text is not empty, so the result is txtMeta's
        /// offset from the top of the block.
        /// </summary>
        Size GetOtherTextSize(IDiagram dgm, ITextMeta txtMeta)
        {
            double width = 0.0;
            double height = 0.0;

            var allMeta = GetEndPointAllTextMeta();
            var txtMetas = allMeta.Where(s => s.TextType != TextMetaType.Main).ToArray();

            foreach (var tm in txtMetas)
            {
                if (tm == txtMeta)
                    break;

                var size = tm.GetTextMetaSize(dgm, double.PositiveInfinity, true);
                if (width < size.Width)
                    width = size.Width;

                height += size.Height;
            }

            var itm = allMeta.FirstOrDefault(s => s.TextType == TextMetaType.Main);//主文本位置
            if (itm != null && !string.IsNullOrEmpty(itm.Text))
            {
                var txtSize = itm.GetTextMetaSize(dgm, double.PositiveInfinity, true);
                if (width < txtSize.Width)
                    width = txtSize.Width;

                height += txtSize.Height;
            }

            return new Size(width, height);
        }
        #endregion

        #region Clone Method
        public IEndPoint Clone()
        {
            // Initializer order matters. m_line must be set before AttachID, BorderNo and
            // Distance, because their setters use Line. Setting AttachID registers the clone with
            // the element and may notify the line. Assigning the field leaves the clone's
            // m_isEmpty true.
            return new EndPoint()
            {
                m_line = Line,
                IsInput = IsInput,
                AttachID = AttachID,
                BorderNo = BorderNo,
                Distance = Distance,
                AllowMove = AllowMove
            };
        }
        #endregion

        #region 更新边框点到文字
        /// <summary>
        /// Tells every text of this end's point type to recompute its border points. Each such text
        /// is expected to be an AttachText.
        /// </summary>
        void BorderNoChanged()
        {
            //需要更改链接该端点的文本
            if (Line != null && Line is Interface.ITextOper txtLine)
            {
                var type = IsInput ? StandardPointType.LineInputEndPoint : StandardPointType.LineOutputEndPoint;
                var txtElems = txtLine.GetAllTextMeta().Where(s => s.StandardPointType == type).ToList();
                foreach (var item in txtElems)
                {
                    var txtMeta = item as Model.Text.AttachText;
                    txtMeta.ResetFormBorderPoints(true);
                }
            }
        }
        #endregion
    }
}
