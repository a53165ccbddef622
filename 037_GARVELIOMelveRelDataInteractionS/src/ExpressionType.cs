using System;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    /// <summary>
    /// 表达式类型
    /// </summary>
    [Serializable]
    public enum ExpressionType
    {
        /// <summary>
        ///关系表达式
        /// </summary>
        relationExpressionSpecification = 0,
        /// <summary>
        /// DSL对象关系级调用
        /// </summary>
        dslRelationExpressionSpecification = 1,
        /// <summary>
        /// 拦截表达式
        /// </summary>
        interpretElementExpressionSpecification = 2,
        /// <summary>
        /// 元素属性
        /// </summary>
        propertyExpressionSpecification = 3,
        /// <summary>
        /// NEW构造表达式
        /// </summary>
        makeInlineExpressionSpecification = 4,
        /// <summary>
        /// 元链表达式（自定义运行时使用）
        /// </summary>
        metaChainExpressionSpecification = 5,
        /// <summary>
        /// 获取外部表符号值
        /// </summary>
        tagExpressionSpecification=6

    }
}
