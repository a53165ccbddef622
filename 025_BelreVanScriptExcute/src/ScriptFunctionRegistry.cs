using System;
using System.Collections;
using System.Collections.Generic;
using BelreVan.ScriptExcute.JavaScript;

namespace BelreVan.ScriptExcute
{
    /// <summary>
    /// Makes the <see cref="BuiltinFunctions"/> callable from a script engine under their script
    /// names.
    /// </summary>
    public class ScriptFunctionRegistry
    {
        private static readonly Dictionary<string, Delegate> Functions = new Dictionary<string, Delegate>
        {
            { "print", new Action<object>(BuiltinFunctions.Print) },
            { "input_int", new Func<string, int>(BuiltinFunctions.InputInt) },
            { "input_real", new Func<string, double>(BuiltinFunctions.InputReal) },
            { "input_bool", new Func<string, bool>(BuiltinFunctions.InputBool) },
            { "input_string", new Func<string, string>(BuiltinFunctions.InputString) },
        };

        /// <summary>
        /// Registers every built-in function on the engine. Only JavaScript engines take them; the
        /// script's tokens (from the script analysis) are not needed, since registering a function
        /// that the script does not call is harmless.
        /// </summary>
        public void RegisterFunction(JavascriptEngine engine, ScriptLanguage language, IEnumerable tokens)
        {
            if (language != ScriptLanguage.JavaScript)
                throw new NotSupportedException($"No built-in functions for {ScriptLanguageMap.ToString(language)} scripts.");
            foreach (var function in Functions)
            {
                engine.SetFunction(function.Key, function.Value);
            }
        }
    }
}
