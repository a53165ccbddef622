/*
 * Carries the inputs for creating a message's two endpoints: the source and target elements and
 * points, plus, for each side, whether to create an activation bar and whether to report creation.
 * CreateMessage reads SourcePoint and overwrites TargetPoint while creating, so an instance
 * changes during creation. SourceShape and TargetShape are null whenever the matching element is
 * not an IShape.
 */
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;

namespace MelveRel.DiagramMap.GarleRen.Element.Sequence.Message
{
    /// <summary>
    /// 交互建模元素的信息参数对象类
    /// </summary>
    public class MsgCreationParam
    {
        /// <summary>
        /// 源图元对象
        /// </summary>
        public IElement SourceElement { get; set; }


        /// <summary>
        /// 源端点的创建位置
        /// </summary>
        public Point SourcePoint { get; set; }

        /// <summary>
        /// 是否通知源图元发生了改变
        /// </summary>
        public bool IsNotifySourceCreation { get; set; }

        /// <summary>
        /// 是否创建源激活块对象
        /// </summary>
        public bool IsCreateSourceBar { get; set; }

        /// <summary>
        /// 目标图元对象
        /// </summary>
        public IElement TargetElement { get; set; }


        /// <summary>
        /// 目标端点的创建位置
        /// </summary>
        public Point TargetPoint { get; set; }


        /// <summary>
        /// 是否创建目标激活块对象
        /// </summary>
        public bool IsCreateTargetBar { get; set; }

        /// <summary>
        /// 是否通知目标图元发生了改变
        /// </summary>
        public bool IsNotifyTargetCreation { get; set; }

        /// <summary>
        /// 获取源图元的形状对象
        /// </summary>
        public IShape SourceShape => SourceElement as IShape;

        /// <summary>
        /// 获取目标图元的形状对象
        /// </summary>
        public IShape TargetShape => TargetElement as IShape;

        /// <summary>
        /// On each side the create-bar flag comes before the notify flag in the parameter list.
        /// Callers must keep that order, because all four flags are bools and a swap would not be
        /// caught at compile time.
        /// </summary>
        public MsgCreationParam(IElement srcElem, Point srcPoint, bool isCreateSourceBar, bool isNotifySourceCreation,
            IElement trgElem, Point trgPt, bool isCreateTargetBar, bool isNotifyTargetCreation)
        {
            SourceElement = srcElem;
            SourcePoint = srcPoint;
            IsNotifySourceCreation = isNotifySourceCreation;
            IsCreateSourceBar = isCreateSourceBar;
            TargetElement = trgElem;
            TargetPoint = trgPt;
            IsCreateTargetBar = isCreateTargetBar;
            IsNotifyTargetCreation = isNotifyTargetCreation;
        }

        /// <summary>
        /// Leaves the elements null, both points at (0,0) and every flag false until the properties
        /// are set.
        /// </summary>
        public MsgCreationParam()
        {
        }
    }
}
