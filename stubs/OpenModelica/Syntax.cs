// Stand-in for the OpenModelica compiler (omc), which this machine lacks: the tokens and expressions
// that Modelica files and .mos scripts share, as the plain subset of a small model uses them.
using System.Globalization;
using System.Text;

namespace OpenModelica.StandIn;

public enum TokenKind { Ident, Number, String, Symbol, End }

public record Token(TokenKind Kind, string Text, int Line, int Column);

/// <summary>A syntax or model error at a place of a file, reported as omc reports its errors.</summary>
public class ModelicaException(string message, int line = 0, int column = 0) : Exception(message)
{
    public int Line { get; } = line;
    public int Column { get; } = column;
}

public static class Lexer
{
    /// <summary>
    /// The element-wise operators .^, .*, ./, .+ and .- are read as single symbols, but no parsing
    /// step accepts them. An expression such as a .* b therefore stops with an unexpected-symbol
    /// parser error, whereas Modelica parses them as ordinary operators.
    /// </summary>
    private static readonly string[] Symbols = { "==", "<=", ">=", "<>", ":=", ".^", ".*", "./", ".+", ".-" };

    public static List<Token> Read(string text)
    {
        var tokens = new List<Token>();
        int i = 0, line = 1, lineStart = 0;
        while (i < text.Length)
        {
            char c = text[i];
            if (c == '\n') { line++; lineStart = ++i; continue; }
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '/' && i + 1 < text.Length && text[i + 1] == '/')
            {
                while (i < text.Length && text[i] != '\n') i++;
                continue;
            }
            if (c == '/' && i + 1 < text.Length && text[i + 1] == '*')
            {
                int close = text.IndexOf("*/", i + 2, StringComparison.Ordinal);
                if (close < 0) throw new ModelicaException("unterminated comment", line, i - lineStart + 1);
                for (int k = i; k < close; k++)
                    if (text[k] == '\n') { line++; lineStart = k + 1; }
                i = close + 2;
                continue;
            }
            int column = i - lineStart + 1;
            if (char.IsLetter(c) || c == '_')
            {
                int start = i;
                while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_')) i++;
                tokens.Add(new Token(TokenKind.Ident, text[start..i], line, column));
            }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
            {
                int start = i;
                while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.')) i++;
                if (i < text.Length && (text[i] == 'e' || text[i] == 'E'))
                {
                    i++;
                    if (i < text.Length && (text[i] == '+' || text[i] == '-')) i++;
                    while (i < text.Length && char.IsDigit(text[i])) i++;
                }
                tokens.Add(new Token(TokenKind.Number, text[start..i], line, column));
            }
            else if (c == '"')
            {
                var value = new StringBuilder();
                i++;
                while (true)
                {
                    if (i >= text.Length) throw new ModelicaException("unterminated string", line, column);
                    char s = text[i++];
                    if (s == '"') break;
                    if (s == '\n') { line++; lineStart = i; }
                    if (s == '\\' && i < text.Length)
                    {
                        char e = text[i++];
                        // Only \n and \t are translated, and any other escaped character is kept
                        // as itself. So "\r" gives the letter r, and the same holds for \a, \b, \f
                        // and \v, all of which Modelica reads as control characters.
                        value.Append(e switch { 'n' => '\n', 't' => '\t', _ => e });
                    }
                    else value.Append(s);
                }
                tokens.Add(new Token(TokenKind.String, value.ToString(), line, column));
            }
            else
            {
                // A single quote becomes a lone symbol, so a Modelica quoted identifier such as 'x
                // y' is not read as one name and fails in an expression.
                string symbol = Symbols.FirstOrDefault(s => string.CompareOrdinal(text, i, s, 0, s.Length) == 0) ?? c.ToString();
                i += symbol.Length;
                tokens.Add(new Token(TokenKind.Symbol, symbol, line, column));
            }
        }
        tokens.Add(new Token(TokenKind.End, "", line, i - lineStart + 1));
        return tokens;
    }
}

public abstract record Expr;
public record NumberExpr(double Value, string Text) : Expr;
public record StringExpr(string Value) : Expr;
public record BoolExpr(bool Value) : Expr;
public record RefExpr(string Name) : Expr;
public record CallExpr(string Name, List<Expr> Args, List<(string Name, Expr Value)> Named) : Expr;
public record UnaryExpr(string Op, Expr Operand) : Expr;
public record BinaryExpr(string Op, Expr Left, Expr Right) : Expr;

/// <summary>
/// Reads tokens one at a time: names, and the expressions of bindings, modifiers, equations and script
/// calls (numbers, strings, true/false, references, calls, arithmetic, comparison, and/or/not).
/// </summary>
public class TokenReader(List<Token> tokens)
{
    private int _position;

    public Token Peek => tokens[_position];
    public Token PeekAt(int ahead) => tokens[Math.Min(_position + ahead, tokens.Count - 1)];
    public Token Next() => tokens[_position == tokens.Count - 1 ? _position : _position++];
    public bool AtEnd => Peek.Kind == TokenKind.End;

