using System;
using System.Collections.Generic;
using Jint;
using Jint.Native;

namespace BelreVan.ScriptExcute.JavaScript
{
    /// <summary>
    /// Runs one JavaScript script on the Jint interpreter. The parameters are set as global
    /// variables before the run; functions registered with SetFunction are globals too.
    /// </summary>
    public class JavascriptEngine
    {
        private readonly Engine _engine = new Engine();

        /// <summary>
        /// Makes the function callable from scripts under the given name.
        /// </summary>
        public void SetFunction(string name, Delegate function)
        {
            _engine.SetValue(name, function);
        }

        /// <summary>
        /// Runs the script with the parameters as global variables. A script whose value is a
        /// Boolean (a condition such as "speed &gt; 10") gives that bool; any other script gives
        /// every parameter's value after the run, keyed by parameter name, so assignments such as
        /// "y = x * 2" come back as the new value of y. Numbers come back as double.
        /// </summary>
        public object Execute(string script, Dictionary<string, object> parameters)
        {
            if (parameters != null)
            {
                foreach (var parameter in parameters)
                {
                    _engine.SetValue(parameter.Key, JsValue.FromObject(_engine, parameter.Value));
                }
            }

            var completion = _engine.Evaluate(script ?? string.Empty);
            if (completion.IsBoolean())
            {
                return completion.AsBoolean();
            }

            var results = new Dictionary<string, object>();
            if (parameters != null)
            {
                foreach (var name in parameters.Keys)
                {
                    results[name] = _engine.GetValue(name).ToObject();
                }
            }
            return results;
        }
    }
}
