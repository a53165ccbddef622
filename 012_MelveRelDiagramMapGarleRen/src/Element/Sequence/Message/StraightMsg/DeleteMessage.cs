/*
 * Defines a horizontal message whose target end marks a lifeline's deletion point.
 * AllowCreatedLine accepts only a lifeline target that has no delete message yet, clicked at or
 * below its last activation and last message. ReviseCreationParam snaps the target to the
 * lifeline's X and pushes both ends below the lowest fragment, state invariant or activation. The
 * creation-parameter builders pick a Delete bar for a lifeline target and a Normal bar for an
 * activation target. The CreateTargetActivation overloads then build that bar, rewrite the target
 * element and points, and freeze the lifeline's bottom. BuildConversionInfo undoes the
 * delete-specific attachment when the message is converted to another kind.
 */
using System;
using System.Linq;
using Avalonia;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Fragment;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.OtherMap;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.StraightMsg;

/// <summary>
/// 删除消息
/// 特点：消息的终点端是目标生命线或者消息的创建消息活动条
/// </summary>
public class DeleteMessage : HorizontalMessage {
    #region 第一部分：类属性

    /// <summary>
    /// 消息类型
    /// </summary>
    public override MessageSort DefaultMessageSort => MessageSort.DeleteMessage;

    #endregion

    #region 第二部分：构造函数

    /// <summary>
    /// 构造函数
    /// </summary>
    public DeleteMessage() {
        // Sets the instance's sort to match DefaultMessageSort from the start.
        MessageSort = MessageSort.DeleteMessage;
    }

    /// <summary>
    /// 构建激活条创建参数
    /// *1.删除消息终点端是目标生命线，会在终点处根据消息终点位置，创建一个挂在生命线的破碎型活动条；
    /// *2.删除消息终点端是目标活动条或者什么也没挂上，如果终点端的活动条不是嵌套的，则延伸该活动条的底部触达终点位置，并创建一个破碎型的子活动条；
    /// *3.删除消息终点端是目标活动条或者什么也没挂上，如果终点端的活动条是嵌套的，根据参数需要，插入一个正常活动条，该活动条从父活动条上伸展出来，其垂直高度触达删除消息终点位置，在它下面创建一个破碎型的子活动条；如果不需要插入活动条，则直接创建一个破碎型的子活动条；
    /// </summary>
    /// <param name="creationParam">创建消息参数</param>
    /// <param name="isSrc">是否源端</param>
    /// <returns></returns>
    protected override BarCreationParam BuildActivationCreationParam(MsgCreationParam creationParam, bool isSrc) {
        // Only the target end differs from the base behaviour, so source ends are delegated.
        if (isSrc) return base.BuildActivationCreationParam(creationParam, isSrc);

        // Example: a lifeline target at Y 300 asks for a mandatory Delete bar with Top 290. An
        // activation target asks for a Normal bar at Y 300. A nested bar is auto-inserted only if
        // the diagram setting allows it. Any other target yields default parameters.
        return creationParam.TargetElement switch {
            Lifeline.Lifeline => new BarCreationParam {
                IsSource = false,
                MessageSort = MessageSort,
                ActivationType = ActivationType.Delete,
                Top = creationParam.TargetPoint.Y - 10,
                IsMandatory = true,
                IsNotifyCreation = creationParam.IsNotifyTargetCreation
            },
            Activation.Activation activation => new BarCreationParam {
                IsSource = false,
                MessageSort = MessageSort,
                ActivationType = ActivationType.Normal,
                Top = creationParam.TargetPoint.Y,
                IsAutoInsertNestedActivation = activation is { IsNested: true } && SequenceDiagramToolkit.IsAutoInsertNestedActivation(Diagram),
                IsNotifyCreation = creationParam.IsNotifyTargetCreation
            },
            _ => new BarCreationParam()
        };
    }

    /// <summary>
    /// 根据消息终点端，创建其激活条
    /// </summary>
    /// <param name="creationParam">创建消息参数</param>
    /// <param name="trgLife">终点生命线</param>
    /// <param name="barCreationParam">活动条创建参数</param>
    /// <returns>终点激活条</returns>
    protected override Activation.Activation? CreateTargetActivation(MsgCreationParam creationParam, Lifeline.Lifeline? trgLife, BarCreationParam barCreationParam) {
        // Assumes the caller passes a non-null lifeline.
        var result = trgLife!.CreateActivation(barCreationParam);
        if (result.Activation != null) {
            creationParam.TargetElement = result.Activation;
            // If the created bar's top is not the clicked Y, the arrow is re-aimed at the bar's
            // center so it still meets the bar.
            if (result.Top != creationParam.TargetPoint.Y) creationParam.TargetPoint = result.Activation.Center;
            SetTargetEndpoint(creationParam);
            // Freezes the lifeline's line bottom at the new bar's center Y.
            trgLife!.SetFrozenLineBottom(result.Activation.Center.Y);
        }

        // Null when no bar was created; creationParam is then left unchanged.
        return result.Activation;
    }
    #endregion

