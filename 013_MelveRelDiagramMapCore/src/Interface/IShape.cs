using MelveRel.DiagramMap.Core.Common;

using Avalonia;

using System;
using System.Collections.Generic;

namespace MelveRel.DiagramMap.Core.Interface
{
    /// <summary>
    /// 图形接口定义 
    /// </summary>
    public interface IShape : IElement, IReadWriteEntity, IDisposable, IFontPropertyNotify, IAttach, IAttachedShape
    {
        #region Props、Mthds 2010-09-13

        #region 属性

        /// <summary>
        /// 获取/设置默认的图形宽 
        /// </summary>
        int DefaultWidth { get; set; }

        /// <summary>
        /// 获取/设置默认的图形高 
        /// </summary>
        int DefaultHeight { get; set; }

        /// <summary>
        /// 获取图形的边框模式 
        /// </summary>
        LinePattern BorderPattern { get; }

        /// <summary>
        /// 获取图形的填充模式 
        /// </summary>
        FillPattern FillPattern { get; }

        /// <summary>
        /// 获取图形的父对象（如果存在则返回Map，否则返回null） 
        /// </summary>
        IElement Parent { get; }

        /// <summary>
        /// 获取/设置图形的排列次序 
        /// </summary>
        int Index { get; set; }

        /// <summary>
        /// 获取图形的尺寸 
        /// </summary>
        Size Size { get; }

        /// <summary>
        /// 获取图形的最小尺寸 
        /// </summary>
        Size MinSize { get; set; }

        /// <summary>
        /// 获取/设置是否使用固定连接点 
        /// </summary>
        bool UseFixedConnectionPoint { get; set; }

        /// <summary>
        /// 获取/设置是否自动尺寸 
        /// </summary>
        bool AutoResize { get; set; }

        /// <summary>
        /// 获取/设置文字是否自动换行 
        /// </summary>
        bool AutoWrap { get; set; }

        /// <summary>
        /// 获取是否允许换行
        /// 缺省所有shape均不允许换行，子类中强制true代表允许换行)
        /// </summary>
        bool AllowWrap { get; }

        /// <summary>
        /// 获取允许自动对齐栅格
        /// </summary>
        bool AllowAlignByGrid { get; set; }

        /// <summary>
        /// 获取允许自动对齐元素
        /// </summary>
        bool AllowAlignByElem { get; set; }

        /// <summary>
        /// 获取 元素连接点距离元素边框的距离
        /// </summary>
        int ToAttachElemEdgeDistance { get; }

        /// <summary>
        /// 放置本身的相交依据处理
        /// </summary>
        ICrossInfor CrossInfer { get; }

        /// <summary>
        /// 获取/设置文本被修改时边框是否变化
        /// </summary>
        bool AllowChangeBorderByTextChanged { get; set; }

        /// <summary>
        /// 获取/设置是否允许显示图章
        /// </summary>
        bool AllowStereotypeImageVis { get; set; }

        /// <summary>
        /// 在拖拽移动时是否允许重置寄附点 
        /// </summary>
        bool AllowChangeAttachIDWhenDrag { get; set; }
        /// <summary>
        /// Edge coordinates in scene space, used with Center as the shape's bounds; Left is meant
        /// to be no greater than Right and Top no greater than Bottom.
        /// </summary>
        double Left { get; }
        double Right { get; }
        double Top { get; }
        double Bottom { get; }
        /// <summary>
        /// Center is a property, while GetCenterPoint is a separate method for the polygon center,
        /// so the two need not return the same point for non-rectangular shapes.
        /// </summary>
        Point Center { get; }

        /// <summary>
        /// 是否子节点固定，拖动顶端点时 
        /// </summary>
        bool ChildFixedWhenDragTopPoint { get; set; }
        /// <summary>
        /// Takes a center point in scene coordinates and repositions the border around it, so
        /// callers pass the intended center rather than a top-left corner.
        /// </summary>
        void SetBorderPos(Point centerScenePt);

        /// <summary>
        /// 是否允许拖动大小，创建时 
        /// </summary>
        bool AllowDragSizeWhenCreating { get; set; }

        /// <summary>
        /// 是否允许二次附着 
        /// </summary>
        bool AllowDoAttachIDSec { get; set; }

        #endregion

        #region 功能方法

        /// <summary>
        /// 多边形中心点
        /// </summary>
        Point GetCenterPoint();

        /// <summary>
        /// 获取图形的场景矩形框
        /// </summary>
        Rect GetSceneRectangle();

        /// <summary>
        /// 获取图形的屏幕矩形框
        /// </summary>
        Rect GetScreenRectangle();

        /// <summary>
        /// 获取图形附着的可容纳区域大小
        /// </summary>
        Size GetAreaSize();

        /// <summary>
        /// 计算图形的尺寸（自适应文本内容、图片大小时使用） 
        /// </summary>
        Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.None, double cwidth = 0);

        /// <summary>
        /// 获取附着此对象的子对象 
        /// </summary>
        List<IShape> GetAttachElement(bool containTextMeta = false);

        /// <summary>
        /// 获取附着此对象的子对象,不包含存取元素
        /// </summary>
        /// <returns></returns>
        List<T> GetAttachElement<T>();

        /// <summary>
        /// 获取附着此对象的子对象(包含附着子对象的子对象)
        /// 优先获取下方的元素
        /// </summary>
        List<IShape> GetAttachElementToBottom(bool containTextMeta = false);

