/*
 * Represents a bracketed group, an indexer or a function call that holds its parameter components,
 * and rebuilds its source text from them. The kind is fixed once, from the function name. Like the
 * plain token, it reports no constant value and no variables, and it evaluates to null.
 */
using System;
using System.Linq;

namespace BelreVan.ScriptExcute.Component.Implementation
{
    class Expression : IExpression, IComponent
    {
        private readonly ComponentType _componentType;
        private readonly string _functionName;
        private readonly IComponent[] _Params;

        public Expression(string FunctionName, IComponent[] Params)
        {
            _functionName = FunctionName;
            // FunctionName reads _functionName, so the field must be assigned before this line.
            // "(" gives a sub-expression, "[" gives an indexer, and any other name gives a
            // function.
            _componentType = (this.FunctionName == "(") ? ComponentType.SubExpression :
                (this.FunctionName == "[") ? ComponentType.Indexer :
                ComponentType.Function;
            _Params = Params;
        }

        public IComponent[] Params
        {
            get { return _Params; }
        }

        public string FunctionName
        {
            get { return _functionName; }
        }

        #region IComponent Members

        public ComponentType Type
        {
            get { return _componentType; }
        }

        public string Text
        {
            get
            {
                // Only a function puts its name in front. The parameter texts are joined with no
                // separator, so a function Send with parameters a and b yields Send(ab), and an
                // indexer with the parameter 0 yields [0].
                return (Type == ComponentType.Function ? FunctionName : "") +
                       (Type == ComponentType.Indexer ? "[" : "(") +
                       string.Concat(Params.Select(prm => prm.Text)) + (Type == ComponentType.Indexer ? "]" : ")");
            }
        }

        public bool Constant
        {
            get { return false; }
        }

        public string[] Variables
        {
            get { return new string[0]; }
        }

        public object Evaluate(Func<string, object> VariableCallBack)
        {
            return null;
        }

        public void EvaluateConstants()
        {
        }

        #endregion
    }
}
