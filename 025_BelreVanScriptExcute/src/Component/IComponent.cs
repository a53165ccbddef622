using System;

namespace BelreVan.ScriptExcute.Component
{
    /// <summary>
    /// Kind of a piece of script text (see <see cref="Implementation.RawParser"/>).
    /// </summary>
    public enum ComponentType
    {
        /// <summary>Whitespace or a comment; kept so that the pieces give back the source text.</summary>
        Space,
        /// <summary>A name: variable, member path (a.b.c), global (@x) or function name.</summary>
        Variable,
        /// <summary>A number, string, character, true, false or null.</summary>
        Constant,
        /// <summary>A type keyword of a declaration (int, real, string ...).</summary>
        DeclareType,
        /// <summary>Any other language keyword (if, return ...).</summary>
        Keyword,
        /// <summary>Operator with two operands, "=" and compound assignments included.</summary>
        Binary,
        /// <summary>Operator with one operand: !, ~, ++, --.</summary>
        Unary,
        BracketOpen,
        BracketClose,
        Comma,
        Semicolon,
        /// <summary>A call: name followed by its bracketed parameters.</summary>
        Function,
        /// <summary>A bracketed sub-expression.</summary>
        SubExpression,
        /// <summary>A square-bracketed index.</summary>
        Indexer,
    }

    /// <summary>
    /// One piece of an expression.
    /// </summary>
    public interface IComponent
    {
        ComponentType Type { get; }

        string Text { get; }

        bool Constant { get; }

        string[] Variables { get; }

        object Evaluate(Func<string, object> VariableCallBack);

        void EvaluateConstants();
    }

    /// <summary>
    /// A component made of a name and the components between its brackets.
    /// </summary>
    public interface IExpression
    {
        string FunctionName { get; }

        IComponent[] Params { get; }
    }
}
