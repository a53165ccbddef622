// Stand-in for the OpenModelica compiler (omc), which this machine lacks: reads the plain subset of
// Modelica that a small model uses (model, block, connector, record and class definitions, parameters
// and variables with their modifiers and bindings, connectors, equations and connect equations) and
// reports anything else as a parser error, as omc does.
namespace OpenModelica.StandIn;

/// <summary>A modification: its members (start = 1, or v(start = 0)) and its binding (= expression).</summary>
public class Modification
{
    public List<(string Name, Modification Value)> Members { get; } = new();
    public Expr Binding { get; set; }

    public Modification Member(string name) => Members.FirstOrDefault(m => m.Name == name).Value;

    public void Set(string dottedName, Modification value)
    {
        int dot = dottedName.IndexOf('.');
        if (dot < 0)
        {
            Members.RemoveAll(m => m.Name == dottedName);
            Members.Add((dottedName, value));
            return;
        }
        var head = dottedName[..dot];
        var inner = Member(head);
        if (inner == null)
        {
            inner = new Modification();
            Members.Add((head, inner));
        }
        inner.Set(dottedName[(dot + 1)..], value);
    }
}

public class Component
{
    public string Name { get; set; }
    public string TypeName { get; set; }
    public string Variability { get; set; }
    public string Direction { get; set; }
    public bool Flow { get; set; }
    public Modification Modification { get; set; } = new();
    public string Comment { get; set; }
    public int Line { get; set; }
    public int Column { get; set; }
}

public record Equation(Expr Left, Expr Right, int Line, int Column);

public record Connection(string Left, string Right, int Line, int Column);

public class ModelicaClass
{
    public string Name { get; set; }
    public string Restriction { get; set; }
    public string Comment { get; set; }
    public string File { get; set; }
    public int Line { get; set; }
    public ModelicaClass Parent { get; set; }
    public List<Component> Components { get; } = new();
    public List<Equation> Equations { get; } = new();
    public List<Connection> Connections { get; } = new();
    public List<ModelicaClass> Classes { get; } = new();

    public string FullName => Parent == null ? Name : Parent.FullName + "." + Name;
}

public static class ModelicaFile
{
    private static readonly string[] Restrictions = { "model", "block", "connector", "record", "class" };

    /// <summary>The top-level classes of a .mo file, in the order it declares them.</summary>
    public static List<ModelicaClass> Parse(string path)
    {
        var reader = new TokenReader(Lexer.Read(File.ReadAllText(path)));
        var classes = new List<ModelicaClass>();
        // The within name is read and dropped, so a file's classes keep their short name as
        // FullName. omc would place them in the named package.
        if (reader.Accept("within"))
        {
            if (!reader.Is(";")) reader.ExpectName();
            reader.Expect(";");
        }
        while (!reader.AtEnd)
        {
            classes.Add(ClassDefinition(reader, path, null));
            reader.Expect(";");
        }
        return classes;
    }

    private static ModelicaClass ClassDefinition(TokenReader reader, string path, ModelicaClass parent)
    {
        reader.Accept("partial");
        var start = reader.Peek;
        if (!Restrictions.Contains(start.Text))
            throw reader.Error($"'{start.Text}' is not in the plain Modelica subset that this omc reads (model, block, connector, record, class)");
        reader.Next();
        var cls = new ModelicaClass { Restriction = start.Text, Name = reader.ExpectIdent(), File = path, Line = start.Line, Parent = parent };
        cls.Comment = Comment(reader);
        bool equations = false;
        while (!reader.Is("end"))
        {
            if (reader.AtEnd) throw reader.Error($"Parser error: 'end {cls.Name};' is missing");
            if (reader.Accept("equation")) { equations = true; continue; }
            if (reader.Accept("public") || reader.Accept("protected")) { equations = false; continue; }
            if (reader.Is("annotation")) Annotation(reader);
            else if (equations) EquationClause(reader, cls);
            else Element(reader, path, cls);
            reader.Expect(";");
        }
        reader.Expect("end");
        var endToken = reader.Peek;
        if (reader.ExpectIdent() != cls.Name)
            throw new ModelicaException($"Parser error: the class {cls.Name} ends with 'end {endToken.Text}'", endToken.Line, endToken.Column);
        return cls;
    }

