// Stand-in for the OpenModelica compiler (omc), which this machine lacks. It is started as omc is
// started (`omc --version`, `omc script.mos`) and runs the .mos scripts that 046's
// OpenModelicaController writes: echo, print, loadFile, parseFile, cd, getModelInstance, simulate,
// readSimulationResultVars and getErrorString, printing each result as omc prints it. Errors are kept
// and handed out by getErrorString as omc hands them out. It solves no equations (see Instance.cs).
using System.Globalization;
using System.Text;

namespace OpenModelica.StandIn;

public record TypeName(string Name);

/// <summary>A record value (simulate's SimulationResult), printed as omc prints records.</summary>
public record RecordText(string Text);

public static class Program
{
    public const string Version = "OpenModelica stand-in 1.0 (stubs/OpenModelica: plain Modelica subset, solves no equations)";

    public static int Main(string[] args)
    {
        if (args.Contains("--version"))
        {
            Console.WriteLine(Version);
            return 0;
        }
        // omc also flattens .mo files named on its command line and heeds its other flags. This
        // stub takes only the first argument that does not start with a dash, as a .mos script,
        // and ignores every other argument except --version.
        var script = args.FirstOrDefault(a => !a.StartsWith('-'));
        if (script == null || !script.EndsWith(".mos", StringComparison.OrdinalIgnoreCase))
        {
            Console.Error.WriteLine("Error: this omc runs .mos scripts only: omc [--version] script.mos");
            return 1;
        }
        if (!File.Exists(script))
        {
            Console.Error.WriteLine($"Error: No such file: {script}");
            return 1;
        }
        try
        {
            new Session().Run(File.ReadAllText(script), Console.Out);
            return 0;
        }
        catch (ModelicaException ex)
        {
            Console.Out.WriteLine($"[{script}:{ex.Line}:{ex.Column}-{ex.Line}:{ex.Column}:writable] Error: {ex.Message}");
            return 1;
        }
    }
}

/// <summary>One run of omc: its loaded classes, its echo setting and its error messages.</summary>
public class Session
{
    private readonly List<ModelicaClass> _loaded = new();
    private readonly StringBuilder _errors = new();
    private bool _echo = true;

    public void Run(string script, TextWriter output)
    {
        var reader = new TokenReader(Lexer.Read(script));
        while (!reader.AtEnd)
        {
            if (reader.Accept(";")) continue;
            var statement = reader.Expression();
            reader.Expect(";");
            var result = statement is CallExpr call ? Call(call, output) : Argument(statement);
            if (_echo && result != null) output.WriteLine(Format(result));
        }
        output.Flush();
    }

    private void Error(string message, string file = null, int line = 0, int column = 0)
    {
        _errors.Append(file == null ? "" : $"[{file}:{line}:{column}-{line}:{column}:writable] ");
        _errors.Append("Error: ").Append(message).Append('\n');
    }

    private object Call(CallExpr call, TextWriter output)
    {
        var args = call.Args.Select(Argument).ToList();
        var named = call.Named.ToDictionary(a => a.Name, a => Argument(a.Value));
        switch (call.Name)
        {
            case "echo":
                _echo = args.FirstOrDefault() is true;
                return true;
            case "print":
                output.Write(args.FirstOrDefault() as string);
                return null;
            case "getErrorString":
                var text = _errors.ToString();
                _errors.Clear();
                return text;
            case "cd":
                if (args.FirstOrDefault() is string directory)
                {
                    if (!Directory.Exists(directory))
                    {
                        Error($"The given directory does not exist: {directory}");
                        return "";
                    }
                    Directory.SetCurrentDirectory(directory);
                }
                return Directory.GetCurrentDirectory().Replace('\\', '/');
            case "loadFile":
                var classes = Parse(args.FirstOrDefault() as string);
                if (classes == null) return false;
                _loaded.RemoveAll(c => classes.Any(n => n.Name == c.Name));
                _loaded.AddRange(classes);
                return true;
            case "parseFile":
                return (Parse(args.FirstOrDefault() as string) ?? new List<ModelicaClass>()).Select(c => new TypeName(c.Name)).ToArray();
            case "getModelInstance":
                var modelClass = Class(args.FirstOrDefault());
                return modelClass == null ? "" : Instantiate(modelClass, i => i.ModelInstanceJson(modelClass)) ?? "";
            case "simulate":
                return Simulate(args, named);
            case "readSimulationResultVars":
                return ResultVariables(args.FirstOrDefault() as string);
            default:
                Error($"Class {call.Name} not found in scope <global scope> (looking for a function or record).");
                return null;
        }
    }

    private object Argument(Expr expr) => expr switch
    {
        StringExpr s => s.Value,
        NumberExpr n => n.Value,
        BoolExpr b => b.Value,
        UnaryExpr { Op: "-", Operand: NumberExpr n } => -n.Value,
        RefExpr r => new TypeName(r.Name),
        CallExpr c => Call(c, TextWriter.Null),
        _ => null
    };

