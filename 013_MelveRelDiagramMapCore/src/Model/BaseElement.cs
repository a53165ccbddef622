/*
 * Provides the shared base for diagram elements. It holds identity and type fields, selection and
 * visibility state, and stored points. It also resolves images and icons, queries connecting lines
 * through its end points, persists itself as key/value entities, and applies business-side updates
 * through a numeric dispatcher. Points are kept in element space and converted to scene space
 * through an overridable pair of methods, which are identity in this base. The owning diagram is
 * found by DiagramID through DiagramManager and cached, and many update paths look up the
 * diagram's registered instance for this ID instead of using this object directly. WriteValueTo
 * and ReadValueFrom carry persistence; GetMark, SetMark and Clone wrap them as a single XML
 * element string, and subclasses customize behaviour by overriding the many empty or pass-through
 * virtual hooks.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Interface.EndPointPositionInfer;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Line.Infer.Creating;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Model.Text;
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.TextFormatting;
using Avalonia.Platform;
using Newtonsoft.Json;
using SkiaSharp;
using Svg.Model;
using Svg.Skia;
using System.Data;
using System.Xml;


namespace MelveRel.DiagramMap.Core.Model
{
    /// <summary>
    /// 图形要素基类
    /// </summary>
    public class BaseElement : IElement, IReadWriteEntity, IDisposable, IFontPropertyNotify
    {
        /// <summary>
        /// ID
        /// 需要保持原来的大小写
        /// </summary>
        public string ID 
        {
            get
            {
                // An empty or null ID is replaced by a new GUID string on first read and then
                // kept, so every element reports a non-empty ID even when none was loaded; the
                // stored text is returned exactly as given, with no case change.
                if(string.IsNullOrEmpty(m_id))
                    m_id = Guid.NewGuid().ToString();
                return m_id;
            }
            set
            {
                // Assigning null or an empty string is accepted, but the next read of ID then
                // generates a fresh GUID, so an element cannot keep an empty ID.
                if (m_id != value)
                {
                    m_id = value;
                }
            }
        }

        /// <summary>
        /// 图形ID
        /// 需要保持原来的大小写
        /// </summary>
        public string DiagramID 
        {
            get
            {
                return m_dgmId;
            }
            set
            {
                // Changing DiagramID does not clear the cached m_dgm, so once Diagram has resolved
                // a diagram it keeps returning that one even after the ID is changed.
                if (m_dgmId != value)
                {
                    m_dgmId = value;
                }
            }
        } 

        /// <summary>
        /// 业务ID
        /// </summary>
        public string BusinessID { get; set; }

        /// <summary>
        /// 图标ID
        /// 需要保持原来的大小写
        /// </summary>
        public string IconID
        {
            get
            {
                return m_iconId;
            }
            set
            {
                if (m_iconId != value)
                {
                    m_iconId = value;
                }
            }
        } 

        /// <summary>
        /// 类型ID
        /// 需要保持原来的大小写
        /// </summary>
        public string TypeID
        {
            get
            {
                return m_typeID;
            }
            set
            {
                if (m_typeID != value)
                {
                    m_typeID = value;
                }
            }
        } 

        /// <summary>
        /// 基类ID
        /// </summary>
        public string BaseTypeID
        {
            get
            {
                return m_baseTypeId;
            }
            set
            {
                if (m_baseTypeId != value)
                {
                    m_baseTypeId = value;
                }
            }
        } 

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 文本
        /// （2020.08.30）将文本字段从IText移入BaseElement；
        /// </summary>
        public string Text
        {
            get
            {
                return m_text;
            }
            set
            {
                if (m_text != value)
                {

                    // Null and empty are treated as equal here, so switching between them returns
                    // before OnTextChanged. For example, null to "" is silent, but "" to "A" calls
                    // OnTextChanged with old "" and new "A".
                    if (string.IsNullOrEmpty(m_text) && string.IsNullOrEmpty(value))
                        return;
                    // The old value is captured before the field is overwritten so the hook can
                    // receive both the previous and the new text.
                    string oldText = m_text;
                    m_text = value;
                    OnTextChanged(oldText, m_text);
                }
            }
        }

        /// <summary>
        /// 是否被选中
        /// </summary>
        public bool Selected 
        {
            get
            {
                return m_selected;
            }
            set
            {
                if (m_selected != value)
                {
                    m_selected = value;
                    // SelectedChanged runs only on a real change and only after the field already
                    // holds the new value, so overrides reading Selected see the new state.
                    SelectedChanged();
                }
            } 
        } 

        /// <summary>
        /// 是否可见，用于扩展之用
        /// </summary>
        public bool Visible 
        {
            get
            {
                return m_visible;
            }
            set
            {
                if (m_visible != value)
                {
                    m_visible = value;
                    // As with Selected, VisibleChanged is raised after the field is updated and
                    // only when the value differs; loading from entities writes m_visible directly
                    // and does not raise it.
                    VisibleChanged();
                }
            }
        }

        /// <summary>
        /// 允许移动
        /// </summary>
        public bool AllowMove { get; set; } = true;

        /// <summary>
        /// 允许移动节点
        /// </summary>
        public bool AllowPointMove { get; set; } = true;

        /// <summary>
        /// 是否显示选中时标记
        /// </summary>
        public bool VisibleSelectedMark { get; set; } = true;

        /// <summary>
        /// 支持连续创建
        /// </summary>
        public bool SupportContinueCreating { get; set; } = true;

        /// <summary>
        /// 鼠标状态,表示可视化的鼠标状态；当推拽状态下，根据鼠标是否落入图形中，显示图形不一样的鼠标状态；
        /// </summary>
        public bool MouseUpState { get; set; } = true;

        /// <summary>
        /// 允许删除
        /// （2020.03.18）将该属性从线中转入该基础类；扩展键删除、鼠标删除及程序删除；
        /// </summary>
        public bool AllowDelete { get; set; } = true;

        /// <summary>
        /// 允许鼠标删除
        /// </summary>
        public bool AllowMouseDelete { get; set; } = true;

        /// <summary>
        /// 允许程序删除
        /// </summary>
        public bool AllowProgramedDelete { get; set; } = true;

        /// <summary>
        /// 是否显示工具按钮
        /// </summary>
        public bool ToolTipVisible { get; set; } = true;
        public int ModelFormatType { get; set; }
        public string ModelType { get; set; }
        /// <summary>
        /// The relationship object is created once per element and cannot be replaced, only
        /// modified through its own members.
        /// </summary>
        public ElementRelationShip RelationShip { get; } = new ElementRelationShip();

        /// <summary>
        /// 所属图形
        /// </summary>
        public IDiagram Diagram
        {
            get
            {
                // The diagram is resolved lazily from DiagramManager by DiagramID and cached.
                // While DiagramID is empty, or the manager returns null, each read returns null
                // and the lookup is tried again on the next read.
                if (m_dgm == null && !string.IsNullOrEmpty(DiagramID))
                {
                    m_dgm = DiagramManager.GetDiagram(DiagramID);
                }
                return m_dgm;
            }
            // The internal setter lets other types in this assembly attach a diagram directly,
            // bypassing the DiagramID lookup.
            internal set => m_dgm = value;
        }

        /// <summary>
        /// 图元类型
        /// </summary>
        public virtual MapType MapType => MapType.None;

        /// <summary>
        /// 是否只读
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// 当前状态
        /// </summary>
        public ElementState ElementState { get; set; }

        /// <summary>
        /// 任意东西
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// 获取点集集合
        /// </summary>
        public Point[] Points
        {
            get
            {
                // A null assignment is turned into an empty array on the next read, so callers of
                // Points never receive null.
                if (m_points == null)
                    m_points = Array.Empty<Point>();
                return m_points;
            }
            set => m_points = value;
        }

        /// <summary>
        /// 修饰信息
        /// </summary>
        public Stereotype Stereotype
        {
            get
            {
                // The stereotype is built once, on first read. It checks the m_dgm field rather
                // than the Diagram property, so no DiagramManager lookup happens here. If a
                // diagram is cached and holds an element with this ID, the stereotype is bound to
                // that registered element, which may be a different object than this one;
                // otherwise it is bound to this.
                if (m_stereotype == null)
                {
                    if (m_dgm != null)
                    {
                        IElement ele = m_dgm.GetElement(ID);
                        if (ele != null)
                            m_stereotype = new Stereotype(ele);
                        else
                            m_stereotype = new Stereotype(this);
                    }
                    else
                        m_stereotype = new Stereotype(this);
                }
                return m_stereotype;
            }
        }

        /// <summary>
        /// 获取或设置用于该图形元素的图标
        /// </summary>
        public IImage? Icon { get; set; } = null;

        /// <summary>
        /// 获取或设置用于该图形元素的图像
        /// </summary>
        public IImage? Image
        {
            get => m_image;
            set
            {
                // Only a real change is processed; assigning the same reference does nothing,
                // including not clearing the GetImage cache.
                if (m_image != value)
                {
                    IImage? oldImage = m_image;
                    bool orgNull = (m_image == null);
                    m_image = value;
                    // Clearing m_useImage forces GetImage to choose its image again, so the new
                    // value, or the SVG or type image when the new value is null, takes effect.
                    m_useImage = null;

                    // ImageChanged fires only when an image existed before, this object is the
                    // diagram's registered instance for its ID, and no SVG icon is cached for
                    // IconID. A first assignment from null never raises it.
                    if (!orgNull && Diagram.GetElement(ID) == this && !ExistSvgImage())
                        ImageChanged(oldImage, m_image);
                }
            }
        }

        /// <summary>
        /// 图片地址
        /// </summary>
        public string? ImageFileName { get; set; } = null;

        /// <summary>
        /// 终点集合
        /// </summary>
        public List<IEndPoint> EndPoints
        {
            get
            {
                // The list is created on first access, so EndPoints is never null unless null is
                // assigned explicitly.
                if (m_csps == null)
                    m_csps = new List<IEndPoint>();
                return m_csps;
            }
            set
            {
                m_csps = value;
            }
        }

        /// <summary>
        /// 终点位置推断接口
        /// </summary>
        public virtual IElementEndPointPositionInfer EndPointPostionInfer
        {
            get
            {
                // A default BaseEndPointPositionInfer bound to this element is created lazily.
                // Subclasses can override the property or assign a different infer object.
                if (m_endPointPostionInfer == null)
                    m_endPointPostionInfer = new BaseEndPointPositionInfer(this);
                return m_endPointPostionInfer;
            }
            set
            {
                m_endPointPostionInfer = value;
            }
        }

        /// <summary>
        /// 框的类型
        /// </summary>
        public TipsFrameType TipsFrameType { get; set; } = TipsFrameType.None;

        /// <summary>
        /// 开发版本
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 仿真信息
        /// </summary>
        public virtual SimulationInfo? SimInfo { get; set; } = null;

        /// <summary>
        /// 是否推拽当前图形时，拖数据，拖数据时将数据中方框放在自己身上
        /// </summary>
        public bool IsDragingDataToAttachCurrent { get; set; } = false;
 
        /// <summary>
        /// Backing fields start as empty strings rather than null; an empty m_id is what makes the
        /// ID getter generate a GUID.
        /// </summary>
        private string m_id = string.Empty;
        private string m_dgmId = string.Empty;
        private string m_iconId = string.Empty;
        private string m_typeID = string.Empty;
        private string m_baseTypeId = string.Empty;
        private string m_text = string.Empty;
        private bool m_selected = false;
        private bool m_visible = true;
        /// <summary>
        /// Cache behind the Diagram property, filled by the lazy DiagramManager lookup or by the
        /// internal setter; the Stereotype getter reads it directly.
        /// </summary>
        private IDiagram m_dgm = null;
        private Point[] m_points = Array.Empty<Point>();
        private Stereotype m_stereotype;
        private IImage? m_image = null;
        /// <summary>
        /// Result cached by GetImage; it stays until the Image setter resets it.
        /// </summary>
        private IImage m_useImage = null;
        /// <summary>
        /// Backing list for EndPoints, created on demand by the getter.
        /// </summary>
        private List<IEndPoint> m_csps;
        private IElementEndPointPositionInfer m_endPointPostionInfer = null;
        /// <summary>
        /// Set to true on the registered element and on each of its text metas while
        /// UpdataElementByBusiness runs the three update steps, and set back to false afterwards.
        /// </summary>
        internal bool m_currNotifingByBusiness = false;

        /// <summary>
        /// 构造一个图形要素对象
        /// </summary>
        public BaseElement()
        {
        }

        /// <summary>
        /// 清除点信息
        /// </summary>
        /// <param name="deep"></param>
        public virtual void ClearPoints(bool deep = false)
        {
            // The base version replaces the stored points with an empty array whatever value deep
            // has; derived elements can clear more state in overrides.
            this.m_points = Array.Empty<Point>();
        }
        
        /// <summary>
        /// 创建完成
        /// </summary>
        public virtual void CreatedElement(IDiagram dgm)
        {

        }

        /// <summary>
        /// 绘制对象
        /// ，建议在该方法中使用try代码块
        /// </summary>
        /// <param name="graphics">Avalonia图形接口类型对象</param>
        /// <param name="dgm">图形对象</param>
        public virtual void Draw(DrawingContext context,IDiagram dgm)
        {
        }

        /// <summary>
        /// 拖动时绘制边框
        /// </summary>
        public virtual void DrawBorderFrameWhenIsDrag(DrawingContext context, IDiagram dgm,MovedElement mov, Point[] screenPs)
        {
        }

        /// <summary>
        /// 选中时绘制边框标志
        /// </summary>
        public virtual void DrawBorderFrameWhenIsTrg(DrawingContext graphics, IDiagram dgm, Point[] screenPs)
        {
        }

        /// <summary>
        /// 绘制框类型
        /// </summary>
        protected virtual void DrawTipsFrameType(DrawingContext graphics, IDiagram dgm, Point[] screenPs)
        {
        }

        /// <summary>
        /// 绘制附着边框，这一步之后，有些图形需要绘制，有些图形不绘制
        /// </summary>
        public virtual void DrawAttachMarkAfterAllDrawed(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
        }

        /// <summary>
        /// 图形要素命中测试
        /// </summary>
        /// <param name="dgm">图形</param>
        /// <param name="scenePt">鼠标位置</param>
        /// <param name="state">鼠标状态</param>
        /// <returns></returns>
        public virtual HitTest OnHitTest(IDiagram dgm, Point scenePt, MouseState state)
        {
            // The base returns null, which means no hit, so an element type must override this to
            // take part in hit testing.
            return null;
        }

        /// <summary>
        /// 获取当前对象图形坐标(x,y)表示，其实是鼠标都获取的
        /// 返回坐标相当于原始坐标，没有操作缩放和移动
        /// </summary>
        /// <returns></returns>
        public Point[] GetDiagramPos()
        {
            // GetScenePos supplies scene points, and the diagram converts them to unscaled,
            // unscrolled diagram coordinates; a non-null Diagram is required.
            return Diagram.GetDiagramPtsByScenePts(GetScenePos());
        }

        /// <summary>
        /// 获取当前对象屏幕坐标
        /// 获取场景坐标，包括缩放因子和滚动因子
        /// isRealValue 为true，最小宽或最小高是按实际值获取
        /// </summary>
        public virtual Point[] GetScenePos(bool isRealValue = false)
        {
            // ToArray hands a copy to the conversion so an override cannot alter m_points in
            // place. An element with no points yields an empty array, and isRealValue has no
            // effect in this base version.
            if (m_points.Length > 0)
                return ElementPosToScenePos(m_points.ToArray());
            else
                return Array.Empty<Point>();
        }

        /// <summary>
        /// 添加边界线点
        /// </summary>
        /// <param name="scenePoints"></param>
        public virtual void AddBorderPoint(Point[] scenePs, bool operCmd = false)
        {
            // An empty input leaves the existing points untouched.
            if (scenePs.IsEmpty())
                return;
            Point[] oldScreenPoints;
            if (Points.Length == 0)
                oldScreenPoints = Array.Empty<Point>();
            else
                oldScreenPoints = GetScenePos(false);

            // Scene points are converted to element space through the overridable
            // ScenePosToElementPos before being stored; the base conversion is identity.
            this.m_points = ScenePosToElementPos(scenePs);
        }

        /// <summary>
        /// 将对象边框点发生改变的值传出去，这样子类对象在获取边框点的时候不需要进行重新获取
        /// </summary>
        /// <param name="oldPs"></param>
        /// <param name="newPs"></param>
        internal void TriggerBorderPointChanged(Point[] oldPs, Point[] newPs)
        {
            // Lets other types in the assembly raise the protected BorderPointChanged hook with
            // the old and new border points.
            BorderPointChanged(oldPs, newPs);
        }

        /// <summary>
        /// 边框点发生改变
        /// </summary>
        /// <param name="oldPs"></param>
        /// <param name="newPs"></param>
        protected virtual void BorderPointChanged(Point[] oldPs, Point[] newPs)
        {

        }

        /// <summary>
        /// 从屏幕空间转为当地坐标空间 
        /// </summary>
        /// <param name="screenPos"></param>
        /// <returns></returns>
        public virtual Point[] ScenePosToElementPos(Point[] scenePos)
        {
            // Identity in the base class: element space equals scene space, and the same array
            // instance is returned, not a copy.
            return scenePos;
        }

        /// <summary>
        /// 从局部坐标转换到屏幕坐标
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public virtual Point[] ElementPosToScenePos(Point[] points)
        {
            // Also identity, but only while a Diagram is available. Without one, or for null or
            // empty input, the result is an empty array, which makes GetScenePos empty for an
            // element not yet tied to a diagram.
            if (Diagram != null && points != null && points.Length > 0)
            {
                return points;
            }
            else
                return Array.Empty<Point>();
        }

        /// <summary>
        /// 选中状态改变
        /// </summary>
        protected virtual void SelectedChanged()
        {
        }

        /// <summary>
        /// 可见状态改变
        /// </summary>
        protected virtual void VisibleChanged()
        {
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// 获得要素标志
        /// </summary>
        /// <returns></returns>
        public string GetMark(bool isTemplate = false)
        {
            // The element is first written into an entity named "element" through WriteValueTo,
            // honouring isTemplate, and then rendered as XML.
            EntityDefinition ed = new EntityDefinition("element", "element");
            this.WriteValueTo(ed.Entities, isTemplate);

            XmlDocument xmlDoc = CommonFun.CreateDocumentHeader();

            XmlNode nodeRoot = xmlDoc.SelectSingleNode("root");
            // CreateDocumentHeader is expected to produce a document with a "root" node; if none
            // is found, the mark is an empty string.
            if (nodeRoot == null)
            {
                return string.Empty;
            }
            XmlNode nodeElement = xmlDoc.CreateElement("element");
            nodeRoot.AppendChild(nodeElement);
            nodeRoot.AppendChild(nodeElement);

            // FormNode writes the entity tree under the element node. Only that node's OuterXml is
            // returned, so the result is a single element fragment that SetMark can parse back.
            CommonFun.FormNode(ed, xmlDoc, nodeElement);

            return nodeElement.OuterXml;
        }

        /// <summary>
        /// 设置要素标志
        /// </summary>
        /// <param name="xmlContent"></param>
        /// <param name="isTemplate"></param>
        public void SetMark(string xmlContent, bool isTemplate = false)
        {
            // Null or empty content is ignored and leaves the element unchanged.
            if (xmlContent == null || xmlContent.Length == 0)
                return;

            XmlDocument xmlDoc = CommonFun.CreateDocumentHeader();
            XmlNode nodeRoot = xmlDoc.SelectSingleNode("root");
            if (nodeRoot == null)
                return; 

            XmlNode nodeElements = xmlDoc.CreateElement("elements");
            nodeRoot.AppendChild(nodeElements);
            // The fragment is placed under root/elements through InnerXml; malformed XML makes the
            // InnerXml assignment throw XmlException.
            nodeElements.InnerXml = xmlContent;

            string strSelectPath = "/root/elements/element";
            EntityDefinition.Collection entities = new EntityDefinition.Collection();
            XmlNodeList nodeList = xmlDoc.SelectNodes(strSelectPath);
            // Exactly one element node must be present. Zero or several leave the entity
            // collection empty, and nothing is read.
            if (nodeList != null && nodeList.Count == 1)
            {
                XmlElement nodeEle = nodeList[0] as XmlElement;
                if(nodeEle != null)
                    CommonFun.FormEntityDefinition(entities, nodeEle);
            }

            // Values are applied through ReadValueFrom, so GetMark followed by SetMark copies
            // every persisted property, including the id when not in template mode.
            if (entities.Count == 1)
                ReadValueFrom(entities[0].Entities, isTemplate);
        }

        /// <summary>
        /// 鼠标按下
        /// </summary>
        /// <param name="e"></param>
        public virtual void OnMouseDown(PointerPressedEventArgs e)
        {

        }

        /// <summary>
        /// 鼠标移动事件
        /// </summary>
        /// <param name="e"></param>
        public virtual void OnMouseMove(PointerEventArgs e)
        {
        }

        /// <summary>
        /// 鼠标弹起
        /// </summary>
        /// <param name="e"></param>
        public virtual void OnMouseUp(PointerReleasedEventArgs e)
        { 
        }

        /// <summary>
        /// 修正移动的增量点 
        /// </summary>
        /// <param name="dgm">图形区</param>
        /// <param name="movEle">移动的要素</param>
        /// <param name="deltaPoint">增量点</param>
        /// <returns></returns>
        public virtual Point CorrectMovedDeltaPoint(IDiagram dgm, MovedElement movEle, Point deltaPoint)
        {
            // The base accepts the move delta unchanged; overrides can snap or limit it.
            return deltaPoint;
        }

        /// <summary>
        /// 正在删除元素,返回false将终止删除
        /// </summary>
        public virtual bool DeletingElement(IElement[] eles)
        {
            // The base never vetoes a deletion.
            return true;
        }

        /// <summary>
        /// 删除元素之后
        /// </summary>
        public virtual void DeletedElement(IElement[] eles)
        { }

        /// <summary>
        /// 获取因为形状移动而需要联动的其他元素
        /// </summary>
        /// <param name="eles"></param>
        /// <param name="movElem"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public virtual List<IElement> GetCascadeElements(IElement[] eles, MovedElement movElem, CascadeElemOperType type)
        {
            // No cascade elements by default; a new list is returned on every call, so callers may
            // modify it freely.
            return new List<IElement>();
        }

        /// <summary>
        /// 获取相关线图形
        /// </summary>
        /// <returns></returns>
        public List<ILine> GetLines()
        {
            // The predicate accepts every end point, so this returns each distinct non-null line
            // attached to this element.
            return this.GetLines((s) => true);
        }

        /// <summary>
        /// 获取相关线图形
        /// </summary>
        /// <returns></returns>
        public List<T> GetLines<T>() 
        {
            List<T> lines = new List<T>();
            List<ILine> listLines = GetLines((s) => true);
            // The full line list is filtered by runtime type: lines that are not a T are dropped,
            // and the order of the rest is kept.
            foreach (ILine line in listLines)
            {
                if (line is T item)
                    lines.Add(item);
            }
            return lines;
        }

        /// <summary>
        /// 获取跟指定图元之间的连接线
        /// </summary>
        public List<ILine> GetLines(IElement ele)
        {
            List<ILine> lines = new List<ILine>();
            // A line is kept when the other end of the connection is attached to ele, compared by
            // reference. Unlike the predicate-based overload, this loop does not remove repeated
            // lines.
            foreach (var ep in this.EndPoints)
            {
                var oep = ep.GetOtherEndPoint();
                if (oep != null && oep.AttachElem == ele)
                {
                    lines.Add(ep.Line);
                }
            }

            return lines;
        }

        /// <summary>
        /// 获取作为源端节点的连线
        /// </summary>
        /// <returns></returns>
        public List<ILine> GetLineWhenIsSrcElement()
        {
            // Source lines are those whose end point on this element has IsInput set to true.
            return this.GetLines((s) => s.IsInput);
        }

        /// <summary>
        /// 获取相关线图形
        /// </summary>
        /// <returns></returns>
        public List<T> GetLineWhenIsSrcElement<T>()
        {
            List<T> lines = new List<T>();
            List<ILine> listLines = this.GetLines((s) => s.IsInput);
            foreach (ILine line in listLines)
            {
                if (line is T item)
                    lines.Add(item);
            }
            return lines;
        }

        /// <summary>
        /// 获取跟指定图元之间的连接线
        /// </summary>
        public List<ILine> GetLineWhenIsSrcElement(IElement trgElem)
        {
            List<ILine> lines = GetLineWhenIsSrcElement();

            // Source lines are narrowed to those whose End is attached to trgElem, compared by
            // reference.
            return lines.Where((s) => s.End.AttachElem == trgElem).ToList();
        }

        /// <summary>
        /// 获取作为目标端节点的连线
        /// </summary>
        /// <returns></returns>
        public List<ILine> GetLineWhenIsTrgElement()
        {
            // Target lines are those whose end point on this element has IsInput set to false.
            return this.GetLines((s) => !s.IsInput);
        }

        /// <summary>
        /// 获取相关线图形并转换成具体类型对象
        /// </summary>
        /// <returns></returns>
        public List<T> GetLineWhenIsTrgElement<T>()
        {
            List<T> lines = new List<T>();
            List<ILine> listLines = this.GetLines((s) => !s.IsInput);
            foreach (ILine line in listLines)
            {
                if (line is T item)
                    lines.Add(item);
            }
            return lines;
        }

        /// <summary>
        /// 获取跟指定图元之间的连接线
        /// </summary>
        public List<ILine> GetLineWhenIsTrgElement(IElement srcElem)
        {
            List<ILine> lines = GetLineWhenIsTrgElement();

            // Target lines are narrowed to those whose Start is attached to srcElem.
            return lines.Where((s) => s.Start.AttachElem == srcElem).ToList();
        }

        /// <summary>
        /// 获取关联的图形
        /// </summary>
        /// <returns></returns>
        public List<IElement> GetRelationElement()
        {
            List<IElement> eles = new List<IElement>();
            // One entry is added per end point whose opposite end is attached, so an element
            // joined to this one by two lines appears twice.
            foreach (var ep in this.EndPoints)
            {
                var oep = ep.GetOtherEndPoint();
                if (oep != null)
                {
                    var ele = oep.AttachElem;
                    if (ele != null)
                        eles.Add(ele);
                }
            }
            return eles;
        }

        /// <summary>
        /// 获取指定连线类型关联的图形
        /// </summary>
        /// <param name="lineTypeID"></param>
        /// <returns></returns>
        public List<IElement> GetRelationElement(string lineTypeID)
        {
            List<IElement> eles = new List<IElement>();
            foreach (var ep in this.EndPoints)
            {
                // Filters on the connecting line's TypeID with ordinal string equality; each end
                // point is expected to have a non-null Line here.
                if (ep.Line.TypeID == lineTypeID)
                {
                    var oep = ep.GetOtherEndPoint();
                    if (oep != null && oep.AttachElem != null)
                    {
                        eles.Add(oep.AttachElem);
                    }
                }
            }
            return eles;
        }

        /// <summary>
        /// 获取作为源端的关联图形
        /// </summary>
        /// <returns></returns>
        public List<IElement> GetRelationElementWhenIsSrc()
        {
            List<IElement> eles = new List<IElement>();

            List<ILine> lines = GetLineWhenIsSrcElement();
            // Each source line contributes its target element, and lines without one are skipped;
            // several lines to the same element give repeated entries.
            foreach (var line in lines)
            {
                IElement ele = line.GetTargetElement();
                if(ele != null)
                    eles.Add(ele);
            }
            return eles;
        }

        /// <summary>
        /// 获取作为目标端的关联图形
        /// </summary>
        /// <returns></returns>
        public List<IElement> GetRelationElementWhenIsTrg()
        {
            List<IElement> eles = new List<IElement>();

            List<ILine> lines = GetLineWhenIsTrgElement();
            // Mirror of the source case: each target line contributes its source element, and
            // lines without one are skipped.
            foreach (var line in lines)
            {
                IElement ele = line.GetSourceElement();
                if (ele != null)
                    eles.Add(ele);
            }
            return eles;
        }

        /// <summary>
        /// 获取相关线图形
        /// </summary>
        /// <returns></returns>
        private List<ILine> GetLines(Func<IEndPoint, bool> func)
        {
            List<ILine> lines = new List<ILine>();
            foreach (var endPoint in EndPoints)
            {
                // The predicate runs first, then null lines are skipped and a line already
                // collected is not added again, so a line with both ends on this element appears
                // once.
                if (func.Invoke(endPoint) && endPoint.Line != null && !lines.Contains(endPoint.Line))
                {
                    lines.Add(endPoint.Line);
                }
            }
            return lines;
        }

        /// <summary>
        /// 所定义的字符串表示。复杂对象根据不同对象不同形式，如OBDTag复杂对象
        /// </summary>
        public override string ToString()
        { 
            string text = string.Empty;
            // Elements implementing ITextOper show their TextMeta's text instead of their own
            // Text, and a null text becomes empty. For example, MapType None with text "A" gives
            // "None:A".
            ITextOper? textOper = this as ITextOper;
            if (textOper != null)
            {
                text = textOper.TextMeta.Text;
            }
            else
                text = Text;

            return MapType.ToString() + ":" + (text == null ? "" : text);
        }

        #region IReadWriteEntity接口实现
        public virtual void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            // In template mode, text meta elements omit their name, so a template written from a
            // text meta carries no name.
            bool isTextMetaElement = isTemplate && (this is ITextMeta);

            if (!string.IsNullOrEmpty(Name) && !isTextMetaElement)
                entities.Add(new EntityDefinition("name", Name));
            // Text, visible state, id, diagram id, business id and icon keys are written only
            // outside template mode, so templates hold type and style keys but not instance data.
            if(!isTemplate && !string.IsNullOrEmpty(Text))
            {
                entities.Add(new EntityDefinition("text", Text));
            } 
            // AttachText elements write no typeID or baseTypeID.
            if(!(this is AttachText))
            {
                entities.Add(new EntityDefinition("typeID", TypeID));
                entities.Add(new EntityDefinition("baseTypeID", BaseTypeID));
            } 
            if(!isTemplate )
                entities.Add(new EntityDefinition("visible", Visible.ToString()));
            Bitmap bitmap;
            if (!isTemplate)
            {
                entities.Add(new EntityDefinition("id", ID));
                entities.Add(new EntityDefinition("diagramID", DiagramID));
                if (!string.IsNullOrEmpty(BusinessID))
                    entities.Add(new EntityDefinition("businessID", BusinessID));
                if(!string.IsNullOrEmpty(IconID))
                {
                    entities.Add(new EntityDefinition("iconID", IconID));
                    // When the customization cache resolves an SVG path for the icon, the path is
                    // stored next to the icon id.
                    string path = CustomizationCache.GetSvgImagePath(IconID);
                    if (!string.IsNullOrEmpty(path))
                    {
                        entities.Add(new EntityDefinition("iconPath", path));
                    }
                }
            }
            // allowMove and mapType are written in every mode; mapType is stored as the enum's
            // integer value.
            entities.Add(new EntityDefinition("allowMove", AllowMove.ToString()));
            entities.Add(new EntityDefinition("mapType", ((int)MapType).ToString()));
            // Only ITextOper elements persist a nested stereotype entity. Reading the Stereotype
            // property here may create it lazily, and the getter never returns null.
            if(this is ITextOper && Stereotype != null)
            {
                EntityDefinition edSte = new EntityDefinition("stereotype", "stereotype");
                entities.Add(edSte);
                this.Stereotype.WriteValueTo(edSte.Entities, isTemplate);
            }
            if(!isTemplate)
                entities.Add(new EntityDefinition("version", "3.0"));
            // Only Bitmap images are stored, encoded as Base64 PNG; other IImage kinds are not
            // written, and an empty encoding result is skipped.
            if (Image != null && (bitmap = Image as Bitmap) != null)
            {
                //只支持向Image中存储位图
                string strImg = CommonFun.ToBase64(bitmap, CommonFun.BitmapFormat.Png);
                if (!string.IsNullOrEmpty(strImg))
                    entities.Add(new EntityDefinition("image", strImg));
            }
            // tipsType is written only when it is not None, and allowDelete only when it is false.
            // When a key is absent, ReadValueFrom leaves that property as it was.
            if(TipsFrameType != TipsFrameType.None)
                entities.Add(new EntityDefinition("tipsType", ((int)TipsFrameType).ToString()));
            if(!AllowDelete)
                entities.Add(new EntityDefinition("allowDelete", AllowDelete.ToString()));
        }

        public virtual void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            // The id, text, visible and image keys are written to backing fields rather than
            // through the setters, so loading does not run the change checks or raise
            // OnTextChanged, VisibleChanged or ImageChanged. The other keys go through their
            // property setters.
            CommonFun.ReadValueFrom(entities, "id", (ed) => {  m_id = ed.Value; },true);
            CommonFun.ReadValueFrom(entities, "diagramID", (ed) => { DiagramID = ed.Value; }, true);
            CommonFun.ReadValueFrom(entities, "businessID", (ed) => {BusinessID = ed.Value; }, true);
            CommonFun.ReadValueFrom(entities, "iconID", (ed) => {IconID = ed.Value; }, true);
            // The last argument is true for the identity keys and !isTemplate for the rest. A
            // template read such as the one in ConvertElementTemplate therefore passes false for
            // typeID, name, text, visibility, image and the other style keys.
            CommonFun.ReadValueFrom(entities, "typeID", (ed) => {TypeID = ed.Value; }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "baseTypeID", (ed) => { BaseTypeID = ed.Value; }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "name", (ed) => { Name = ed.Value; }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "text", (ed) => {m_text = ed.Value; }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "visible", (ed) => 
            {
                bool visible;
                // bool.TryParse yields false when parsing fails, so a malformed visible value
                // hides the element; "True" and "false" in any letter case parse correctly.
                bool.TryParse(ed.Value, out visible);
                m_visible = visible; 
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "allowMove", (ed) =>
            {
                bool allowMove;
                bool.TryParse(ed.Value, out allowMove);
                // A malformed allowMove value likewise parses to false and locks the element in
                // place.
                AllowMove = allowMove;
            }, !isTemplate);
            // A template's stereotype names are read too: the shape of a kind tied to a stereotype
            // (e.g. Block's «block») takes them from its template (Diagram.SetElementStyleByTemplate).
            CommonFun.ReadValueFrom(entities, "stereotype", (ed) =>
            {
                if (Stereotype != null)
                {
                    Stereotype.ReadValueFrom(ed.Entities, isTemplate);
                }
            }, true);
            CommonFun.ReadValueFrom(entities, "version", (ed) => {Version = ed.Value; },true);
            // The image key is read before imageFileName, so a successful file-name rebase below
            // replaces the image decoded here.
            CommonFun.ReadValueFrom(entities, "image", (ed) => {m_image =  CommonFun.ToImage( ed.Value); },!isTemplate);
            string m_imgFileName  = string.Empty;
            CommonFun.ReadValueFrom(entities, "imageFileName", (ed) => { m_imgFileName = ed.Value; }, !isTemplate);
            if (!string.IsNullOrEmpty(m_imgFileName))
            {
                // A stored file name is rebased onto the application directory from the first
                // "Images" segment. For example, a stored "C:\\a\\Images\\x.svg" with base
                // "C:\\b\\" becomes "C:\\b\\Images\\x.svg"; a name without "Images" is ignored.
                string appPath = AppContext.BaseDirectory;
                int index = m_imgFileName.IndexOf("Images");
                if (index > -1)
                {
                    string relativeFileName = m_imgFileName.Substring(index);
                    string reDgmImgPath = appPath + relativeFileName;
                    // The file is converted as SVG whatever its extension and assigned through the
                    // Image setter, so m_useImage is reset and ImageChanged can fire.
                    this.Image = CommonFun.ConvertSvgToBitMap(reDgmImgPath, ExtendClass.EmptySize);
                }
            }
            CommonFun.ReadValueFrom(entities, "tipsType", (ed) => {
                int tt;
                // A failed parse leaves 0, which is cast to TipsFrameType.
                int.TryParse(ed.Value, out tt);
                TipsFrameType = (TipsFrameType)tt;  
            }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "allowDelete", (ed) => {
                bool ad;
                // A failed parse gives false and disables deletion, since TryParse yields false on
                // failure.
                bool.TryParse(ed.Value, out ad);
                AllowDelete = ad;
            }, !isTemplate);
        }
        #endregion

        /// <summary>
        /// 获取线框边序号，线框边序号从0到3，线框左边称为0边、底边称为1边、右边称为2边、上边称为3边。0也表示边线上
        /// </summary>
        /// <param name="point">坐标点</param>
        /// <returns></returns>
        public virtual int GetBorderNo(Point point)
        {
            // The base reports edge 0 for any point; element types with real borders must
            // override.
            return 0;
        }

        /// <summary>
        /// 获取指定参考图形相对自己的边线线框边号
        /// </summary>
        /// <param name="otherShape">参考图形</param>
        /// <param name="point">另外的图形的坐标点，坐标值都相对当前图形</param> 
        /// <returns>当前图形对于参考图形的线型象限，0或5表示在内部</returns>
        public virtual int GetBorderNo(IElement otherShape, Point point)
        {
            // The base reports edge 0 for any other shape and point.
            return 0;
        }

        /// <summary>
        /// 获取距离指定线框边端点指定距离上的一点
        /// 该点为边线上的一点
        /// </summary>
        /// <param name="borderNo">线框边</param>
        /// <param name="distance">距离端点的距离</param>
        /// <returns></returns>
        public virtual Point GetDistancePoint(int borderNo, double distance)
        {
            // The base has no border geometry, so it returns the empty point.
            return ExtendClass.EmptyPoint;
        }

        /// <summary>
        /// 获取边线指定点距离指定边线起始端点的像素距离，该距离沿着边线走的顺时针距离
        /// </summary>
        /// <param name="borderNo"></param>
        /// <param name="Point"></param>
        /// <returns></returns>
        public virtual int GetPointDistance(int borderNo, Point Point)
        {
            // The base returns a distance of 0 for any edge and point.
            return 0;
        }

        /// <summary>
        /// 创建其他级联元素
        /// </summary>
        /// <returns></returns>
        public virtual IElement[] CreatCascadeElementWhenCreatingElement()
        {
            // The base creates no cascade elements when this element is created.
            return Array.Empty<IElement>();
        }
        /// <summary>
        /// 文本发生改变
        /// </summary>
        /// <param name="oldText"></param>
        /// <param name="newText"></param>
        protected virtual void OnTextChanged(string oldText, string newText)
        {
            
        }
        /// <summary>
        /// 判断是否存在图标
        /// </summary>
        /// <returns></returns>
        protected bool ExistIcon()
        {
            // True when an SVG icon is cached for IconID or a raster image is set; the SVG check
            // runs first.
            if (ExistSvgImage())
            {
                return true;
            }
            else if (ExistImage())
            {
                return true;
            }
            else 
            {
                return false;
            }
        }
        /// <summary>
        /// 否存在Svg图片
        /// </summary>
        /// <returns></returns>
        protected bool ExistSvgImage()
        {
            // Needs a non-empty IconID that the customization cache reports as having an SVG
            // image.
            if (!string.IsNullOrEmpty(IconID) && CustomizationCache.ExistSVGImage(IconID))
                return true;
            else
                return false;
        }

        protected bool ExistImage()
        {
            // Checks the field, not GetImage, so SVG icons and per-type diagram images do not
            // count.
            return this.m_image != null;
        }

        /// <summary>
        /// 获取图标
        /// </summary>
        /// <returns></returns>
        public IImage? GetIcon()
        {
            // Icon is resolved lazily: the set Image is preferred, then the cached SVG for IconID.
            // If neither exists, Icon stays null and the lookup repeats on the next call.
            if (Icon == null)
            {
                IImage image = null;
                if (this.Image != null)
                {
                    image = this.Image;
                }
                else if (ExistSvgImage())
                {
                    image = CustomizationCache.GetImage(IconID);
                }

                if (image != null)
                {
                    this.Icon = image;

                    ITextOper? textOper = this as ITextOper;
                    if (textOper != null && textOper.TextMeta != null)
                    {
                        // After an icon is first assigned, the main text meta recomputes its
                        // border points with false, because the icon can change the layout of the
                        // text.
                        textOper.TextMeta.ResetFormBorderPoints(false);
                    }
                }
            }
            return this.Icon;
        }

        /// <summary>
        /// 获取图片
        /// </summary>
        /// <returns></returns>
        public IImage? GetImage()
        {
            // The result is cached in m_useImage with a fixed priority: the explicit image, then
            // the SVG for IconID, then the diagram's image for this TypeID. A null result is not
            // cached and is looked up again on each call, and the last branch needs a non-null
            // Diagram.
            if (m_useImage == null)
            {
                if (this.m_image != null)
                {
                    m_useImage = m_image;
                }
                else if (ExistSvgImage())
                {
                    m_useImage = CustomizationCache.GetImage(IconID);
                }
                else
                    m_useImage = this.Diagram.GetElemImage(TypeID);
            }
            return m_useImage;
        }

        /// <summary>
        /// =========================== 修饰显示内容相关方法 =====================
        /// 修饰名称发生改变
        /// </summary>
        /// <param name="oldNames"></param>
        /// <param name="newNames"></param>
        public virtual void OnStereotypeNameChanged(string[] oldNames, string[] newNames)
        {

        }

        /// <summary>
        /// 修饰显示样式发生改变
        /// </summary>
        /// <param name="type"></param>
        public virtual void OnStereotypeVisTypeChanged(StereotypeVisibleStyle type)
        {

        }

        /// <summary>
        /// 字体名称发生改变
        /// </summary>
        /// <param name="fontName"></param>
        public virtual void FontNameChanged(string fontName)
        {
            // Each font hook clears the cached FormattedText of the main text meta so it is
            // formatted again with the new font settings.
            SetMainTextFormattedText();
        }

        /// <summary>
        /// 字体大小发生改变
        /// </summary>
        /// <param name="fontSize"></param>
        public virtual void FontSizeChanged(double fontSize)
        {
            SetMainTextFormattedText();
        }

        /// <summary>
        /// 字体样式发生改变
        /// </summary>
        /// <param name="fontStyle"></param>
        public virtual void FontStyleChanged(FontStyle fontStyle)
        {
            SetMainTextFormattedText();
        }

        /// <summary>
        /// 是否加下划线发生改变
        /// </summary>
        /// <param name="isUnderline"></param>
        public virtual void FontUnderlineChanged(bool isUnderline)
        {
            SetMainTextFormattedText();
        }

        /// <summary>
        /// 字体是否加粗发生改变
        /// </summary>
        /// <param name="isBold"></param>
        public virtual void FontBoldChanged(bool isBold)
        {
            SetMainTextFormattedText();
        }

        /// <summary>
        /// 字体是否为斜体
        /// </summary>
        /// <param name="isItalic"></param>
        public virtual void FontItalicChanged(bool isItalic)
        {
            SetMainTextFormattedText();
        }

        public virtual void FontColorChanged()
        {
            // Colour changes clear the formatted text in the same way as the other font hooks.
            SetMainTextFormattedText();
        }

        private void SetMainTextFormattedText()
        {
            // Nothing happens for elements that are neither a text meta nor a text operator.
            ITextMeta? tm = GetMainTextMain();
            if (tm != null)
                tm.FormattedText = null;
        }

        /// <summary>
        /// 是否允许连接线开始点或结束点连上去
        /// </summary>
        /// <param name="asStart"></param>
        /// <returns></returns>
        public virtual bool AllowConnLine(ILine line, bool asStart)
        {
            // The base lets any line connect at either end.
            return true;
        }

        /// <summary>
        /// 获取点校正，该方法主要用于连接线与其他对象进行交互计算，当需要显示自己图形结果时，需要考虑该方法的作用
        /// </summary>
        /// <param name="line"></param>
        /// <param name="ep"></param>
        /// <param name="crossPt"></param>
        /// <returns></returns>
        public virtual Point GetPointCorrection(ILine line, IEndPoint ep, Point crossPt)
        {
            // The base leaves the crossing point uncorrected.
            return crossPt;
        }

        /// <summary>
        /// 获取当前元素的中心坐标点，该方法主要用于连接线恢复终点相关计算时
        /// </summary>
        /// <param name="ep"></param>
        /// <returns></returns>
        public virtual Point GetCenterPoint(IEndPoint ep)
        {
            // The base has no centre and returns the empty point.
            return ExtendClass.EmptyPoint;
        }

        /// <summary>
        /// 清除关联的连接线内的终点位置
        /// </summary>
        public virtual void ClearEndPointPosition()
        {
            foreach (IEndPoint ep in this.EndPoints)
            {
                // Each line attached to this element clears its end point positions, then lines
                // connected to that line are cleared recursively.
                ep.Line.ClearEndPointPosition();
                ClearEndPointPosition(ep.Line);
            }
        }

        /// <summary>
        /// 清除关联的连接线内的终点位置
        /// </summary>
        private void ClearEndPointPosition(ILine line)
        {
            foreach (IEndPoint ep in line.EndPoints)
            {
                // End points that belong to the line itself are skipped. Each other line connected
                // to it is cleared and then searched in turn, which reaches chains of lines
                // attached to lines.
                if (ep.Line == line)
                    continue;
                ep.Line.ClearEndPointPosition();
                ClearEndPointPosition(ep.Line);
            }
        }

        /// <summary>
        /// =========================== IBusinessNotify接口 =====================
        /// 根据业务小组反馈的...更新要素
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public bool UpdataElementByBusiness(BusinessUpdateContent content)
        {
            // The diagram is fetched fresh from DiagramManager. If it is not loaded, the manager
            // is asked to load it by DiagramID before the lookup is tried again.
            IDiagram dgm = GetDiagram();
            if (dgm == null)
            {
                DiagramManager.OnLoadDiagram(this.DiagramID);
            }

            foreach (var v in content.Items)
            {
                if (v != null && !string.IsNullOrEmpty(v.Text))
                {
                    // Item texts that parse as JSON are marked as format descriptions. UpdateText
                    // later uses this flag to choose between plain text and format-description
                    // handling.
                    if (TextParser.IsJsonStr(v.Text))
                        v.IsFormatDescrible = true;
                }
            }

            dgm = GetDiagram();
            if (dgm != null)
            {
                // All updates run inside one command set on the diagram, so the changes they
                // record are grouped together.
                dgm.BeginCommandSet();
                ITextMeta[] texts = new ITextMeta[] { };

                // The update is applied to the diagram's registered element for this ID, which may
                // be a different instance than this one. If no element is registered, no update
                // step runs.
                BaseElement? ele = dgm.GetElement(this.ID) as BaseElement;
                
                if (ele != null)
                {
                    ele.m_currNotifingByBusiness = true;
                    ITextOper? txtOper = ele as ITextOper;
                    if (txtOper != null)
                    {
                        texts = txtOper.GetAllTextMeta().ToArray();
                        // Cast requires every text meta to be a BaseElement; any other type makes
                        // it throw InvalidCastException.
                        foreach (var t in texts.Cast<BaseElement>())
                        {
                            t.m_currNotifingByBusiness = true;
                        }
                    }
                    // The three steps always run in this order: start hook, dispatch by
                    // UpdateType, end hook.
                    ele.UpdatePropertyValueStart(dgm, content);
                    ele.UpdatePropertyValue(dgm, texts, content);
                    ele.UpdatePropertyValueEnd(dgm, content);
                    ele.m_currNotifingByBusiness = false;
                    ITextOper? t2 = ele as ITextOper;
                    if (t2 != null)
                    {
                        // The text metas are queried again before the flags are reset, so metas
                        // added during the update are cleared as well.
                        foreach (var t in t2.GetAllTextMeta().Cast<BaseElement>())
                        {
                            t.m_currNotifingByBusiness = false;
                        }
                    }
                }
                dgm.EndCommandSet();
            }
            // The final hook runs even when no diagram could be loaded, receiving null in that
            // case.
            UpdataElementByBusinessEnd(dgm, content);
            // The return value is true when the diagram could not be obtained.
            return dgm == null;
        }

        /// <summary>
        /// 属性更新开始
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="content"></param>
        protected virtual void UpdatePropertyValueStart(IDiagram? dgm, BusinessUpdateContent content)
        {

        }
        /// <summary>
        /// 属性更新结束
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="content"></param>
        protected virtual void UpdatePropertyValueEnd(IDiagram? dgm, BusinessUpdateContent content)
        {

        }

        /// <summary>
        /// 根据业务更新要素结束之后
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="content"></param>
        protected virtual void UpdataElementByBusinessEnd(IDiagram? dgm, BusinessUpdateContent content)
        {

        }

        /// <summary>
        /// 根据业务小组反馈的更新不同内容进行内容更改
        /// 该函数基于图形内部调用，从图形内部调用，则调用该函数之前已经执行了BeginCommandSet与EndCommandSet编程片断，因此函数中所有命令将会合并成一次撤消与重做
        /// </summary>
        /// <param name="dgm">图形</param>
        /// <param name="textMetas">文本元数据</param>
        /// <param name="content">内容</param>
        protected virtual void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            // The text metas are passed on as a list for most handlers; UpdateTagValue gets the
            // original array instead.
            List<ITextMeta> texts = textMetas.GetElements<ITextMeta>();

            // Dispatches on the numeric UpdateType, one handler per listed code; any code not
            // listed leaves the element unchanged. For example, 1 goes to UpdateText and 14 to
            // ConvertElement.
            if (content.UpdateType == 1)
            {
                UpdateText(dgm, texts, content);
            }
            else if (content.UpdateType == 17)
            {
                UpdateFormatDescribe(dgm, texts, content);
            }
            else if (content.UpdateType == 2)
            {
                UpdateStereotype(dgm, texts, content);
            }
            else if (content.UpdateType == 4)
            {
                UpdateImage(dgm, content);
            }
            else if (content.UpdateType == 13)
            {
                UpdateIcon(dgm, content);
            }
            else if (content.UpdateType == 3)
            {
                DeleteMapElement(dgm, content);
            }
            else if (content.UpdateType == 14)
            {
                ConvertElement(dgm, content);
            }
            else if (content.UpdateType == 24)
            {
                UpdateFontStyle(dgm, content);
            }
            else if (content.UpdateType == 25)
            {
                UpdateFontItalic(dgm, content);
            }
            else if (content.UpdateType == 26)
            {
                UpdateTipFrameType(dgm, content);
            }
            else if (content.UpdateType == 29)
            {
                DeleteAllChildElement(dgm);
            }
            else if (content.UpdateType == 52)
            {
                DeleteAllChildElementExceptPort(dgm);
            }
            else if (content.UpdateType == 262150)
            {
                UpdateTagValue(dgm, textMetas, content);
            }  
            else if (content.UpdateType == 35)
            {
                UpateTextEdit(dgm, content);
            }
            else if (content.UpdateType == 38)
            {
                UpdateStereotypeVisType(dgm, content);
            }
            else if (content.UpdateType == 42)
            {
                UpdateLegendUsing(dgm, content);
            }
            else if (content.UpdateType == 44)
            {
                UpdateLineWidth(dgm, content);
            }
            else if (content.UpdateType == 45)
            {
                UpdateLineStyle(dgm, content);
            }
            else if (content.UpdateType == 46)
            {
                UpdateLineColor(dgm, content);
            }
            else if (content.UpdateType == 47)
            {
                UpdateIsDrawLine(dgm, content);
            }
            else if (content.UpdateType == 50)
            {
                UpdateTextColor(dgm, content);
            }
            else if (content.UpdateType == 51)
            {
                UpdateBackColor(dgm, content);
            }
            else if (content.UpdateType == 53)
            {
                ElementRefactor(dgm, content);
            }
        }

        /// <summary>
        /// 更新文本
        /// 根据业务指定的要素类型重新计算，这些要素类型
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="content"></param>
        private void UpdateText(IDiagram dgm, List<ITextMeta> textMetas, BusinessUpdateContent content)
        {
            // Only a single-item update is applied. The item's IsFormatDescrible flag, set earlier
            // for JSON text, chooses between the format-description path and the plain-text path.
            if (content.Items.Count == 1)
            {
                PropertyItem item = content.Items[0];
                if (item.IsFormatDescrible)
                    UpdateFormatDesc(dgm, textMetas, item);
                else
                    UpdateText(dgm, textMetas, item);
            }
        }

        /// <summary>
        /// 更新文本
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="item"></param>
        private void UpdateText(IDiagram dgm, List<ITextMeta> textMetas, PropertyItem item)
        {
            if (dgm != null)
            {
                // The element registered under this ID is the one whose text is set; if it is
                // missing, nothing changes.
                var ele = this.Diagram.GetElement(ID);
                if (ele != null)
                {
                    ITextOper? to = this as ITextOper;
                    if (to != null)
                    {
                        // The format description is cleared directly on the TextMeta, not through
                        // UpdateValue, so plain text replaces any earlier formatted content.
                        to.TextMeta.FormatDescribe = null;
                    }   
                    this.Diagram.SetElementText(ele, item.Name, item.Text);

                    // Prefix and suffix are updated together, and only when at least one of them
                    // is non-empty; two empty values leave the existing ones in place.
                    if (to != null && (!string.IsNullOrEmpty(item.Prefix) || !string.IsNullOrEmpty(item.Suffix)))
                    {
                        this.Diagram.UpdateValue(to.TextMeta, new string[] { "Prefix", "Suffix" }, new object[] { item.Prefix, item.Suffix });
                    }
                }
            }
        }

        /// <summary>
        /// 更新格式化描述
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="item"></param>
        private void UpdateFormatDesc(IDiagram dgm, List<ITextMeta> textMetas, PropertyItem item)
        {
            if (dgm != null)
            {
                var ele = this.Diagram.GetElement(ID);
                if (ele != null)
                {
                    this.Diagram.SetElementFormatDescribe(ele, item.Name, item.Text); 

                    // ExpandDiagram runs after the format description is set, since formatted
                    // content can change the element's size.
                    this.Diagram.ExpandDiagram();
                }
            }
        }

        /// <summary>
        /// 更新格式化描述
        /// </summary> 
        /// <param name="dgm"></param>
        /// <param name="item"></param>
        private void UpdateFormatDescribe(IDiagram dgm, List<ITextMeta> textMetas, BusinessUpdateContent content)
        {
            // Only a single-item update is applied. With a diagram, the registered element is
            // updated, redirected to its main TextMeta when it is a text operator.
            if (content.Items.Count == 1)
            {
                if (dgm != null)
                {
                    IElement ele = this.Diagram.GetElement(ID);
                    ITextOper? txtOper = ele as ITextOper;
                    if (txtOper != null)
                        ele = txtOper.TextMeta;

                    if (ele != null)
                        this.Diagram.SetElementFormatDescribe(ele, content.Items[0].Name, content.Items[0].Text);
                }
                else
                {
                    // 更新独立文本
                    if (this is ITextMeta)
                        SetFormatDescribe(content.Items[0].Name, content.Items[0].Text);
                    else
                    {
                        ITextMeta? tm = textMetas.FirstOrDefault((s) => s.StandardPointType == StandardPointType.Center && s.TextType == TextMetaType.Main);
                        if (tm != null)
                            tm.SetFormatDescribe(content.Items[0].Name, content.Items[0].Text);
                    }
                }
            }
        }

        /// <summary>
        /// 更新修饰
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="content"></param>
        private void UpdateStereotype(IDiagram dgm, List<ITextMeta> textMetas, BusinessUpdateContent content)
        {
            // 修饰根据的数据全部更换，数据中修饰数据不可枚举，因此，不能将修饰分开来
            List<string> des = new List<string>();

            if (content.Items.Count > 0)
            {
                // Items with empty text are dropped, so an update whose texts are all empty sets
                // an empty names array.
                foreach (var item in content.Items)
                {
                    if (!string.IsNullOrEmpty(item.Text))
                        des.Add(item.Text);
                }
            }

            if (dgm != null)
            {
                IElement ele = this.Diagram.GetElement(ID);
                if (ele != null)
                {
                    // The whole names array replaces the registered element's stereotype names in
                    // one update.
                    this.Diagram.UpdateValue(ele, ele.Stereotype, "Names", des.ToArray(), true);
                }
            }
        }

        /// <summary>
        /// 更新图片
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="content"></param>
        private void UpdateImage(IDiagram dgm, BusinessUpdateContent content)
        {
            // Only the first item is used; an empty item list removes the image.
            PropertyItem? item = content.Items.Count == 0 ? null : content.Items[0];

            UpdateImage(dgm, item);
        }

        /// <summary>
        /// 更新图片
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="item"></param>
        public void UpdateImage(IDiagram dgm, PropertyItem item)
        {
            // A missing item or empty text means the image is removed.
            string? imgFileName = item != null && !string.IsNullOrEmpty(item.Text) ? item.Text : null;

            if (string.IsNullOrEmpty(imgFileName))
            {
                //从当前对象移除图片
                UpdateOriImage(dgm, null);
            }
            else
            {
                // The file name is recorded before the image is loaded, so it stays updated even
                // when a non-SVG file does not exist and the image is left unchanged.
                dgm.UpdateValue(this, "ImageFileName", imgFileName, false);
                // The file type is chosen by a case-insensitive ".svg" suffix: SVG files are
                // rasterized, and other files are loaded as a Bitmap only if they exist.
                if (imgFileName.ToLower().EndsWith(".svg"))
                {
                    UpdateImgeFileName(dgm, imgFileName);
                }
                else
                {
                    // 检查文件是否存在!
                    if (System.IO.File.Exists(imgFileName))
                    {
                        IImage svgImage = new Bitmap(imgFileName);

                        UpdateOriImage(dgm, svgImage);
                    }
                }
            }
        }

        /// <summary>
        /// 更新图形文件名称
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="imgFileName"></param>
        protected void UpdateImgeFileName(IDiagram dgm, string? imgFileName)
        {
            // Image and Icon are cleared directly first. The Image setter can raise ImageChanged
            // here, and clearing Icon makes GetIcon pick the new image.
            Image = null;
            Icon = null;
            if (dgm != null)
            {
                if (System.IO.File.Exists(imgFileName))
                {
                    IImage svgImage = CommonFun.ConvertSvgToBitMap(imgFileName, ExtendClass.EmptySize);
                    // A missing file or a failed conversion leaves the image cleared.
                    if (svgImage != null)
                        UpdateOriImage(dgm, svgImage);
                }
            }
        }

        private void UpdateOriImage(IDiagram dgm, IImage img)
        {
            // Icon is reset so GetIcon derives it again from the new image; the image itself is
            // changed through the diagram.
            Icon = null;
            if (dgm != null)
            {
                dgm.UpdateValue(this, "Image", img, false);
            }
        }

        /// <summary>
        /// 更新标值
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="textMetas"></param>
        /// <param name="content"></param>
        private void UpdateTagValue(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            if (content.Items.Count == 1)
            {
                // A single item is required. An item with OperType 0 and empty text is ignored
                // before reaching the overridable handler.
                if (content.Items[0].OperType == 0 && string.IsNullOrEmpty(content.Items[0].Text))
                    return;
                UpdateTagValue(dgm, textMetas, content.Items[0]);
            }
        }

        /// <summary>
        /// 更新标值
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="item"></param>
        protected virtual void UpdateTagValue(IDiagram dgm, ITextMeta[] textMetas, PropertyItem item)
        {
        }

        /// <summary>
        /// 更新图标
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="content"></param>
        private void UpdateIcon(IDiagram dgm, BusinessUpdateContent content)
        {
            // The icon id is null unless there is exactly one item with non-empty text, so an
            // empty item clears the icon.
            string iconId = content == null || content.Items.Count != 1 || string.IsNullOrEmpty(content.Items[0].Text) ? null : content.Items[0].Text;
            if (dgm != null)
            {
                IElement ele = dgm.GetElement(ID);
                if (ele != null)
                {
                    // A non-zero stereotype visible style is switched to IconAndText so the new
                    // icon is shown; the switch is applied to this object's Stereotype.
                    if (ele.Stereotype.VisibleStyle != 0)
                        dgm.UpdateValue(this, Stereotype, "VisibleStyle", StereotypeVisibleStyle.IconAndText, false);
                    if (ele.IconID != iconId)
                    {
                        dgm.UpdateValue(ele, "IconID", iconId, false);
                        // Shapes that carry text reset their text border points with true after an
                        // icon change, because the icon affects the text layout.
                        if (this is IShape shape && this is ITextOper txtOper)
                        {
                            txtOper.TextMeta.ResetFormBorderPoints(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 删除要素
        /// </summary>
        /// <param name="index"></param>
        /// <param name="content"></param>
        private void DeleteMapElement(IDiagram dgm, BusinessUpdateContent content)
        {
            if (content.Items == null || content.Items.Count == 0)
                return;
            // Items name elements by business id, not by element id, and the search covers every
            // element from GetAllElement(false).
            string[] reDelBusIds = content.Items.Select((s) => s.BusinessID).ToArray();
            if (dgm != null)
            {
                // 根据ID查找对应的要素，并进行删除
                List<IElement> eles = new List<IElement>();
                List<IElement> pEles = dgm.GetAllElement(false);
                foreach (string businessID in reDelBusIds)
                {
                    if (!string.IsNullOrEmpty(businessID))
                    {
                        // For each non-empty business id, the first element with that business id
                        // is removed. An id that matches nothing is skipped, and a repeated id
                        // adds the same element twice.
                        IElement v = pEles.FirstOrDefault((s) => s.BusinessID == businessID);
                        if (v != null)
                            eles.Add(v);
                    }
                }

                dgm.RemoveElement(eles.ToArray());
            }
        }

        /// <summary>
        /// 要素转换
        /// </summary>
        /// <param name="index"></param>
        /// <param name="content"></param>
        private void ConvertElement(IDiagram dgm, BusinessUpdateContent content)
        {
            if (content == null || content.Items.Count != 1)
                return;
            if (dgm != null)
            {
                // The item's Text holds the new type id and its Name holds the icon id; a null
                // type id stops before any change.
                string id = content.Items[0].Text;
                if (id == null)
                    return;

                if (this.Diagram != null && this is ITextOper baseElement && this.TypeID != id)
                {
                    // A different type applies that type's template, except for AttachText
                    // elements. Non-main text metas are then removed, so only the main text
                    // survives the conversion.
                    if (!(this is AttachText))
                        ConvertElementTemplate(id);
                    ITextMeta[] texts = baseElement.GetAllTextMeta().Where((s) => !s.IsMainText).ToArray();
                    this.Diagram.RemoveElement(texts);
                }
                // The icon id is updated even when the type id is unchanged.
                if (this.IconID != content.Items[0].Name)
                    dgm.UpdateValue(this, "IconID", content.Items[0].Name, false);
            }
        }
        /// <summary>
        /// ConvertElement 转换模板
        /// </summary>
        /// <param name="typeID"></param>
        private void ConvertElementTemplate(string typeID)
        {
            // 根据typeID查找对应的模块
            EntityDefinition ed = CustomizationCache.GetTemplate(typeID);
            if (ed != null)
            {
                // Icon, image and stereotype names are cleared through the diagram before the
                // template is applied, so template values do not mix with the old ones.
                if (this.Icon != null)
                    this.Diagram.UpdateValue(this, "Icon", null, false);
                if (this.m_image != null)
                    this.Diagram.UpdateValue(this, "Image", null, false);
                if (this.Stereotype.Names != null)
                    this.Diagram.UpdateValue(this, this.Stereotype, "Names", null, false);
                // 更改前记录以前的数据
                IElement ele = this.Clone();
                // 应用新的模板
                ReadValueFrom(ed.Entities, true);
                EntityDefinition textMetaEd = ed.Entities.FirstOrDefault((s) => s.Name == "textMeta");
                if (textMetaEd != null)
                {
                    // A textMeta entity in the template is handed to the overridable hook for the
                    // main text, and the completion hook runs last.
                    ConvertTextMetaElementTemplate(textMetaEd);
                }
                ConvertElementTemplateComplete();
            }
        }
        /// <summary>
        /// Empty in the base; receives the template's textMeta entity during type conversion.
        /// </summary>
        protected virtual void ConvertTextMetaElementTemplate(EntityDefinition textTemplate)
        {

        }

        /// <summary>
        /// Empty in the base; runs after a type conversion has applied its template.
        /// </summary>
        protected virtual void ConvertElementTemplateComplete()
        {

        }

        /// <summary>
        /// 更新字体样式
        /// </summary>
        /// <param name="index"></param>
        /// <param name="content"></param>
        private void UpdateFontStyle(IDiagram dgm, BusinessUpdateContent content)
        {
            if (content.Items.Count == 0)
                return;
            List<int> fs = new List<int>();
            foreach (var item in content.Items)
            {
                // Each non-empty item text is parsed as an integer, and a non-numeric text makes
                // Convert.ToInt32 throw FormatException.
                if (string.IsNullOrEmpty(item.Text))
                    continue;
                int fsItem = Convert.ToInt32(item.Text);
                fs.Add(fsItem);
            }
             
            FontStyle fsAll = FontStyle.Normal;
            foreach (var fsItem in fs)
            {
                // The parsed values are OR-combined onto Normal. For example, items "0" and "2"
                // give (FontStyle)2.
                fsAll |= (FontStyle)fsItem;
            }

            ITextMeta tm = null;
            ITextOper? txtOper = this as ITextOper;
            if (txtOper != null)
                tm = txtOper.TextMeta;
            else
            {
                ITextMeta? p = this as ITextMeta;
                if (p != null)
                    tm = p;
            }
            // The style goes to the text operator's TextMeta, or to this object when it is a text
            // meta, and is applied only when a diagram exists.
            if(tm != null)
            {
                if (dgm != null)
                    dgm.UpdateValue(tm, tm.FontPattern, "FontStyle", fsAll, false);
            }

        }

        /// <summary>
        /// 更新字体是否倾斜
        /// </summary>
        /// <param name="index"></param>
        /// <param name="content"></param>
        private void UpdateFontItalic(IDiagram dgm, BusinessUpdateContent content)
        {
            if (content.Items.Count == 0)
                return;
            // Only the exact text "1" turns italic on; any other value turns it off.
            bool isItalic = content.Items[0].Text == "1";

            ITextMeta tm = null;
            ITextOper? txtOper = this as ITextOper;
            if (txtOper != null)
                tm = txtOper.TextMeta;
            else
            {
                ITextMeta? p = this as ITextMeta;
                if (p != null)
                    tm = p;
            }

            if (tm != null)
            {
                FontStyle fs = tm.FontPattern.FontStyle;

                // Only the italic flag is changed and other style bits are kept. For example,
                // Italic OR-ed onto Normal gives Italic, and clearing it with AND-NOT goes back to
                // Normal.
                if (isItalic)
                    fs |= FontStyle.Italic;
                else
                    fs &= ~FontStyle.Italic;

                // With a diagram the change is recorded through UpdateValue; without one the font
                // pattern is set directly.
                if (dgm != null)
                    dgm.UpdateValue(tm, tm.FontPattern, "FontStyle", fs, false);
                else
                    tm.FontPattern.FontStyle = fs;
            }
        }

        /// <summary>
        /// 更新边框样式
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="content"></param>
        private void UpdateTipFrameType(IDiagram dgm, BusinessUpdateContent content)
        {
            TipsFrameType tipsFrameType = TipsFrameType.None;

            // No item, or empty text, means None. A non-numeric text parses to 0, which is then
            // cast.
            if (content.Items.Count == 1 && !string.IsNullOrEmpty(content.Items[0].Text))
            { 
                int.TryParse(content.Items[0].Text, out int type);
                tipsFrameType = (TipsFrameType)type;
            }

            if (dgm != null)
            {
                // The update is skipped when the frame type is unchanged or when there is no
                // diagram.
                if (this.TipsFrameType != tipsFrameType)
                    dgm.UpdateValue(this, "TipsFrameType", tipsFrameType, false);
            }
        }

        /// <summary>
        /// 删除所有联动子要素
        /// </summary>
        /// <param name="dgm"></param>
        private void DeleteAllChildElement(IDiagram dgm)
        {
            if (dgm != null)
            {
                if (this is ShapeMeta shape)
                {
                    // Shapes remove their attached shapes together with their non-main text metas;
                    // Union joins the two lists and drops duplicates.
                    List<IShape> attShapes = shape.GetAttachElement();

                    List<ITextMeta> texts = shape.GetAllTextMeta().Where((s) => !s.IsMainText).ToList();
                    dgm.RemoveElement(attShapes.Union(texts).ToArray());
                }
                else if (this is LineMeta line)
                {
                    // Lines have no attached shapes, so only their non-main text metas are
                    // removed.
                    ITextMeta[] texts = line.GetAllTextMeta().Where((s) => !s.IsMainText).ToArray();
                    dgm.RemoveElement(texts);
                }

            }
        }

        /// <summary>
        /// 删除所有连动子要素，除了端口之外
        /// </summary>
        /// <param name="dgm"></param>
        private void DeleteAllChildElementExceptPort(IDiagram dgm)
        {
            if (dgm != null)
            {
                if (this is ShapeMeta shape)
                {
                    // Same as removing all children, except that attached ports are kept.
                    List<IShape> attShapes = shape.GetAttachElement().Where((s) => !(s is IPort)).ToList();

                    List<ITextMeta> texts = shape.GetAllTextMeta().Where((s) => !s.IsMainText).ToList();
                    dgm.RemoveElement(attShapes.Union(texts).ToArray());
                }
                else if (this is LineMeta line)
                {
                    ITextMeta[] texts = line.GetAllTextMeta().Where((s) => !s.IsMainText).ToArray();
                    dgm.RemoveElement(texts);
                }

            }
        }
        

        /// <summary>
        /// 编辑文本
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="content"></param>
        private void UpateTextEdit(IDiagram dgm, BusinessUpdateContent content)
        {
            if (dgm != null)
            {
                // The value sent as AllowToEdit is true unless the first item's text is exactly
                // "0"; an empty item list also gives true.
                bool readOnly = content.Items.Count == 0 || content.Items[0].Text != "0";
                 
                ITextMeta tm = null;
                // A text meta updates itself; otherwise the text operator's main TextMeta is used.
                ITextMeta? tm2 = this as ITextMeta;
                if (tm2 != null)
                    tm = tm2;
                else
                {
                    ITextOper? to = this as ITextOper;
                    if (to != null)
                        tm = to.TextMeta;
                }

                if (tm != null)
                    dgm.UpdateValue(tm, "AllowToEdit", readOnly, false);
            }
        }

        /// <summary>
        /// 修改修饰的显示方式
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="content"></param>
        private void UpdateStereotypeVisType(IDiagram dgm, BusinessUpdateContent content)
        {
            // The default is 5, and values outside 0 to 5 fall back to 5. A non-numeric text makes
            // TryParse produce 0, so "x" gives 0 while "7" gives 5.
            int tp = 5;
            if (content.Items.Count > 0 && !string.IsNullOrEmpty(content.Items[0].Text))
            { 
                int.TryParse(content.Items[0].Text, out tp);
            }
            if (tp < 0 || tp > 5)
                tp = 5;
            StereotypeVisibleStyle visType = (StereotypeVisibleStyle)tp;

            // SetStereotypeVisibleStyle changes nothing when there is no Diagram or when the style
            // is already set.
            SetStereotypeVisibleStyle(visType);

        }

        /// <summary>
        /// 使用图例
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="content"></param>
        private void UpdateLegendUsing(IDiagram dgm, BusinessUpdateContent content)
        {   
            string? text = null;

            if (content.Items.Count > 0 && !string.IsNullOrEmpty(content.Items[0].Text))
            { 
                // The text is a JSON-serialized UsingLegendItem; a missing or empty text turns
                // legend use off instead.
                text = content.Items[0].Text;
            }
            // text是legend的pattern属性值
            if (string.IsNullOrEmpty(text))
            {
                // 不使用图例，恢复到原始状态  
                UpdateLegendUsingWhenTextIsNull(dgm);
            }
            else
            {
                // 使用图例
                UpdateLegendUsingWhenTextIsNotNull(dgm, text);
            }
        }

        private void UpdateLegendUsingWhenTextIsNull(IDiagram dgm)
        {
            // Without a diagram the pattern flags are set directly; otherwise each change goes
            // through UpdateValue on the Diagram property.
            if (dgm == null)
            {
                if (this is LineMeta line)
                    line.LinePattern.UsingLegend = false;
                else if (this is ShapeMeta shp)
                {
                    shp.BorderPattern.UsingLegend = false;
                    shp.FillPattern.UsingLegend = false;
                }
                // Both lines and shapes also turn off the legend on their main text's font
                // pattern.
                if (this is ITextOper txt)
                    txt.TextMeta.FontPattern.UsingLegend = false;
            }
            else
            {
                if (this is LineMeta line)
                    Diagram.UpdateValue(line, line.LinePattern, "UsingLegend", false);
                else if (this is ShapeMeta shp)
                {
                    Diagram.UpdateValue(shp, shp.BorderPattern, "UsingLegend", false);
                    Diagram.UpdateValue(shp, shp.FillPattern, "UsingLegend", false);
                }
                if (this is ITextOper txt)
                    Diagram.UpdateValue(txt.TextMeta, txt.TextMeta.FontPattern, "UsingLegend", false);
            }
        }

        private void UpdateLegendUsingWhenTextIsNotNull(IDiagram dgm, string text)
        {
            // JsonConvert throws on malformed JSON, and a JSON null yields null, which ends the
            // update with no change.
            UsingLegendItem use = JsonConvert.DeserializeObject<UsingLegendItem>(text);

            if (use == null)
                return;
            if (dgm == null)
            {
                // 图形不存在的时候，这些要素可能存在，直接对对象进行更改
                if (this is LineMeta line)
                { 
                    // Lines take the pen colour, width, dash style and back colour, and their text
                    // takes the legend text colour.
                    line.LinePattern.UsingLegend = true;
                    line.LinePattern.LegendLineColor = use.PenColor;
                    line.LinePattern.LegendLineWidth = use.LineWidth;
                    line.LinePattern.LegendDashStyle = use.DashStyle;
                    line.LinePattern.BackColor = use.BackColor;
                    line.TextMeta.FontPattern.UsingLegend = true;
                    line.TextMeta.FontPattern.LegendFontColor = use.TextColor;
                }
                else if (this is ShapeMeta shp)
                {
                    // Shapes also take the fill colour; the back colour goes to both the border
                    // and the fill pattern.
                    shp.BorderPattern.UsingLegend = true;
                    shp.BorderPattern.LegendLineColor = use.PenColor;
                    shp.BorderPattern.LegendLineWidth = use.LineWidth;
                    shp.BorderPattern.LegendDashStyle = use.DashStyle;
                    shp.BorderPattern.BackColor = use.BackColor;
                    shp.TextMeta.FontPattern.UsingLegend = true;
                    shp.TextMeta.FontPattern.LegendFontColor = use.TextColor;
                    shp.FillPattern.UsingLegend = true;
                    shp.FillPattern.LegendFillColor = use.FillColor;
                    shp.FillPattern.BackColor = use.BackColor;
                }
            }
            else
            {
                if (this is LineMeta line)
                {
                    // With a diagram, each pattern is updated with one multi-property UpdateValue
                    // call, keeping the properties in the same order as their values.
                    Diagram.UpdateValue(line, line.LinePattern, new string[] { "UsingLegend", "LegendLineColor", "LegendLineWidth", "LegendDashStyle","BackColor" }, new object[] { true, use.PenColor, use.LineWidth, use.DashStyle, use.BackColor });
                    Diagram.UpdateValue(line.TextMeta, line.TextMeta.FontPattern, new string[] { "UsingLegend", "LegendFontColor" }, new object[] { true, use.TextColor });
                }
                else if (this is ShapeMeta shp)
                {
                    Diagram.UpdateValue(shp, shp.BorderPattern, new string[] { "UsingLegend", "LegendLineColor", "LegendLineWidth", "LegendDashStyle", "BackColor" }, new object[] { true, use.PenColor, use.LineWidth, use.DashStyle, use.BackColor });
                    Diagram.UpdateValue(shp.TextMeta, shp.TextMeta.FontPattern, new string[] { "UsingLegend", "LegendFontColor" }, new object[] { true, use.TextColor });
                    Diagram.UpdateValue(shp, shp.FillPattern, new string[] { "UsingLegend", "LegendFillColor", "BackColor" }, new object[] { true, use.FillColor, use.BackColor });
                }
            }
        }

        /// <summary>
        /// 修改线宽
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="content"></param>
        private void UpdateLineWidth(IDiagram dgm, BusinessUpdateContent content)
        {
            // The default width is 1 when no text is given, but a non-numeric text makes TryParse
            // produce 0.
            int lineWidth = 1;

            if (content.Items.Count > 0 && !string.IsNullOrEmpty(content.Items[0].Text))
            {  
                int.TryParse(content.Items[0].Text, out  lineWidth);
            }

            if (dgm == null)
            {
                // Shapes change their border width and lines change their line width; other
                // elements are unaffected.
                if (this is IShape shp)
                    shp.BorderPattern.LineWidth = lineWidth;
                else if (this is ILine line)
                    line.LinePattern.LineWidth = lineWidth;
            }
            else
            {
                if (this is IShape shp)
                    dgm.UpdateValue(shp, shp.BorderPattern, "LineWidth", lineWidth, false);
                else if (this is ILine line)
                    dgm.UpdateValue(line, line.LinePattern, "LineWidth", lineWidth, false);
            }
        }

        /// <summary>
        /// 修改线形式
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="content"></param>
        private void UpdateLineStyle(IDiagram dgm, BusinessUpdateContent content)
        {
            // The integer is cast to LineDashStyle without a range check; a default of 1 applies
            // when no text is given, and a non-numeric text gives 0.
            int lineStyle = 1;

            if (content.Items.Count > 0 && !string.IsNullOrEmpty(content.Items[0].Text))
            { 
                int.TryParse(content.Items[0].Text, out  lineStyle);
            }

            if (dgm == null)
            {
                if (this is IShape shp)
                    shp.BorderPattern.DashStyle = (LineDashStyle)lineStyle;
                else if (this is ILine line)
                    line.LinePattern.DashStyle = (LineDashStyle)lineStyle;
            }
            else
            {
                if (this is IShape shp)
                    dgm.UpdateValue(shp, shp.BorderPattern, "DashStyle", (LineDashStyle)lineStyle, false);
                else if (this is ILine line)
                    dgm.UpdateValue(line, line.LinePattern, "DashStyle", (LineDashStyle)lineStyle, false);
            }
        }

        /// <summary>
        /// 修改线色彩
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="content"></param>
        private void UpdateLineColor(IDiagram dgm, BusinessUpdateContent content)
        {
            uint lineColor = 1;

            if (content.Items.Count > 0 && !string.IsNullOrEmpty(content.Items[0].Text))
            { 
                // The text is parsed as an unsigned integer and read as ARGB by Color.FromUInt32.
                // For example, 4278190335 (0xFF0000FF) gives opaque blue; a non-numeric text gives
                // 0.
                uint.TryParse(content.Items[0].Text, out  lineColor);
            }

            Avalonia.Media.Color color = Avalonia.Media.Color.FromUInt32(lineColor);
            if (dgm == null)
            {
                if (this is IShape shp)
                    shp.BorderPattern.LineColor = color;
                else if (this is ILine line)
                    line.LinePattern.LineColor = color;
            }
            else
            {
                if (this is IShape shp)
                    dgm.UpdateValue(shp, shp.BorderPattern, "LineColor", color, false);
                else if (this is ILine line)
                    dgm.UpdateValue(line, line.LinePattern, "LineColor", color, false);
            }
        }

        /// <summary>
        /// 是否绘制线
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="content"></param>
        private void UpdateIsDrawLine(IDiagram dgm, BusinessUpdateContent content)
        {
            int i = 1;
            if (content.Items.Count > 0 && !string.IsNullOrEmpty(content.Items[0].Text))
            { 
                int.TryParse(content.Items[0].Text, out i);
            }
            // Any non-zero value draws the line; "0" or a non-numeric text hides it, and the
            // default with no text is to draw.
            bool isDraw = (i != 0) ? true : false;
            if (dgm == null)
            {
                if (this is IShape shp)
                    shp.BorderPattern.IsDraw = isDraw;
                else if (this is ILine line)
                    line.LinePattern.IsDraw = isDraw;
            }
            else
            {
                if (this is IShape shp)
                    dgm.UpdateValue(shp, shp.BorderPattern, "IsDraw", isDraw, false);
                else if (this is ILine line)
                    dgm.UpdateValue(line, line.LinePattern, "IsDraw", isDraw, false);
            }
        }

        /// <summary>
        /// 修改文字色彩
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="content"></param>
        private void UpdateTextColor(IDiagram dgm, BusinessUpdateContent content)
        {
            uint textColor = 1;

            if (content.Items.Count > 0 && !string.IsNullOrEmpty(content.Items[0].Text))
            { 
                uint.TryParse(content.Items[0].Text, out textColor);
            }
            // Without a diagram the legend font colour is set directly; with one,
            // UpdateTextColorWhenHaveDgm updates FontColor through the diagram.
            if (dgm == null)
            {
                ITextMeta tm = null;
                ITextMeta? tm2 = this as ITextMeta;
                if (tm2 != null)
                    tm = tm2;
                else
                {
                    ITextOper? txtOper = this as ITextOper;
                    if (txtOper != null)
                        tm = txtOper.TextMeta;
                }
                if (tm != null)
                    tm.FontPattern.LegendFontColor = Avalonia.Media.Color.FromUInt32(textColor);
            }
            else
                UpdateTextColorWhenHaveDgm(dgm, textColor);
        }

        /// <summary>
        /// The parameter holds the text colour passed in by UpdateTextColor, despite its name.
        /// </summary>
        private void UpdateTextColorWhenHaveDgm(IDiagram dgm, uint backColor)
        {
            ITextMeta tm = null;
            ITextMeta? tm2 = this as ITextMeta;
            if (tm2 != null)
                tm = tm2;
            else
            {
                ITextOper? txtOper = this as ITextOper;
                if (txtOper != null)
                    tm = txtOper.TextMeta;
            }
            if (tm != null)
                dgm.UpdateValue(tm, tm.FontPattern, "FontColor", Avalonia.Media.Color.FromUInt32(backColor), false);
        }

        /// <summary>
        /// 修改底色
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="content"></param>
        private void UpdateBackColor(IDiagram dgm, BusinessUpdateContent content)
        {
            uint backColor = 1;

            if (content.Items.Count > 0 && !string.IsNullOrEmpty(content.Items[0].Text))
            { 
                uint.TryParse(content.Items[0].Text, out backColor);
            }

            Avalonia.Media.Color color = Avalonia.Media.Color.FromUInt32(backColor);

            if (dgm == null)
            {
                // Without a diagram, a text meta's border back colour or a line's pattern back
                // colour is set directly.
                if (this is ITextMeta txt)
                    txt.BorderPattern.BackColor = color;
                else if (this is ILine line)
                    line.LinePattern.BackColor = color;
            }
            else
            {
                // With a diagram, a shape's border pattern or a line's pattern back colour is
                // updated.
                if (this is IShape shp)
                    dgm.UpdateValue(shp, shp.BorderPattern, "BackColor", color, false);
                else if (this is ILine line)
                    dgm.UpdateValue(line, line.LinePattern, "BackColor", color, false);
            }
        }

        /// <summary>
        /// 对选中的要素进行重构
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="content"></param>
        private void ElementRefactor(IDiagram dgm, BusinessUpdateContent content)
        {
            if (content.Items.Count == 0)
                return;
            PropertyItem item = content.Items[0];
            // The first item's Text names the element to attach to; an empty value stops the
            // refactor.
            string attachID = item.Text;

            if (!string.IsNullOrEmpty(attachID))
            {
                if (this is IShape shp)
                {
                    if (item.IsFormatDescrible)
                    {
                        // Flags are read from the item's fields, each being true only for the
                        // exact text "1". The Diagram must be a Views.Diagram, or the casts below
                        // throw InvalidCastException.
                        bool stereotype = item.BusinessID == "1";
                        bool imageChanged = item.ImgageTypeID == "1";
                        bool nameChanged = item.Name == "1";
                        bool fixedText = item.FixedText == "1";
                        ((Views.Diagram)Diagram).ElementRefactor(shp, attachID, stereotype, imageChanged, nameChanged, fixedText);
                    }
                    else
                    {
                        ((Views.Diagram)Diagram).ElementRefactor(shp, attachID);
                    }
                }
                else if (this is ILine line)
                {
                    // Lines are refactored only for items that are not marked as format
                    // descriptions.
                    if (!item.IsFormatDescrible)
                    {
                        ((Views.Diagram)Diagram).ElementRefactor(line, attachID);
                    }
                }
            }

        }
        #region========================= 加载、移动、拷贝=============================
        /// <summary>
        /// 加载完成
        /// </summary>
        public virtual void LoadCompleted(IDiagram dgm)
        {

        }

        /// <summary>
        /// 移动要素
        /// </summary>
        /// <param name="deltaX"></param>
        /// <param name="deltaY"></param>
        public virtual void MoveElement(double deltaX, double deltaY)
        {

        }

        /// <summary>
        /// 移动要素
        /// </summary>
        /// <param name="deltaPt"></param>
        public void MoveElement(Point deltaPt)
        {
            // Forwards to the virtual overload with X and Y as deltas.
            MoveElement(deltaPt.X, deltaPt.Y);
        }

        /// <summary>
        /// 判定移动完成是否有效
        /// </summary>
        /// <param name="movElem"></param>
        /// <returns></returns>
        public virtual bool MoveCompleteIsValid(MovedElement movElem)
        {
            // The base accepts every completed move.
            return true;
        }

        /// <summary>
        /// 移动完成
        /// </summary>
        /// <param name="movElem"></param>
        public virtual void MoveComplete(MovedElement movElem)
        {
        }

        /// <summary>
        /// 获取图形
        /// </summary>
        /// <returns></returns>
        protected IDiagram GetDiagram()
        {
            // Unlike the Diagram property, this always asks DiagramManager again and never caches
            // the result.
            return DiagramManager.GetDiagram(DiagramID);
        }
        #endregion
        #region============================外部接口==========================
        /// <summary>
        /// 设置格式化描述
        /// </summary>
        /// <param name="name"></param>
        /// <param name="formatDescribe"></param>
        public void SetFormatDescribe(string name, string formatDescribe)
        {
            // Name is assigned directly on this object, while the format description goes through
            // the diagram and only when it differs.
            this.Name = name;
            ITextMeta? tm = this as ITextMeta;
            ITextOper? txtOper;
            // This object is used when it is a text meta; otherwise the text operator's main
            // TextMeta is used.
            if (tm == null && (txtOper = this as ITextOper) != null)
            {
                tm = txtOper.TextMeta;
            }

            if (tm != null && tm.FormatDescribe != formatDescribe)
            {
                this.Diagram.UpdateValue(tm, "FormatDescribe", formatDescribe, false);
            }
        }

        /// <summary>
        /// 设置约束是否可见
        /// </summary>
        /// <param name="vis"></param>
        public virtual void SetConstraintShow(bool vis)
        {
            ITextOper? textOper = this as ITextOper;
            if (textOper != null)
            {
                // Every centre-anchored constraint text is switched, then all text border points
                // are reset with true so the layout follows the visibility change.
                foreach (ITextMeta tm in textOper.GetAllTextMeta().Where((s) => s.StandardPointType == StandardPointType.Center
                          && s.TextType == TextMetaType.Constraint))
                {
                    this.Diagram.UpdateValue(tm, "Visible", vis, false);
                }
                textOper.ResetAllTextMetasBorderPoints(this.Diagram, true);
            }
        }

        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns></returns>
        public IElement Clone()
        {
            // The mark is taken in non-template mode, so the copy also receives this element's id.
            string strXml = GetMark();
            IElement ele = null;
            if(Diagram != null)
            {
                // The copy is created by the diagram from this runtime type and filled through
                // SetMark. Null is returned when there is no Diagram or when creation fails.
                ele = Diagram.CreateElement(GetType());
                if(ele == null)
                {}
                else
                    ele.SetMark(strXml);
            } 
            return ele;
        }

        /// <summary>
        /// 设置修饰的名称
        /// </summary>
        /// <param name="names"></param>
        /// <returns></returns>
        public virtual void SetStereotypeNames(string[] names,bool isTemplate = false)
        {
            // Arrays are compared by reference, so a new array with equal names still produces an
            // update.
            if (Diagram != null && Stereotype.Names != names )
                this.Diagram.UpdateValue(this, Stereotype, "Names", names, true);
        }
         
        /// <summary>
        /// 设置修饰字的大小
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public virtual void SetStereotypeFontSize(int size, bool isTemplate = false)
        {
            // Each stereotype font setter needs a Diagram and skips the update when the value is
            // unchanged.
            if (Diagram != null && Stereotype.FontPattern.FontSize != size)
                this.Diagram.UpdateValue(this,Stereotype.FontPattern, "FontSize", size, true);
        }

        /// <summary>
        /// 修饰字的名称
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual void SetStereotypeFontName(string name, bool isTemplate = false)
        {
            if (Diagram != null && Stereotype.FontPattern.FontName != name)
                 this.Diagram.UpdateValue(this,Stereotype.FontPattern, "FontName", name, true);
        }

        /// <summary>
        /// 设置修饰字的色彩
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public virtual void SetStereotypeFontColor(Avalonia.Media.Color color , bool isTemplate = false)
        {
            if(Diagram != null && Stereotype.FontPattern.FontColor != color)
                this.Diagram.UpdateValue(this,Stereotype.FontPattern, "FontColor", color, true);
        }

        /// <summary>
        /// 设置修饰字的样式
        /// </summary>
        /// <param name="style"></param>
        /// <returns></returns>
        public virtual void SetStereotypeFontStyle(FontStyle style, bool isTemplate = false)
        {
            // The font style is sent without a change check, unlike the other stereotype setters.
            if(Diagram != null)
                this.Diagram.UpdateValue(this,Stereotype.FontPattern, "FontStyle", style, true);
        }

        /// <summary>
        /// 设置修饰的可见样式
        /// </summary>
        /// <param name="visibleStyle"></param>
        /// <returns></returns>
        public virtual void SetStereotypeVisibleStyle(StereotypeVisibleStyle visibleStyle, bool isTemplate = false)
        {
            // Same guard as the font setters; UpdateStereotypeVisType relies on it.
            if(Diagram != null && Stereotype.VisibleStyle != visibleStyle)
                this.Diagram.UpdateValue(this,Stereotype, "VisibleStyle", visibleStyle, true);
        }

        /// <summary>
        /// 执行撤销命令结束之后
        /// </summary>
        public virtual void UndoCommand(ICommand cmd)
        {
            // After undo, every end point on this element is reset to the empty point; redo does
            // the same.
            RecoverLineEndPoint();
        }

        /// <summary>
        /// 执行重做命令结束之后
        /// </summary>
        public virtual void RedoCommand(ICommand cmd)
        {
            RecoverLineEndPoint();
        }

        private void RecoverLineEndPoint()
        {
            foreach (var v in this.EndPoints)
            {
                // The false argument passed with the empty point is the same for every end point.
                v.SetPoint(ExtendClass.EmptyPoint, false);
            }
        }

        /// <summary>
        /// 已经粘贴完成
        /// </summary>
        public virtual void PastedElement(IDiagram dgm)
        {

        }

        /// <summary>
        /// 拷贝点类型
        /// </summary>
        public virtual CopyPointType GetCopyPointType(IElement[] eles)
        {
            return CopyPointType.XYp;
        }

        public virtual void IDChangedWhenCopyPaste(ElementIDMapping[] eles)
        {

        }
        /// <summary>
        /// 是否允许移动
        /// </summary>
        /// <param name="eles"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public virtual bool AllowMoveByKey(IElement[] eles, KeyType type)
        {
            return true;
        }
        #endregion

         
        /// <summary>
        /// 创建完成主文本元数据
        /// </summary>
        /// <param name="mainTextMeta"></param>
        public virtual void CreatedMainTextMeta(ITextMeta mainTextMeta)
        {
        }

        #region   字体相关方法
        /// <summary>
        /// 设计或运行模式发生改变
        /// </summary>
        /// <param name="designMode"></param>
        public virtual void DesignModeChanged(bool designMode)
        {
        }

        private ITextMeta GetMainTextMain()
        {
            // This element is used when it is a text meta; otherwise the text operator's TextMeta
            // is used, and null is returned for any other element.
            ITextMeta? tm = null;
            ITextMeta? tm2 = this as ITextMeta;
            if (tm2 != null)
            {
                tm = tm2;
            }
            else
            {
                ITextOper? txtOper = this as ITextOper;
                if (txtOper != null)
                {
                    tm = txtOper.TextMeta;
                }
            }

            return tm;
        }

        /// <summary>
        /// 设置字体名字
        /// </summary>
        /// <param name="fontName"></param>
        public void SetFontName(string fontName)
        {
            ITextMeta tm = GetMainTextMain();
            // A change of font name is followed by a border reset with true and by clearing
            // FormattedText, because the text size can change.
            if (tm != null && tm.FontPattern.FontName != fontName)
            {
                this.Diagram.UpdateValue(tm, tm.FontPattern, "FontName", fontName, false);
                tm.ResetFormBorderPoints(true);
                tm.FormattedText = null;
            }
        }
        /// <summary>
        /// 设置字体大小
        /// </summary>
        /// <param name="fontSize"></param>
        public void SetFontSize(float fontSize)
        {
            ITextMeta tm = GetMainTextMain();
            // The float argument is compared with the stored size directly, and a change triggers
            // the same border reset and formatting clear as a name change.
            if (tm != null && tm.FontPattern.FontSize != fontSize)
            {
                this.Diagram.UpdateValue(tm, tm.FontPattern, "FontSize", fontSize, false);
                tm.ResetFormBorderPoints(true);
                tm.FormattedText = null;
            }
        }
        /// <summary>
        /// 设置字体色彩
        /// </summary>
        /// <param name="fontColor"></param>
        public void SetFontColor(Avalonia.Media.Color fontColor)
        {
            ITextMeta tm = GetMainTextMain();
            // Colour changes skip the border reset, since colour does not affect the text size.
            if (tm != null && tm.FontPattern.FontColor != fontColor)
                this.Diagram.UpdateValue(tm, tm.FontPattern, "FontColor", fontColor, false);
        }

        /// <summary>
        /// 设置字体样式
        /// </summary>
        /// <param name="fontStyle"></param>
        public void SetFontStyle(AvaloniaFontStyle fontStyle)
        {
            ITextMeta tm = GetMainTextMain();
            if (tm != null)
            {
                // Bold and underline are read from the combined flags and updated separately, each
                // only when it differs.
                bool b = (fontStyle & AvaloniaFontStyle.Bold) == AvaloniaFontStyle.Bold;
                if (b != tm.FontPattern.IsBold)
                    this.Diagram.UpdateValue(tm, tm.FontPattern, "IsBold", b, false);
                b = (fontStyle & AvaloniaFontStyle.Underline) == AvaloniaFontStyle.Underline;
                if (b != tm.FontPattern.IsUnderline)
                    this.Diagram.UpdateValue(tm, tm.FontPattern, "IsUnderline", b, false);
                FontStyle fs = FontStyle.Normal;
                // Italic maps to FontStyle.Italic and its absence to Normal, so an Oblique style
                // would be replaced by Normal.
                if ((fontStyle & AvaloniaFontStyle.Italic) == AvaloniaFontStyle.Italic)
                    fs = FontStyle.Italic;
                if (tm.FontPattern.FontStyle != fs)
                    this.Diagram.UpdateValue(tm, tm.FontPattern, "FontStyle", fs, false);
            }
        }

        /// <summary>
        /// 获取字体样式
        /// </summary>
        public AvaloniaFontStyle GetFontStyle()
        {
            // Resolves the main text the same way as GetMainTextMain.
            ITextMeta? tm = null;
            ITextMeta? tm2 = this as ITextMeta;
            if (tm2 != null)
            {
                tm = tm2;
            }
            else
            {
                ITextOper? txtOper = this as ITextOper;
                if (txtOper != null)
                {
                    tm = txtOper.TextMeta;
                }
            }
            AvaloniaFontStyle fs = AvaloniaFontStyle.None;
            if (tm != null)
            {
                // Starting from None with each flag applied at most once, the XOR acts as a set.
                // For example, bold plus italic gives Bold|Italic, and any non-Normal FontStyle
                // counts as italic.
                if (tm.FontPattern.IsBold)
                    fs ^= AvaloniaFontStyle.Bold;
                if (tm.FontPattern.IsUnderline)
                    fs ^= AvaloniaFontStyle.Underline;
                if (tm.FontPattern.FontStyle != FontStyle.Normal)
                    fs ^= AvaloniaFontStyle.Italic;
            }

            return fs;
        }

        /// <summary>
        /// 设置字体是否为斜体
        /// </summary>
        /// <param name="italic"></param>
        public void SetFontItalic(bool italic)
        {
            // True maps to Italic and false to Normal, replacing any other style value.
            FontStyle fs = FontStyle.Normal;
            if (italic)
                fs = FontStyle.Italic;
            ITextMeta tm = GetMainTextMain();
            if (tm != null)
            {
                if (tm.FontPattern.FontStyle != fs)
                    this.Diagram.UpdateValue(tm, tm.FontPattern, "FontStyle", fs, false);
            }
        }

        /// <summary>
        /// 设置字体是否加粗
        /// </summary>
        /// <param name="isBold"></param>
        public void SetFontBold(bool isBold)
        {
            ITextMeta tm = GetMainTextMain();
            if (tm != null)
            {
                if (tm.FontPattern.IsBold != isBold)
                    this.Diagram.UpdateValue(tm, tm.FontPattern, "IsBold", isBold, false);
            }
        }

        /// <summary>
        /// 设置字体是否添加下划线
        /// </summary>
        /// <param name="isUnderline"></param>
        public void SetFontUnderline(bool isUnderline)
        {
            ITextMeta tm = GetMainTextMain();
            if (tm != null)
            {
                if (tm.FontPattern.IsUnderline != isUnderline)
                    this.Diagram.UpdateValue(tm, tm.FontPattern, "IsUnderline", isUnderline, false);
            }
        }

        /// <summary>
        /// 获取字体名称
        /// </summary>
        /// <returns></returns>
        public string GetFontName()
        {
            // Returns null when there is no main text meta.
            ITextMeta? tm = GetMainTextMain();
            if (tm != null)
            {
                return tm.FontPattern.FontName;
            }

            return null;
        }
        /// <summary>
        /// 获取字体大小
        /// </summary>
        /// <returns></returns>
        public float GetFontSize()
        {
            // Falls back to a fixed 11 when no text meta is available.
            ITextMeta? tm = this as ITextMeta;
            if (tm != null)
            {
                return tm.FontPattern.FontSize;
            }
            else
            {
                ITextOper? textOper = this as ITextOper;
                if (textOper != null && textOper.TextMeta != null)
                {
                    return textOper.TextMeta.FontPattern.FontSize;
                }
                else
                {
                    return 11;
                }
            }
        }

        #endregion

        /// <summary>
        /// 通知连接线创建完成
        /// </summary>
        /// <param name="line"></param>
        public virtual void NotifyConnEndPointLineCreatedCompleted(ILine line)
        {

        }

        /// <summary>
        /// 图像发生改变
        /// </summary>
        /// <param name="oldImage"></param>
        /// <param name="newImage"></param> 
        protected virtual void ImageChanged(IImage? oldImage, IImage? newImage)
        {
        }

        /// <summary>
        /// 获取约束信息，约束名称和约束文本的组合模式，如果不存在相关约束信息，则为参数空字符串
        /// </summary>
        /// <param name="name"></param>
        /// <param name="text"></param>
        public void GetConstraintInfo(out string name, out string text)
        {
            name = string.Empty;
            text = string.Empty;

            // The registered element in the diagram from DiagramManager is searched, not this
            // instance. The out values stay empty when the diagram, the element or the constraint
            // text is missing.
            IDiagram dgm = DiagramManager.GetDiagram(this.DiagramID);
            if (dgm != null)
            {
                ITextOper txt = dgm.GetElement(this.ID) as ITextOper;
                if(txt != null)
                {
                    ITextMeta tm = txt.GetAllTextMeta().FirstOrDefault((s) => s.StandardPointType == StandardPointType.Center
                          && s.TextType == TextMetaType.Constraint);
                    if (tm != null)
                    {
                        name = tm.Name;
                        text = tm.Text;
                    }
                }
            }
        }

        /// <summary>
        /// 获取标值信息信息，标值名称和标值文本的组合模式，如果不存在相关约束信息，则为参数为空
        /// </summary>
        /// <param name="name"></param>
        /// <param name="text"></param>
        public void GetTagValueInfo(out string name, out string text)
        {
            // Unlike constraint info, this searches this object's own text metas for any tag value
            // text, whatever its anchor point, and leaves null when none is found.
            name = null;
            text = null;

            ITextOper textOper = this as ITextOper;
            if (textOper != null)
            {
                ITextMeta tm = textOper.GetAllTextMeta().FirstOrDefault((s) => s.TextType == TextMetaType.TagValue);
                if (tm != null)
                {
                    name = tm.Name;
                    text = tm.Text;
                }
            }
        }

        #region =================增加删除路径节点-网格布局-沿方向扩展布局方式专用方法 2024-05-03================
        /// <summary>
        /// 获取沿指定方向进行扩展布局时，本对象的模拟坐标点
        /// </summary>
        /// <returns></returns>
        public virtual Point[] GetScenePosWhenWhenIncOrDecSpace()
        {
            // By default the simulated position for space expansion is the current scene position.
            return GetScenePos(); 
        }

        /// <summary>
        /// 在指定方向上进行扩展布局时，是否允许该元素移动
        /// </summary>
        /// <param name="direction">线条方向，TRoL表示垂直方向，TTooB表示水平方向</param>
        /// <param name="increase">true表示增加空间，fase表示减小空间</param>
        /// <param name="mouseScenePt">鼠标当前点</param>
        /// <returns></returns>
        public virtual bool AllowIncOrDecSpaceMoveWhenCross(MoveDirectionType direction, bool increase, Point mouseScenePt)
        {
            // The base always allows the move.
            return true;
        }

        /// <summary>
        /// 在指定方向上进行扩展布局时，是否允许该元素的子元素移动
        /// </summary>
        /// <param name="childElems">子元素</param>
        /// <param name="direction">线条方向，TRoL表示垂直方向，TTooB表示水平方向</param>
        /// <param name="increaseSpace">true表示增加空间，fase表示减小空间</param>
        /// <param name="mouseScenePt">鼠标当前点，决定是否允许移动的位置</param>
        /// <returns></returns>
        public virtual bool AllowIncOrDecSpaceMoveChildElemsWhenCross(IElement[] childElems, MoveDirectionType direction, bool increaseSpace, Point mouseScenePt)
        {
            // The base always allows child elements to move.
            return true;
        }

        /// <summary>
        /// 在指定方向上进行扩展布局时，本对象是否允许移动
        /// </summary>
        /// <param name="parent">父元素</param>
        /// <param name="direction">线条方向，TRoL表示垂直方向，TTooB表示水平方向</param>
        /// <param name="increaseSpace">true表示增加空间，fase表示减小空间</param>
        /// <param name="mouseScenePt">原数据的鼠标点</param>
        /// <returns></returns>
        public virtual bool AllowIncOrDecSpaceMoveWhenCross(IElement parent, MoveDirectionType direction, bool increaseSpace, Point mouseScenePt)
        {
            // The base always allows this element to move with its parent.
            return true;
        }

        /// <summary>
        /// 沿直线方向进行布局时，范围变化是否允许本对象移动
        /// </summary>
        /// <param name="isVer">垂直方向</param>
        /// <param name="increaseSpace"></param>
        /// <param name="mouseScenePt"></param>
        /// <param name="currInRange">当前判断是否在范围内</param>
        /// <returns></returns>
        public virtual bool AllowIncOrDecSpaceMove(bool isVer, bool increaseSpace, Point mouseScenePt, bool currInRange)
        {
            // The base passes through the caller's range test unchanged.
            return currInRange;
        }

        /// <summary>
        /// 对沿线条方向添加空间区域进行移动的起始距离，进行修改
        /// </summary>
        /// <param name="movElems">传递的要素</param>
        /// <param name="deltaValue"></param>
        /// <param name="isVer"></param>
        /// <returns></returns>
        public virtual double ReviseMoveDistaneWhenIncOrDecSpace(IElement[] movElems, double deltaValue, bool isVer)
        {
            // The base keeps the move distance unchanged.
            return deltaValue;
        }

        /// <summary>
        /// 完成了增大或减少空间主动移动的元素
        /// </summary>
        /// <param name="eles"></param>
        /// <param name="deltaPoint"></param>
        public virtual void IncOrDecSpaceCompleted(MovedElement mov, IElement[] eles, Point deltaPoint)
        {
        }
        #endregion

        /// <summary>
        /// 子要素被删除了
        /// </summary>
        /// <param name="textMeta"></param>
        public virtual void ChildrenTextMetaElementDeleted(ITextMeta textMeta)
        {
        }

        /// <summary>
        /// 修改ID
        /// </summary>
        /// <param name="newID"></param>
        protected void ReplaceID(string newID,  bool replaceEndPoint)
        {
            // Only text-operator elements can change their ID; for others the call does nothing.
            ITextOper? txtOper = this as ITextOper;
            if (txtOper == null)
                return;
            string oldID = this.ID;
            List<ITextMeta> txtMetas = txtOper.GetAllTextMeta();
            // All steps run in one command set: ID update, business store trigger, cache-mapping
            // command, AttachID updates and the optional end point replacement.
            Diagram.BeginCommandSet();
            Diagram.UpdateValue(this, "ID", newID,false);
            Diagram.TriggerBusinessStore(this, false);
            ICommand cmd = new UpdateElementCacheCommand(Diagram, this, oldID, newID);
            Diagram.ExecuteCommand(cmd);
            // Attached shapes and every text meta are re-pointed to the new ID so their links
            // follow the change.
            List<IShape> attShapes = this is IShape shape ? shape.GetAttachElement() : new List<IShape>();
            foreach (var v in attShapes)
            {
                Diagram.UpdateValue(v, "AttachID", newID,false);
            }
            foreach (var v in txtMetas)
            {
                Diagram.UpdateValue(v, "AttachID", newID, false);
            }

            if (replaceEndPoint)
            {
                List<IEndPoint> eps = new List<IEndPoint>();
                // End points are replaced by clones taken after the ID update, through one
                // UpdateValue on EndPoints; when there are no end points, nothing is replaced.
                foreach (var v in EndPoints.ToArray())
                {
                    eps.Add(v.Clone());
                }
                if (eps.Count > 0)
                {
                    Diagram.UpdateValue(this, "EndPoints", eps.ToArray(), false);
                }
            }
            Diagram.EndCommandSet();
        }

        /// <summary>
        /// 设置文本是否可见(框)
        /// </summary>
        /// <param name="vis"></param>
        public void SetTextVisible(bool vis)
        {
            // Elements that are not text operators ignore the call.
            ITextOper? txtOper = this as ITextOper; 
            if (txtOper == null)
                return;

            txtOper.SetTextVisible(vis);
        }

        /// <summary>
        /// 设置标值是否可见
        /// </summary>
        /// <param name="vis"></param>
        public virtual void SetTagValueShow(bool vis)
        {
            ITextOper? textOper = this as ITextOper;
            if (textOper != null)
            {
                // Only the first centre-anchored tag value text is switched, and the text borders
                // are reset only when such a text exists.
                ITextMeta? tm = textOper.GetAllTextMeta().FirstOrDefault((s) => s.StandardPointType == StandardPointType.Center
                          && s.TextType == TextMetaType.TagValue);
                if (tm != null)
                {
                    this.Diagram.UpdateValue(tm, "Visible", vis, false);
                    textOper.ResetAllTextMetasBorderPoints(this.Diagram, true);
                }
            }
        }
    }
}