    private static void Element(TokenReader reader, string path, ModelicaClass cls)
    {
        if (Restrictions.Contains(reader.Peek.Text) || reader.Is("partial"))
        {
            cls.Classes.Add(ClassDefinition(reader, path, cls));
            return;
        }
        var component = new Component();
        while (true)
        {
            var word = reader.Peek.Text;
            if (reader.Peek.Kind != TokenKind.Ident) break;
            if (word is "parameter" or "constant" or "discrete") component.Variability = word;
            else if (word is "input" or "output") component.Direction = word;
            else if (word == "flow") component.Flow = true;
            else if (word != "final") break;
            reader.Next();
        }
        var typeToken = reader.Peek;
        // omc reads all of these. This stub stops with an error at the first one, so a model that
        // extends or imports a class cannot be loaded here.
        if (typeToken.Text is "extends" or "import" or "replaceable" or "redeclare" or "inner" or "outer" or "stream"
            or "initial" or "algorithm" or "function" or "package" or "type" or "expandable" or "encapsulated")
            throw reader.Error($"'{typeToken.Text}' is not in the plain Modelica subset that this omc reads");
        component.TypeName = reader.ExpectName();
        component.Line = typeToken.Line;
        component.Column = typeToken.Column;
        // omc reads array declarations too; in this stub any '[' after the type name, or after a
        // component name further down, ends the parse.
        if (reader.Is("[")) throw reader.Error("arrays are not in the plain Modelica subset that this omc reads");
        while (true)
        {
            var declared = new Component
            {
                TypeName = component.TypeName, Variability = component.Variability, Direction = component.Direction,
                Flow = component.Flow, Line = reader.Peek.Line, Column = reader.Peek.Column, Name = reader.ExpectIdent()
            };
            if (reader.Is("[")) throw reader.Error("arrays are not in the plain Modelica subset that this omc reads");
            declared.Modification = Modification(reader);
            declared.Comment = Comment(reader);
            if (reader.Is("annotation")) Annotation(reader);
            if (cls.Components.Any(c => c.Name == declared.Name))
                throw new ModelicaException($"Duplicate elements: {declared.Name} is declared twice in {cls.Name}", declared.Line, declared.Column);
            cls.Components.Add(declared);
            if (!reader.Accept(",")) break;
        }
    }

    private static Modification Modification(TokenReader reader)
    {
        var modification = new Modification();
        if (reader.Accept("("))
        {
            if (!reader.Is(")"))
            {
                do
                {
                    // The each and final prefixes are read and dropped, so an outer modification
                    // can still replace a final binding here, where omc rejects an attempt to
                    // override a final element.
                    reader.Accept("each");
                    reader.Accept("final");
                    var name = reader.ExpectName();
                    modification.Set(name, Modification(reader));
                } while (reader.Accept(","));
            }
            reader.Expect(")");
        }
        if (reader.Accept("=") || reader.Accept(":="))
            modification.Binding = reader.Expression();
        return modification;
    }

    private static void EquationClause(TokenReader reader, ModelicaClass cls)
    {
        var start = reader.Peek;
        // omc reads if, when and for equations as well as assert, terminate and reinit; in this
        // stub each of them is a parse error.
        if (start.Text is "if" or "when" or "for" or "assert" or "terminate" or "reinit")
            throw reader.Error($"'{start.Text}' equations are not in the plain Modelica subset that this omc reads");
        if (reader.Accept("connect"))
        {
            reader.Expect("(");
            var left = reader.ExpectName();
            reader.Expect(",");
            var right = reader.ExpectName();
            reader.Expect(")");
            cls.Connections.Add(new Connection(left, right, start.Line, start.Column));
        }
        else
        {
            var left = reader.Expression();
            reader.Expect("=");
            cls.Equations.Add(new Equation(left, reader.Expression(), start.Line, start.Column));
        }
        Comment(reader);
        if (reader.Is("annotation")) Annotation(reader);
    }

    private static string Comment(TokenReader reader)
    {
        if (reader.Peek.Kind != TokenKind.String) return null;
        var text = reader.Next().Text;
        while (reader.Is("+") && reader.PeekAt(1).Kind == TokenKind.String)
        {
            reader.Next();
            text += reader.Next().Text;
        }
        return text;
    }

    /// <summary>Annotations (graphics, documentation, experiment) are read over, as they change no instance.</summary>
    private static void Annotation(TokenReader reader)
    {
        reader.Expect("annotation");
        reader.Expect("(");
        for (int depth = 1; depth > 0;)
        {
            if (reader.AtEnd) throw reader.Error("Parser error: unterminated annotation");
            var token = reader.Next();
            if (token.Kind != TokenKind.Symbol) continue;
            if (token.Text is "(" or "{" or "[") depth++;
            else if (token.Text is ")" or "}" or "]") depth--;
        }
    }
}