    #region 第四部分：分析判断
    /// <summary>
    /// 检查在点击位置，元素是否能产生删除消息
    /// *1.作为消息起始端时，采用默认行为判断；
    /// *2.作为消息终点端时，必须是尚无删除消息的生命线，且Y坐标不能早于已有活动条和消息；
    /// </summary>
    /// <param name="dgm">元素所属的图</param>
    /// <param name="clickedScenePt">单击的场景坐标</param>
    /// <param name="ele">检查的目标元素</param>
    /// <param name="isStartEp"> 是否是消息起始点</param>
    public override bool AllowCreatedLine(IDiagram dgm, Point clickedScenePt, IElement ele, bool isStartEp) {
        // Source ends use the default check.
        if (isStartEp) return base.AllowCreatedLine(dgm, clickedScenePt, ele, isStartEp);

        // Only a lifeline can be the target, and at most one delete message per lifeline is
        // allowed.
        if (ele is not Lifeline.Lifeline lifeline || lifeline.ExistsDeleteMessage) return false;

        // Defaults to 10 below the lifeline's minimum attachment top, overridden by scene point
        // [2] of the last activation in list order.
        double min1 = lifeline.MinAttachementTop + 10;
        var attachedActivations = lifeline.GetActivations();
        if (attachedActivations.Count > 0) {
            min1 = attachedActivations[^1].GetScenePos()[2].Y;
        }

        // Same default, overridden by the last scene point of the last attached message.
        double min2 = lifeline.MinAttachementTop + 10;
        var attachedMessages = lifeline.GetAllMessage();
        if (attachedMessages.Count > 0) {
            min2 = attachedMessages[^1].GetScenePos()[^1].Y;
        }

        // Example: MinAttachementTop 100, last activation point Y 250, no messages gives min1 250,
        // min2 110, min 250. A click at 240 is rejected; one at 250 is accepted.
        double min = Math.Max(min1, min2);

        return clickedScenePt.Y >= min;
    }

    /// <summary>
    /// 修正创建参数
    /// </summary>
    /// <param name="creationParam">消息创建参数</param>
    protected override void ReviseCreationParam(MsgCreationParam creationParam) {
        // An activation target is replaced by its lifeline (assumed non-null), so the message
        // always attaches to the lifeline itself.
        var trgEle = creationParam.TargetElement;
        if (trgEle is Lifeline.Lifeline or Activation.Activation) {
            Lifeline.Lifeline lifeline;
            if (creationParam.TargetElement is Lifeline.Lifeline) {
                lifeline = (creationParam.TargetElement as Lifeline.Lifeline)!;
            } else {
                lifeline = (creationParam.TargetElement as Activation.Activation)!.Lifeline!;
                creationParam.TargetElement = lifeline;
            }

            // Keeps the clicked Y but moves X onto the lifeline's line.
            creationParam.TargetPoint = new Point(lifeline.LineX, creationParam.TargetPoint.Y);

            // During conversion, no push-down happens if the lowest activation (by
            // ElementYComparer) was an end of the original message. This keeps the converted
            // message where it was.
            bool needRevise = true;
            var attachedShapes = lifeline.GetAttachAllElement();
            if (IsConversion && attachedShapes.IsNotEmpty()) {
                //获取关联的活动条
                var attachedActivation = attachedShapes.Where(s => s is Activation.Activation).ToList();
                attachedActivation.Sort(new ElementYComparer());
                //最下方的活动条即转换前消息的端点元素时，不需要修正
                if (attachedActivation.IsNotEmpty() && (attachedActivation[^1] == ConversionInfo.OriginalSourceElement || attachedActivation[^1] == ConversionInfo.OriginalTargetElement))
                    needRevise = false;
            }

            if (needRevise) {
                //寻找生命线上所有元素
                var attachedElements = attachedShapes.Where(s => s is Fragment.Fragment or StateInvariant or Activation.Activation).ToList();

                //寻找其中最下面的一个元素
                var lowerModeShape = attachedElements.GetLowermost();

                //寻找挂接元素的最下面的位置
                if (lowerModeShape.IsNotEmpty()) {
                    // Example: the lowest attached element's bottom is 400, so the threshold is
                    // 450. A target at 420 moves both ends to Y 450, keeping their X. A target at
                    // 480 is left alone.
                    double bottom = lowerModeShape.GetLowermostBottom() + 50;
                    if (creationParam.TargetPoint.Y < bottom) {
                        creationParam.SourcePoint = new Point(creationParam.SourcePoint.X, bottom);
                        creationParam.TargetPoint = new Point(creationParam.TargetPoint.X, bottom);
                    }
                }
            }
        }

        // Runs for every target type, including ones skipped above.
        ReviseIntersectionPoints(creationParam);
    }


