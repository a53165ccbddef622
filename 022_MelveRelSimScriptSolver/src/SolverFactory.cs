/*
 * Creates script solvers from calculation models, picking the solver class by the model's
 * language, and sends calculation messages to the matching solver. CreateSolver only builds a
 * solver; it is kept only after being passed to AddSolver. Build, Run, Interrupt and Clear then
 * act on that shared list. Run finds a solver by instance key, context key and a calculation key
 * with whitespace ignored.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using MelveRel.Engine.SchedulingEngine.Models;
using MelveRel.Engine.SchedulingEngine.MQ;
using BelreVan.ScriptExcute;

namespace MelveRel.Sim.ScriptSolver
{
    public class SolverFactory : ICalculationJob
    {
        public string Key { get; }
        public string Caller { get; }
        public object ContextData { get; set; }

        /// <summary>
        /// List order matters: when several solvers match in Run, Find returns the first one added.
        /// </summary>
        private readonly List<ISolver> _solvers = new();

        public void AddSolver(ISolver solver)
        {
            _solvers.Add(solver);
        }

        public ISolver CreateSolver(CalculationModel calculation)
        {
            return MatchEngine(calculation);
        }

        public bool Build()
        {
            var result = true;
            foreach (var item in _solvers)
            {
                // The &= operator still calls Build on every solver after one fails. The result is
                // true only if every build succeeds, and it is true for an empty list.
                result &= item.Build();
            }

            return result;
        }


        public Dictionary<string, object> Run(string instanceKey, string contextKey, string key,
            CalculationMessage msg)
        {
            // Whitespace is removed from both keys, so a request key "a + b" matches a stored key
            // "a+b".
            var strKeyNormalized = Regex.Replace(key, @"\s", "");
            var solver = _solvers.Find(c => c.Calculate.InstanceKey == instanceKey && c.Calculate.ContextKey == contextKey &&
                                            Regex.Replace(c.Calculate.Key, @"\s", "") == strKeyNormalized);
            if (solver == null)
            {
                // If no solver matches the context key, this fallback matches on instance key and
                // normalized key alone.
                solver = _solvers.Find(c =>
                    c.Calculate.InstanceKey == instanceKey && Regex.Replace(c.Calculate.Key, @"\s", "") == strKeyNormalized);
            }
            if (solver != null)
            {
                return solver.Run(msg);
            }
            else
            {
                SimLog.Output(LogKind.Error, $"没有匹配到解算器：{key}");
                // After logging, a null result tells the caller that no solver was found.
                return null;
            }
        }

        public void Interrupt()
        {
            foreach (var solver in _solvers)
                solver.Interrupt();
        }

        public void Clear()
        {
            // Only CSharpSolver instances are disposed before the list is emptied.
            foreach (var solver in _solvers)
                if (solver is CSharpSolver cSharpSolver)
                {
                    cSharpSolver.Dispose();
                }

            _solvers.Clear();
        }

        private ISolver MatchEngine(CalculationModel calculationModel)
        {
            var language = calculationModel.Language;
            ISolver solver;
#pragma warning disable CS8509 // switch 表达式并不会处理输入类型的所有可能值(它不是详尽的)。
            // The language string is parsed to ScriptLanguage here. Values not listed below go to
            // the default branch and get a C# solver.
            switch (ScriptLanguageMap.Parse(language))
#pragma warning restore CS8509 // switch 表达式并不会处理输入类型的所有可能值(它不是详尽的)。
            {
                case ScriptLanguage.CSharp:
                    solver = new CSharpSolver() { Calculate = calculationModel };
                    break;
                case ScriptLanguage.MATLAB:
                    solver = new MATLABSolver() { Calculate = calculationModel };
                    break;
                case ScriptLanguage.MatlabDll:
                    // MatlabDll uses the same MATLABSolver class, constructed with true.
                    solver = new MATLABSolver(true) { Calculate = calculationModel };
                    break;
                case ScriptLanguage.Ide:
                    solver = new IdeSolver() { Calculate = calculationModel };
                    break;
                case ScriptLanguage.Fmu:
                    solver = new FmuSolver() { Calculate = calculationModel };
                    break;
                case ScriptLanguage.Modelica:
                    solver = new ModelicaSolver() { Calculate = calculationModel };
                    break;
                case ScriptLanguage.JavaScript:
                    solver = new JavaScriptSolver() { Calculate = calculationModel };
                    break;
                default:
                    solver = new CSharpSolver() { Calculate = calculationModel };
                    break;
            }

            return solver;
        }
    }
}
