// Stand-in for the OpenModelica compiler (omc), which this machine lacks: instantiates a loaded class.
// getModelInstance writes it as omc's JSON instance description (the class, its components with their
// types, modifiers, bindings and prefixes, its connections); simulate flattens it to its variables and
// writes a CSV result over the time grid asked for. It solves no equations: each variable holds its
// value (an override, its binding or its start value, else 0) over the whole grid, and der(x) is 0.
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace OpenModelica.StandIn;

public class Variable
{
    public string Name { get; set; }
    public string Type { get; set; }
    public string Variability { get; set; }
    public (Expr Expr, string Scope) Binding { get; set; }
    public (Expr Expr, string Scope) Start { get; set; }
}

public class Instance
{
    private static readonly string[] Predefined = { "Real", "Integer", "Boolean", "String" };
    /// <summary>
    /// Any call to a function not listed here fails in Check, unlike omc, which also calls
    /// functions declared in loaded classes and in the Modelica library; this stub reads no
    /// function definitions at all.
    /// </summary>
    private static readonly string[] MathFunctions =
        { "der", "sin", "cos", "tan", "asin", "acos", "atan", "atan2", "sinh", "cosh", "tanh", "exp", "log", "log10",
          "sqrt", "abs", "sign", "min", "max", "floor", "ceil", "integer", "mod", "rem", "div", "pre", "noEvent", "smooth" };

    private readonly IReadOnlyList<ModelicaClass> _loaded;
    private readonly List<ModelicaClass> _path = new();

    public Instance(IReadOnlyList<ModelicaClass> loaded) => _loaded = loaded;

    /// <summary>A class by its (dotted) name among the loaded top-level classes and their nested ones.</summary>
    public ModelicaClass Find(string name, ModelicaClass scope = null)
    {
        var parts = name.Split('.');
        ModelicaClass found = null;
        for (var s = scope; s != null && found == null; s = s.Parent)
            found = s.Name == parts[0] ? s : s.Classes.FirstOrDefault(c => c.Name == parts[0]);
        found ??= _loaded.LastOrDefault(c => c.Name == parts[0]);
        foreach (var part in parts.Skip(1))
            found = found?.Classes.FirstOrDefault(c => c.Name == part);
        return found;
    }

    private ModelicaClass TypeOf(Component component, ModelicaClass owner)
    {
        if (Predefined.Contains(component.TypeName)) return null;
        var type = Find(component.TypeName, owner)
            ?? throw new ModelicaException($"Class {component.TypeName} not found in scope {owner.FullName}.", component.Line, component.Column);
        if (_path.Contains(type))
            throw new ModelicaException($"Instantiation of {owner.FullName} is recursive: {component.Name} is of type {type.FullName}", component.Line, component.Column);
        return type;
    }

    // ---- getModelInstance ----

    public string ModelInstanceJson(ModelicaClass cls)
    {
        using var stream = new MemoryStream();
        using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            WriteClass(writer, cls);
        return Encoding.UTF8.GetString(stream.ToArray());
    }

