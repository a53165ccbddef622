/*
 * Draws one random value for a scheduling step's solution parameter and stores it in the shared
 * data center under the step's instance key. The parameter kind selects normal or uniform
 * sampling, with its settings read from the parameter's Mark dictionary. A null parameter, or any
 * other kind, writes nothing.
 */
using MelveRel.Engine.CalculateEngine.Calculates.StatisticsAnalysis;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.DC;
using MelveRel.Engine.SchedulingEngine.Models;

namespace MelveRel.Engine.CalculateEngine;

public class RandomNumStep : IStep {
    private readonly Random _random = new();
    public string InstanceKey { get; set; }
    public string Key { get; set; }
    public SolutionParameter Parameter { get; set; }

    public void Execute(object? obj = null) {
        // 读取Parameter对于的入参
        if (Parameter is not null) {
            if (Parameter.ParameterKind == (int)ModelParameterKind.Normal) {
                // 默认正态分布
                var mean = 0d;
                var distributionta = 1d;
                // A missing key or an unparsable value keeps the default, so an empty Mark gives
                // mean 0 and second argument 1.
                if (Parameter.Mark.TryGetValue("mean", out var valueObj) && double.TryParse(valueObj.ToString(), out var value)) {
                    mean = value;
                }
                if (Parameter.Mark.TryGetValue("standardDeviation", out valueObj) && double.TryParse(valueObj.ToString(), out value)) {
                    // The deviation is squared, so the second argument is a variance: a deviation
                    // of 3 passes 9.
                    distributionta = value * value;
                }
                DataCenter.Instance.UpdateDataByParameterId(InstanceKey, Parameter.DataId, Parameter.ActionScope, RandomNumService.Instance().NextNormal(mean, distributionta));
            }
            else if (Parameter.ParameterKind == (int)ModelParameterKind.Region) {
                var min = 0d;
                var max = 1d;
                // The same parsing rule applies here; without either key the bounds stay 0 and 1.
                if (Parameter.Mark.TryGetValue("min", out var valueObj) && double.TryParse(valueObj.ToString(), out var value)) {
                    min = value;
                }
                if (Parameter.Mark.TryGetValue("max", out valueObj) && double.TryParse(valueObj.ToString(), out value)) {
                    max = value;
                }
                DataCenter.Instance.UpdateDataByParameterId(InstanceKey, Parameter.DataId, Parameter.ActionScope, RandomNumService.Instance().NextUniform(min, max));
            }
        }
    }
}
