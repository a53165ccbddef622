/*
 * Tests how UcImpliedRelationEditViewModel reads a stored implied-relation call back into its
 * fields. StoredRule builds a call with a Look argument on THIS, two lambda arguments and a bool.
 * The view model takes the target from the lambda whose body has one value, the direction from
 * that lambda's expression and the operation name from the call's name tag. With no rule it makes
 * an empty expression that still has a style.
 */
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;
using Xunit;

namespace GARVELIO.MelveRel.PubControl.Tests;

public class ImpliedRelationTests
{
    // A stored implied relation: the name-match lambda (one body value) names the target, and the
    // generalization lambda (two body values) is skipped when the target is read back.
    private static callExpressionSpecification StoredRule(Expression_ nameMatch, DirectionType direction)
    {
        // The direction is set on the name-match expression, and that is where it is read back
        // from.
        nameMatch.direction = direction;
        callExpressionSpecification Body(string name, Expression_ e) => new()
        {
            taggedValues = new TaggedValues { entry = new List<Entry> { new() { key = "name", value = name } } },
            expression = e,
        };
        return new callExpressionSpecification
        {
            expression = new Expression_(),
            taggedValues = new TaggedValues { entry = new List<Entry> { new() { key = "name", value = "Block(Implied)" } } },
            argument = new List<Argument>
            {
                new() { xsitype = ArgumentType.Look, symbol = "THIS" },
                new() { xsitype = ArgumentType.Lambda, body = new unionExpressionSpecification { value = new() { Body("Block", nameMatch) } } },
                new() { xsitype = ArgumentType.Lambda, body = new unionExpressionSpecification { value = new() { Body("x", new Expression_()), Body("y", new Expression_()) } } },
                new() { xsitype = ArgumentType.ValueBool, value = false },
            },
        };
    }

    [Fact]
    public void LoadingAStoredRuleShowsItsTargetDirectionAndName()
    {
        var vm = new UcImpliedRelationEditViewModel();
        vm.InitData(StoredRule(new Expression_ { metaclass = "Block" }, DirectionType.target));
        Assert.Equal("Block", vm.SelectedCriteriaData);
        // DirectionType.target is shown as "目标到源"; the rule sets no line style, and it shows as
        // "实线".
        Assert.Equal("目标到源", vm.SelectedDirectData);
        Assert.Equal("Block(Implied)", vm.OperationName);
        Assert.Equal("实线", vm.LineStyleName);
    }

    [Fact]
    public void AStereotypeIdTargetIsShownByItsNameTagWithoutSpaces()
    {
        var vm = new UcImpliedRelationEditViewModel();
        var rule = StoredRule(new Expression_ { stereotype = Guid.NewGuid().ToString() }, DirectionType.both);
        // When the expression holds a stereotype id, the shown target comes from the name tag of
        // the one-value lambda's body, and "Value Type" loses its space.
        rule.argument[1].body.value[0].taggedValues.entry[0].value = "Value Type";
        vm.InitData(rule);
        Assert.Equal("ValueType", vm.SelectedCriteriaData);
        Assert.Equal("双向", vm.SelectedDirectData);
    }

    [Fact]
    public void NoRuleGivesAnEmptyExpressionWithADefaultStyle()
    {
        var vm = new UcImpliedRelationEditViewModel();
        vm.InitData(null);
        Assert.NotNull(vm.ImpliedRelationData);
        Assert.NotNull(vm.ImpliedRelationData.DataStyle);
        Assert.Null(vm.SelectedCriteriaData);
    }
}
