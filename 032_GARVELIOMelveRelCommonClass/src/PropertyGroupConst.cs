namespace GARVELIO.MelveRel.CommonClass
{
    /// <summary>
    /// The values are the Chinese group titles shown in the property panel. If a title is changed,
    /// any lookup that matches on the title text also has to change.
    /// </summary>
    public class PropertyGroupConst
    {
        #region 工具项目属性分组

        /// <summary>
        ///文档
        /// </summary>
        public const string Documentation = "文档/注释";

        /// <summary>
        ///特性
        /// </summary>
        public const string Attributes = "特性";

        /// <summary>
        /// 图
        /// </summary>
        public const string UsageInDiagrams = "所在图";

        /// <summary>
        /// 关系
        /// </summary>
        public const string Relation = "关系";

        /// <summary>
        /// 导航/超链接
        /// </summary>
        public const string Hyperlink = "导航/超链接";

        /// <summary>
        /// The value is the display text for the slot group.
        /// </summary>
        public const string Slot = "槽";

        /// <summary>
        ///信息传输
        /// </summary>
        public const string ConveyedInformation = "信息传输";

        /// <summary>
        /// The value is the display text for the item-flow group. It is separate from the
        /// conveyed-information group above.
        /// </summary>
        public const string ItemFlow = "传输对象流";

        /// <summary>
        ///内部元素
        /// </summary>
        public const string InnerElements = "内部元素";

        /// <summary>
        ///约束
        /// </summary>
        public const string Constraints = "约束";

        /// <summary>
        ///实例
        /// </summary>
        public const string Instances = "实例";

        /// <summary>
        ///部署制品
        /// </summary>
        public const string DeployedArtifacts = "部署制品";

        /// <summary>
        ///连接器
        /// </summary>
        public const string Connectors = "连接器";

        /// <summary>
        ///内部转换
        /// </summary>
        public const string InternalTransitions = "内部转换";

        /// <summary>
        ///形式门
        /// </summary>
        public const string FormalGates = "形式门";

        /// <summary>
        ///消息
        /// </summary>
        public const string Messages = "消息";

        /// <summary>
        ///提供/请求接口
        /// </summary>
        public const string ProvidedAndRequiredInterfaces = "提供/请求接口";


        /// <summary>
        /// 模板参数
        /// </summary>
        public const string TemplateParameter = "模板参数";

        /// <summary>
        /// 模板参数替代
        /// </summary>
        public const string TemplateParameterSubstitution = "模板参数替代";

        /// <summary>
        /// 绑定角色
        /// </summary>
        public const string RoleBinding = "角色绑定";

        /// <summary>
        /// 实现分类器
        /// </summary>
        public const string RealizingClassifiers = "实现分类器";

        /// <summary>
        /// 参数
        /// </summary>
        public const string Argument = "参数";

        /// <summary>
        /// 消息参数
        /// </summary>
        public const string MsgArgument = "消息参数";

        /// <summary>
        /// 实际门
        /// </summary>
        public const string ActualGates = "实际门";

        /// <summary>
        ///默认值
        /// </summary>
        public const string PropertySetValue = "默认值";

        #endregion

    }

    /// <summary>
    /// 依赖组常量
    /// </summary>
    public class DependencyCriteriaGroupConst
    {
        #region 依赖关系特性

        /// <summary>
        ///依赖准则
        /// </summary>
        public const string DependencyCriteria = "依赖准则";

        /// <summary>
        ///简单导航
        /// </summary>
        public const string SimpleNavigation = "简单导航";

        /// <summary>
        ///创建操作
        /// </summary>
        public const string CreateOperation = "创建操作";

        /// <summary>
        ///隐含关系
        /// </summary>
        public const string ImpliedRelation = "隐含关系";

        /// <summary>
        ///元链导航
        /// </summary>
        public const string MetachainNavigation = "元链导航";

        /// <summary>
        ///联合
        /// </summary>
        public const string Union = "联合";

        /// <summary>
        ///类型测试
        /// </summary>
        public const string TypeTest = "类型实验";

        /// <summary>
        ///属性实验
        /// </summary>
        public const string PropertyTest = "属性实验";

        #endregion
    }

    /// <summary>
    /// 构造基础数据集
    /// </summary>
    public class ProjectItemData
    {
        /// <summary>
        /// Holds one of the group names, matched as text.
        /// </summary>
        public string Group { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// This may hold one of the identifier strings from the diagram constant classes.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Records whether the item is currently used. No other member sets or reads it.
        /// </summary>
        public bool IsUsed { get; set; }
    }
}
