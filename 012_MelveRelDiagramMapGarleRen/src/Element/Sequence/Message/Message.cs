/*
 * Base type for sequence-diagram messages, which are lines whose two ends attach to lifelines,
 * activations, fragments or the canvas. On creation, CreatedElement reads both attached ends into
 * a MsgCreationParam and snaps the points to shape edges. It then dispatches on the pair of end
 * kinds to create activation bars and rebind the line ends to them, and finally notifies the
 * endpoints. Vertical dragging runs through MovingLine, Revise and Move, which work with the
 * diagram's current movement object and with IMessageEndpoint ends through the CouldBeMoved and
 * HasBeenMoved flags. A property update that changes the message kind is routed to Convert while
 * the static ConvertingState flag is set. Deletion notifies both endpoints before and after
 * removal and removes attached constraints; the kind and sequence number are written to and read
 * from entity definitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Avalonia.Media;
using Avalonia;
using Avalonia.Input;

using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Model.Text;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Core;

using MelveRel.DiagramMap.GarleRen.Common;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Infer;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Polyline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.StraightMsg;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Movement;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.MsgEndPoint;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.OtherMap;
using MelveRel.DiagramMap.GarleRen.Element.Common;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
/// <summary>
/// 消息类，作为消息系列的基类，实现一些消息公用的方法
/// </summary>
public abstract class Message : LineMeta, IMovableElement
{
    #region 属性
    /// <summary>
    /// 消息编号 00001
    /// </summary>
    protected int m_sequenceNum;
    /// <summary>
    /// Defaults to SynchCall. It is saved as an integer by WriteValueTo and assigned directly by
    /// ReadValueFrom.
    /// </summary>
    protected MessageSort m_messageSort = MessageSort.SynchCall;

    #endregion

    #region 基础方法

    /// <summary>
    /// 在对指定消息进行转换时，将返回表述源消息情形的一个临时对象。联合使用该临时对象与当前对象，可实现对源消息的转换。并在转换后，由转换临时对象创建最终的转换结果。
    /// </summary>
    /// <param name="conversionInfo"></param>
    /// <returns></returns>
    protected abstract Message Convert(MessageConversionInfo conversionInfo);

    /// <summary>
    /// The setter only stores the value and does not restyle the line. ConvertMessageSortAndStyle
    /// changes the kind through Diagram.UpdateValue and then updates the cap and dash style.
    /// </summary>
    public virtual MessageSort MessageSort
    {
        get { return m_messageSort; }
        set
        {
            m_messageSort = value;
        }
    }

    /// <summary>
    /// Returns SynchCall in this class, the same value m_messageSort starts with.
    /// </summary>
    public virtual MessageSort DefaultMessageSort
    {
        get { return MessageSort.SynchCall; }
    }

    /// <summary>
    /// Setting the number also gives the text meta a prefix of the number plus a colon, so 3
    /// becomes "3:". ReadValueFrom writes m_sequenceNum directly and so does not apply that prefix.
    /// </summary>
    public virtual int SequenceNum
    {
        get { return m_sequenceNum; }
        set
        {
            m_sequenceNum = value;
            if (TextMeta != null)
            {
                TextMeta.SetTextFix(value + ":", null);
            }
        }
    }

    /// <summary>
    /// Returns whichever crossing point has the larger Y, which is the lower one on screen. For
    /// example, a source Y of 120 and a target Y of 150 give the target point. Equal Y values
    /// return the source point.
    /// </summary>
    public virtual Point LowerPoint
    {
        get
        {
            Point source = Start.GetCrossPoint();
            Point target = End.GetCrossPoint();
            if (source.Y < target.Y)
                return target;
            else
                return source;
        }
    }

    /// <summary>
    /// Null whenever Tag does not hold a MessageConversionInfo, so only a message carrying
    /// conversion info in its Tag is treated as a conversion result.
    /// </summary>
    protected virtual MessageConversionInfo ConversionInfo
    {
        get { return this.Tag as MessageConversionInfo; }
    }

    /// <summary>
    /// AfterCreating and CreateEndpointsFromActivationToLifeline check this flag and take
    /// conversion-specific steps when it is set.
    /// </summary>
    internal virtual bool IsConversion
    {
        get { return ConversionInfo != null; }
    }

    /// <summary>
    /// The answer depends only on the current kind. It selects +70 rather than +50 in
    /// GetOptimalBottom and is negated for the ExpandBottomCascadinglly call in
    /// CreateEndpointsFromActivationToLifeline.
    /// </summary>
    protected virtual bool IsLongSourceActivation
    {
        get { return MessageExtensions.IsLongSourceActivation(this.MessageSort); }
    }
    #endregion

    #region 创建

    /// <summary>
    /// The end points are locked and point insertion, grid alignment, middle-mark selection,
    /// continued creation and shape insertion are switched off. AllowMove stays on so the whole
    /// line can be dragged. Start and End are null-checked because the base constructor may not
    /// have created them yet.
    /// </summary>
    public Message()
    {
        this.LineType = LineType.Excalibur;
        this.AllowAlignByGrid = false;
        if (Start != null)
            Start.AllowMove= false;
        if (End != null)
            End.AllowMove = false;
        this.AllowAddPointWhenDrag = false;
        this.AllowSelectedMiddleMark = false;
        this.SupportContinueCreating = false;
        this.AllowInsertByShape = false;
        this.AllowSelectedMiddleMark = false;

        this.AllowMove = true;
    }

    /// <summary>
    /// When this message is the clicked element and the mode is Message or MultipleElements, the
    /// movement object draws the profiles of every moved element instead of a single frame. When
    /// the message is clicked under any other mode, nothing is drawn here. When another element is
    /// clicked, the base frame is drawn.
    /// </summary>
    public override void DrawBorderFrameWhenIsDrag(DrawingContext context, IDiagram dgm, MovedElement mov, Point[] screenPs)
    {
        // 集合元素边框
        if (dgm.GetMouseClickElement() == this)
        {
            MovementMode movementMode = dgm.GetMovementMode();
            if (movementMode == MovementMode.Message ||
               movementMode == MovementMode.MultipleElements)
            {
                IElementMovement movement = dgm.GetMovement(movementMode);
                if (movement != null)
                {
                    // The offset is the drag distance of the first point. For example, a screen
                    // point of (110,240) and a diagram position of (100,200) give (10,40).
                    Point deltaPoint = (screenPs[0] - this.GetDiagramPos()[0]);
                    movement.DrawElementProfiles(context, dgm, deltaPoint);
                }
            }
        }
        else
            base.DrawBorderFrameWhenIsDrag(context, dgm, mov, screenPs);
    }

    /// <summary>
    /// 当元素创建完毕时，由系统调用
    /// </summary>
    /// <param name="dgm"></param>
    public override void CreatedElement(IDiagram dgm)
    {
        // Creation runs in a fixed order. The base setup runs first, then the canvas inferer is
        // installed, the messages are re-sorted, the endpoints and bars are built, and finally the
        // endpoints are notified.
        base.CreatedElement(dgm);
        if (Diagram.Canvas != null)
            this.SetCanvasRandomInfer();

        dgm.SortMessagesByLocation();
        this.CreateBar();
        AfterCreating();
    }

    /// <summary>
    /// The inferer is replaced only when it is not already a CanvasRandomInferer, so repeated calls
    /// from CreatedElement and LoadCompleted keep a single instance.
    /// </summary>
    protected virtual void SetCanvasRandomInfer()
    {
        Canvas canvas = Diagram.Canvas;
        if (canvas != null && !(canvas.EndPointPostionInfer is CanvasRandomInferer))
            canvas.EndPointPostionInfer = new CanvasRandomInferer(canvas);
    }

    #region 构建执行过程

    /// <summary>
    /// 构造顺序图
    /// 1. 获取创建参数
    /// 2. 修整
    /// 3. 创建端点
    /// 4. 清除消息
    /// 5. 端点创建之后的相关动作
    /// </summary>
    private void CreateBar()
    {
        // GetCreatParam returns null when either end is unattached, and then no bar is built and
        // no lifeline is lengthened.
        MsgCreationParam creationParam = GetCreatParam();
        if (creationParam != null)
        {
            // The points are snapped before the endpoints are created so that the bars and
            // bindings use the revised coordinates.
            this.ReviseCreationParam(creationParam);
            this.CreateEndpoints(creationParam);
            // Cached end positions are cleared after rebinding so that the line is recomputed from
            // its new attachments before the completion hook runs.
            this.ClearEndPointPosition();
            this.CreateEndpointsCompleted();
            this.Diagram.LengthenLifelines();
        }
    }

    /// <summary>
    /// 修整创建参数，如修整参数点到指定的位置
    /// </summary>
    /// <param name="creationParam"></param>
    protected virtual void ReviseCreationParam(MsgCreationParam creationParam)
    {
        // By default the revision only snaps the intersection points. A derived message can
        // override this to adjust the parameters further.
        this.ReviseIntersectionPoints(creationParam);
    }

    /// <summary>
    /// 修整参数中包含的源消息端点和目标消息端点
    /// </summary>
    /// <param name="creationParam"></param>
    protected virtual void ReviseIntersectionPoints(MsgCreationParam creationParam)
    {
        // A canvas source is moved to whichever canvas side is nearer the target lifeline's line.
        // For example, with Left 0, Right 400 and LineX 100, deltaSrc is 100 and deltaTrg is 300,
        // so the source point becomes (0, startY).
        if (creationParam.SourceElement is Canvas sourceCanvas)
        {
            if (creationParam.TargetElement is Lifeline.Lifeline targetLifeline)
            {
                // A CreateMessage coming from the canvas uses the shape-to-shape overload, which
                // snaps both ends to the same side.
                if (this is not CreateMessage)
                {
                    double deltaSrc = targetLifeline.LineX - sourceCanvas.Left;
                    double deltaTrg = sourceCanvas.Right - targetLifeline.LineX;
                    Point lineStrtPoint = Start.GetCrossPoint();
                    creationParam.SourcePoint = deltaSrc <= deltaTrg ? new Point(sourceCanvas.Left, lineStrtPoint.Y) : new Point(sourceCanvas.Right, lineStrtPoint.Y);
                }
                else
                {
                    this.ReviseIntersectionPoints(creationParam, sourceCanvas, targetLifeline);
                }
            }
            else if (creationParam.TargetElement is Activation.Activation targetActivation)
            {
                this.ReviseIntersectionPoints(creationParam, sourceCanvas, targetActivation);
            }
            else if (creationParam.TargetElement is Fragment.Fragment targetFragment)
            {
                this.ReviseIntersectionPoints(creationParam, sourceCanvas, targetFragment);
            }
        }
        // This is a separate if rather than an else-if, but when both ends are canvases neither
        // block finds a matching partner, so nothing is changed.
        if (creationParam.TargetElement is Canvas targetCanvas)
        {
            if (creationParam.SourceElement is Lifeline.Lifeline sourceLifeline)
            {
                // The mirror case of the canvas source. For example, with canvas Left 0, Right 400
                // and a source LineX of 350, deltaSrc is 350 and deltaTrg is 50, so the target
                // point moves to the right edge at (400, endY).
                double deltaSrc = sourceLifeline.LineX - targetCanvas.Left;
                double deltaTrg = targetCanvas.Right - sourceLifeline.LineX;
                Point lineEndPoint = End.GetCrossPoint();
                creationParam.TargetPoint = deltaSrc <= deltaTrg ? new Point(targetCanvas.Left, lineEndPoint.Y) : new Point(targetCanvas.Right, lineEndPoint.Y);
            }
            else if (creationParam.SourceElement is Activation.Activation sourceActivation)
            {
                this.ReviseIntersectionPoints(creationParam, sourceActivation, targetCanvas);
            }
            else if (creationParam.SourceElement is Fragment.Fragment sourceFragment)
            {
                this.ReviseIntersectionPoints(creationParam, sourceFragment, targetCanvas);
            }
        }
    }

    /// <summary>
    /// 修正源消息端点和目标消息端点
    /// </summary>
    /// <param name="creationParam"></param>
    /// <param name="sourceShape"></param>
    /// <param name="targetShape"></param>
    protected virtual void ReviseIntersectionPoints(MsgCreationParam creationParam, IShape sourceShape, IShape targetShape)
    {
        // Both points are snapped to the same side, either both left edges or both right edges,
        // and their Y values are kept. For example, a source spanning 100–200 and a target
        // spanning 120–400 give deltaLeft 20 and deltaRight 200, so the source X becomes 100 and
        // the target X becomes 120.
        double deltaLeft = Math.Abs(sourceShape.Left - targetShape.Left);
        double deltaRight = Math.Abs(sourceShape.Right - targetShape.Right);
        if (deltaLeft <= deltaRight)
        {
            creationParam.SourcePoint = new Point(sourceShape.Left, creationParam.SourcePoint.Y);
            creationParam.TargetPoint = new Point(targetShape.Left, creationParam.TargetPoint.Y);
        }
        else
        {
            creationParam.SourcePoint = new Point(sourceShape.Right, creationParam.SourcePoint.Y);
            creationParam.TargetPoint = new Point(targetShape.Right, creationParam.TargetPoint.Y);
        }
    }

    /// <summary>
    /// 创建成功之后的相关动作
    /// </summary>
    protected virtual void AfterCreating()
    {
        // The message is notified first, then each endpoint that is an IMessageEndpoint gets
        // AfterCreatingMessage followed by its own modification notice.
        this.Diagram.NotifyModification(this);

        IMessageEndpoint? srcEndpoint = this.GetSourceElement() as IMessageEndpoint;
        if (srcEndpoint != null)
        {
            srcEndpoint.AfterCreatingMessage(this);
            this.Diagram.NotifyModification(srcEndpoint);
        }

        IMessageEndpoint? trgEndpoint = this.GetTargetElement() as IMessageEndpoint;
        if (trgEndpoint != null)
        {
            trgEndpoint.AfterCreatingMessage(this);
            this.Diagram.NotifyModification(trgEndpoint);
        }

        // For a conversion result, each endpoint is notified once more, but only if it has not
        // been deleted in the meantime.
        if (this.IsConversion)
        {
            IMessageEndpoint? srcEp = this.GetSourceElement() as IMessageEndpoint;
            if (srcEp != null && srcEp.IsDeleted() == false)
                this.Diagram.NotifyModification(srcEp);

            IMessageEndpoint? trgEp = this.GetTargetElement() as IMessageEndpoint;
            if (trgEp != null && trgEp.IsDeleted() == false)
                this.Diagram.NotifyModification(trgEp);
        }
    }
    #endregion

    #region 获取创建端点和创建消息所需的参数

    /// <summary>
    /// Uses the crossing points of both attached ends. The result is null unless both Start and End
    /// are attached, which CreateBar relies on.
    /// </summary>
    protected virtual MsgCreationParam GetCreatParam()
    {
        if (this.Start.AttachElem != null && this.End.AttachElem != null)
            return new MsgCreationParam(this.Start.AttachElem, this.Start.GetCrossPoint(), false, true, this.End.AttachElem, this.End.GetCrossPoint(), false, true);
        return null;
    }

    #endregion

    #region 创建消息端点与消息

    /// <summary>
    /// 根据给点的修正点，创建消息两端的端点，如果消息的某个端点所绑定的对象是生命线，则创建执行过程，否则，创建另个端点与该端点的对齐。
    /// </summary>
    /// <param name="creationParam"></param>
    protected virtual void CreateEndpoints(MsgCreationParam creationParam)
    {
        // Dispatches on the four source kinds and the four target kinds. A pair whose types match
        // none of the branches leaves the line untouched.
        if (creationParam.SourceElement is Lifeline.Lifeline sourceLifeline)
        {
            if (creationParam.TargetElement is Lifeline.Lifeline targetLifeline)
            {
                this.CreateEndpointsFromLifelineToLifeline(sourceLifeline, targetLifeline, creationParam);
            }
            else if (creationParam.TargetElement is Activation.Activation targetActivation)
            {
                this.CreateEndpointsFromLifelineToActivation(sourceLifeline, targetActivation, creationParam);
            }
            else if (creationParam.TargetElement is Fragment.Fragment targetFragment)
            {
                this.CreateEndpointsFromLifelineToFragment(sourceLifeline, targetFragment, creationParam);
            }
            else if (creationParam.TargetElement is Canvas targetCanvas)
            {
                this.CreateEndpointsFromLifelineToCanvas(sourceLifeline, targetCanvas, creationParam);
            }
        }
        else if (creationParam.SourceElement is Activation.Activation sourceActivation)
        {
            if (creationParam.TargetElement is Lifeline.Lifeline targetLifeline)
            {
                this.CreateEndpointsFromActivationToLifeline(sourceActivation, targetLifeline, creationParam);
            }
            else if (creationParam.TargetElement is Activation.Activation targetActivation)
            {
                this.CreateEndpointsFromActivationToActivation(sourceActivation, targetActivation, creationParam);
            }
            else if (creationParam.TargetElement is Fragment.Fragment targetFragment)
            {
                this.CreateEndpointsFromActivationToFragment(sourceActivation, targetFragment, creationParam);
            }
            else if (creationParam.TargetElement is Canvas targetCanvas)
            {
                this.CreateEndpointsFromActivationToCanvas(sourceActivation, targetCanvas, creationParam);
            }
        }
        else if (creationParam.SourceElement is Fragment.Fragment sourceFragment)
        {
            if (creationParam.TargetElement is Lifeline.Lifeline targetLifeline)
            {
                this.CreateEndpointsFromFragmentToLifeline(sourceFragment, targetLifeline, creationParam);
            }
            else if (creationParam.TargetElement is Activation.Activation targetActivation)
            {
                this.CreateEndpointsFromFragmentToActivation(sourceFragment, targetActivation, creationParam);
            }
            else if (creationParam.TargetElement is Fragment.Fragment targetFragment)
            {
                this.CreateEndpointsFromFragmentToFragment(sourceFragment, targetFragment, creationParam);
            }
            else if (creationParam.TargetElement is Canvas targetCanvas)
            {
                this.CreateEndpointsFromFragmentToCanvas(sourceFragment, targetCanvas, creationParam);
            }
        }
        else if (creationParam.SourceElement is Canvas sourceCanvas)
        {
            if (creationParam.TargetElement is Lifeline.Lifeline targetLifeline)
            {
                this.CreateEndpointsFromCanvasToLifeline(sourceCanvas, targetLifeline, creationParam);
            }
            else if (creationParam.TargetElement is Activation.Activation targetActivation)
            {
                this.CreateEndpointsFromCanvasToActivation(sourceCanvas, targetActivation, creationParam);
            }
            else if (creationParam.TargetElement is Fragment.Fragment targetFragment)
            {
                this.CreateEndpointsFromCanvasToFragment(sourceCanvas, targetFragment, creationParam);
            }
            else if (creationParam.TargetElement is Canvas targetCanvas)
            {
                this.CreateEndpointsFromCanvasToCanvas(sourceCanvas, targetCanvas, creationParam);
            }
        }
    }

    /// <summary>
    /// An empty hook that runs after the endpoints are created and the end positions are cleared,
    /// and before the lifelines are lengthened.
    /// </summary>
    protected virtual void CreateEndpointsCompleted()
    {
        ;
    }

    /// <summary>
    /// 在创建端点之前，先创建消息的两个端点
    /// </summary>
    protected virtual void CreateEndpointsFromLifelineToLifeline(Lifeline.Lifeline srcLife, Lifeline.Lifeline trgLife, MsgCreationParam creationParam)
    {
        // The source is handled first, because SetSourceEndpoint moves SourcePoint.X onto a bar
        // edge and SetTargetEndpoint then compares that X with TargetPoint.X to choose a side.
        this.CreateSourceActivation(creationParam, srcLife);
        this.CreateTargetActivation(creationParam, trgLife);
    }

    protected virtual void CreateEndpointsFromLifelineToActivation(Lifeline.Lifeline srcLife, Activation.Activation trgBar, MsgCreationParam creationParam)
    {
        this.CreateSourceActivation(creationParam, srcLife);
        this.CreateTargetActivation(creationParam, trgBar);
    }

    protected virtual void CreateEndpointsFromLifelineToFragment(Lifeline.Lifeline srcLife, Fragment.Fragment trgFragment, MsgCreationParam creationParam)
    {
        // A fragment target gets no bar. The line end is only rebound to the fragment at the
        // snapped point.
        Activation.Activation srcBar = this.CreateSourceActivation(creationParam, srcLife);
        this.SetTargetEndpoint(creationParam);
    }

    protected virtual void CreateEndpointsFromLifelineToCanvas(Lifeline.Lifeline srcLife, Canvas trgCanvas, MsgCreationParam creationParam)
    {
        // A canvas target gets no bar either. After the source bar is made, only the target end is
        // rebound.
        Activation.Activation srcBar = this.CreateSourceActivation(creationParam, srcLife);
        this.SetTargetEndpoint(creationParam);
    }

    protected virtual void CreateEndpointsFromActivationToLifeline(Activation.Activation srcBar, Lifeline.Lifeline trgLife, MsgCreationParam creationParam)
    {
        // The target bar is created first. During a conversion, if the source activation already
        // carries a DeleteMessage, the source bar is shifted below the new target bar instead of
        // rebinding the source end.
        Activation.Activation trgBar = this.CreateTargetActivation(creationParam, trgLife);

        var lines = this.GetSourceElement().GetLines().Where(s => s is DeleteMessage).ToList();
        if (this.IsConversion && lines.Count > 0)
        {
            this.ResetSrcBarWhenConvertToDeleteMsg(trgBar);
        }
        else
        {
            this.SetSourceEndpoint(creationParam);
        }
        // When IsLongSourceActivation is true the call receives false, and when it is false the
        // call receives true.
        srcBar.ExpandBottomCascadinglly(!this.IsLongSourceActivation);
    }

    /// <summary>
    /// Shifts every point of the source bar so its top lands 10 below the target bar's top. For
    /// example, a source top of 200 and a target top of 260 give deltaY 70 and a new source top of
    /// 270. Nothing happens when the tops are already equal.
    /// </summary>
    private void ResetSrcBarWhenConvertToDeleteMsg(Activation.Activation trgBar)
    {
        var trgPts = trgBar.GetScenePos();
        if (this.GetSourceElement() is Activation.Activation srcBar)
        {
            var srcPts = srcBar.GetScenePos();
            if (srcPts[0].Y != trgPts[0].Y)
            {
                double deltaY = trgPts[0].Y - srcPts[0].Y + 10;
                for (int i = 0; i < srcPts.Length; i++)
                {
                    srcPts[i] = srcPts[i].WithY(srcPts[i].Y + deltaY);
                }
                this.Diagram.UpdateBorderPoints(srcBar, srcPts);
            }
        }

    }

    protected virtual void CreateEndpointsFromActivationToActivation(Activation.Activation srcBar, Activation.Activation trgBar, MsgCreationParam creationParam)
    {
        // In this class the activation overload of CreateTargetActivation returns null, so trgBar1
        // is null here. Only the source bar is expanded.
        Activation.Activation trgBar1 = this.CreateTargetActivation(creationParam, trgBar);

        srcBar.ExpandBottomCascadinglly();
    }

    protected virtual void CreateEndpointsFromActivationToFragment(Activation.Activation srcBar, Fragment.Fragment trgFragment, MsgCreationParam creationParam)
    {
        // The source end is rebound before its bar is expanded, and the target end is rebound to
        // the fragment last.
        this.SetSourceEndpoint(creationParam);
        srcBar.ExpandBottomCascadinglly();
        this.SetTargetEndpoint(creationParam);
    }

    protected virtual void CreateEndpointsFromActivationToCanvas(Activation.Activation srcBar, Canvas trgCanvas, MsgCreationParam creationParam)
    {
        // Only the source bar is expanded. Neither end is rebound.
        srcBar.ExpandBottomCascadinglly();
    }


    protected virtual void CreateEndpointsFromFragmentToLifeline(Fragment.Fragment srcFragment, Lifeline.Lifeline trgLife, MsgCreationParam creationParam)
    {
        // The target is handled first because, for a HorizontalMessage, CreateTargetActivation can
        // move SourcePoint.Y to the bar top. SetSourceEndpoint then uses that aligned Y.
        Activation.Activation? trgBar = this.CreateTargetActivation(creationParam, trgLife);
        if (trgBar != null)
            trgBar.ExpandBottomCascadinglly();

        this.SetSourceEndpoint(creationParam);
    }

    protected virtual void CreateEndpointsFromFragmentToActivation(Fragment.Fragment srcFragment, Activation.Activation trgBar, MsgCreationParam creationParam)
    {
        // The result is null in this class unless the activation overload is overridden, so the
        // expansion is skipped in that case.
        Activation.Activation trgBar1 = this.CreateTargetActivation(creationParam, trgBar);

        if (trgBar1 != null)
            trgBar1.ExpandBottomCascadinglly();

        this.SetSourceEndpoint(creationParam);

    }

    /// <summary>
    /// Fragment-to-fragment creates nothing. Both ends keep their current attachments.
    /// </summary>
    protected virtual void CreateEndpointsFromFragmentToFragment(Fragment.Fragment srcFragment, Fragment.Fragment trgFragment, MsgCreationParam creationParam)
    {
        ;
    }

    /// <summary>
    /// Fragment-to-canvas creates nothing as well.
    /// </summary>
    protected virtual void CreateEndpointsFromFragmentToCanvas(Fragment.Fragment srcFragment, Canvas trgCanvas, MsgCreationParam creationParam)
    {
        ;
    }


    /// <summary>
    /// Only the target side gets a bar. The canvas source end stays where the revision placed it.
    /// </summary>
    protected virtual void CreateEndpointsFromCanvasToLifeline(Canvas srcCanvas, Lifeline.Lifeline trgLife, MsgCreationParam creationParam)
    {
        Activation.Activation trgBar = this.CreateTargetActivation(creationParam, trgLife);
    }

    protected virtual void CreateEndpointsFromCanvasToActivation(Canvas srcCanvas, Activation.Activation trgBar, MsgCreationParam creationParam)
    {
        Activation.Activation trgBar1 = this.CreateTargetActivation(creationParam, trgBar);

    }

    /// <summary>
    /// Canvas-to-fragment creates nothing.
    /// </summary>
    protected virtual void CreateEndpointsFromCanvasToFragment(Canvas srcCanvas, Fragment.Fragment trgFragment, MsgCreationParam creationParam)
    {
        ;
    }

    /// <summary>
    /// Canvas-to-canvas creates nothing.
    /// </summary>
    protected virtual void CreateEndpointsFromCanvasToCanvas(Canvas sourceCanvas, Canvas targetCanvas, MsgCreationParam creationParam)
    {
        ;
    }

    /// <summary>
    /// The bar parameters are built with isSrc true, so the bar is always Normal and always allowed
    /// to auto-insert nested activations.
    /// </summary>
    protected virtual Activation.Activation CreateSourceActivation(MsgCreationParam creationParam, Lifeline.Lifeline sourceLifeline)
    {
        return this.CreateSourceActivation(creationParam, sourceLifeline, BuildActivationCreationParam(creationParam, true));
    }

    /// <summary>
    /// 创建源端点。在创建源端点之前，由于消息刚刚开始创建，没有与其他元素绑定，因此，需要创建一个执行过程（即激活条）与当前生命线绑定，以便于后面的源端点与该端点绑定。
    /// </summary>
    protected virtual Activation.Activation CreateSourceActivation(MsgCreationParam creationParam, Lifeline.Lifeline srcLife, BarCreationParam barCreaitionParam)
    {
        // CreateActivation may return no activation. In that case SourceElement stays the lifeline
        // and the source end binds to the lifeline itself.
        BarCreationResult creationResult = srcLife.CreateActivation(barCreaitionParam);

        if (creationResult.Activation != null)
            creationParam.SourceElement = creationResult.Activation;

        // The line is bound only after SourceElement has been replaced, so that it attaches to the
        // new bar rather than to the lifeline.
        this.SetSourceEndpoint(creationParam);

        creationResult.Activation?.ExpandBottomCascadinglly();
        return creationResult.Activation;
    }

    /// <summary>
    /// Returns early when there is no source shape. A value of 1 places the point on the shape's
    /// right edge and 3 places it on the left. The distance is the point's offset below the shape
    /// top, clamped at 0. For example, a SourcePoint of (150,230) and a Top of 200 give a distance
    /// of 30.
    /// </summary>
    protected virtual void SetSourceEndpoint(MsgCreationParam creationParam)
    {
        if (creationParam.SourceShape == null)
            return;

        // For example, a source X of 100 and a target X of 300 give 1, so the source point moves
        // to the right edge. A source X of 300 with a target X of 100 gives 3 and the left edge.
        int outThredShold = (creationParam.SourcePoint.X <= creationParam.TargetPoint.X) ? 1 : 3;

        double distance = creationParam.SourcePoint.Y - creationParam.SourceShape.Top;
        if (distance < 0)
            distance = 0;

        if (creationParam.SourceElement != null)
            this.ChangedEndPoint(creationParam.SourceElement, outThredShold, distance, true);

        // Invisible bars anchor at their top middle and delete bars at their center. Both ignore
        // the side chosen above.
        if (creationParam.SourceElement is InvisibleActivation sinvisibleBar)
            creationParam.SourcePoint = new Point(sinvisibleBar.MiddleX, sinvisibleBar.Top);
        else if (creationParam.SourceElement is DeleteActivation deleteBar)
            creationParam.SourcePoint = deleteBar.Center;
        else
        {
            double x = outThredShold == 1 ? creationParam.SourceShape.Right : creationParam.SourceShape.Left;
            creationParam.SourcePoint = new Point(x, creationParam.SourcePoint.Y);
        }
    }

    protected virtual Activation.Activation CreateTargetActivation(MsgCreationParam creationParam, Lifeline.Lifeline life)
    {
        return this.CreateTargetActivation(creationParam, life, this.BuildActivationCreationParam(creationParam, false));
    }

    /// <summary>
    /// 创建目标端点。当消息已经绑定了源端点后，使用创建的目标执行过程替换的原先的目标生命线，实现目标激活条与消息的绑定。
    /// </summary>
    protected virtual Activation.Activation CreateTargetActivation(MsgCreationParam creationParam, Lifeline.Lifeline targetLifeline, BarCreationParam barCreationParam)
    {
        // The lifeline is asked for a bar at the target Y. The new bar then replaces the lifeline
        // as TargetElement, so the end binds to the bar.
        BarCreationResult creationResult = targetLifeline.CreateActivation(barCreationParam);

        if (creationResult.Activation != null)
            creationParam.TargetElement = creationResult.Activation;

        // When the bar top differs from the requested Y, the target point follows the bar. A
        // HorizontalMessage moves its source Y too so the line stays level. For example, a
        // requested Y of 300 and a bar top of 320 put both ends at 320.
        if (creationResult.Top != creationParam.TargetPoint.Y)
        {
            creationParam.TargetPoint = new Point(creationParam.TargetPoint.X, creationResult.Top);
            if (this is HorizontalMessage)
                creationParam.SourcePoint = new Point(creationParam.SourcePoint.X, creationResult.Top);
        }

        this.SetTargetEndpoint(creationParam);

        creationResult.Activation?.ExpandBottomCascadinglly();
        return creationResult.Activation;
    }

    /// <summary>
    /// Mirrors SetSourceEndpoint with the values swapped. A source left of or at the target gives 3
    /// and the target's left edge. For example, a source X of 100 and a target X of 300 anchor the
    /// end on the target's left side, facing the source.
    /// </summary>
    protected virtual void SetTargetEndpoint(MsgCreationParam creationParam)
    {
        if (creationParam.TargetShape == null)
            return;

        int outThredShold = creationParam.SourcePoint.X <= creationParam.TargetPoint.X ? 3 : 1;

        double distance = creationParam.TargetPoint.Y - creationParam.TargetShape.Top;
        if (distance < 0)
            distance = 0;

        if (creationParam.TargetElement != null)
            this.ChangedEndPoint(creationParam.TargetElement, outThredShold, distance, false);

        if (creationParam.TargetElement is InvisibleActivation invisibleActivation)
            creationParam.TargetPoint = new Point(invisibleActivation.MiddleX, invisibleActivation.Top);
        else if (creationParam.TargetElement is DeleteActivation deleteActivation)
            creationParam.TargetPoint = deleteActivation.Center;
        else
        {
            double x = outThredShold == 1 ? creationParam.TargetShape.Right : creationParam.TargetShape.Left;
            creationParam.TargetPoint = new Point(x, creationParam.TargetPoint.Y);
        }
    }

    /// <summary>
    /// This builds target bar parameters and forwards them to the activation-plus-parameters
    /// overload, which in this class returns null.
    /// </summary>
    protected virtual Activation.Activation CreateTargetActivation(MsgCreationParam creationParam, Activation.Activation trgActivation)
    {
        return this.CreateTargetActivation(creationParam, trgActivation, this.BuildActivationCreationParam(creationParam, false));
    }

    /// <summary>
    /// 创建目标端点。当消息刚开始创建时，没有绑定的目标端点，创建一个执行过程并替换当前执行过程，再将该执行过程与消息的目标端点绑定。消息绑定成功后，再次设置该端点的属性。
    /// </summary>
    protected virtual Activation.Activation CreateTargetActivation(MsgCreationParam creationParam, Activation.Activation trgBar, BarCreationParam barCreationParam)
    {
        return null;
    }

    /// <summary>
    /// Only a target bar for a DeleteMessage gets the Delete type; everything else is Normal. Top
    /// comes from the point on the matching side. A source bar always auto-inserts nested
    /// activations, while a target bar follows the diagram setting. The mandatory and notify flags
    /// come from the matching side of the parameters.
    /// </summary>
    protected virtual BarCreationParam BuildActivationCreationParam(MsgCreationParam creationParam, bool isSrc)
    {
        ActivationType activationType = ActivationType.Normal;
        if (isSrc == false)
        {
            if (this.MessageSort == MessageSort.DeleteMessage)
            {
                activationType = ActivationType.Delete;
            }
        }

        return new BarCreationParam()
        {
            IsSource = isSrc,
            MessageSort = this.MessageSort,
            ActivationType = activationType,
            Top = isSrc ? creationParam.SourcePoint.Y : creationParam.TargetPoint.Y,
            IsAutoInsertNestedActivation = isSrc || this.Diagram.IsAutoInsertNestedActivation(),
            IsMandatory = isSrc ? creationParam.IsCreateSourceBar : creationParam.IsCreateTargetBar,
            IsNotifyCreation = isSrc ? creationParam.IsNotifySourceCreation : creationParam.IsNotifyTargetCreation,
        };
    }
    #endregion

    #endregion

    #region 修正
    /// <summary>
    /// 获取距离指定元素最近的消息端点坐标
    /// </summary>
    /// <param name="elem"></param>
    /// <returns></returns>
    public virtual Point GetLowerPoint(IElement elem)
    {
        // When both ends attach to the same element, the lower of the two points is returned.
        // Otherwise the point of the end attached to elem is returned, with the target checked
        // first. A null or unrelated element gives EmptyPoint.
        if (elem != null)
        {
            IElement source = Start.AttachElem;
            IElement target = End.AttachElem;
            if (source == target)
                return LowerPoint;
            if (target == elem)
                return End.GetCrossPoint();
            if (source == elem)
                return Start.GetCrossPoint();
        }
        return ExtendClass.EmptyPoint;
    }

    /// <summary>
    /// Uses exact equality of doubles, so a crossing point just off the bar bottom counts as not
    /// aligned.
    /// </summary>
    public virtual bool IsBottomAligned(Activation.Activation activation)
    {
        if (this.Start.AttachElem == activation)
            return Start.GetCrossPoint().Y == activation.Bottom;
        else if (this.End.AttachElem == activation)
            return this.End.GetCrossPoint().Y == activation.Bottom;
        else
            return false;
    }

    /// <summary>
    /// 获取某个端点关联的激活分别向上下级联执行后的瘦高瘦矮
    /// </summary>
    public virtual double GetOptimalBottom(Activation.Activation activation)
    {
        // For the start activation the bottom is the start Y plus 70 for a long source activation,
        // otherwise plus 50. For example, a start Y of 200 gives 270 or 250. Any other activation,
        // attached or not, gets the end Y plus 50.
        if (this.Start.AttachElem == activation)
        {
            if (this.IsLongSourceActivation)
                return this.Start.GetCrossPoint().Y + 70;
            else
                return this.Start.GetCrossPoint().Y + 50;
        }
        else
        {
            return this.End.GetCrossPoint().Y + 50;
        }
    }



    /// <summary>
    /// Each call moves only the end attached to endpoint. A message with both ends on that endpoint
    /// therefore moves both, and an unrelated endpoint moves neither.
    /// </summary>
    public virtual void MoveVertically(double deltaY, IShape endpoint)
    {
        this.MoveSrcDistanceVer(deltaY, endpoint);
        this.MoveTrgDistanceVer(deltaY, endpoint);
    }

    /// <summary>
    /// Shifts the start end by changing its Distance property through Diagram.UpdateValue rather
    /// than setting it directly. A zero delta is skipped, so no update is recorded.
    /// </summary>
    public virtual void MoveSrcDistanceVer(double deltaY)
    {
        if (deltaY == 0)
            return;

        this.Diagram.UpdateValue(this, Start, "Distance", Start.Distance + deltaY);
    }

    /// <summary>
    /// Returns true only when the start is attached to sourceEndpoint and the delta is non-zero.
    /// This lets callers tell whether this end actually moved.
    /// </summary>
    public virtual bool MoveSrcDistanceVer(double deltaY, IElement sourceEndpoint)
    {
        if (deltaY != 0 && this.Start.AttachElem == sourceEndpoint)
        {
            this.Diagram.UpdateValue(this, Start, "Distance", Start.Distance + deltaY);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Shifts the end by changing its Distance property, the mirror of MoveSrcDistanceVer. A zero
    /// delta records nothing.
    /// </summary>
    public virtual void MoveTrgDistanceVer(double deltaY)
    {
        if (deltaY == 0)
            return;

        this.Diagram.UpdateValue(this, End, "Distance", End.Distance + deltaY);
    }

    /// <summary>
    /// Returns true only when the end is attached to targetEndpoint and the delta is non-zero.
    /// </summary>
    public virtual bool MoveTrgDistanceVer(double deltaY, IElement targetEndpoint)
    {
        if (deltaY != 0 && this.End.AttachElem == targetEndpoint)
        {
            this.Diagram.UpdateValue(this, End, "Distance", End.Distance + deltaY);
            return true;
        }
        return false;
    }

    /// <summary>
    /// 获取距指定元素最近的消息端点
    /// </summary>
    /// <param name="elem"></param>
    /// <returns></returns>
    public virtual Point GetUpperPoint(IElement elem)
    {
        // The start is checked first, so for a message with both ends on elem this returns the
        // start point, whereas GetLowerPoint returns the lower one.
        if (Start.AttachElem == elem)
            return Start.GetCrossPoint();
        else if (End.AttachElem == elem)
            return End.GetCrossPoint();
        else
            return ExtendClass.EmptyPoint;
    }

    #endregion

    #region 移动
    /// <summary>
    /// 判断当前消息是否可以移动
    /// </summary>
    public virtual bool CouldBeMoved { get; set; } = false;

    /// <summary>
    /// 判断当前消息是否已经移动
    /// </summary>
    public virtual bool SourceHasBeenMoved { get; set; } = false;

    /// <summary>
    /// Tracks the target end separately from the source end. Move sets it only when the target is a
    /// lifeline.
    /// </summary>
    public virtual bool TargetHasBeenMoved { get; set; } = false;

    /// <summary>
    /// 判断当前消息是否已经移动
    /// </summary>
    public virtual bool HasBeenMoved
    {
        // True only when both ends have moved. Assigning it sets both flags to the same value.
        get { return SourceHasBeenMoved && TargetHasBeenMoved; }
        set
        {
            SourceHasBeenMoved = value;
            TargetHasBeenMoved = value;
        }
    }

    /// <summary>
    /// 判断当前消息是否应该被移动
    /// </summary>
    public virtual bool ShouldBeMoved
    {
        // Assigning a value sets CouldBeMoved and clears both moved flags, so assigning true arms
        // a fresh move in which both ends may still be shifted.
        get { return CouldBeMoved && !HasBeenMoved; }
        set
        {
            CouldBeMoved = value;
            HasBeenMoved = false;
        }
    }

    /// <summary>
    /// 移动当前消息。若当前消息已经移动，则重设当前消息的边框点。之所以重设的原因在于该消息端点所绑定的对象的高度位置或位置不一致。
    /// </summary>
    /// <param name="deltaY"></param>
    public virtual void Move(double deltaY)
    {
        // Each end is skipped when it has already moved, is in the diagram's moved-element list or
        // is selected, since those move on their own. A remaining endpoint moves itself through
        // IMessageEndpoint.Move, while any other attachment only has this line's distance shifted.
        if (this.ShouldBeMoved)
        {
            IElement[] movedElements = this.Diagram.GetMovedElements().Select(s => s.Element).ToArray();

            if (SourceHasBeenMoved == false)
            {
                if (movedElements.FirstOrDefault(s => s == this.Start.AttachElem) == null)    // 源点尚未被移动
                {
                    if (this.Diagram.Selections.Contains(this.Start.AttachElem) == false)
                    {
                        IMessageEndpoint? endpoint = this.Start.AttachElem as IMessageEndpoint;
                        if (endpoint != null)
                            endpoint.Move(this, deltaY);
                        else
                            this.MoveSrcDistanceVer(deltaY);
                    }
                }
            }

            if (this.TargetHasBeenMoved == false)
            {
                if (movedElements.FirstOrDefault(s => s == this.End.AttachElem) == null)    // 目标点尚未被移动
                {
                    if (this.Diagram.Selections.Contains(this.End.AttachElem) == false)
                    {
                        IMessageEndpoint? endpoint = this.End.AttachElem as IMessageEndpoint;
                        if (endpoint != null)
                            endpoint.Move(this, deltaY);
                        else
                            this.MoveTrgDistanceVer(deltaY);

                        // Only a lifeline target marks the target end as moved. The source flag is
                        // never set in this method.
                        if (endpoint is Lifeline.Lifeline)
                            this.TargetHasBeenMoved = true;
                    }
                }
            }

            // Attached texts are repositioned after the ends have moved.
            this.ResetAllTextMetasBorderPoints(this.Diagram);
        }
        else
        {
            // With four scene points, the inner points are pulled level with the outer ones. For
            // example, (0,100), (50,120), (50,140), (100,160) become (50,100) and (50,160) for the
            // inner pair. Other point counts are left as they are.
            Point[] scenePoints = this.GetScenePos();
            if (scenePoints.Length == 4)
            {
                this.ClearEndPointPosition();
                scenePoints = this.GetScenePos();

                // 端点没有对齐
                if (scenePoints[0].Y != scenePoints[1].Y)
                {
                    scenePoints[1] = scenePoints[1].WithY(scenePoints[0].Y);
                    scenePoints[2] = scenePoints[2].WithY(scenePoints[3].Y);
                    this.Diagram.UpdateBorderPoints(this, scenePoints[1], scenePoints[2]);
                }
            }
        }
    }

    /// <summary>
    /// Returns a clamped delta. When a movement exists and does not contain this message, each
    /// endpoint revises the delta and the more restrictive result wins. For example, a delta of 20
    /// with endpoint results 15 and 10 gives 10, and a delta of -20 with -15 and -5 gives -5.
    /// </summary>
    public virtual double Revise(double deltaY)
    {
        IMessageEndpoint? src = this.Start.AttachElem as IMessageEndpoint;
        IMessageEndpoint? trg = this.End.AttachElem as IMessageEndpoint;
        IElementMovement movement = this.Diagram.GetMovement();
        if (movement != null && src != null && trg != null)
        {
            if (movement.Messages.Contains(this) == false)
            {
                double minDelta = src.Revise(this, deltaY);
                double maxDelta = trg.Revise(this, deltaY);

                deltaY = (deltaY > 0) ? Math.Min(minDelta, maxDelta) : Math.Max(minDelta, maxDelta);
                return deltaY;
            }
        }
        // This path is taken when there is no movement or the movement contains this message. When
        // GetMsgMoveProperty is false, an endpoint carrying activations is marked ShouldBeMoved
        // for the duration of Revise. An activation endpoint is marked only if this message meets
        // its top.
        if (src != null && trg != null)
        {
            bool srcRestraint = false;
            bool trgRestraint = false;

            bool moveFisrt = this.Diagram.GetMsgMoveProperty();

            // 若消息尚未被移动，并需要移动生命线，并且与消息关联的对象是箭头往下的方向
            if (moveFisrt == false)
            {
                if (src.GetAttachAllElement().Where(s => s is Activation.Activation).Any())
                {
                    if (src is Activation.Activation)
                    {
                        Activation.Activation? sactivation = src as Activation.Activation;
                        if (sactivation != null && this.IsTopAligned(sactivation))
                        {
                            srcRestraint = true;
                            src.ShouldBeMoved = true;

                        }
                    }
                    else
                    {
                        srcRestraint = true;
                        src.ShouldBeMoved = true;
                    }
                }
                else
                    srcRestraint = false;

                if (trg.GetAttachAllElement().Where(s => s is Activation.Activation).Any())
                {
                    if (trg is Activation.Activation)
                    {
                        Activation.Activation? tactivation = trg as Activation.Activation;
                        if (tactivation != null && this.IsTopAligned(tactivation))
                        {
                            trgRestraint = true;
                            trg.ShouldBeMoved = true;
                        }
                    }
                    else
                    {
                        trgRestraint = true;
                        trg.ShouldBeMoved = true;
                    }
                }
                else
                    trgRestraint = false;
            }

            // Both endpoints are revised while the temporary flags are in place, so their answers
            // reflect being moved.
            double minDelta = src.Revise(this, deltaY);
            double maxDelta = trg.Revise(this, deltaY);

            if (srcRestraint)     // 若源端点使用生命线中的高度进行约束
            {
                IElement? sourceElement = this.GetSourceElement();
                if (this is RecursiveMessage || (this is not RecursiveMessage && sourceElement != null && sourceElement.GetLines().Count == 1))
                {
                    ;// 递归消息除外，原因这反向消息创建时新增的递归消息，它需要在创建之前移动生命线
                }                                                                       // 由于尚未创建，若依赖生命线进行修正，则会出现水平相邻消息下方的递归消息覆盖上方的递归消息的情形
                else
                    src.ShouldBeMoved = false;
            }

            // The target flag is always cleared after revision. The source flag may be kept by the
            // exception above.
            if (trgRestraint)
                trg.ShouldBeMoved = false;

            // Combines the two results in the same way as the movement branch: the minimum for
            // downward moves and the maximum for upward ones.
            deltaY = (deltaY > 0) ? Math.Min(minDelta, maxDelta) : Math.Max(minDelta, maxDelta);
        }

        else if (src != null)
            deltaY = src.Revise(this, deltaY);
        else if (trg != null)
            deltaY = trg.Revise(this, deltaY);

        // With no IMessageEndpoint at either end, the delta is returned unchanged.
        return deltaY;
    }

    /// <summary>
    /// Exact Y equality with the bar top, with the start checked before the end. Calls made with an
    /// Activation-typed argument bind to this overload.
    /// </summary>
    public virtual bool IsTopAligned(Activation.Activation activation)
    {
        if (Start.AttachElem == activation)
            return Start.GetCrossPoint().Y == activation.Top;
        else if (End.AttachElem == activation)
            return End.GetCrossPoint().Y == activation.Top;
        else
            return false;
    }

    /// <summary>
    /// The same test for any shape, used when the argument is typed only as IShape.
    /// </summary>
    public virtual bool IsTopAligned(IShape shape)
    {
        if (Start.AttachElem == shape)
            return Start.GetCrossPoint().Y == shape.Top;
        else if (End.AttachElem == shape)
            return End.GetCrossPoint().Y == shape.Top;
        else
            return false;
    }

    /// <summary>
    /// 当对消息的两端进行检查清除行为中，若没有引发对消息的清除，则执行清除后的动作。
    /// </summary>
    /// <param name="activation"></param>
    public virtual void OnExistsIndependentlyAfterRemovingOthers(Activation.Activation? activation)
    {
        // The top is expanded before the bottom is cascaded, so the bottom expansion starts from
        // the updated top. Lifelines are lengthened only when this bar's top parent is among its
        // lifeline's lowermost activations.
        if (activation != null)
        {
            activation.ExpandTop();

            activation.ExpandBottomCascadinglly();

            Lifeline.Lifeline? lifeline = activation.Lifeline;
            if (lifeline != null)
            {
                //延长生命线到最大高度
                if (lifeline.GetActivations().GetLowermost().Contains(activation.TopParentActivatoin))
                {
                    this.Diagram.LengthenLifelines();
                }
            }
        }
    }
    #endregion

    #region 鼠标
    /// <summary>
    /// With several selections, a lifeline selection starts lifeline movement. Otherwise
    /// multi-element movement starts and every other selected message is added to it. A single
    /// selection starts message movement.
    /// </summary>
    public override void OnMouseDown(PointerPressedEventArgs e)
    {
        base.OnMouseDown(e);

        if (this.Diagram.Selections.Length > 1)
        {
            if (this.Diagram.IsLifelinesSelected())
                this.Diagram.InitMovement(MovementMode.Lifeline, this);
            else
            {
                this.Diagram.InitMovement(MovementMode.MultipleElements, this);

                // 针对多选，增加被选择的消息到移动消息集合
                MultipleSelectionMovement? multipleSelectionMovement = this.Diagram.GetMovement() as MultipleSelectionMovement;
                if (multipleSelectionMovement != null)
                {
                    foreach (Message msg in this.Diagram.Selections.Where(s => s != this && s is Message).Cast<Message>())
                    {
                        multipleSelectionMovement.AddMovableElement(msg);
                    }
                }
            }
        }
        else
            this.Diagram.InitMovement(MovementMode.Message, this);
    }

    /// <summary>
    /// Movement state is cleared after the base handling so the next press starts from scratch.
    /// </summary>
    public override void OnMouseUp(PointerReleasedEventArgs e)
    {
        base.OnMouseUp(e);
        MovementToolkit.Clear(this.Diagram);
    }
    #endregion

    #region 移动导轨
    /// <summary>
    /// Only line moves get a corrected delta. Every other kind of move returns EmptyPoint.
    /// </summary>
    public override Point CorrectMovedDeltaPoint(IDiagram dgm, MovedElement movEle, Point deltaPoint)
    {
        if (movEle.IsMoveLine())
            return MovingLine(movEle, deltaPoint);
        else
            return ExtendClass.EmptyPoint;
    }

    /// <summary>
    /// Acts only when this message is the clicked element and the move was a line move. A keyboard
    /// move has had no mouse-down, so message movement is initialised and the message armed here
    /// first.
    /// </summary>
    public override void MoveComplete(MovedElement movElem)
    {
        base.MoveComplete(movElem);

        if (this.Diagram.GetMouseClickElement() != this)
            return;

        if (movElem.IsMoveLine() == false)//线移动需要在这里处理
            return;

        if (movElem.IsKeyMove == true)
        {
            this.Diagram.InitMovement(MovementMode.Message, this);
            this.ShouldBeMoved = true;
        }

        IElementMovement movement = this.Diagram.GetMovement();
        if (movement != null)
        {
            // Applies only the component along the movement's axis, then clears the cached end
            // positions so the line is redrawn from its new attachments.
            double deltaPos = movement.IsVerticalMovement ? movElem.GetDeltaY() : movElem.GetDeltaX();
            movement.Move(deltaPos);
            this.ClearEndPointPosition();
        }
    }

    /// <summary>
    /// The drag is locked to the movement's axis. A vertical delta is revised by the movement and
    /// then, for a non-CreateMessage, by ModifyMoveDeltaY. A horizontal delta is revised only by
    /// the movement. With an unsupported mode or no movement, EmptyPoint is returned.
    /// </summary>
    protected virtual Point MovingLine(MovedElement movedElem, Point deltaPoint)
    {
        MovementMode mode = this.Diagram.GetMovementMode();   // 移动消息的目标,释放时，在图形中移动同一列的生命线和消息集合
        if (mode == MovementMode.Message || mode == MovementMode.Lifeline || mode == MovementMode.MultipleElements)
        {
            IElementMovement movement = this.Diagram.GetMovement(mode);
            if (movement != null)
            {
                double deltaX = deltaPoint.X;
                double deltaY = deltaPoint.Y;
                if (movement.IsVerticalMovement)
                {
                    deltaX = 0;
                    deltaY = movement.Revise(deltaY);

                    if (this is not CreateMessage)//创建消息不进行修正
                    {
                        if (deltaY != 0)
                            deltaY = this.ModifyMoveDeltaY(deltaY);
                    }
                }
                else
                {
                    deltaX = movement.Revise(deltaPoint.X);
                    deltaY = 0;
                }

                return new Point(deltaX, deltaY);
            }
        }
        return ExtendClass.EmptyPoint;
    }



    /// <summary>
    /// The delta is turned into an absolute Y of the first point, clamped against create messages
    /// on the lifelines of both activation ends, and turned back into a delta. For example, a Y of
    /// 300 and a delta of -80 give 220; a clamp to 250 returns -50.
    /// </summary>
    private double ModifyMoveDeltaY(double deltaY)
    {
        Point[] ps = this.GetScenePos();
        double mouseY = ps[0].Y + deltaY;

        Lifeline.Lifeline? src = (this.Start.AttachElem as Activation.Activation)?.Lifeline;
        Lifeline.Lifeline? trg = (this.End.AttachElem as Activation.Activation)?.Lifeline;

        if (src != null)
            mouseY = this.ContrlByCreateMsg(src, mouseY);

        if (trg != null)
            mouseY = this.ContrlByCreateMsg(trg, mouseY);

        return mouseY - ps[0].Y;
    }

    /// <summary>
    /// The minimum Y is the first CreateMessage's start Y plus half the lifeline's span between its
    /// scene points 1 and 2. For example, a message at Y 100 and points at Y 40 and 80 give a delta
    /// of 20 and a minimum of 120.
    /// </summary>
    private double ContrlByCreateMsg(Lifeline.Lifeline src, double mouseSceneLocY)
    {
        if (src != null && src.ExistsCreateMessage)
        {
            CreateMessage? createMessage = src.GetLines<CreateMessage>().FirstOrDefault();
            if (createMessage != null)
            {
                var t = src.GetScenePos();
                var delta = (t[2].Y - t[1].Y) / 2.0;

                if (mouseSceneLocY < createMessage.GetScenePos()[0].Y + delta)
                {
                    mouseSceneLocY = createMessage.GetScenePos()[0].Y + delta;
                }
            }
        }
        return mouseSceneLocY;
    }
    #endregion

    #region 改变内容

    /// <summary>
    /// Static, so it is shared by every message. It is true only while Convert runs, and
    /// BuildCreationParam reads it to skip the mouse-based adjustment for CreateMessage.
    /// </summary>
    public static bool ConvertingState { get; set; }

    /// <summary>
    /// Kind-changing update types divert to Convert under the ConvertingState flag. All other
    /// updates go to the base class.
    /// </summary>
    protected override void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
    {
        SeqUpateType updateType = (SeqUpateType)content.UpdateType;
        if (this.CouldBeConverted(updateType))
        {
            Message.ConvertingState = true;
            this.Convert(updateType, content);
            Message.ConvertingState = false;
        }
        else
        {
            base.UpdatePropertyValue(dgm, textMetas, content);
        }
    }

    /// <summary>
    /// Exactly six update types count as conversions: the synchronous and asynchronous call,
    /// asynchronous signal, reply, delete message and create message.
    /// </summary>
    protected virtual bool CouldBeConverted(SeqUpateType updateType)
    {
        if (updateType == SeqUpateType.Seq_SynchCall ||
            updateType == SeqUpateType.Seq_AsynchCall ||
            updateType == SeqUpateType.Seq_AsynchSignal ||
            updateType == SeqUpateType.Seq_Reply ||
            updateType == SeqUpateType.Seq_DeleteMessage ||
            updateType == SeqUpateType.Seq_CreateMessage)
            return true;
        else
            return false;
    }

    /// <summary>
    /// Reads the target type ID from the first property item; an empty Items collection makes First
    /// throw. A null or empty ID returns before any conversion, sorting or selection.
    /// </summary>
    protected virtual void Convert(SeqUpateType updateType, BusinessUpdateContent content)
    {
        PropertyItem propertyItem = content.Items.First();
        string messageTypeId = propertyItem.TypeID;
        if (string.IsNullOrEmpty(messageTypeId))
            return;

        switch (updateType)
        {
            case SeqUpateType.Seq_SynchCall: ConvertToSynchCall(messageTypeId); break;
            case SeqUpateType.Seq_AsynchCall: ConvertToAsynchCall(messageTypeId); break;
            case SeqUpateType.Seq_AsynchSignal: ConvertToAsynchSignal(messageTypeId); break;
            case SeqUpateType.Seq_CreateMessage: ConvertToCreateMessage(messageTypeId); break;
            case SeqUpateType.Seq_DeleteMessage: ConvertToDeleteMessage(messageTypeId); break;
            case SeqUpateType.Seq_Reply: ConvertToReply(messageTypeId); break;
        }
        // After any conversion the messages are re-sorted and this object is selected again.
        this.Diagram.SortMessagesByLocation();
        this.Diagram.SetElementSelected(this);
    }

    /// <summary>
    /// Each ConvertTo method builds default conversion info for its target kind and passes it to
    /// the abstract Convert overload.
    /// </summary>
    protected virtual void ConvertToSynchCall(string targetMessageTypeId)
    {
        MessageConversionInfo message = this.BuildDefaultConversionInfo(targetMessageTypeId, MessageSort.SynchCall);
        this.Convert(message);
    }

    protected virtual void ConvertToAsynchCall(string targetMessageTypeId)
    {
        MessageConversionInfo message = this.BuildDefaultConversionInfo(targetMessageTypeId, MessageSort.AsynchCall);
        this.Convert(message);
    }

    protected virtual void ConvertToAsynchSignal(string targetMessageTypeId)
    {
        MessageConversionInfo message = this.BuildDefaultConversionInfo(targetMessageTypeId, MessageSort.AsynchSignal);
        this.Convert(message);
    }

    protected virtual void ConvertToCreateMessage(string targetMessageTypeId)
    {
        MessageConversionInfo message = this.BuildDefaultConversionInfo(targetMessageTypeId, MessageSort.CreateMessage);
        this.Convert(message);
    }

    protected virtual void ConvertToDeleteMessage(string targetMessageTypeId)
    {
        MessageConversionInfo message = this.BuildDefaultConversionInfo(targetMessageTypeId, MessageSort.DeleteMessage);
        this.Convert(message);
    }

    protected virtual void ConvertToReply(string targetMessageTypeId)
    {
        MessageConversionInfo message = this.BuildDefaultConversionInfo(targetMessageTypeId, MessageSort.Reply);
        this.Convert(message);
    }

    /// <summary>
    /// A virtual hook that derived messages can override to attach extra conversion data.
    /// </summary>
    protected virtual MessageConversionInfo BuildDefaultConversionInfo(string targetTypeId, MessageSort targetMessageSort)
    {
        return new MessageConversionInfo(this, targetTypeId, targetMessageSort);
    }

    /// <summary>
    /// Does nothing when the kind is already the requested one. Otherwise the kind is updated
    /// through the diagram and the style is then derived from the new value.
    /// </summary>
    protected virtual void ConvertMessageSortAndStyle(MessageSort messageSort)
    {
        if (this.MessageSort != messageSort)
        {
            this.Diagram.UpdateValue(this, "MessageSort", messageSort);
            this.ConvertStyle(this.MessageSort);
        }
    }

    protected virtual void ConvertStyle(MessageSort messageSort)
    {
        this.ConvertCapStyle(messageSort);
        this.ConvertLineStyle(messageSort);
    }

    /// <summary>
    /// SynchCall gets a closed, filled arrow and every other kind an open, unfilled one. Each
    /// property is updated only when it differs, so unchanged values record no update.
    /// </summary>
    protected virtual void ConvertCapStyle(MessageSort messageSort)
    {
        if (messageSort == MessageSort.SynchCall)
        {
            if (this.EndCap.CapType != LineCapType.CloseArrow)
            {
                this.Diagram.UpdateValue(this, this.EndCap, "CapType", LineCapType.CloseArrow);
            }
            if (this.EndCap.IsFill != true)
            {
                this.Diagram.UpdateValue(this, this.EndCap, "IsFill", true);
            }
        }
        else
        {
            if (this.EndCap.CapType != LineCapType.OpenArrow)
            {
                this.Diagram.UpdateValue(this, this.EndCap, "CapType", LineCapType.OpenArrow);
            }
            if (this.EndCap.IsFill != false)
            {
                this.Diagram.UpdateValue(this, this.EndCap, "IsFill", false);
            }
        }
    }

    /// <summary>
    /// CreateMessage and Reply are drawn with CustomDash2 and all other kinds are solid. The update
    /// is skipped when the pattern already matches.
    /// </summary>
    protected virtual void ConvertLineStyle(MessageSort messageSort)
    {
        if (messageSort == MessageSort.CreateMessage || messageSort == MessageSort.Reply)
        {
            if (this.LinePattern.DashStyle != LineDashStyle.CustomDash2)
            {
                this.Diagram.UpdateValue(this, this.LinePattern, "DashStyle", LineDashStyle.CustomDash2);
            }
        }
        else
        {
            if (this.LinePattern.DashStyle != LineDashStyle.Solid)
            {
                this.Diagram.UpdateValue(this, this.LinePattern, "DashStyle", LineDashStyle.Solid);
            }
        }
    }
    #endregion

    #region 创建消息并替换
    /// <summary>
    /// For a CreateMessage outside conversion, a HorizontalMessage takes its Y from the mouse and
    /// other messages from the start. The Y is raised to the source lifeline's MinAttachementTop,
    /// and the start is moved down when the line sits above it. For example, a mouse Y of 150 with
    /// a minimum of 180 gives 180.
    /// </summary>
    protected virtual MsgCreationParam BuildCreationParam()
    {
        if (this is CreateMessage && Message.ConvertingState == false)
        {
            Point point = Diagram.DgmMousePostion;
            point = Diagram.GetScenePtByDiagramPt(point);
            double y = point.Y;
            Point lineEndPoint = Start.GetCrossPoint();
            y = this is HorizontalMessage ? y : lineEndPoint.Y;
            //判断Y坐标是否大于lifeline的Y坐标(拖拽线时)
            Lifeline.Lifeline life = this.GetSourceElement() as Lifeline.Lifeline;
            if (life != null && y < life.MinAttachementTop)
                y = life.MinAttachementTop;
            if (this.GetScenePos()[0].Y < y)
                Start.SetPoint(new Point(lineEndPoint.X, y));
        }

        // Both sides notify creation and neither forces a bar. Only Diagonal and Recursive
        // messages take the target point from End; every other message copies the whole Start
        // point.
        MsgCreationParam creationParam = new MsgCreationParam();
        creationParam.SourceElement = GetSourceElement();
        creationParam.SourcePoint = Start.GetCrossPoint();
        creationParam.IsNotifySourceCreation = true;
        creationParam.IsCreateSourceBar = false;
        creationParam.TargetElement = GetTargetElement();
        creationParam.TargetPoint = this is DiagonalMessage or RecursiveMessage ? End.GetCrossPoint() : Start.GetCrossPoint();
        creationParam.IsNotifyTargetCreation = true;
        creationParam.IsCreateTargetBar = false;
        return creationParam;
    }

    /// <summary>
    /// The old ID, business ID, text and name are read before the old message is removed. This
    /// message then takes over the ID, and the remaining values are written through the diagram
    /// only when they differ. The old message's Name goes to this message's TextMeta Name.
    /// </summary>
    internal protected virtual void Replace(Message replacedMsg)
    {
        string id = replacedMsg.ID;
        string businessId = replacedMsg.BusinessID;
        string ts = replacedMsg.TextMeta.Text;
        string tn = replacedMsg.Name;

        replacedMsg.Diagram.RemoveElement(false, replacedMsg);

        ReplaceID(id, false);
        if (businessId != this.BusinessID)
        {
            this.Diagram.UpdateValue(this, "BusinessID", businessId);
        }
        if (this.TextMeta.Text != ts)
        {
            this.Diagram.UpdateValue(this.TextMeta, "Text", ts);
        }
        if (this.TextMeta.Name != tn)
        {
            this.Diagram.UpdateValue(this.TextMeta, "Name", tn);
        }
    }
    #endregion



    /// <summary>
    /// 当消息的类型为：同步呼叫，异步呼叫，异步信号，删除消息，创建消息时，需要保证消息与源激活的位置关系，故若源激活过短时，
    /// 则延长其高度，以便消息可以在源激活的下面，否则，不需要操作
    /// </summary>
    protected void ResetSrcBarLength(MessageSort srcMsgSort)
    {
        // Applies only to a source activation with exactly one line. Asynchronous, delete and
        // create kinds give a height of 50, and SynchCall gives 70 and then reaches 20 past a
        // lower target bar. For example, a top of 200 gives 270, and a target bottom of 300 gives
        // 320. Other kinds are unchanged.
        if (this.GetSourceElement() is Activation.Activation srcAct && srcAct.GetLines().Count == 1)    // 只有与关联的消息为1时才需要增仿延长高度
        {
            bool srcBarChanged = false;
            var pts = srcAct.GetScenePos();
            var height = pts[2].Y - pts[1].Y;
            if (srcMsgSort is (MessageSort.AsynchCall or MessageSort.AsynchSignal or MessageSort.DeleteMessage or MessageSort.CreateMessage))
            {
                if (height != 50)
                {
                    pts[2] = pts[2].WithY(pts[1].Y + 50);
                    // Point 3 takes the same Y as point 2 so the bar's bottom edge stays level.
                    pts[3] = pts[3].WithY(pts[2].Y);
                    srcBarChanged = true;
                }
            }
            else if (srcMsgSort == MessageSort.SynchCall)
            {
                if (height != 70)
                {
                    pts[2] = pts[2].WithY(pts[1].Y + 70);
                    pts[3] = pts[3].WithY(pts[2].Y);
                    srcBarChanged = true;
                }
                if (this.GetTargetElement() is Activation.Activation trgBar)
                {
                    var trgpts = trgBar.GetScenePos();
                    if (pts[2].Y < trgpts[2].Y)
                    {
                        pts[2] = pts[2].WithY(trgpts[2].Y + 20);
                        pts[3] = pts[3].WithY(pts[2].Y);
                        srcBarChanged = true;
                    }
                }
            }

            if (srcBarChanged)
            {
                this.Diagram.UpdateBorderPoints(srcAct, pts);
            }
        }
    }

    /// <summary>
    /// Moves the target lifeline so its center Y meets the target point. For example, a target Y of
    /// 260 and a center of 200 give a shift of 60. A non-lifeline target is ignored.
    /// </summary>
    protected virtual void MoveDownLifeline(MsgCreationParam creationParam)
    {
        Lifeline.Lifeline trgLife = creationParam.TargetElement as Lifeline.Lifeline;
        if (trgLife != null)
        {
            double y = creationParam.TargetPoint.Y;
            double deltaY = y - trgLife.GetCenterPoint().Y;
            trgLife.MoveVertically(deltaY, true);
            this.Diagram.LengthenLifelines();
        }
    }

    /// <summary>
    /// Shifts the lifeline by an explicit delta instead of deriving it from a target point, then
    /// lengthens the lifelines.
    /// </summary>
    protected void MoveDownLifeline(Lifeline.Lifeline trgLife, double deltaY)
    {
        trgLife.MoveVertically(deltaY, true);
        this.Diagram.LengthenLifelines();
    }

    /// <summary>
    /// Forces an invisible target bar at the target Y and turns off its border drawing if it is on.
    /// The cast gives null when the lifeline returns another bar type.
    /// </summary>
    protected virtual InvisibleActivation CreateInvisibleTargetActivation(MsgCreationParam creationParam, Lifeline.Lifeline targetLifeline)
    {
        BarCreationParam barCreationParam = new BarCreationParam()
        {
            IsSource = false,
            MessageSort = this.MessageSort,
            ActivationType = ActivationType.Invisible,
            Top = creationParam.TargetPoint.Y,
            IsMandatory = true,
            IsNotifyCreation = creationParam.IsNotifyTargetCreation,
        };

        InvisibleActivation inviActivation = CreateTargetActivation(creationParam, targetLifeline, barCreationParam) as InvisibleActivation;
        if (inviActivation != null)
        {
            if (inviActivation.BorderPattern.IsDraw == true)
            {
                this.Diagram.UpdateValue(inviActivation, inviActivation.BorderPattern, "IsDraw", false);
            }
        }
        return inviActivation;
    }

    /// <summary>
    /// Uses the delete-bar parameters. The result is null when the created activation is not a
    /// DeleteActivation.
    /// </summary>
    protected virtual MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation.DeleteActivation CreateDeleteTargetActivation(MsgCreationParam creationParam, Lifeline.Lifeline targetLifeline)
    {
        BarCreationParam barCreationParam = CreateDeleteBarParam(creationParam);
        var deleteActivation = CreateTargetActivation(creationParam, targetLifeline, barCreationParam);
        return deleteActivation as DeleteActivation;
    }

    /// <summary>
    /// The delete bar's top sits 10 above the target point. For example, a target Y of 300 gives
    /// 290. The bar is mandatory.
    /// </summary>
    protected BarCreationParam CreateDeleteBarParam(MsgCreationParam creationParam)
    {
        BarCreationParam barCreationParam = new BarCreationParam()
        {
            IsSource = false,
            MessageSort = this.MessageSort,
            ActivationType = ActivationType.Delete,
            Top = creationParam.TargetPoint.Y - 10,
            IsMandatory = true,
            IsNotifyCreation = creationParam.IsNotifyTargetCreation,
        };

        return barCreationParam;
    }

    /// <summary>
    /// Commits each end's temporary point as its actual end point.
    /// </summary>
    public override void TempCreateComplete()
    {
        Point p1 = Start.GetTempPoint();
        LineTypeOper.SetEndPoint(Start, p1);
        Point p2 = End.GetTempPoint();
        LineTypeOper.SetEndPoint(End, p2);
    }

    /// <summary>
    /// Only defers to the base class.
    /// </summary>
    public override void ClearEndPointPosition()
    {
        base.ClearEndPointPosition();
    }

    #region 约束

    /// <summary>
    /// Scans every diagram element. It collects time constraints whose MsgID equals this ID and
    /// duration constraints with either end attached to this message, so the cost grows with the
    /// element count.
    /// </summary>
    private List<IElement> GetConstraint()
    {
        List<IElement> constraints = new List<IElement>();
        List<IElement> allEles = this.Diagram.GetAllElement();
        foreach (IElement ele in allEles)
        {
            if (ele is TimeConstraint constraint && constraint.MsgID == this.ID)
            {
                constraints.Add(constraint);
            }
            else if (ele is DurationConstraint dc && (dc.Start.AttachElem == this || dc.End.AttachElem == this))
            {
                constraints.Add(dc);
            }
        }
        return constraints;
    }

    /// <summary>
    /// Recomputes the border points of each related constraint. Time constraints are given this
    /// message, while duration constraints use their own ends.
    /// </summary>
    private void ModifyConstraint()
    {
        List<IElement> constraints = GetConstraint();
        foreach (IElement ele in constraints)
        {
            if (ele is TimeConstraint tc)
            {
                tc.SetBorderPoints(this);
            }
            else if (ele is DurationConstraint dc)
            {
                dc.SetBorderPoints();
            }
        }
    }
    #endregion

    #region 删除和撤销
    /// <summary>
    /// Set when deletion starts and cleared when a DeleteCommand is undone.
    /// </summary>
    public virtual bool AboutToBeRemoved { get; protected set; }

    /// <summary>
    /// Marks this message as leaving, then asks each endpoint that is outside the deletion set and
    /// not already leaving whether it can be removed. It always returns true, so the deletion
    /// proceeds.
    /// </summary>
    public override bool DeletingElement(IElement[] eles)
    {
        AboutToBeRemoved = true;
        IMessageEndpoint? sourceEndpoint = this.Start.AttachElem as IMessageEndpoint;
        if (sourceEndpoint != null && eles.Contains(sourceEndpoint) == false &&
           sourceEndpoint.AboutToBeRemoved == false && !sourceEndpoint.IsDeleting())
            sourceEndpoint.CouldBeRemoved(this);

        IMessageEndpoint? targetEndpoint = this.End.AttachElem as IMessageEndpoint;
        if (targetEndpoint != null && eles.Contains(targetEndpoint) == false &&
           targetEndpoint.AboutToBeRemoved == false && !targetEndpoint.IsDeleting())
            targetEndpoint.CouldBeRemoved(this);

        return true;
    }

    /// <summary>
    /// After removal, each endpoint that survives the deletion gets AfterRemovingMessage. Related
    /// constraints not already in eles are then removed, and the remaining messages are re-sorted
    /// with the deleted messages passed along.
    /// </summary>
    public override void DeletedElement(IElement[] eles)
    {
        IMessageEndpoint? sourceEndpoint = this.Start.AttachElem as IMessageEndpoint;
        if (sourceEndpoint != null && eles.Contains(sourceEndpoint) == false && !sourceEndpoint.IsDeleted())
        {
            sourceEndpoint.AfterRemovingMessage(this);
        }

        IMessageEndpoint? targetEndpoint = this.End.AttachElem as IMessageEndpoint;
        if (targetEndpoint != null && eles.Contains(targetEndpoint) == false && !targetEndpoint.IsDeleted())
        {
            targetEndpoint.AfterRemovingMessage(this);
        }

        List<IElement> constraint = this.GetConstraint();  // 获取消息关联的约束        
        List<IElement> cans = new List<IElement>();
        foreach (var c in constraint)
        {
            if (eles.Contains(c) == false)
                cans.Add(c);
        }
        this.Diagram.RemoveElement(cans.ToArray());


        this.Diagram?.SortMessagesByLocation(eles.Where(s => s is Message).Cast<Message>().ToArray());
    }

    /// <summary>
    /// Undoing a delete clears AboutToBeRemoved so the restored message is treated as present
    /// again. Other commands leave it as it is.
    /// </summary>
    public override void UndoCommand(ICommand cmd)
    {
        base.UndoCommand(cmd);
        DeleteCommand dc = cmd as DeleteCommand;
        if (dc != null)
        {
            this.AboutToBeRemoved = false;
        }
    }
    #endregion

    #region 文件读写

    /// <summary>
    /// The kind is written as its integer value under "messageSort" and the number under
    /// "SequenceNum".
    /// </summary>
    public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
    {
        base.WriteValueTo(entities, isTemplate);

        entities.Add(new EntityDefinition("messageSort", ((int)m_messageSort).ToString()));
        entities.Add(new EntityDefinition("SequenceNum", m_sequenceNum.ToString()));
    }

    /// <summary>
    /// An unparsable kind keeps the current value. An unparsable number leaves 0, because TryParse
    /// writes 0 to its out argument on failure. Both fields are assigned directly, bypassing the
    /// property setters.
    /// </summary>
    public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
    {
        base.ReadValueFrom(entities, isTemplate);

        entities.ReadValueFrom("messageSort", ed =>
        {
            if (int.TryParse(ed.Value, out int i))
            {
                m_messageSort = (MessageSort)i;
            }
        }, !isTemplate);

        entities.ReadValueFrom("SequenceNum", ed =>
        {
            int.TryParse(ed.Value, out m_sequenceNum);
        }, !isTemplate);

    }

    #endregion

    /// <summary>
    /// After loading, the canvas random inferer is installed in the same way CreatedElement does
    /// after creation.
    /// </summary>
    public override void LoadCompleted(IDiagram dgm)
    {
        base.LoadCompleted(dgm);
        this.SetCanvasRandomInfer();
    }

    #region 增加和减少空间

    /// <summary>
    /// Returns LocatingPoint when the set contains any lifeline. Otherwise the base class decides.
    /// </summary>
    public override CopyPointType GetCopyPointType(IElement[] eles)
    {
        if (eles.FirstOrDefault(s => s is Lifeline.Lifeline) != null)
        {
            return CopyPointType.LocatingPoint;
        }

        return base.GetCopyPointType(eles);
    }

    /// <summary>
    /// Adds nothing to the base completion handling.
    /// </summary>
    public override void IncOrDecSpaceCompleted(MovedElement mov, IElement[] eles, Point deltaPoint)
    {
        base.IncOrDecSpaceCompleted(mov, eles, deltaPoint);
    }
    #endregion
}