    private List<ModelicaClass> Parse(string path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            Error($"Failed to open file {path}.");
            return null;
        }
        try
        {
            return ModelicaFile.Parse(path);
        }
        catch (ModelicaException ex)
        {
            Error(ex.Message, path, ex.Line, ex.Column);
            return null;
        }
    }

    private ModelicaClass Class(object argument)
    {
        var name = (argument as TypeName)?.Name ?? argument as string ?? "";
        var found = new Instance(_loaded).Find(name);
        if (found == null) Error($"Class {name} not found in scope <top>.");
        return found;
    }

    private T Instantiate<T>(ModelicaClass cls, Func<Instance, T> work) where T : class
    {
        try
        {
            return work(new Instance(_loaded));
        }
        catch (ModelicaException ex)
        {
            Error(ex.Message, ex.Line > 0 ? cls.File : null, ex.Line, ex.Column);
            return null;
        }
    }

    /// <summary>
    /// simulate(Class, startTime, stopTime, numberOfIntervals, outputFormat="csv", simflags, fileNamePrefix):
    /// writes &lt;prefix&gt;_res.csv into the current directory (see cd) and answers omc's SimulationResult record.
    /// </summary>
    private RecordText Simulate(List<object> args, Dictionary<string, object> named)
    {
        var cls = Class(args.FirstOrDefault());
        double start = named.GetValueOrDefault("startTime") as double? ?? 0.0;
        double stop = named.GetValueOrDefault("stopTime") as double? ?? 1.0;
        int intervals = (int)(named.GetValueOrDefault("numberOfIntervals") as double? ?? 500);
        var format = named.GetValueOrDefault("outputFormat") as string ?? "mat";
        var simflags = named.GetValueOrDefault("simflags") as string ?? "";
        var options = string.Format(CultureInfo.InvariantCulture,
            "startTime = {0}, stopTime = {1}, numberOfIntervals = {2}, outputFormat = '{3}', simflags = '{4}'", start, stop, intervals, format, simflags);
        RecordText Result(string file, string messages) => new(
            $"record SimulationResult\n    resultFile = \"{file}\",\n    simulationOptions = \"{options}\",\n    messages = \"{messages}\"\nend SimulationResult;");

        if (cls == null) return Result("", "Failed to build model: " + (args.FirstOrDefault() as TypeName)?.Name);
        // mat is omc's default result format and omc writes it, but this stub fails the run unless
        // outputFormat = "csv" is passed.
        if (format != "csv")
        {
            Error($"outputFormat \"{format}\": this omc writes csv results only.");
            return Result("", "Failed to build model: " + cls.FullName);
        }
        if (intervals < 1 || stop < start)
        {
            Error("simulate: the time grid needs stopTime >= startTime and numberOfIntervals >= 1.");
            return Result("", "Failed to build model: " + cls.FullName);
        }
        var overrides = new Dictionary<string, string>();
        // Only -override= flags are read here. omc hands simflags to the simulation executable,
        // which knows many more flags, whereas in this stub any other flag fails the run.
        foreach (var flag in simflags.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            if (!flag.StartsWith("-override="))
            {
                Error($"simflags: {flag} is not known to this omc (it reads -override=name=value,...).");
                return Result("", "Failed to build model: " + cls.FullName);
            }
            foreach (var pair in flag["-override=".Length..].Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0) overrides[pair[..eq].Trim()] = pair[(eq + 1)..].Trim();
            }
        }
        var instance = new Instance(_loaded);
        var columns = Instantiate(cls, _ => instance.Flatten(cls, overrides));
        if (columns == null) return Result("", "Failed to build model: " + cls.FullName);

        var prefix = named.GetValueOrDefault("fileNamePrefix") as string ?? cls.FullName;
        var file = Path.Combine(Directory.GetCurrentDirectory(), prefix + "_res.csv").Replace('\\', '/');
        var csv = new StringBuilder();
        csv.AppendLine(string.Join(",", new[] { "time" }.Concat(columns.Select(c => c.Name)).Select(n => "\"" + n + "\"")));
        var values = columns.Select(c => c.Value switch
        {
            bool b => b ? "1" : "0",
            double d => d.ToString("R", CultureInfo.InvariantCulture),
            _ => "0"
        }).ToList();
        for (int i = 0; i <= intervals; i++)
        {
            double time = start + (stop - start) * i / intervals;
            csv.Append(time.ToString("R", CultureInfo.InvariantCulture));
            foreach (var value in values) csv.Append(',').Append(value);
            csv.Append('\n');
        }
        File.WriteAllText(file, csv.ToString());
        return Result(file, string.Concat(instance.Warnings.Select(w => w + "\n")) + "The simulation finished successfully (this omc solves no equations: each variable holds its start value).\n");
    }

    /// <summary>The variable names of a result file: the columns of its header.</summary>
    private string[] ResultVariables(string path)
    {
        // omc also reads .mat and .plt results; this stub only splits the first line of the file
        // at commas, so whatever file is named is read as if it were CSV.
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            Error($"Failed to open simulation result {path}.");
            return Array.Empty<string>();
        }
        var header = File.ReadLines(path).FirstOrDefault() ?? "";
        return header.Split(',').Select(n => n.Trim().Trim('"')).Where(n => n.Length > 0).ToArray();
    }

    private static string Format(object value) => value switch
    {
        bool b => b ? "true" : "false",
        double d => d.ToString("R", CultureInfo.InvariantCulture),
        string s => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"",
        TypeName t => t.Name,
        RecordText r => r.Text,
        TypeName[] names => "{" + string.Join(",", names.Select(n => n.Name)) + "}",
        string[] texts => "{" + string.Join(",", texts.Select(Format)) + "}",
        _ => value.ToString()
    };
}
