/*
 * Enumerations labelling criteria tree nodes, the operations that can be added, their groups, the
 * function an operation panel serves, and the kinds of implied-relation lambda argument.
 */
namespace GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel
{
    /// <summary>
    /// 准则树节点的种类；节点的 KindID 存的是成员名（ToString），读回时用 Enum.TryParse。
    /// </summary>
    public enum NodeKind
    {
        /// <summary>
        /// Since KindID keeps the member name, renaming any member here makes names stored earlier
        /// fail Enum.TryParse.
        /// </summary>
        None_DC,
        DependencyCriteria_DC,
        SimpleNavigation_DC,
        CreateOperation_DC,
        ImpliedRelation_DC,
        MetachainNavigation_DC,
        Context_DC,
        Element_DC,
        Criteria_DC,
        Body_DC,
        Source_DC,
        Target_DC,
        arg_DC,
        IncludeDirect_DC,
        Union_DC,
        TypeTest_DC,
        PropertyTest_DC,
    }

    /// <summary>
    /// 可添加的操作：依赖准则用导航/隐含关系，规则实验（图例）用类型/属性实验。
    /// </summary>
    public enum OperationsOfType
    {
        SimpleNavigation,
        MetachainNavigation,
        ImpliedRelation,
        TypeTest,
        PropertyTest,
    }

    /// <summary>
    /// 操作分组：操作、值、其他。
    /// </summary>
    public enum GroupType
    {
        Operations,
        Values,
        Other,
    }

    /// <summary>
    /// 创建操作面板服务的功能：依赖准则或图例。
    /// </summary>
    public enum FunctionType
    {
        DependencyCriteria,
        Legend,
    }

    /// <summary>
    /// 隐含关系的 lambda 参数种类。
    /// </summary>
    public enum CreateArgumentKind
    {
        NameDescription,
        GeneralizationDirection,
        GeneralizationOpposite,
    }
}
