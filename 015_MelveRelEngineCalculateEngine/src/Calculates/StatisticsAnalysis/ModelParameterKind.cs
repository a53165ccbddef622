namespace MelveRel.Engine.CalculateEngine.Calculates.StatisticsAnalysis
{
    /// <summary>
    /// Kind of value a model parameter takes (SolutionParameter.ParameterKind). Normal and Region
    /// draw a random value on every run: from a normal distribution ("mean",
    /// "standardDeviation" in the parameter's Mark) or uniformly from a range ("min", "max").
    /// </summary>
    public enum ModelParameterKind
    {
        /// <summary>A value calculated or assigned in the model.</summary>
        Value = 0,
        /// <summary>A given constant, not followed further along bindings.</summary>
        Constant = 1,
        Normal = 2,
        Region = 3
    }
}
