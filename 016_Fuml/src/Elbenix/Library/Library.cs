using Fuml.Syntax.CommonStructure;
using MelveRel.Engine.SchedulingEngine.Interfaces;

namespace Fuml.Elbenix.Library
{
    /// <summary>
    /// The model library that XMI documents refer to by qualified name or pathmap href: the
    /// primitive types (Integer, String, Boolean, Real, UnlimitedNatural) of the environment.
    /// </summary>
    public class Library
    {
        private static readonly Library instance = new Library();

        public static Library getInstance() => instance;

        /// <summary>The library element of this qualified name ("PrimitiveTypes::Integer", "...#Integer"), null when none.</summary>
        public Element lookup(string qualifiedName, JobContext context)
        {
            if (string.IsNullOrEmpty(qualifiedName))
                return null;
            string name = qualifiedName.Split('#', '.', ':', '/').Last(s => s.Length > 0);
            var environment = Fuml.Elbenix.Environment.EnvironmentManager.GetEnvironment(context);
            foreach (var type in new[] { environment.getInteger(), environment.getString(), environment.getBoolean(), environment.getReal(), environment.getUnlimitedNatural() })
                if (type.name == name || (name == "Bool" && type == environment.getBoolean()))
                    return type;
            return null;
        }
    }
}

namespace Fuml.Elbenix.Library.Libraryclass
{
    /// <summary>An object of a library class whose behavior is implemented in code.</summary>
    public abstract class ImplementationObject : Fuml.Semantics.StructuredClassifiers.Object_
    {
    }
}
