using System.Reflection;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using Xunit;

// BusinessCommandService, WholeCommandService and GlobalInterfaceController are process-wide singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GARVELIO.MelveRel.Command.Tests;

/// <summary>A step that writes what it did into a shared log.</summary>
internal sealed class Step : LogicCommand
{
    private readonly List<string> _log;
    public Step(string text, List<string> log) : base(text) { description = text; _log = log; }
    public override void Execute() => _log.Add("do " + Name);
    public override void Revert() => _log.Add("undo " + Name);
}

/// <summary>A data-level step (not a LogicCommand) that logs too.</summary>
internal sealed class DataStep : BusinessCommand
{
    private readonly List<string> _log;
    public DataStep(string text, List<string> log) : base(text) { description = text; _log = log; }
    public override void Execute() => _log.Add("do " + Name);
    public override void Revert() => _log.Add("undo " + Name);
}

/// <summary>Any view interface, recording each call as "Method(arg,arg)".</summary>
public class Recorder<T> : DispatchProxy where T : class
{
    public List<string> Calls { get; } = new();

    /// <summary>Returned by every call whose return type it fits.</summary>
    public object Result { get; set; }

    public static (T proxy, Recorder<T> recorder) Create()
    {
        var proxy = DispatchProxy.Create<T, Recorder<T>>();
        return (proxy, (Recorder<T>)(object)proxy);
    }

    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        Calls.Add($"{targetMethod.Name}({string.Join(",", args ?? Array.Empty<object>())})");
        if (Result != null && targetMethod.ReturnType.IsInstanceOfType(Result)) return Result;
        return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void)
            ? Activator.CreateInstance(targetMethod.ReturnType) : null;
    }
}
