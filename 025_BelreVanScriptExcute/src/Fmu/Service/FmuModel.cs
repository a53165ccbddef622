using BelreVan.ScriptExcute.Fmu.Service.InternalService;

namespace BelreVan.ScriptExcute.Fmu.Service
{
    /// <summary>
    /// Represent a dynamical system composed of differential, algebraic and discrete
    /// equations with time-, state- and step-events exported by a simulation tool.
    /// </summary>
    public class FmuModel
    {
        /// <summary>
        /// Each call builds a new model; nothing is cached between calls.
        /// </summary>
        public static IModel Load(string fmuPath)
        {
            return new ModelImpl(fmuPath);
        }
    }
}
