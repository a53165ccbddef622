using System;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    /// <summary>
    /// 属性类型
    /// </summary>
    [Serializable]
    public enum PropertyType
    {
        /// <summary>
        /// UML基本属性
        /// </summary>
        umlProperty,
        /// <summary>
        /// 构造型属性
        /// </summary>
        stereotypeProperty
    }
}