    private void WriteClass(Utf8JsonWriter writer, ModelicaClass cls)
    {
        _path.Add(cls);
        writer.WriteStartObject();
        writer.WriteString("name", cls.FullName);
        writer.WriteString("restriction", cls.Restriction);
        if (cls.Comment != null) writer.WriteString("comment", cls.Comment);
        writer.WriteStartArray("elements");
        foreach (var component in cls.Components)
        {
            writer.WriteStartObject();
            writer.WriteString("$kind", "component");
            writer.WriteString("name", component.Name);
            var type = TypeOf(component, cls);
            writer.WritePropertyName("type");
            if (type == null) writer.WriteStringValue(component.TypeName);
            else WriteClass(writer, type);
            if (component.Modification.Members.Count > 0)
            {
                writer.WritePropertyName("modifiers");
                WriteModifiers(writer, component.Modification);
            }
            if (component.Modification.Binding != null)
            {
                writer.WriteStartObject("value");
                writer.WritePropertyName("binding");
                WriteExpression(writer, component.Modification.Binding);
                writer.WriteEndObject();
            }
            if (component.Variability != null || component.Direction != null || component.Flow)
            {
                writer.WriteStartObject("prefixes");
                if (component.Variability != null) writer.WriteString("variability", component.Variability);
                if (component.Direction != null) writer.WriteString("direction", component.Direction);
                if (component.Flow) writer.WriteString("connector", "flow");
                writer.WriteEndObject();
            }
            if (component.Comment != null) writer.WriteString("comment", component.Comment);
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
        if (cls.Connections.Count > 0)
        {
            writer.WriteStartArray("connections");
            foreach (var connection in cls.Connections)
            {
                writer.WriteStartObject();
                WriteCref(writer, "lhs", connection.Left);
                WriteCref(writer, "rhs", connection.Right);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }
        writer.WriteEndObject();
        _path.Remove(cls);
    }

    /// <summary>Modifiers as omc writes them: each member's value as its Modelica text, nested members as objects.</summary>
    private static void WriteModifiers(Utf8JsonWriter writer, Modification modification)
    {
        writer.WriteStartObject();
        foreach (var (name, value) in modification.Members)
        {
            if (value.Members.Count == 0)
            {
                writer.WriteString(name, value.Binding == null ? "" : TokenReader.Text(value.Binding));
                continue;
            }
            writer.WritePropertyName(name);
            WriteModifiers(writer, value);
        }
        if (modification.Binding != null && modification.Members.Count > 0)
            writer.WriteString("$value", TokenReader.Text(modification.Binding));
        writer.WriteEndObject();
    }

    private static void WriteExpression(Utf8JsonWriter writer, Expr expr)
    {
        switch (expr)
        {
            case NumberExpr n: writer.WriteNumberValue(n.Value); break;
            case UnaryExpr { Op: "-", Operand: NumberExpr n }: writer.WriteNumberValue(-n.Value); break;
            case BoolExpr b: writer.WriteBooleanValue(b.Value); break;
            case StringExpr s: writer.WriteStringValue(s.Value); break;
            default: writer.WriteStringValue(TokenReader.Text(expr)); break;
        }
    }

    private static void WriteCref(Utf8JsonWriter writer, string property, string name)
    {
        writer.WriteStartObject(property);
        writer.WriteString("$kind", "cref");
        writer.WriteStartArray("parts");
        foreach (var part in name.Split('.'))
        {
            writer.WriteStartObject();
            writer.WriteString("name", part);
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
        writer.WriteEndObject();
    }

    // ---- simulate ----

    private readonly List<Variable> _variables = new();
    private readonly Dictionary<string, object> _values = new();
    private readonly HashSet<string> _evaluating = new();
    private Dictionary<string, string> _overrides = new();

    /// <summary>What the simulation run reports without failing, as omc's run-time does (an unknown -override).</summary>
    public List<string> Warnings { get; } = new();

    /// <summary>
    /// Flattens the class to its variables (components of connector and other class types become
    /// a.b names), checks that its equations and connections name them, and returns the columns of the
    /// result: each variable that is not a String, with der(x) after each x that an equation derives.
    /// </summary>
    public List<(string Name, object Value)> Flatten(ModelicaClass cls, Dictionary<string, string> overrides)
    {
        _overrides = overrides;
        var derivatives = new HashSet<string>();
        Collect(cls, "", new List<(Modification, string)>(), derivatives);
        foreach (var name in overrides.Keys.Where(n => _variables.All(v => v.Name != n)))
            Warnings.Add($"Warning: -override: {name} is not a variable of {cls.FullName}; it is ignored.");
        var columns = new List<(string, object)>();
        foreach (var variable in _variables.Where(v => v.Type != "String"))
        {
            columns.Add((variable.Name, Value(variable)));
            if (derivatives.Contains(variable.Name)) columns.Add(($"der({variable.Name})", 0.0));
        }
        return columns;
    }

    private void Collect(ModelicaClass cls, string prefix, List<(Modification Mod, string Scope)> outer, HashSet<string> derivatives)
    {
        _path.Add(cls);
        foreach (var component in cls.Components)
        {
            var mods = outer.Select(m => (Mod: m.Mod.Member(component.Name), m.Scope)).Where(m => m.Mod != null).ToList();
            mods.Add((component.Modification, prefix));
            var type = TypeOf(component, cls);
            if (type != null)
            {
                Collect(type, prefix + component.Name + ".", mods, derivatives);
                continue;
            }
            var binding = mods.FirstOrDefault(m => m.Mod.Binding != null);
            var start = mods.Select(m => (Mod: m.Mod.Member("start"), m.Scope)).FirstOrDefault(m => m.Mod?.Binding != null);
            _variables.Add(new Variable
            {
                Name = prefix + component.Name, Type = component.TypeName, Variability = component.Variability,
                Binding = (binding.Mod?.Binding, binding.Scope), Start = (start.Mod?.Binding, start.Scope)
            });
        }
        foreach (var equation in cls.Equations)
        {
            Check(equation.Left, cls, prefix, equation, derivatives);
            Check(equation.Right, cls, prefix, equation, derivatives);
        }
        foreach (var connection in cls.Connections)
            foreach (var side in new[] { connection.Left, connection.Right })
                if (!ConnectorExists(cls, side))
                    throw new ModelicaException($"connect({connection.Left}, {connection.Right}): {side} is not a connector of {cls.FullName}.",
                        connection.Line, connection.Column);
        _path.Remove(cls);
    }

    private bool ConnectorExists(ModelicaClass cls, string name)
    {
        ModelicaClass type = cls;
        foreach (var part in name.Split('.'))
        {
            var component = type?.Components.FirstOrDefault(c => c.Name == part);
            if (component == null || Predefined.Contains(component.TypeName)) return false;
            var owner = type;
            type = Find(component.TypeName, owner);
        }
        return type?.Restriction == "connector";
    }

    private void Check(Expr expr, ModelicaClass cls, string prefix, Equation equation, HashSet<string> derivatives)
    {
        switch (expr)
        {
            case RefExpr r when r.Name != "time" && !Declares(cls, r.Name):
                throw new ModelicaException($"Variable {r.Name} not found in scope {cls.FullName}.", equation.Line, equation.Column);
            case CallExpr c when !MathFunctions.Contains(c.Name):
                throw new ModelicaException($"Function {c.Name} not found in scope {cls.FullName}.", equation.Line, equation.Column);
            case CallExpr { Name: "der" } c when c.Args.Count == 1 && c.Args[0] is RefExpr r:
                Check(r, cls, prefix, equation, derivatives);
                derivatives.Add(prefix + r.Name);
                break;
            case CallExpr c:
                foreach (var arg in c.Args) Check(arg, cls, prefix, equation, derivatives);
                break;
            case UnaryExpr u:
                Check(u.Operand, cls, prefix, equation, derivatives);
                break;
            case BinaryExpr b:
                Check(b.Left, cls, prefix, equation, derivatives);
                Check(b.Right, cls, prefix, equation, derivatives);
                break;
        }
    }

    private bool Declares(ModelicaClass cls, string name)
    {
        ModelicaClass type = cls;
        foreach (var part in name.Split('.'))
        {
            var component = type?.Components.FirstOrDefault(c => c.Name == part);
            if (component == null) return false;
            type = Predefined.Contains(component.TypeName) ? null : Find(component.TypeName, type);
        }
        return true;
    }

    private object Value(Variable variable)
    {
        if (_values.TryGetValue(variable.Name, out var known)) return known;
        object value = null;
        if (_overrides.TryGetValue(variable.Name, out var text))
            value = text is "true" or "false" ? text == "true"
                : double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number
                : throw new ModelicaException($"-override: {text} is not a value for {variable.Name}.");
        // A binding that leads back to its own variable, directly or through other variables,
        // gives null here, so the variable falls back to its start value or to 0. omc instead
        // rejects cyclically dependent parameter bindings with an error.
        if (!_evaluating.Add(variable.Name)) return null;
        value ??= Evaluate(variable.Binding.Expr, variable.Binding.Scope) ?? Evaluate(variable.Start.Expr, variable.Start.Scope);
        _evaluating.Remove(variable.Name);
        value ??= variable.Type == "Boolean" ? false : 0.0;
        if (variable.Type == "Integer" && value is double d) value = Math.Round(d);
        _values[variable.Name] = value;
        return value;
    }

    /// <summary>
    /// A constant expression of literals and other variables' held values, or null when it holds
    /// anything else (time, a function call): the variable then holds its start value.
    /// </summary>
    private object Evaluate(Expr expr, string scope)
    {
        switch (expr)
        {
            case NumberExpr n: return n.Value;
            case BoolExpr b: return b.Value;
            case StringExpr s: return s.Value;
            case RefExpr r:
                for (var s = scope; ; s = s[..(s.TrimEnd('.').LastIndexOf('.') + 1)])
                {
                    var variable = _variables.FirstOrDefault(v => v.Name == s + r.Name);
                    if (variable != null) return Value(variable);
                    if (s.Length == 0) return null;
                }
            case UnaryExpr u:
                var operand = Evaluate(u.Operand, scope);
                return u.Op switch
                {
                    "-" when operand is double d => -d,
                    "+" when operand is double d => d,
                    "not" when operand is bool b => !b,
                    _ => null
                };
            case BinaryExpr b:
                var left = Evaluate(b.Left, scope);
                var right = Evaluate(b.Right, scope);
                if (left is double x && right is double y)
                    return b.Op switch
                    {
                        "+" => x + y, "-" => x - y, "*" => x * y, "/" => x / y, "^" => Math.Pow(x, y),
                        "<" => x < y, ">" => x > y, "<=" => x <= y, ">=" => x >= y, "==" => x == y, "<>" => x != y,
                        _ => null
                    };
                if (left is bool p && right is bool q)
                    return b.Op switch { "and" => p && q, "or" => p || q, "==" => p == q, "<>" => p != q, _ => null };
                return null;
            default:
                return null;
        }
    }
}
