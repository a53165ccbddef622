using System.Reflection;
using Fuml.Elbenix.Repository;
using Fuml.Elbenix.Xmi;

namespace Fuml.Elbenix.Common
{
    /// <summary>Base of the assemblers: the XMI element an assembler builds its model element from.</summary>
    public abstract class AssemblerNode
    {
        protected AssemblerNode()
        {
        }

        protected AssemblerNode(IXmiElement element)
        {
            Element = element;
        }

        public IXmiElement Element { get; }
    }

    /// <summary>The steps that turn an XMI element into a model element.</summary>
    public interface IAssembler
    {
        void assembleElementClass();

        void assembleFeatures();

        void assembleReferenceFeatures();
    }

    /// <summary>Questions about the metamodel that reading XMI depends on.</summary>
    public class ModelSupport
    {
        /// <summary>
        /// Whether values of the property are other model elements, given in XMI by their ids
        /// (the property's type is a metaclass, not a data type).
        /// </summary>
        public bool isReferenceAttribute(IProperty property)
        {
            var type = property.getType();
            return type?.getDelegate() is Fuml.Syntax.StructuredClassifiers.Class_ && type.getName() != nameof(Fuml.UMLPrimitiveTypes.UnlimitedNatural);
        }
    }

    /// <summary>Reflection helpers for building model elements by type and member names.</summary>
    public static class ReflectionUtils
    {
        /// <summary>A new instance of the type of this full name (of this assembly), null when there is none.</summary>
        public static object instanceForName(string typeName)
        {
            var type = System.Type.GetType(typeName) ?? typeof(ReflectionUtils).Assembly.GetType(typeName);
            if (type == null || type.IsAbstract)
                return null;
            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// The public method of this name (case ignored, so "add" finds List.Add) with one parameter
        /// that takes <paramref name="argType"/>; the most specific one when there are several.
        /// Null when there is none.
        /// </summary>
        public static MethodInfo getMethod(System.Type type, string name, System.Type argType)
        {
            if (type == null)
                return null;
            MethodInfo best = null;
            foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!string.Equals(method.Name, name, StringComparison.OrdinalIgnoreCase))
                    continue;
                var parameters = method.GetParameters();
                if (parameters.Length != 1 || (argType != null && !parameters[0].ParameterType.IsAssignableFrom(argType)))
                    continue;
                if (best == null || best.GetParameters()[0].ParameterType.IsAssignableFrom(parameters[0].ParameterType))
                    best = method;
            }
            return best;
        }

        public static MethodInfo findMethod(System.Type type, string name, System.Type argType)
        {
            return getMethod(type, name, argType);
        }
    }
}
