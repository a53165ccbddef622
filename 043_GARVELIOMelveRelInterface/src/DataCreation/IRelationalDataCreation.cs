using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;

namespace GARVELIO.MelveRel.Interface.DataCreation
{
    /// <summary>
    /// 关联DataCreation
    /// </summary>
    public interface IRelationalDataCreation : IDataCreation
    {
        /// <summary>
        /// 新建实例
        /// </summary>
        DataItem CreateNew(string ownerId, string sourceId, string targetId);

        /// <summary>
        /// 创建Xmi导入实例
        /// </summary>
        DataItem CreateXmiNew(string ownerId, string sourceId, string targetId, string dataId = "", string name = "");

        /// <summary>
        /// ToolBar New
        /// </summary>
        DataItem CreateNewByToolbutton(string ownerId, string sourceId, string targetId, ToolBarButton toolBarButton,
            params string[] additionalSters);

        /// <summary>
        /// 创建后的DataItem特殊处理
        /// </summary>
        void SpecialProcessingAfterCreation(DataItem data);

        /// <summary>
        /// 取得实例真实挂载节点
        /// </summary>
        string GetMountedOwnerId(DataItem data);

        /// <summary>
        /// ToolBar创建后的DataItem特殊处理
        /// </summary>
        void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement line, IElement source, IElement target);
    }

    /// <summary>
    /// Declared beside IRelationalDataCreation, but none of its members take or return this type.
    /// </summary>
    public enum LogicalMark
    {
        /// <summary>
        /// Value 0, so an unassigned field or default(LogicalMark) reads as None.
        /// </summary>
        None,
        /// <summary>
        /// Value 1; inserting members above it or reordering would change the stored number for
        /// Interrupt.
        /// </summary>
        Interrupt,
        // Creation contexts named by the callers (CreateNew's logicType), appended so the numbers above stay.
        Independent,
        Normal,
        NullValue,
        Positive,
        自动,
        UserSet,
        FromPanel,
        NonRelation,
        Notification,
        ParameterChanged,
        Clone,
        NotPlaces,
        All,
        Non,
        NonBOM,
        criterion基准基线标记,
        OWNEDELEMENT,
        Null,
        Project,
        NonidentificationOr,
        Original,
        LogicDelete,
        Add,
        HasNoMark,
        New,
        NewMark
    }
}
