using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;
using Xunit;

namespace GARVELIO.MelveRel.PubControl.Tests;

public class DependencyCriteriaTests
{
    [AvaloniaFact]
    public void EmptyCriteriaGetOneRootPerOperationWithCreateOperationLast()
    {
        var vm = new DependencyCriteriaManagerViewModel();
        vm.InitData(new List<callExpressionSpecification>());
        var kinds = vm.TreeModelDataSource.Select(o => o.KindID).ToList();
        Assert.Equal(NodeKind.DependencyCriteria_DC.ToString(), kinds.First());
        Assert.Equal(NodeKind.CreateOperation_DC.ToString(), kinds.Last());
        Assert.Contains(NodeKind.SimpleNavigation_DC.ToString(), kinds);
        Assert.Contains(NodeKind.MetachainNavigation_DC.ToString(), kinds);
        Assert.Contains(NodeKind.ImpliedRelation_DC.ToString(), kinds);
    }

    [AvaloniaFact]
    public void MetachainStepBuildsABlankSequenceExpressionOnThis()
    {
        var vm = new DependencyCriteriaManagerViewModel();
        var calls = new List<callExpressionSpecification>();
        vm.InitData(calls);
        var metachain = vm.CallExpressionDatas.Single(o => o.expression?.xsitype == ExpressionType.SequenceExpressionSpecification);
        Assert.True(metachain.expression.ordered && metachain.expression.unique);
        Assert.Empty(metachain.expression.chain);
        var arg = Assert.Single(metachain.argument);
        Assert.Equal(ArgumentType.UsingExpression, arg.xsitype);
        Assert.Equal("THIS", arg.symbol);
    }
}