    /// <summary>
    /// 构建转换信息
    /// </summary>
    /// <param name="targetTypeId">目标类型Id</param>
    /// <param name="messageSort">消息类型</param>
    protected override MessageConversionInfo BuildConversionInfo(string targetTypeId, MessageSort messageSort) {
        // Starts from the default conversion info and corrects only the target side.
        var conversionInfo = base.BuildDefaultConversionInfo(targetTypeId, messageSort);

        //因删除消息终点可能连接的是删除活动条或者正常活动条，转换消息时，需要修正目标元素
        if (End!.AttachElem is Activation.Activation act) {
            switch (act) {
                // A delete bar is undone. A DeleteActivation with a lifeline hands the target to
                // that lifeline at its line X. Any other bar flagged as delete has the flag
                // cleared through the diagram.
                case { IsDeleteActivation: true }: {
                    if (act is DeleteActivation deleteActivation) {
                        var lifeline = deleteActivation.Lifeline;
                        if (lifeline != null) {
                            conversionInfo.TargetElement = lifeline;
                            conversionInfo.TargetPoint = new Point(lifeline.LineX, conversionInfo.TargetPoint.Y);
                        }
                    } else if (act is { IsDeleteActivation: true }) {
                        ((IDiagramFun)Diagram!).UpdateValue(act, nameof(Activation.Activation.IsDeleteActivation), false, false);
                    }

                    // The frozen lifeline bottom is released in both delete cases.
                    act.Lifeline?.ClearFrozenLineBottom(true);
                    break;
                }
                // A nested Normal bar must be matched before the plain Normal case below, because
                // that case would also catch it.
                case { ActivationType: ActivationType.Normal, IsNested: true }: {
                    conversionInfo.TargetElement = act.ParentActivation;
                    break;
                }
                case { ActivationType: ActivationType.Normal }: {
                    conversionInfo.TargetElement = act.Lifeline;
                    // The Y comes from the end's cross point, so the converted message keeps its
                    // current height.
                    conversionInfo.TargetPoint = new Point(act.Lifeline!.LineX, End!.GetCrossPoint().Y);
                    break;
                }
            }
        }

        // Targets that are not activations keep the default info.
        return conversionInfo;
    }

    /// <summary>
    /// 构建目标激活条创建参数
    /// </summary>
    /// <param name="creationParam">创建消息参数</param>
    /// <returns>目标激活条</returns>
    protected BarCreationParam? BuildTargetActivationCreationParam(MsgCreationParam creationParam) {
        // Matches the target branch of BuildActivationCreationParam, except that an unsupported
        // target returns null instead of empty parameters.
        return creationParam.TargetElement switch {
            Lifeline.Lifeline => new BarCreationParam {
                IsSource = false,
                MessageSort = MessageSort,
                ActivationType = ActivationType.Delete,
                Top = creationParam.TargetPoint.Y - 10,
                IsMandatory = true,
                IsNotifyCreation = creationParam.IsNotifyTargetCreation
            },
            Activation.Activation activation => new BarCreationParam {
                IsSource = false,
                MessageSort = MessageSort,
                ActivationType = ActivationType.Normal,
                Top = creationParam.TargetPoint.Y,
                IsAutoInsertNestedActivation = activation is { IsNested: true } && SequenceDiagramToolkit.IsAutoInsertNestedActivation(Diagram),
                IsNotifyCreation = creationParam.IsNotifyTargetCreation
            },
            _ => null
        };
    }

    /// <summary>
    /// 创建目标活动条
    /// </summary>
    /// <param name="creationParam">创建参数</param>
    /// <param name="targetActivation">目标活动条</param>
    /// <param name="activationCreationParam">目标活动条创建参数</param>
    protected override Activation.Activation? CreateTargetActivation(MsgCreationParam creationParam, Activation.Activation targetActivation, BarCreationParam activationCreationParam) {
        //创建活动条
        var result = targetActivation.CreateTargetActivation(activationCreationParam);

        //设置参数
        creationParam.TargetElement = result.Activation;
        // When a new bar was made, both ends move to its top so the message stays horizontal.
        if (result.IsCreateNew) {
            creationParam.TargetPoint = new Point(creationParam.TargetPoint.X, result.Top);
            creationParam.SourcePoint = new Point(creationParam.SourcePoint.X, result.Top);
        }

        //计算目标端
        SetTargetEndpoint(creationParam);

        //根据情况，对新创建的活动条做修饰
        if (!result.Activation!.IsNested) {
            // A non-nested bar becomes the delete bar: it is flagged, its bottom is expanded, and
            // its center freezes the lifeline. A nested bar is only expanded cascading, without
            // the flag or the freeze.
            result.Activation.IsDeleteActivation = true; //作为删除活动条，在终点处会断开
            result.Activation.ExpandBottom();

            result.Activation.Lifeline!.SetFrozenLineBottom(result.Activation.Center.Y);
        } else {
            result.Activation.ExpandBottomCascadinglly(true);
        }

        // The bar was already asserted non-null above.
        return result.Activation;
    }
    #endregion
}
