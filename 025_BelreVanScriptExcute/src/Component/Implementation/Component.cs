/*
 * A plain token of an expression that carries only its kind and source text. It is never constant,
 * reports no variables, evaluates to null and has nothing to fold when constants are evaluated.
 */
using System;

namespace BelreVan.ScriptExcute.Component.Implementation
{
    //Component是表达式的基本组成部分
    //表达式可以细化为Component[]
    //如：1001+StudentName + SendMessage(StudentName,"123")
    //可以分解为：1001,+,StudentName,+,SendMessage,(,StudentName,",","123",")

    class Component : IComponent
    {
        public Component(ComponentType Type, string Text)
        {
            this.Type = Type;
            this.Text = Text;
        }

        public ComponentType Type { get; private set; }

        public string Text { get; private set; }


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

        /// <summary>
        /// Writes the type and the text separated by a tab character, so a list of tokens prints as
        /// two aligned columns.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}\t{1}", Type, Text);
        }
    }
}