    public bool Is(string text) => Peek.Kind is TokenKind.Ident or TokenKind.Symbol && Peek.Text == text;

    public bool Accept(string text)
    {
        if (!Is(text)) return false;
        Next();
        return true;
    }

    public Token Expect(string text)
    {
        if (!Is(text)) throw Error($"Parser error: expected '{text}' but found '{Show(Peek)}'");
        return Next();
    }

    public string ExpectIdent()
    {
        if (Peek.Kind != TokenKind.Ident) throw Error($"Parser error: expected a name but found '{Show(Peek)}'");
        return Next().Text;
    }

    /// <summary>A dotted name, e.g. Modelica.SIunits.Voltage or r.p.v.</summary>
    public string ExpectName()
    {
        var name = ExpectIdent();
        while (Is(".") && PeekAt(1).Kind == TokenKind.Ident)
        {
            Next();
            name += "." + Next().Text;
        }
        return name;
    }

    public ModelicaException Error(string message) => new(message, Peek.Line, Peek.Column);

    private static string Show(Token token) => token.Kind == TokenKind.End ? "end of file" : token.Text;

    public Expr Expression() => Or();

    private Expr Or()
    {
        var left = And();
        while (Accept("or")) left = new BinaryExpr("or", left, And());
        return left;
    }

    private Expr And()
    {
        var left = Not();
        while (Accept("and")) left = new BinaryExpr("and", left, Not());
        return left;
    }

    private Expr Not() => Accept("not") ? new UnaryExpr("not", Not()) : Relation();

    private Expr Relation()
    {
        var left = Sum();
        foreach (var op in new[] { "==", "<>", "<=", ">=", "<", ">" })
            if (Accept(op)) return new BinaryExpr(op, left, Sum());
        return left;
    }

    private Expr Sum()
    {
        Expr left = Is("-") || Is("+") ? new UnaryExpr(Next().Text, Term()) : Term();
        while (Is("+") || Is("-")) left = new BinaryExpr(Next().Text, left, Term());
        return left;
    }

    private Expr Term()
    {
        var left = Power();
        while (Is("*") || Is("/")) left = new BinaryExpr(Next().Text, left, Power());
        return left;
    }

    private Expr Power()
    {
        var left = Primary();
        return Accept("^") ? new BinaryExpr("^", left, Primary()) : left;
    }

    private Expr Primary()
    {
        var token = Peek;
        switch (token.Kind)
        {
            case TokenKind.Number:
                Next();
                return new NumberExpr(double.Parse(token.Text, CultureInfo.InvariantCulture), token.Text);
            case TokenKind.String:
                Next();
                return new StringExpr(token.Text);
            case TokenKind.Ident when token.Text is "true" or "false":
                Next();
                return new BoolExpr(token.Text == "true");
            case TokenKind.Ident when token.Text is "if" or "for" or "end" or "equation" or "algorithm":
                throw Error($"'{token.Text}' expressions are not in the plain Modelica subset that this omc reads");
            case TokenKind.Ident:
                var name = ExpectName();
                if (!Accept("(")) return new RefExpr(name);
                var call = new CallExpr(name, new List<Expr>(), new List<(string, Expr)>());
                if (!Accept(")"))
                {
                    do
                    {
                        if (Peek.Kind == TokenKind.Ident && PeekAt(1).Text == "=" && PeekAt(1).Kind == TokenKind.Symbol)
                        {
                            var argName = Next().Text;
                            Next();
                            call.Named.Add((argName, Expression()));
                        }
                        else call.Args.Add(Expression());
                    } while (Accept(","));
                    Expect(")");
                }
                return call;
            case TokenKind.Symbol when token.Text == "(":
                Next();
                var inner = Expression();
                Expect(")");
                return inner;
            default:
                throw Error($"Parser error: unexpected '{Show(token)}' in an expression" +
                            (token.Text is "{" or "[" ? " (arrays are not in the plain Modelica subset that this omc reads)" : ""));
        }
    }

    /// <summary>The expression written back as Modelica text, e.g. for a modifier's value.</summary>
    public static string Text(Expr expr) => expr switch
    {
        NumberExpr n => n.Text,
        StringExpr s => "\"" + s.Value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"",
        BoolExpr b => b.Value ? "true" : "false",
        RefExpr r => r.Name,
        CallExpr c => c.Name + "(" + string.Join(", ", c.Args.Select(Text).Concat(c.Named.Select(a => a.Name + " = " + Text(a.Value)))) + ")",
        UnaryExpr { Op: "not" } u => "not " + Text(u.Operand),
        UnaryExpr u => u.Op + Text(u.Operand),
        BinaryExpr b => (b.Left is BinaryExpr ? "(" + Text(b.Left) + ")" : Text(b.Left)) + " " + b.Op + " " +
                        (b.Right is BinaryExpr ? "(" + Text(b.Right) + ")" : Text(b.Right)),
        _ => ""
    };
}
