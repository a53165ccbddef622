using MelveRel.DiagramMap.Core.Common;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MelveRel.DiagramMap.Core.Interface
{
    /// <summary>
    /// 图表的相关功能实现
    /// </summary>
    public interface IDiagramFun
    {
        /// <summary>
        /// 获取图形ID对应的图形
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        IElement GetElement(string id);
        /// <summary>
        /// 获取图形下所有图形
        /// </summary>
        /// <returns></returns>
        List<IElement> GetAllElement(bool containCanvas = false);
        /// <summary>
        /// 获取图形下所有指定类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        List<T> GetAllElement<T>(bool containCanvas = false);
        /// <summary>
        /// 查找鼠标对应的操作状态
        /// </summary>
        /// <param name="screenPt">屏幕绝对位置</param>
        /// <param name="state">状态</param>
        /// <returns></returns>
        HitTest OnHitTest(Point screenPt, MouseState state);
        /// <summary>
        /// 查找鼠标对应的操作状态
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="logicPt"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        HitTest OnHitTest(IElement ele, Point logicPt, MouseState state);
        /// <summary>
        /// 设置图形选中状态
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="append"></param>
        void SetElementSelected(IElement ele, bool append = false, bool? isLeftMouse = null);
        /// <summary>
        /// 设置图形选中状态
        /// </summary>
        /// <param name="eles"></param>
        /// <param name="append"></param>
        void SetElementSelected(IElement[] eles, bool append, bool? isLeftMouse = null);
        /// <summary>
        /// 获取逻辑位置在布局面板上的绝对位置
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        double GetDiagramXBySceneX(double x);
        /// <summary>
        /// Y counterpart of GetDiagramXBySceneX. The two must apply the same mapping, or points
        /// converted one axis at a time drift from GetScenePtByDiagramPt.
        /// </summary>
        double GetDiagramYBySceneY(double y);
        /// <summary>
        /// 获取布局面板上的绝对位置在逻辑位置
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        double GetSceneXByDiagramX(double x);
        /// <summary>
        /// Y counterpart of GetSceneXByDiagramX. It must be the inverse of GetDiagramYBySceneY so
        /// that a round trip returns the original value.
        /// </summary>
        double GetSceneYByDiagramY(double y);
        /// <summary>
        /// 转换布局面板的绝对位置为逻辑位置
        /// </summary>
        /// <param name="scenePt"></param>
        /// <returns></returns>
        Point GetDiagramPtByScenePt(Point scenePt);
        /// <summary>
        /// 转换逻辑位置为布局面板的绝对位置
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        Point GetScenePtByDiagramPt(Point point);
        /// <summary>
        /// 转换布局面板的绝对位置数组为逻辑位置数组
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        Point[] GetDiagramPtsByScenePts(Point[] points);
        /// <summary>
        /// 转换逻辑位置数组为布局面板的绝对位置数组
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        Point[] GetScenePtsByDiagramPts(Point[] points);
        /// <summary>
        /// 获取逻辑矩形在布局面板上的绝对位置
        /// </summary>
        /// <param name="coordRect"></param>
        /// <returns></returns>
        Rect GetSceneRectangle(Rect coordRect);
        /// <summary>
        /// 获取布局面板上的绝对位置在逻辑矩形
        /// </summary>
        /// <param name="sceneRc"></param>
        /// <returns></returns>
        Rect GetDiagramRectangle(Rect sceneRc);
        /// <summary>
        /// 添加图形至缓存以便重新计算图形矩形范围
        /// </summary>
        /// <param name="ele"></param>
        void AddElementToCache(IElement ele);
        /// <summary>
        /// 删除图形时联动获取关连的图形
        /// </summary>
        /// <param name="eles"></param>
        /// <param name="deleteRelation"></param>
        /// <returns></returns>
        List<IElement> GetCascadeElementWhenRemoveElement(IElement[] eles, bool deleteRelation);
        /// <summary>
        /// 判断图表权限是否可通过
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        bool IsAllowOperationDgm(PermissionType type);
        /// <summary>
        /// 判断图表权限是否可通过
        /// </summary>
        /// <param name="eles"></param>
        /// <returns></returns>
        bool IsAllowOperationElement(IElement[] eles, PermissionType type);
        /// <summary>
        /// Overload without an explicit owner. The property is set on ele itself. Pass
        /// reCalcuTextPoints = true when the change moves or resizes text, so that label positions
        /// are recomputed.
        /// </summary>
        void UpdateValue(IElement ele, string propertyName, object newValue, bool reCalcuTextPoints = false);
        /// <summary>
        /// 更改属性
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="owner"></param>
        /// <param name="propertyName"></param>
        /// <param name="newValue"></param>
        /// <param name="reCalcuTextPoints"></param>
        void UpdateValue(IElement ele, object owner, string propertyName, object newValue, bool reCalcuTextPoints = false);
        /// <summary>
        /// 更改属性
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="propertyNames"></param>
        /// <param name="value"></param>
        /// <param name="reCalcuTextPoints"></param>
        void UpdateValue(IElement ele, string[] propertyNames, object[] value, bool reCalcuTextPoints = false);
        /// <summary>
        /// 更改属性
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="owner"></param>
        /// <param name="propertyNames"></param>
        /// <param name="values"></param>
        /// <param name="reCalcuTextPoints"></param>
        void UpdateValue(IElement ele, object owner, string[] propertyNames, object[] values, bool reCalcuTextPoints = false);
        /// <summary>
        /// 更改转折点
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="points"></param>
        void UpdateBorderPoints(IElement ele, params Point[] points);
        /// <summary>
        /// 更改转折点
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="oldScenePs">旧点坐标</param>
        /// <param name="newScenePs">新点坐标</param>
        void UpdateBorderPoints(IElement ele, Point[] oldScenePs, Point[] newScenePs);
        /// <summary>
        /// 更改属性
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="name"></param>
        /// <param name="text"></param>
        void SetElementText(IElement ele, string name, string text);
        /// <summary>
        /// 设置格式矫正标识
        /// </summary>
        /// <param name="name">属性名</param>
        /// <param name="formatDescribe">标识</param>
        void SetElementFormatDescribe(IElement ele, string name, string formatDescribe);
        /// <summary>
        /// 触发文本更改通知
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="text"></param>
        /// <param name="triggerBusinessTextChanged"></param>
        void TriggerTextChanged(IElement ele, string text, bool triggerBusinessTextChanged = false);
        /// <summary>
        /// 触发名称修改通知
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="name"></param>
        void TriggerNameChanged(IElement ele, string name, bool triggerBusinessNameChanged = false);
        /// <summary>
        /// 计算字符串在实际字体环境下的长度
        /// </summary>
        /// <param name="text"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        Size MeasureString(string text, FontPattern pattern);
        /// <summary>
        /// width defaults to positive infinity, which measures the text as one unwrapped line. Pass
        /// a finite width to get the wrapped height.
        /// </summary>
        Size MeasureString(string text, string fontName, double fontSize, double width = double.PositiveInfinity, FontStyle fontStyle = FontStyle.Normal, bool isBold = false);

        /// <summary>
        /// 计算字符长度
        /// </summary>
        /// <param name="meta"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        Size MeasureString(ITextMeta meta, double width = double.PositiveInfinity);
        /// <summary>
        /// 计算字符长度
        /// </summary>
        /// <param name="meta"></param>
        /// <param name="text"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        Size MeasureString(ITextMeta meta, string text, double width = double.PositiveInfinity);
        /// <summary>
        /// 执行命令
        /// </summary>
        /// <param name="command"></param>
        void ExecuteCommand(ICommand command);
        /// <summary>
        /// 开始执行命令集
        /// </summary>
        void BeginCommandSet();
        /// <summary>
        /// 结束执行命令集
        /// </summary>
        void EndCommandSet();
        /// <summary>
        /// 获取鼠标位置
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        Point GetMousePos(PointerEventArgs e);
        /// <summary>
        /// 业务操作触发控制开始
        /// </summary>
        void OnTriggerBusinessOperStart();
        /// <summary>
        /// 业务操作触发控制结束
        /// </summary>
        /// <param name="opereType"></param>
        void OnTriggerBusinessOperEnd(TriggerBusinessOperType opereType);
        /// <summary>
        /// 类左侧合并单元测按钮被点击
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="screenPt"></param>
        void OnClickClassLeftMark(IElement ele, Point screenPt);
        /// <summary>
        /// 类右侧合并单元格按钮被点击
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="screenPt"></param>
        void OnClickedClassRightMark(IElement ele, Point screenPt);
        /// <summary>
        /// 添加单元格时默认的TextMeta的行为
        /// </summary>
        /// <param name="part"></param>
        void OnAddCompartmentDefaultValue(IElement ele,object part);
        /// <summary>
        /// 是否允许添加单元格时默认行为
        /// </summary>
        /// <returns></returns>
        bool AllowAddCompartmentDefaultValue();
        /// <summary>
        /// 创建图形
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        IElement CreateElement(Type type);
        /// <summary>
        /// 创建图形（因添加端口后，SSC对应的元素ID就是1,2,3,如果原前直接用的元素的ID那就会重复了，需要将其中用图形ID的替换为CreatingID）
        /// </summary>
        /// <param name="shapeParam"></param>
        /// <returns></returns>
        IElement[] CreateShapeElement(ShapeCreatingParam shapeParam);
        /// <summary>
        /// 创建图形
        /// </summary>
        /// <param name="lineParam"></param>
        /// <returns></returns>
        IElement[] CreateLineElement(LineCreatingParam lineParam);
        /// <summary>
        /// 创建附属文本
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="text"></param>
        /// <param name="type"></param>
        /// <param name="isFormatDescribe"></param>
        /// <returns></returns>
        ITextMeta CreateAttachText(IElement parentElem, string id, string name, string text, TextMetaType type, StandardPointType pointType, bool isFormatDescribe, bool operCreated, Dictionary<string, object> initProperty = null);
        /// <summary>
        /// 创建新图形后需要执行的操作（独立方法是因为被粘贴的图形创建操作需要入命令栈）
        /// </summary>
        void OnCreatedElement(IElement[] eles, bool isCopyPaste = false, Dictionary<string, string> dics = null);
        /// <summary>
        /// 创建图像元素并且不进入命令集
        /// </summary>
        /// <param name="shpParam"></param>
        /// <returns></returns>
        IElement[] CreateShapeElementNoCommand(ShapeCreatingParam shpParam);
        /// <summary>
        /// 创建线条图形不进入命令集
        /// </summary>
        /// <param name="lineParam"></param>
        /// <returns></returns>
        IElement[] CreateLineElementNoCommand(LineCreatingParam lineParam);
        /// <summary>
        /// 隐藏初始化编辑器
        /// </summary>
        void HideEditor();
        /// <summary>
        /// 移除图形
        /// </summary>
        /// <param name="eles"></param>
        void RemoveElement(params IElement[] eles);
        /// <summary>
        /// 移除图形
        /// </summary>
        /// <param name="eles"></param>
        void RemoveElement(bool triggerBusiness, params IElement[] eles);
        /// <summary>
        /// 业务数据存贮
        /// </summary>
        /// <param name="ele"></param>
        void TriggerBusinessStore(IElement ele, bool force = false);
        /// <summary>
        /// 是否显示关联标识
        /// </summary>
        /// <returns></returns>
        bool OnVisibleGotoMark();
        /// <summary>
        /// 关联标识点击
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="screenPt"></param>
        void OnClickedGotoMark(IElement ele, Point screenPt);
        /// <summary>
        /// 获取提示框frame边界线画笔
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        Pen GetTipsFramePen(TipsFrameType type);
        /// <summary>
        /// Adds already built elements. Unlike the CreateXxxElement methods, the signature takes no
        /// creation parameters.
        /// </summary>
        void AddElements(IElement[] eles);
        /// <summary>
        /// Requests a redraw. Call it after changes that do not go through UpdateValue or a
        /// command, so the canvas reflects them.
        /// </summary>
        void Invalidate();
        /// <summary>
        /// Returns the element currently being created, if any.
        /// </summary>
        IElement GetCreatingElement();
        /// <summary>
        /// AddKeyValue, GetValue and DeleteKeyValue share one key store on the diagram. Delete keys
        /// when done, so that stale values are not read back by a later GetValue.
        /// </summary>
        void AddKeyValue(string key, object value);
        object GetValue(string key);
        void DeleteKeyValue(string key);
        /// <summary>
        /// Enlarges the diagram area, for example after elements are moved or placed beyond the
        /// current bounds.
        /// </summary>
        void ExpandDiagram();
        /// <summary>
        /// Covers both creation and dragging, so callers need not query the two states separately.
        /// </summary>
        IElement[] GetCreatingOrMovingElement();
        /// <summary>
        /// error defaults to 3. Judging by the name it is a tolerance, so small pointer jitter
        /// below it does not count as a move.
        /// </summary>
        bool MoveIsValid(int error = 3);
        /// <summary>
        /// Returns the element under the last mouse click, consistent with MouseClickPos.
        /// </summary>
        IElement GetMouseClickElement();
        /// <summary>
        /// Takes a scene point, not a diagram point. Convert it with GetScenePtByDiagramPt first if
        /// needed.
        /// </summary>
        List<IShape> GetShapeElems(Point scenePt);
        /// <summary>
        /// This setter has a paired getter (GetMsgBarNestedProperty), and so does
        /// SetMsgMoveProperty (GetMsgMoveProperty). Each pair reads back the last value set.
        /// </summary>
        void SetMsgBarNestedProperty(bool isNested);
        bool GetMsgBarNestedProperty();
        void SetMsgMoveProperty(bool otherMsgMove);
        bool GetMsgMoveProperty();
        /// <summary>
        /// Returns the elements moved in the current drag. MovedElement is the same type that is
        /// passed to MoveComplete and MoveCompleteIsValid.
        /// </summary>
        MovedElement[] GetMovedElements();
        /// <summary>
        /// The overload with srcID starts the temporary line from a given source element. The other
        /// overload takes only the line type.
        /// </summary>
        void CreateTempLine(string typeID, string srcID);
        void CreateTempLine(string typeID);
        void OnModifySeqElement(IElement[] eles);
        IImage GetElemImage(string typeID);
        /// <summary>
        /// oldAttach is the element the end point was attached to before the change, so handlers
        /// can update both the old and the new owner.
        /// </summary>
        void OnLineEndPointChanged(IEndPoint ep, IElement oldAttach);
        /// <summary>
        /// Takes a diagram ID, so it can return elements for a diagram other than this one.
        /// </summary>
        IElement[] OnGetAllElements(string diagramID);
        /// <summary>
        /// 图形附属图形更改
        /// </summary>
        /// <param name="oldPID"></param>
        /// <param name="newPID"></param>
        void OnAttachIDChanged(IShape shape, string oldPID, string newPID);
        /// <summary>
        /// 获取注入数据表填充字段数据
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        string OnGetTableFieldValue(string fieldName);
        /// <summary>
        /// When attachIDChangedOperCmd is true, the swap of AttachID and AttachIDSec on each shape
        /// is expected to go through an undoable command.
        /// </summary>
        void ExchangeAttachIDAndSecID(List<IShape> shapes, bool attachIDChangedOperCmd);
        void OnAddSysLegendItem(Model.Shape.Legend legend);
        /// <summary>
        /// update tells the host whether the diagram has unsaved changes.
        /// </summary>
        void OnUpdateSaveMark(bool update);
        void NotifyDrawImageSummary();
    }
    /// <summary>
    /// 图表属性
    /// </summary>
    public interface IDiagramProperty
    {
        /// <summary>
        /// 图表ID
        /// </summary>
        string DiagramID { get; set; }
        /// <summary>
        /// 创建参数
        /// </summary>
        CreateingParam CreatingParam { get; set; }
        /// <summary>
        /// 最后选择的图形
        /// </summary>
        IElement Selection { get; }
        /// <summary>
        /// 获取选择的所有图形
        /// </summary>
        IElement[] Selections { get; }
        /// <summary>
        /// 指示是否允许移动对齐
        /// </summary>
        bool AllowAlign { get; set; }
        /// <summary>
        /// 网格尺寸
        /// </summary>
        int GridSize { get; set; }
        /// <summary>
        /// 权限类型
        /// </summary>
        PermissionType PermissionType { get; set; }
        /// <summary>
        /// 是否允许连续创建图形
        /// </summary>
        bool ContinueCreating { get; set; }
        /// <summary>
        /// 用于进行模式标识
        /// </summary>
        bool DesignMode { get; set; }
        /// <summary>
        /// 获取当前鼠标操作是左键操作还是右键操作
        /// </summary>
        MouseButton MouseButton { get; }
        /// <summary>
        /// 图表当前鼠标位置
        /// </summary>
        Point DgmMousePostion { get; }
        /// <summary>
        /// 展示宽度
        /// </summary>
        int DisplayWidth { get; set; }
        /// <summary>
        /// 展示高度
        /// </summary>
        int DisplayHeight { get; set; }
        /// <summary>
        /// 图表距上左右下距离
        /// </summary>
        Margin DisMargin { get; set; }
        /// <summary>
        /// 当前版本
        /// </summary>
        string Version { get; }
        /// <summary>
        /// 鼠标的点击位置
        /// </summary>
        Point MouseClickPos { get; }
        /// <summary>
        ///  布局面板上得Canvas
        /// </summary>
        Model.Shape.Canvas Canvas { get; }
        /// <summary>
        /// 当对象被创建时是否设置其为当前选中状态
        /// </summary>
        bool IsSetSelectedWhenCreated { get; set; }
        /// <summary>
        /// 图表的视图集合
        /// </summary>
        List<Model.Shape.ImageSummary> Views { get; }
        /// <summary>
        /// 图形是否通过鼠标创建
        /// </summary>
        bool IsCreateByMouse { get; set; }
        /// <summary>
        /// 父布局面板
        /// </summary>
        Avalonia.Controls.Canvas ParentCanvas { get; }
        /// <summary>
        /// 指示正拖拽关系数据至某图形
        /// </summary>
        bool IsDraggingToElement { get; }
        /// <summary>
        /// 生命线栏
        /// </summary>
        Controls.LifeHeader LifeHeader { get; set; }
        /// <summary>
        /// 允许交叉却其为合法连接的切换样式
        /// </summary>
        bool AllowLineIntersectPattern { get; set; }
        /// <summary>
        /// 是否正执行撤销重复操作
        /// </summary>
        bool IsOperatingUndoCommand { get; set; }
        /// <summary>
        /// Current scale factor. Its values match the ZoomDesc factors on ZoomType, for example 1
        /// at Per_100.
        /// </summary>
        double ZoomLevel { get; }
    }

    /// <summary>
    /// 元素接口
    /// </summary>
    public interface IElement : IReadWriteEntity, IDisposable, IFontPropertyNotify
    {
        /// <summary>
        /// 唯一标识
        /// </summary>
        string ID { get; set; }
        /// <summary>
        /// 图表ID
        /// </summary>
        string DiagramID { get; set; }
        /// <summary>
        /// 关联的实体ID
        /// </summary>
        string BusinessID { get; set; }
        /// <summary>
        /// 图像ID
        /// </summary>
        string IconID { get; set; }
        /// <summary>
        /// 类型ID
        /// </summary>
        string TypeID { get; set; }
        /// <summary>
        /// 基类类型ID
        /// </summary>
        string BaseTypeID { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// 文本
        /// </summary>
        string Text { get; set; }
        /// <summary>
        /// 折点位置
        /// </summary>
        Point[] Points { get; set; }
        /// <summary>
        /// 选中状态
        /// </summary>
        bool Selected { get; set; }
        /// <summary>
        /// 可见状态
        /// </summary>
        bool Visible { get; set; }
        /// <summary>
        /// 媒介
        /// </summary>
        IDiagram Diagram { get; }
        /// <summary>
        /// 允许移动
        /// </summary>
        bool AllowMove { get; set; }
        /// <summary>
        /// 允许点移动
        /// </summary>
        bool AllowPointMove { get; set; }
        /// <summary>
        /// 图表类型
        /// </summary>
        MapType MapType { get; }
        /// <summary>
        /// Controls only whether the selection mark is drawn. Selection itself is held in Selected.
        /// </summary>
        bool VisibleSelectedMark { get; set; }
        /// <summary>
        /// 支持连续创建
        /// </summary>
        bool SupportContinueCreating { get; set; }
        /// <summary>
        /// 只读
        /// </summary>
        bool ReadOnly { get; set; }
        /// <summary>
        /// 元素状态
        /// </summary>
        ElementState ElementState { get; set; }
        /// <summary>
        /// 鼠标弹起是否已完成
        /// </summary>
        bool MouseUpState { get; set; }
        /// <summary>
        /// 附属对象
        /// </summary>
        object Tag { get; set; }
        /// <summary>
        /// 构件类
        /// </summary>
        Stereotype Stereotype { get; }
        /// <summary>
        /// Image and Icon are separate slots, matching the separate IconID string on the element.
        /// </summary>
        IImage Image { get; set; }
        IImage Icon { get; set; }
        /// <summary>
        /// 连接点集合
        /// </summary>
        List<IEndPoint> EndPoints { get; }
        /// <summary>
        /// Gives the rules used to place end points on this element. ClearEndPointPosition resets
        /// the cached positions when properties change.
        /// </summary>
        EndPointPositionInfer.IElementEndPointPositionInfer EndPointPostionInfer { get; }
        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns></returns>
        IElement Clone();
        /// <summary>
        /// Settable per element, unlike the read-only Version on IDiagramProperty.
        /// </summary>
        string Version { get; set; }
        /// <summary>
        /// 允许删除
        /// </summary>
        bool AllowDelete { get; set; }
        /// <summary>
        /// 正拖拽数据至当前元素
        /// </summary>
        bool IsDragingDataToAttachCurrent { get; set; }
        /// <summary>
        /// 绘图
        /// </summary>
        /// <param name="context"></param>
        void Draw(DrawingContext context,IDiagram dgm);
        /// <summary>
        /// 仿真信息
        /// </summary>
        SimulationInfo SimInfo { get; set; }
        /// <summary>
        /// 模型的格式类型与模型类型(由业务写入)
        /// </summary>
        int ModelFormatType { get; set; }
        string ModelType { get; set; }
        /// <summary>
        /// 图元在层次(左右层)中的相邻图元
        /// </summary>
        ElementRelationShip RelationShip { get; }
        /// <summary>
        /// 指示当前对象tips是否可见
        /// </summary>
        bool ToolTipVisible
        {
            // Shows or hides this element's tooltip.
            get; set;
        }
        /// <summary>
        /// 当正拖拽时绘制边框用于判定目标位置
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dgm"></param>
        void DrawBorderFrameWhenIsDrag(DrawingContext context, IDiagram dgm, MovedElement mov, Point[] screenPs);
        /// <summary>
        /// 当正拖拽时绘制边框用于判定目标位置
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dgm"></param>
        void DrawBorderFrameWhenIsTrg(DrawingContext context,IDiagram dgm,Point[] screenPs);
        /// <summary>
        /// 所有元素绘制结束后，绘制附加mark
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dgm"></param>
        void DrawAttachMarkAfterAllDrawed(DrawingContext context, IDiagram dgm, Point[] screenPs);
        /// <summary>
        /// 命中识别 //返回功能：鬼影，临时线
        /// </summary>
        /// <param name="scenePt"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        HitTest OnHitTest(IDiagram dgm, Point scenePt, MouseState state);
        /// <summary>
        /// 获取绝对位置
        /// </summary>
        /// <param name="isRealValue">是否获取真实数据(针对流程图连接线点)</param>
        /// <returns></returns>
        Point[] GetScenePos(bool isRealValue = false);
        /// <summary>
        /// 获取逻辑位置
        /// </summary>
        /// <returns></returns>
        Point[] GetDiagramPos();
        /// <summary>
        /// 清除折点
        /// </summary>
        /// <param name="deep"></param>
        void ClearPoints(bool deep = false);
        /// <summary>
        /// 当元素创建后触发
        /// </summary>
        void CreatedElement(IDiagram dgm);
        /// <summary>
        /// 获取边线索引
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        int GetBorderNo(Point point);
        /// <summary>
        /// 获取两个图形之间的边线索引
        /// </summary>
        /// <param name="otherShape"></param>
        /// <returns></returns>
        int GetBorderNo(IElement otherShape, Point point);
        /// <summary>
        /// 获取距离点
        /// </summary>
        /// <param name="borderNo"></param>
        /// <param name="distance"></param>
        /// <returns></returns>
        Point GetDistancePoint(int borderNo, double distance);
        /// <summary>
        /// 获取逻辑点到边线的距离
        /// </summary>
        /// <param name="borderNo"></param>
        /// <param name="Point"></param>
        /// <returns></returns>
        int GetPointDistance(int borderNo, Point Point);
        /// <summary>
        /// 获取图形样式列
        /// </summary>
        /// <param name="isTemplate"></param>
        /// <returns></returns>
        string GetMark(bool isTemplate = false);
        /// <summary>
        /// 设置样式
        /// </summary>
        /// <param name="xmlContent"></param>
        /// <param name="isTemplate"></param>
        void SetMark(string xmlContent, bool isTemplate = false);
        /// <summary>
        /// 添加折线点(滚动是否限制其滚动范围？)
        /// </summary>
        /// <param name="scenePs"></param>
        /// <param name="operCmd"></param>
        void AddBorderPoint(Point[] scenePs, bool operCmd = false);
        /// <summary>
        /// 鼠标按下
        /// </summary>
        /// <param name="e"></param>
        void OnMouseDown(PointerPressedEventArgs e);
        /// <summary>
        /// 鼠标移动
        /// </summary>
        /// <param name="e"></param>
        void OnMouseMove(PointerEventArgs e);
        /// <summary>
        /// 鼠标弹起
        /// </summary>
        /// <param name="e"></param>
        void OnMouseUp(PointerReleasedEventArgs e);
        /// <summary>
        /// 当鼠标正拖拽元素时业务形状矫正逻辑
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="movEle"></param>
        /// <param name="deltaPoint"></param>
        Point CorrectMovedDeltaPoint(IDiagram dgm, MovedElement movEle, Point deltaPoint);
        /// <summary>
        /// 删除图形
        /// </summary>
        /// <param name="eles"></param>
        bool DeletingElement(IElement[] eles);
        /// <summary>
        /// 元素删除后
        /// </summary>
        /// <param name="eles"></param>
        void DeletedElement(IElement[] eles);
        /// <summary>
        /// 获取联动操作元素
        /// </summary>
        /// <param name="eles"></param>
        /// <param name="movElem"></param>
        /// <returns></returns>
        List<IElement> GetCascadeElements(IElement[] eles, MovedElement movElem, CascadeElemOperType type);
        /// <summary>
        /// 获取与当前对象存在连线的连接线
        /// </summary>
        /// <returns></returns>
        List<ILine> GetLines();
        /// <summary>
        /// 获取指定类型的线
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        List<T> GetLines<T>();
        /// <summary>
        /// 获取与当前对象存在连线的连接点
        /// </summary>
        /// <returns></returns>
        List<ILine> GetLines(IElement ele);
        /// <summary>
        /// 获取当前为对象做为源端的连接线
        /// </summary>
        /// <returns></returns>
        List<ILine> GetLineWhenIsSrcElement();
        /// <summary>
        /// 获取当前为对象做为源端的连接线
        /// </summary>
        /// <param name="trgElem"></param>
        /// <returns></returns>
        List<ILine> GetLineWhenIsSrcElement(IElement trgElem);
        /// <summary>
        /// 获取当前为对象做为目标端的连接线
        /// </summary>
        /// <returns></returns>
        List<ILine> GetLineWhenIsTrgElement();
        /// <summary>
        /// 获取当前图形做为目标元素时的连接线
        /// </summary>
        /// <param name="srcElem"></param>
        /// <returns></returns>
        List<ILine> GetLineWhenIsTrgElement(IElement srcElem);
        /// <summary>
        /// 获取当前图形的所有关联元素
        /// </summary>
        /// <returns></returns>
        List<IElement> GetRelationElement();
        /// <summary>
        /// 获取当前图形关联的指定类型的关联元素
        /// </summary>
        /// <param name="lineTypeID"></param>
        /// <returns></returns>
        List<IElement> GetRelationElement(string lineTypeID);
        /// <summary>
        /// 获取当前图像做为源端时的关联元素
        /// </summary>
        /// <returns></returns>
        List<IElement> GetRelationElementWhenIsSrc();
        /// <summary>
        /// 获取当前图像做为目标端时的关联元素
        /// </summary>
        /// <returns></returns>
        List<IElement> GetRelationElementWhenIsTrg();
        /// <summary>
        /// 当添加图形组合时自动添加的元素（用于技艺空模块添加开始结束节点的自动组合）
        /// </summary>
        /// <returns></returns>
        IElement[] CreatCascadeElementWhenCreatingElement();
        /// <summary>
        /// 将绝对位置转换为当前元素的相对布局面板的位置
        /// </summary>
        Point[] ScenePosToElementPos(Point[] scenePos);
        /// <summary>
        /// 将当前元素的相对位置转换为绝对位置
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        Point[] ElementPosToScenePos(Point[] points);

        /// <summary>
        /// 构件类名称更改
        /// </summary>
        /// <param name="oldNames"></param>
        /// <param name="newNames"></param>
        void OnStereotypeNameChanged(string[] oldNames, string[] newNames);

        /// <summary>
        /// 构件类型更改
        /// </summary>
        /// <param name="type"></param>
        void OnStereotypeVisTypeChanged(StereotypeVisibleStyle type);

        /// <summary>
        /// 指示是否允许连接线连接
        /// </summary>
        /// <returns></returns>
        bool AllowConnLine(ILine line, bool asStart);

        /// <summary>
        /// 修正文本点
        /// </summary>
        /// <param name="line"></param>
        /// <param name="crossPt"></param>
        /// <returns></returns>
        Point GetPointCorrection(ILine line, IEndPoint ep, Point crossPt);
        /// <summary>
        /// 指示当前对象可为是终端活动性连接点
        /// </summary>
        /// <param name="ep"></param>
        /// <returns></returns> 
        Point GetCenterPoint(IEndPoint ep);
        /// <summary>
        /// 元素属性更改时需要重置连接点位置
        /// </summary>
        void ClearEndPointPosition();
        /// <summary>
        /// 根据业务更新图形
        /// </summary>
        /// <param name="content"></param>
        bool UpdataElementByBusiness(BusinessUpdateContent content);
        /// <summary>
        /// 当图表加载完成时被触发
        /// </summary>
        void LoadCompleted(IDiagram dgm);
        /// <summary>
        /// 偏移
        /// </summary>
        /// <param name="deltaX"></param>
        /// <param name="deltaY"></param>
        void MoveElement(double deltaX, double deltaY);
        /// <summary>
        /// 移动单元格元素
        /// </summary>
        /// <param name="deltaPt"></param>
        void MoveElement(Point deltaPt);
        /// <summary>
        /// 鼠标移动完成(弹起时需要计算出是否合理)
        /// </summary>
        /// <param name="movElem"></param>
        bool MoveCompleteIsValid(MovedElement movElem);
        /// <summary>
        /// 鼠标移动完成
        /// </summary>
        /// <param name="movElem"></param>
        void MoveComplete(MovedElement movElem);
        /// <summary>
        /// 设置格式
        /// </summary>
        /// <param name="name"></param>
        /// <param name="formatDescribe"></param>
        void SetFormatDescribe(string name, string formatDescribe);
        /// <summary>
        /// 设置约束显示
        /// </summary>
        /// <param name="vis"></param>
        void SetConstraintShow(bool vis);
        /// <summary>
        /// 设置构件名称
        /// </summary>
        /// <param name="names"></param>
        void SetStereotypeNames(string[] names, bool isTemplate = false);
        /// <summary>
        /// 设置构件字体大小
        /// </summary>
        /// <param name="size"></param>
        void SetStereotypeFontSize(int size, bool isTemplate = false);
        /// <summary>
        /// 设置构件字体样式
        /// </summary>
        /// <param name="name"></param>
        void SetStereotypeFontName(string name, bool isTemplate = false);
        /// <summary>
        /// 设置构件字体颜色
        /// </summary>
        /// <param name="color"></param>
        void SetStereotypeFontColor(Color color, bool isTemplate = false);
        /// <summary>
        /// 设置构件字体样式
        /// </summary>
        /// <param name="style"></param>
        void SetStereotypeFontStyle(FontStyle style, bool isTemplate = false);
        /// <summary>
        /// 设置构件显示样式
        /// </summary>
        /// <param name="visibleStyle"></param>
        void SetStereotypeVisibleStyle(StereotypeVisibleStyle visibleStyle, bool isTemplate = false);
        /// <summary>
        /// 撤销命令(作用于每一个图形元素)
        /// </summary>
        /// <param name="cmd"></param>
        void UndoCommand(ICommand cmd);
        /// <summary>
        /// 重做命令
        /// </summary>
        /// <param name="cmd"></param>
        void RedoCommand(ICommand cmd);
        /// <summary>
        /// 粘贴图形
        /// </summary>
        void PastedElement(IDiagram dgm);
        /// <summary>
        /// 获取拷贝的点击类型
        /// </summary>
        /// <param name="eles"></param>
        /// <returns></returns>
        CopyPointType GetCopyPointType(IElement[] eles);
        /// <summary>
        /// ID更改后
        /// </summary>
        /// <param name="eles"></param>
        void IDChangedWhenCopyPaste(ElementIDMapping[] eles);
        /// <summary>
        /// 是否允许使用快捷键移动图形
        /// </summary>
        /// <param name="eles"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        bool AllowMoveByKey(IElement[] eles,KeyType type);
        /// <summary>
        /// 创建了主要文本元素
        /// </summary>
        /// <param name="mainTextMeta"></param>
        void CreatedMainTextMeta(ITextMeta mainTextMeta);
        /// <summary>
        /// 设置字体
        /// </summary>
        /// <param name="fontName"></param>
        void SetFontName(string fontName);
        /// <summary>
        /// 设置字号
        /// </summary>
        /// <param name="fontSize"></param>
        void SetFontSize(float fontSize);
        /// <summary>
        /// 设置字体样式
        /// </summary>
        /// <param name="fontStyle"></param>
        void SetFontStyle(AvaloniaFontStyle fontStyle);
        /// <summary>
        /// 设置是否为斜体
        /// </summary>
        /// <param name="italic"></param>
        void SetFontItalic(bool italic);
        /// <summary>
        /// 设置是否加粗
        /// </summary>
        /// <param name="isBold"></param>
        void SetFontBold(bool isBold);
        /// <summary>
        /// 设置是否带下划线
        /// </summary>
        /// <param name="isUnderline"></param>
        void SetFontUnderline(bool isUnderline);
        /// <summary>
        /// 设置字体颜色
        /// </summary>
        /// <param name="fontColor"></param>
        void SetFontColor(Color fontColor);
        /// <summary>
        /// 获取字体
        /// </summary>
        /// <returns></returns>
        string GetFontName();
        /// <summary>
        /// 获取字号
        /// </summary>
        /// <returns></returns>
        float GetFontSize();
        /// <summary>
        /// 获取字体样式
        /// </summary>
        /// <returns></returns>
        AvaloniaFontStyle GetFontStyle();
        /// <summary>
        /// Both values come back through out parameters, so the caller receives name and text
        /// together. GetTagValueInfo follows the same pattern.
        /// </summary>
        void GetConstraintInfo(out string name, out string text);
        void GetTagValueInfo(out string name, out string text);
        /// <summary>
        /// 获取增加或减少空间的位置
        /// </summary>
        /// <returns></returns>
        Point[] GetScenePosWhenWhenIncOrDecSpace();
        /// <summary>
        /// 允许增减空间交叉时移动
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="increaseSpace"></param>
        /// <param name="mouseScenePt"></param>
        /// <returns></returns>
        bool AllowIncOrDecSpaceMoveWhenCross(MoveDirectionType direction, bool increaseSpace, Point mouseScenePt);
        /// <summary>
        /// 允许子元素增减空间交叉时移动
        /// </summary>
        /// <param name="childElems"></param>
        /// <param name="direction"></param>
        /// <param name="increaseSpace"></param>
        /// <param name="mouseScenePt"></param>
        /// <returns></returns>
        bool AllowIncOrDecSpaceMoveChildElemsWhenCross(IElement[] childElems, MoveDirectionType direction, bool increaseSpace, Point mouseScenePt);
        /// <summary>
        /// 允许增减空闲交叉时父级移动
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="direction"></param>
        /// <param name="increaseSpace"></param>
        /// <param name="mouseScenePt"></param>
        /// <returns></returns>
        bool AllowIncOrDecSpaceMoveWhenCross(IElement parent,MoveDirectionType direction, bool increaseSpace, Point mouseScenePt);
        /// <summary>
        /// 允许空间增减时父级值移动,二是是否是非触发值
        /// </summary>
        /// <param name="isVer"></param>
        /// <param name="increaseSpace"></param>
        /// <param name="mouseScenePt"></param>
        /// <param name="currInRange"></param>
        /// <returns></returns>
        bool AllowIncOrDecSpaceMove(bool isVer, bool increaseSpace, Point mouseScenePt, bool currInRange);
        /// <summary>
        /// 在增加减少空间时，允许修正移动距离
        /// </summary>
        /// <param name="movElems"></param>
        /// <param name="deltaValue"></param>
        /// <returns></returns>
        double ReviseMoveDistaneWhenIncOrDecSpace(IElement[] movElems, double deltaValue, bool isVer);
        /// <summary>
        /// 增加减少空间完成
        /// </summary>
        /// <param name="mov"></param>
        /// <param name="eles"></param>
        void IncOrDecSpaceCompleted(MovedElement mov, IElement[] eles, Point deltaPoint);
        /// <summary>
        /// 子WordTextMeta元素Deleted的回调
        /// </summary>
        /// <param name="textMeta"></param>
        void ChildrenTextMetaElementDeleted(ITextMeta textMeta);

        /// <summary>
        /// 如果这是文本元素，整个true或false
        /// </summary>
        /// <param name="vis"></param>
        void SetTextVisible(bool vis);
        /// <summary>
        /// 设置Tag值是否显示
        /// </summary>
        /// <param name="vis"></param>
        void SetTagValueShow(bool vis);
    }
    /// <summary>
    /// 连接点
    /// </summary>
    public interface IEndPoint : IReadWriteEntity, IDisposable, IAttach
    {
        /// <summary>
        /// 边线索引
        /// </summary>
        int BorderNo { get; set; }
        /// <summary>
        /// 距离
        /// </summary>
        double Distance { get; set; }
        /// <summary>
        /// 是否为输入端点
        /// </summary>
        bool IsInput { get; set; }
        /// <summary>
        /// 当前连接点所属连接线
        /// </summary>
        ILine Line { get; }
        /// <summary>
        /// 允许移动
        /// </summary>
        bool AllowMove { get; set; }
        /// <summary>
        /// 构造类
        /// </summary>
        Stereotype Stereotype { get; }
        /// <summary>
        /// Reports whether this end point is empty. Check it before reading AttachElem or computing
        /// a cross point.
        /// </summary>
        bool IsEmpty { get; }
        /// <summary>
        /// 获取临时位置
        /// </summary>
        /// <returns></returns>
        Point GetTempPoint();
        /// <summary>
        /// 指示临时位置与交叉点的相同时的位置
        /// </summary>
        /// <returns></returns>
        Point GetTempCrossPoint(Point point);
        /// <summary>
        /// 获取交叉点
        /// </summary>
        /// <returns></returns>
        Point GetCrossPoint(bool readValue = false, bool reCalcu = false);
        /// <summary>
        /// 设置点
        /// </summary>
        /// <param name="point"></param>
        /// <param name="deepSet"></param>
        void SetPoint(Point point, bool deepSet = false);
        /// <summary>
        /// 获取相对端点
        /// </summary>
        /// <returns></returns>
        IEndPoint GetOtherEndPoint();
        /// <summary>
        /// 添加连接点至元素
        /// </summary>
        void AddEndPontToAttachElem();
        /// <summary>
        /// 位置更改
        /// </summary>
        /// <param name="point"></param>
        void ChangedEndPointLocation(Point point);
        /// <summary>
        /// 获取文本矩形区域
        /// </summary>
        Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem);
        /// <summary>
        /// 获取所有文本区域
        /// </summary>
        /// <returns></returns>
        Size GetAllTextSize();
        /// <summary>
        /// Recomputes BorderNo and the stored position along the border from the given line's
        /// current geometry. Call it after the attached element or the line changes shape.
        /// </summary>
        void ReCalcuBorderNoAndPercent(ILine line);
        /// <summary>
        /// Returns a new IEndPoint. Whether AttachID and Line are carried over is up to the
        /// implementation.
        /// </summary>
        IEndPoint Clone();
    }
    /// <summary>
    /// 字体相关属性设置
    /// </summary>
    public interface IFontPropertyNotify
    {
        /// <summary>
        /// 字体更改
        /// </summary>
        /// <param name="fontName"></param>
        void FontNameChanged(string fontName);
        /// <summary>
        /// 字体大小更改
        /// </summary>
        /// <param name="fontSize"></param>
        void FontSizeChanged(double fontSize);
        /// <summary>
        /// 是否带下划线
        /// </summary>
        /// <param name="isUnderline"></param>
        void FontUnderlineChanged(bool isUnderline);
        /// <summary>
        /// 是否加粗
        /// </summary>
        /// <param name="isBold"></param>
        void FontBoldChanged(bool isBold);
        /// <summary>
        /// 是否为斜体
        /// </summary>
        /// <param name="isItalic"></param>
        void FontItalicChanged(bool isItalic);
        /// <summary>
        /// 字体颜色更改
        /// </summary>
        void FontColorChanged();
    }
    /// <summary>
    /// 连接线
    /// </summary>
    public interface ILine : IElement, IReadWriteEntity, IDisposable, IFontPropertyNotify
    {
        /// <summary>
        /// 线的类型
        /// </summary>
        LineType LineType { get; set; }
        /// <summary>
        /// 是否是曲线
        /// </summary>
        bool IsRoundedCorner { get; set; }
        /// <summary>
        /// 起始连接点
        /// </summary>
        IEndPoint Start { get; set; }
        /// <summary>
        /// 结束连接点
        /// </summary>
        IEndPoint End { get; set; }
        /// <summary>
        /// 线形
        /// </summary>
        LinePattern LinePattern { get; set; }
        /// <summary>
        /// 起始端点样式
        /// </summary>
        LineCapPattern StartCap { get; }
        /// <summary>
        /// 结束端点样式
        /// </summary>
        LineCapPattern EndCap { get; }
        /// <summary>
        /// 当拖拽时允许添加折点
        /// </summary>
        bool AllowAddPointWhenDrag { get; set; }
        /// <summary>
        /// 当前线是否通过鼠标单击创建完毕
        /// </summary>
        bool IsOnceClickCreated { get; set; }
        /// <summary>
        /// 当用鼠标重新拖连接点时是否允许插入样式
        /// </summary>
        bool AllowInsertByShape { get; set; }
        /// <summary>
        /// Controls whether the direction arrow is drawn as part of the line's text label.
        /// </summary>
        bool ShowArrowInText { get; set; }
        /// <summary>
        /// 指示允许通过网格对齐
        /// </summary>
        bool AllowAlignByGrid { get; set; }
        /// <summary>
        /// 指示是通配线
        /// </summary>
        bool IsGenLine { get; set; }
        /// <summary>
        /// 通配线同组ID
        /// </summary>
        string GenGroupID { get; set; }
        /// <summary>
        /// 通配线名称
        /// </summary>
        string GenSetName { get; }
        /// <summary>
        /// 通配线集名称
        /// </summary>
        string GenSetID { get; }
        /// <summary>
        /// Set while the line is shown in a simulation animation, alongside SimInfo.
        /// </summary>
        bool IsSimulationAnimationState { get; set; }
        /// <summary>
        /// 指示非终结位置鼠标双击时允许分割线条
        /// </summary>
        bool AllowSplitSegment { get; set; }
        /// <summary>
        /// 指示线条分类
        /// </summary>
        List<SegmentInfo> Segments { get; }
        /// <summary>
        /// 指示图形移动时铫线时允许矫正折点（电气线图中有）
        /// </summary>
        bool AllowInferWhenMoveShape { get; set; }
        /// <summary>
        /// Paired with StartEndExchange. It records whether the start and end of the line are
        /// swapped.
        /// </summary>
        bool StartEndExChange { get; set; }
        /// <summary>
        /// 当创建时临时推算的点
        /// </summary>
        Point[] TempPsWhenCreating { get; set; }
        /// <summary>
        /// 获取源类型图形
        /// </summary>
        /// <returns></returns>
        IElement GetSourceElement();
        /// <summary>
        /// 获取目标类型图形
        /// </summary>
        /// <returns></returns>
        IElement GetTargetElement();
        /// <summary>
        /// 绘制当前结合线为鬼影
        /// </summary>
        /// <param name="trgElem"></param>
        /// <param name="sceneMousePt"></param>
        void DrawTempLine(DrawingContext context, IDiagram dgm, IElement trgElem, Point sceneMousePt);
        /// <summary>
        /// 获取线段中绝对位置中所有的转折点
        /// </summary>
        /// <returns></returns>
        Point[] GetKeyPoints();
        /// <summary>
        /// 指示允许当前点击对象作为连线
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="clickedScenePt"></param>
        /// <param name="ele"></param>
        /// <returns></returns>
        bool AllowCreatedLine(IDiagram dgm, Point clickedScenePt, IElement ele, bool isStartEp);
        /// <summary>
        /// 获取中间点
        /// </summary>
        /// <returns></returns>
        Point GetCenterPoint();
        /// <summary>
        /// 更改连线时修正线条
        /// </summary>
        /// <param name="ep"></param>
        void ReviseLine(IEndPoint ep);
        /// <summary>
        /// 修正线条（因源或目标为画布的图形出面板后原连线会被删除）
        /// </summary>
        void ReviseLine();
        /// <summary>
        /// 修正点
        /// </summary>
        /// <param name="ep"></param>
        void RevisePoint(IEndPoint ep);
        /// <summary>
        /// 处理连接点（chao修正点保持线形不变的条件下）
        /// </summary>
        /// <param name="ep"></param>
        /// <param name="edgePoint"></param>
        void ProcessEndPoint(IEndPoint ep, Point edgePoint);
        /// <summary>
        /// 设置根据连接线点自动选择点（用于解决起始点与终止点终端点相遇时的出现混乱问题）
        /// </summary>
        /// <param name="ep"></param>
        void SetUseFixedConnectionPoint(IEndPoint ep);
        /// <summary>
        /// 连接线的起终端图形更改
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="borderNo"></param>
        /// <param name="distance"></param>
        /// <param name="isSrc">是否为线条起始点</param>
        void ChangedEndPoint(IElement ele, int borderNo, double distance, bool isSrc);
        /// <summary>
        /// 鼠标点击转折点
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="scenePt"></param>
        /// <param name="state"></param>
        /// <param name="scenePts"></param>
        /// <returns></returns>
        HitTest OnHitTestPoint(IDiagram dgm, Point scenePt, MouseState state, Point[] scenePts);
        /// <summary>
        /// 鼠标点击线段
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="scenePt"></param>
        /// <param name="state"></param>
        /// <param name="scenePts"></param>
        /// <returns></returns>
        HitTest OnHitTestSegment(IDiagram dgm, Point scenePt, MouseState state, Point[] scenePts);
        /// <summary>
        /// 鼠标点击元素
        /// </summary>
        /// <param name="scenePt"></param>
        /// <param name="scenePs"></param>
        /// <returns></returns>
        HitTest OnHitTestElement(Point scenePt, Point[] scenePs);
        /// <summary>
        /// 当临时绘制时替换绘制位置
        /// </summary>
        /// <param name="scenePt"></param>
        /// <returns></returns>
        Point ReviseMousePointWhenTempDraw(Point scenePt);
        /// <summary>
        /// 线端点图形更改
        /// </summary>
        /// <param name="ep"></param>
        /// <param name="oldAttach"></param>
        /// <param name="newAttach"></param>
        void EndPointAttachChanged(IEndPoint ep, IElement oldAttach, IElement newAttach);
        /// <summary>
        /// 获取比例
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        float GetPercent(Point point);
        /// <summary>
        /// 获取对应间隔的比例点
        /// </summary>
        /// <param name="idx"></param>
        /// <param name="percent"></param>
        /// <returns></returns>
        Point GetPercentPoint(int idx, float percent);
        /// <summary>
        /// 获取比例点
        /// </summary>
        /// <param name="percent"></param>
        /// <returns></returns>
        Point GetPercentPoint(float percent);
        /// <summary>
        /// Returns points rather than a single point, unlike GetPercentPoint. The percent argument
        /// has the same meaning as in GetPercentPoint.
        /// </summary>
        Point[] GetBetweenPoint(float percent);
        /// <summary>
        /// 获取间隔索引
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        int GetNearestEdgeIndex(Point point);
        /// <summary>
        /// 获取最近的交叉线段序号
        /// </summary>
        /// <param name="point"></param>
        /// <param name="verCrsPt"></param>
        /// <returns></returns>
        int GetNearestEdgeIndex(Point point, out Point verCrsPt);
        /// <summary>
        /// 获取无专用位置的点
        /// </summary>
        /// <param name="txtMeta"></param>
        /// <returns></returns>
        Point GetStandardPointWhenNoFixedText(ITextMeta txtMeta);
        /// <summary>
        /// 添加临时位置
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="mouseClickScenePt"></param>
        void AddTempClickPoint(IDiagram dgm, Point mouseClickScenePt);
        /// <summary>
        /// 点击点创建完成
        /// </summary>
        void TempCreateComplete();
        /// <summary>
        /// 获取中间文本大小
        /// </summary>
        /// <returns></returns>
        Size GetCenterTextSize();
        /// <summary>
        /// 获取通配线集合
        /// </summary>
        /// <returns></returns>
        ILine[] GetGenLines();
        /// <summary>
        /// 设置线条类型
        /// </summary>
        /// <param name="lineType"></param>
        void SetLineType(LineType lineType);
        /// <summary>
        /// 设置虚线类型
        /// </summary>
        /// <param name="style"></param>
        void SetLineDashType(LineDashStyle style);
        /// <summary>
        /// 指示鼠标当前所在位置为公共部分
        /// </summary>
        /// <returns></returns>
        bool IsPublicGeneralPartMousePosition();
        /// <summary>
        /// 当连接的图形发生移动时通知
        /// </summary>
        /// <param name="ep"></param>
        void NotifyWhenConnElementMoved(IEndPoint ep);
        /// <summary>
        /// tempCreating distinguishes swapping start and end during temporary creation from
        /// swapping them on a finished line.
        /// </summary>
        void StartEndExchange(bool tempCreating);
        /// <summary>
        /// Called after creation finishes, so that the attached elements at both ends learn about
        /// the new connection.
        /// </summary>
        void NotifyConnEndPointWhenCreateCompleted();
    }
    /// <summary>
    /// Implemented by objects that belong to another element, such as labels or parts of a shape.
    /// </summary>
    public interface IOwnerElement
    {
        /// <summary>
        /// The element that owns this object.
        /// </summary>
        IElement Owner { get; }
    }
    /// <summary>
    /// 端口
    /// </summary>
    public interface IPort : IElement, IReadWriteEntity, IDisposable,IFontPropertyNotify
    {
        /// <summary>
        /// 边线索引
        /// </summary>
        int BorderNo { get; set; }
        /// <summary>
        /// 距离
        /// </summary>
        double Distance { get; set; }
        /// <summary>
        /// 端口类型
        /// </summary>
        PortType PortType { get; set; }
        /// <summary>
        /// 箭头类型
        /// </summary>
        ArrowType ArrowType { get; set; }
        /// <summary>
        /// 端口连接类型
        /// </summary>
        PortAttachType PortAttachType { get; set; }
    }
    /// <summary>
    /// 可读写实体接口
    /// </summary>
    public interface IReadWriteEntity
    {
        /// <summary>
        /// 将值写到属性中
        /// </summary>
        /// <param name="entities"></param>
        void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false);
        /// <summary>
        /// 用实体属性中的值更新图元
        /// </summary>
        /// <param name="entities"></param>
        void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false);
    }
    /// <summary>
    /// 旋转接口
    /// </summary>
    public interface IRotate
    {
        /// <summary>
        /// Takes no angle, so each call applies the implementation's fixed rotation step.
        /// </summary>
        void Rotate();
    }
}
