using System;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    /// <summary>
    ///参数类型
    /// </summary>
    [Serializable]
    public enum ArgumentType
    {
        /// <summary>
        /// 标识符引用
        /// </summary>
        lookupExpressionSpecification,
        /// <summary>
        /// Lambda表达式
        /// </summary>
        lambdaExpressionSpecification,
        /// <summary>
        /// 布尔表达式
        /// </summary>
        booleanExpressionSpecification
    }
}
