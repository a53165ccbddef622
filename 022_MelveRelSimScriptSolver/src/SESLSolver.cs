/*
 * Carries a read-only key and caller, plus a settable job context.
 */
namespace MelveRel.Sim.ScriptSolver
{
    public class SESLSolver
    {
        public string Key { get;}
        public string Caller { get;}
        public object? JobContext { get; set; }
    }
}
