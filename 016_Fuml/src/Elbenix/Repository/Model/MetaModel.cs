/*
 * Derives the metamodel from the syntax classes by reflection. The static constructor indexes the
 * eligible CLR types by name. GetClass then builds a metaclass for a type once and caches it,
 * listing its properties from public fields and one-argument set/add methods. SyntaxType maps each
 * member's CLR type to a metamodel type: a shared primitive, an enumeration or a class. Results
 * are cached per type, so repeated lookups return the same objects.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Fuml.Syntax.SimpleClassifiers;
using Fuml.UMLPrimitiveTypes;

namespace Fuml.Elbenix.Repository.Model
{
    /// <summary>
    /// The metamodel XMI is read against, taken from the syntax classes themselves: a metaclass
    /// per class of Fuml.Syntax (named like it, "Class" for Class_), whose properties are the
    /// class's public fields and its set/add methods (setEvent gives "event"). A property holds
    /// many values when it is a list or has an add method. Enumerations are those of the UML
    /// metamodel (UMLAssembler) or made from the enum types.
    /// </summary>
    internal static class MetaModel
    {
        private static readonly RepositoryMapping mapping = new RepositoryMapping();
        private static readonly UMLAssembler artifact = new UMLAssembler(mapping);
        private static readonly Dictionary<string, System.Type> types = new Dictionary<string, System.Type>();
        private static readonly ConcurrentDictionary<System.Type, Fuml.Syntax.CommonStructure.Type> syntaxTypes = new ConcurrentDictionary<System.Type, Fuml.Syntax.CommonStructure.Type>();
        private static readonly ConcurrentDictionary<string, PrimitiveType> primitives = new ConcurrentDictionary<string, PrimitiveType>();
        private static readonly ConcurrentDictionary<System.Type, Class_> classes = new ConcurrentDictionary<System.Type, Class_>();

        static MetaModel()
        {
            foreach (var type in typeof(MetaModel).Assembly.GetTypes())
            {
                // Only public types under a Fuml.Syntax sub-namespace qualify, and among them only
                // enums and FumlObject descendants.
                if (type.Namespace == null || !type.Namespace.StartsWith("Fuml.Syntax.") || !type.IsPublic)
                    continue;
                if (!type.IsEnum && !typeof(FumlObject).IsAssignableFrom(type))
                    continue;
                types[type.Name] = type;
                // Each type is also findable without trailing underscores ("Class_" as "Class").
                // TryAdd keeps an exact name from being replaced by a trimmed one, while a later
                // exact name overwrites a trimmed entry.
                types.TryAdd(type.Name.TrimEnd('_'), type);
            }
            // Registered by hand because its namespace is outside the Fuml.Syntax filter.
            types[nameof(UnlimitedNatural)] = typeof(UnlimitedNatural);
        }

        public static System.Type FindType(string name)
        {
            return name != null && types.TryGetValue(name, out var type) ? type : null;
        }

        /// <summary>The metaclass of this (C# or UML) name with its properties; null for no metaclass.</summary>
        public static Class_ GetClass(string name)
        {
            var type = FindType(name);
            // Enums and UnlimitedNatural are types but have no metaclass, so they give null.
            if (type == null || type.IsEnum || !typeof(FumlObject).IsAssignableFrom(type))
                return null;
            return classes.GetOrAdd(type, t =>
            {
                // The cast holds because SyntaxType turns every FumlObject type into a
                // StructuredClassifiers.Class_.
                var metaclass = new Class_((Fuml.Syntax.StructuredClassifiers.Class_)SyntaxType(t), artifact);
                metaclass.setAttributes(Properties(t));
                return metaclass;
            });
        }

        private static List<IProperty> Properties(System.Type type)
        {
            var properties = new List<IProperty>();
            var names = new HashSet<string>();
            void Add(string name, System.Type memberType, bool many)
            {
                // The first member to claim a name wins. Fields are added before methods, so a
                // field and its setter give one property typed and bounded by the field.
                if (string.IsNullOrEmpty(name) || names.Contains(name))
                    return;
                var element = ElementType(memberType);
                var propertyType = element != null ? SyntaxType(element) : SyntaxType(memberType);
                // A member whose type maps to no metamodel type is left out of the properties
                // entirely.
                if (propertyType == null)
                    return;
                names.Add(name);
                var property = new Fuml.Syntax.Classification.Property();
                property.setName(name);
                property.type = propertyType;
                property.multiplicityElement.lower = 0;
                // Upper -1 means unbounded: a List field or any add method gives many values,
                // while a plain field or set method gives upper 1. Lower is always 0.
                property.multiplicityElement.upper = new UnlimitedNatural(many || element != null ? -1 : 1);
                properties.Add(new Property(property, artifact));
            }
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                Add(field.Name.TrimEnd('_'), field.FieldType, false);
            foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                var parameters = method.GetParameters();
                // Needs exactly one parameter and "set" or "add" followed by an uppercase letter,
                // so "setup" is skipped while "setName" qualifies.
                if (parameters.Length != 1 || method.Name.Length < 4 || !(method.Name.StartsWith("set") || method.Name.StartsWith("add")) || !char.IsUpper(method.Name[3]))
                    continue;
                // "addOwnedLiteral" gives "ownedLiteral", and "setEvent" gives "event".
                string name = char.ToLowerInvariant(method.Name[3]) + method.Name.Substring(4);
                Add(name, parameters[0].ParameterType, method.Name.StartsWith("add"));
            }
            return properties;
        }

        /// <summary>The element type of a list type (other than string), null for no list.</summary>
        private static System.Type ElementType(System.Type type)
        {
            // Walks the base types so that a class deriving from List<T> also yields T.
            for (var t = type; t != null && t != typeof(string); t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                    return t.GetGenericArguments()[0];
            return null;
        }

        /// <summary>The metamodel type standing for a CLR type; null when it has none.</summary>
        private static Fuml.Syntax.CommonStructure.Type SyntaxType(System.Type type)
        {
            // A nullable such as int? is treated as its underlying type.
            type = Nullable.GetUnderlyingType(type) ?? type;
            // long maps to Integer and float to Real, just like int and double.
            string primitive = type == typeof(string) ? "String"
                : type == typeof(int) || type == typeof(long) ? "Integer"
                : type == typeof(bool) ? "Boolean"
                : type == typeof(double) || type == typeof(float) ? "Real" : null;
            if (primitive == null && !type.IsEnum && type != typeof(UnlimitedNatural) && !typeof(FumlObject).IsAssignableFrom(type))
                return null;
            if (primitive != null)
            {
                // One nameless-id PrimitiveType per primitive name, shared by all properties.
                return primitives.GetOrAdd(primitive, name =>
                {
                    var p = new PrimitiveType();
                    p.setName(name);
                    return p;
                });
            }
            return syntaxTypes.GetOrAdd(type, _ =>
            {
                if (type.IsEnum)
                {
                    // An enum in Fuml.Syntax.Activities named X is looked up as
                    // "UML.Activities.X"; if the mapping holds no DataType there, a bare
                    // Enumeration carrying only the name is used.
                    if (mapping.FindElementByQualifiedName(UmlPackage(type) + "." + type.Name) is DataType known)
                        return known.getDelegate();
                    var enumeration = new Enumeration();
                    enumeration.setName(type.Name);
                    return enumeration;
                }
                var metaclass = new Fuml.Syntax.StructuredClassifiers.Class_();
                metaclass.setName(type == typeof(UnlimitedNatural) ? type.Name : type.Name.TrimEnd('_'));
                // Abstract CLR classes give abstract metaclasses, which the loader will not use to
                // infer a child node's type.
                metaclass.isAbstract = type.IsAbstract;
                return metaclass;
            });
        }

        /// <summary>
        /// "Fuml.Syntax.Activities" becomes "UML.Activities".
        /// </summary>
        private static string UmlPackage(System.Type type) => "UML." + type.Namespace?.Substring(type.Namespace.LastIndexOf('.') + 1);
    }
}