        /// <summary>
        /// 获取附着此对象的所有子对象(包含附着子对象的子对象) 
        /// </summary>
        List<IShape> GetAttachAllElement(List<IShape> allShapes = null, bool containTextMeta = false);

        /// <summary>
        /// 是否允许独立展现
        /// </summary>
        bool AllowSelfAloneExist();

        /// <summary>
        /// 是否需要记录附着的元素
        /// </summary>
        bool AllowRecordAttachElementWhenMoving(IDiagram dgm);

        /// <summary>
        /// 获取关联的图形
        /// </summary>
        IShape[] GetAssociateShapes();

        /// <summary>
        /// 检查并当需要时扩展父容器
        /// </summary>
        void ExpandParentElement();
        /// <summary>
        /// Moves the shape to a scene point; operCmd defaults to false, so a move is only routed as
        /// an operation command when a caller asks for it.
        /// </summary>
        void MoveTo(Point scenePt, bool operCmd = false);
        /// <summary>
        /// 移动图形，使其左上角位于指定的场景坐标
        /// </summary>
        void SetLocation(Point sceneLocation);

        /// <summary>
        /// 是否允许创建该元素  2011-07-04
        /// </summary>
        /// <param name="trgElem">目标元素</param>  
        bool AllowCreatElement(IElement trgElem);

        /// <summary>
        /// 是否允许源图形模式寄附
        /// </summary>
        /// <param name="srcShape">源图形</param>  
        bool AllowAttachBy(IShape srcShape);

        /// <summary>
        /// 是否允许目标为目标图形模式寄附 
        /// </summary>
        /// <param name="trgShape">目标图形</param>
        bool AllowAttachTo(IShape trgShape);

        /// <summary>
        /// 设置附着对象ID和获取借点 
        /// </summary>
        /// <param name="attachID"></param>
        /// <param name="borderPoints"></param>
        void SetAttachID(string attachID, Point[] borderPoints, bool triggerBusiness);

        /// <summary>  
        /// 设置自身寄附ID
        /// </summary>  
        void OnAttachIDChanged(string oldAttachID, string newAttachID);

        /// <summary>
        /// 设置元素最佳大小
        /// </summary>
        /// <param name="type">调整类型</param>  
        void SetOptimalSize(SetSizeType type = SetSizeType.None);

        /// <summary>
        /// 相关点重置
        /// </summary>
        Point[] GetRevisePoint(Point[] ps);

        /// <summary>
        /// 设置固定连接点 
        /// </summary> 
        void SetFixConnPoint(bool fixedPoint);

        /// <summary>
        /// 是否允许拆分并创建图形
        /// </summary>
        /// <param name="line">拆分线</param>
        /// <returns>允许否</returns>
        bool AllowSplitLine(ILine line);

        /// <summary>
        /// 获取/设置是否允许将图形纳入布局 
        /// </summary>
        bool AllowLayout { get; set; }

        /// <summary>
        /// 是否允许拷贝元素 
        /// </summary> 
        bool AllowCopyMapElement(IDiagram dgm, IShape[] shapes);

        /// <summary>
        /// 附着关联子元素位置变化之后响应 
        /// </summary> 
        void OnAttachElementPositionChanged(IShape childShape);

        /// <summary>
        /// 设置颜色填充标记
        /// </summary>
        /// <param name="isFill"></param>
        void SetIsFillColor(bool isFill);
        /// <summary>
        /// The fill accessors come in pairs: color 1 and color 2 are read and written separately,
        /// and the fill flag is set through SetIsFillColor and read here.
        /// </summary>
        bool GetIsFillColor();
        /// <summary>
        /// Avalonia color for the first fill color; the second one is read through GetFillColor2.
        /// </summary>
        Avalonia.Media.Color GetFillColor1();
        Avalonia.Media.Color GetFillColor2();
        /// <summary>
        /// Sets each fill color on its own, so changing one leaves the other unchanged.
        /// </summary>
        void SetFillColor1(Avalonia.Media.Color c1);
        void SetFillColor2(Avalonia.Media.Color c2);
        /// <summary>
        /// Border color, line width, auto-resize, wrap, fixed connection points and dash style each
        /// have a setter here beside any matching property, such as AutoResize, AutoWrap and
        /// UseFixedConnectionPoint.
        /// </summary>
        void SetBorderColor(Avalonia.Media.Color borderColor);
        void SetLineWidth(int lineWidth);
        void SetAutoResize(bool autoSize);
        void SetAutowords(bool isWrap);
        void SetFixedConnPoint(bool fixConn);
        void SetBorderStyle(Avalonia.Media.DashStyle style);
        /// <summary>
        /// Called with the shape that is being created so this shape can take part in attaching
        /// while that creation is in progress.
        /// </summary>
        void AttachedWhenCreatedElement(IShape creatingShape);
        /// <summary>
        /// Per-shape check for a second attach, alongside the AllowDoAttachIDSec flag declared
        /// above.
        /// </summary>
        bool AllowAttachIDSec(IShape shape);
        /// <summary>
        /// Returns the shapes that fall under a drag point's control range when that point is
        /// dragged.
        /// </summary>
        List<IShape> GetDragPointControlRangeElements();
        /// <summary>
        /// Gives the attach type to use when AllowSelfAloneExist reports that the shape cannot
        /// stand alone.
        /// </summary>
        AttachType GetAttachTypeWhenNoAloneExist();

        #endregion

        #endregion
    }
}
