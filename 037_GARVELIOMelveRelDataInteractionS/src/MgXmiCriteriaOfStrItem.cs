using System.Xml.Serialization;
using GARVELIO.MelveRel.CommonClass;
using static GARVELIO.MelveRel.CommonClass.unionExpressionSpecification;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    /// <summary>
    /// 图形匹配依据类
    /// </summary>
    public class MgXmiCriteriaOfStrItem
    {
        /// <summary>
        /// XMI中显示的名称
        /// </summary>
        public string xmiName { get; set; }

        /// <summary>
        /// 关系类型： TaggedValue 等
        /// </summary>
        public ExpressionType relationType { get; set; }

        /// <summary>
        /// 业务ID
        /// </summary>
        public string dataID { get; set; }

        /// <summary>
        /// 是否为源端指向目标端
        /// </summary>
        public bool isSourceToTarget { get; set; }

        /// <summary>
        /// 是否包含子类型
        /// </summary>
        public bool isCludeSubtypes { get; set; }

        /// <summary>
        /// Caller-owned payload with no role in matching; it is not serialized as XMI since this
        /// class has no XML attributes.
        /// </summary>
        public object Tag { get; set; }
    }
}
