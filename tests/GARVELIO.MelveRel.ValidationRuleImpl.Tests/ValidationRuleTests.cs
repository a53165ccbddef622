/*
 * Runs validation rule classes through the shared application work object. Setup replaces the
 * work's schema, modes and project. It builds four fixed kinds plus any extra kinds, a validation
 * mode whose only suite holds the rule under test, and a business model "pkg". It then calls the
 * non-public InitCache by reflection before the project is set. AddAll then temporarily hooks the
 * static SingleApp.ValidationResultsAction, adds each item through AddNew and keeps only the
 * results carrying the rule's id. Setup must come before AddAll in each test, since both act on
 * the one shared work object that every test overwrites.
 */
using System.Reflection;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.ValidationRuleImpl.Tests;

/// <summary>
/// Rules are run the way the application runs them: a validation suite names the rule class,
/// CurrentService.InitCache loads it from this assembly, and adding an item validates it.
/// </summary>
public class ValidationRuleTests
{
    /// <summary>Kinds beyond the four every test has can be named, each with the id "s-" + name.</summary>
    private static (CurrentService work, BusinessModel pkg, ValidationRule rule) Setup(Type ruleType, params string[] kinds)
    {
        // The same work object serves every test; Setup overwrites its schema, modes and project
        // each time, so no test can rely on what another left behind.
        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        var schema = new SchemaModelItem();
        foreach (var name in new[] { "Element", "Package", "Requirement", "Class" }.Concat(kinds))
            schema.SchemaDatas.Add(new SchemaDataItem { Id = "s-" + name, Name = name, Properties = new() });
        // Index 3 is Class, the last of the four fixed kinds, and extra kinds are appended after
        // it, so the index stays stable. Its properties get the ids p-startDate, p-endDate and
        // p-lower, which the date and multiplicity tests put in DataProperty.SchemaId.
        schema.SchemaDatas[3].Properties.AddRange(new[] { "startDate", "endDate", "lower" }.Select(n => new SchemaPropertyItem { Id = "p-" + n, Name = n }));
        // Requirement and Class both generalize Element; the rule is constrained to s-Element, and
        // the tests expect results for items of both kinds.
        foreach (var name in new[] { "Requirement", "Class" })
            schema.SchemaRelations.Add(new SchemaRelationItem { Id = "g-" + name, SourceId = "s-" + name, TargetId = "s-Element", RelationType = "Generalization" });
        work.ChangeSchema(schema);
        work.ChangeCustomization(new CustomizationMode());
        work.ChangeDiagram(new DiagramMode());
        // Abbreviation is the rule class's short name, which the first test reads back from a
        // failed result; the rule's Id is left as constructed, and AddAll filters by it.
        var rule = new ValidationRule { Abbreviation = ruleType.Name, ConstraintElements = new[] { "s-Element" }, Implementation = ruleType.FullName };
        var suite = new ValidationSuite { Id = "suite-" + ruleType.Name };
        suite.ValidationRules.Add(rule);
        var mode = new ValidationMode();
        mode.ValidationSuites.Add(suite);
        work.ChangeValidationMode(mode);
        // The application fills its lookups and loads the rule implementations here (internal).
        typeof(CurrentService).GetMethod("InitCache", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(work, null);

        // Every item uses the id "pkg" as OwnerId, and AddAll adds under it. Tests also put
        // existing items straight into its DataModels, so those items are not validated when
        // stored.
        var bm = new BusinessModel { Id = "pkg", SchemaId = "s-Package" };
        var project = new ProjectInstance { ProjectService = new ProjectServiceNode { Key = "p" } };
        project.ProjectBusiness[bm.Id] = bm;
        work.ChangeProject(project);
        return (work, bm, rule);
    }

    /// <summary>Adds the items one by one and collects the results of the given rule.</summary>
    private static (List<ValidationResult> failed, List<ValidationResult> passed) AddAll(CurrentService work, ValidationRule rule, params DataItem[] items)
    {
        var failed = new List<ValidationResult>();
        var passed = new List<ValidationResult>();
        // The callback gets the failed and passed results of all rules after each added item; the
        // lists collect results across all items.
        SingleApp.ValidationResultsAction = (f, s) => { failed.AddRange(f); passed.AddRange(s); };
        try
        {
            foreach (var item in items) work.AddNew("pkg", item);
        }
        finally
        {
            // Cleared in finally so that a throwing AddNew cannot leave the static callback
            // writing into these lists during later tests.
            SingleApp.ValidationResultsAction = null;
        }
        // Results from any other loaded rule are dropped by matching RuleId.
        return (failed.FindAll(r => r.RuleId == rule.Id), passed.FindAll(r => r.RuleId == rule.Id));
    }

    /// <summary>
    /// req is never added, yet a passed result for it is expected, so adding an owned item also
    /// reports a result for its owner.
    /// </summary>
    [Fact]
    public void Missing_requirement_stereotype_flags_a_non_requirement_owned_by_a_requirement()
    {
        var (work, bm, rule) = Setup(typeof(Missingrequirementstereotype));
        bm.DataModels["req"] = new DataItem { Id = "req", OwnerId = "pkg", SchemaId = "s-Requirement" };

        var (failed, passed) = AddAll(work, rule,
            new DataItem { Id = "sub", OwnerId = "req", SchemaId = "s-Requirement" },
            new DataItem { Id = "cls", OwnerId = "req", SchemaId = "s-Class" });

        // A Requirement owned by a Requirement passes, while a Class under it is the single
        // failure.
        var bad = Assert.Single(failed);
        Assert.Equal(("cls", nameof(Missingrequirementstereotype)), (bad.Element, bad.Abbreviation));
        Assert.Contains(passed, r => r.Element == "sub");
        Assert.Contains(passed, r => r.Element == "req");
    }

    [Fact]
    public void Start_end_dates_flag_an_end_before_the_start_and_pass_equal_dates()
    {
        var (work, _, rule) = Setup(typeof(StartEnddates));
        DataItem Dated(string id, string start, string end)
        {
            var d = new DataItem { Id = id, OwnerId = "pkg", SchemaId = "s-Class" };
            d.DataProperties.Add(new DataProperty { Id = id + "-s", OwnerId = id, SchemaId = "p-startDate", Value = start });
            d.DataProperties.Add(new DataProperty { Id = id + "-e", OwnerId = id, SchemaId = "p-endDate", Value = end });
            return d;
        }

        // late ends one day before it starts, same has equal dates, and undated has neither
        // property; only late should fail, so missing dates count as passing.
        var (failed, passed) = AddAll(work, rule,
            Dated("late", "2024-05-02", "2024-05-01"),
            Dated("same", "2024-05-01", "2024-05-01"),
            new DataItem { Id = "undated", OwnerId = "pkg", SchemaId = "s-Class" });

        Assert.Equal(new[] { "late" }, failed.Select(r => r.Element));
        // Sorted because the order in which results arrive across items is not part of the
        // contract.
        Assert.Equal(new[] { "same", "undated" }, passed.Select(r => r.Element).OrderBy(e => e));
    }

    [Fact]
    public void Design_constraint_fails_only_when_satisfied_by_an_element_that_is_no_block()
    {
        // The extra kinds get the ids s-Satisfy, s-Trace and s-Block. No item uses s-Block, so the
        // satisfying element src is a Class and not a block.
        var (work, bm, rule) = Setup(typeof(DesignConstraintsatisfiedbyaninvalidelement), "Satisfy", "Trace", "Block");
        bm.DataModels["src"] = new DataItem { Id = "src", OwnerId = "pkg", SchemaId = "s-Class" };
        // Both relations start at src and are stored before their targets exist; their TargetIds
        // name the requirements added below.
        bm.DataModels["trace"] = new DataItem { Id = "trace", OwnerId = "pkg", SchemaId = "s-Trace", SourceId = "src", TargetId = "traced" };
        bm.DataModels["satisfy"] = new DataItem { Id = "satisfy", OwnerId = "pkg", SchemaId = "s-Satisfy", SourceId = "src", TargetId = "satisfied" };

        var (failed, passed) = AddAll(work, rule,
            new DataItem { Id = "traced", OwnerId = "pkg", SchemaId = "s-Requirement" },
            new DataItem { Id = "satisfied", OwnerId = "pkg", SchemaId = "s-Requirement" });

        // satisfied fails because a non-block satisfies it; traced passes because a Trace link
        // does not bring it under the rule.
        Assert.Equal(new[] { "satisfied" }, failed.Select(r => r.Element));
        Assert.Contains(passed, r => r.Element == "traced");
    }

    [Fact]
    public void Property_that_is_not_optional_fails_with_a_lower_multiplicity_of_zero()
    {
        var (work, _, rule) = Setup(typeof(InvalidNoOptionallowermultiplicity));
        DataItem WithLower(string id, string lower)
        {
            var d = new DataItem { Id = id, OwnerId = "pkg", SchemaId = "s-Class" };
            d.DataProperties.Add(new DataProperty { Id = id + "-l", OwnerId = id, SchemaId = "p-lower", Value = lower });
            return d;
        }

        // The lower value is stored as text; "0" is expected to fail and "1" to pass.
        var (failed, passed) = AddAll(work, rule, WithLower("zero", "0"), WithLower("one", "1"));

        Assert.Equal(new[] { "zero" }, failed.Select(r => r.Element));
        Assert.Contains(passed, r => r.Element == "one");
    }

    [Fact]
    public void Port_rule_checks_only_triggers_that_carry_the_nested_port_stereotype()
    {
        // The extra kinds give the ids s-TriggerOnNestedPort and s-Other, which the items below
        // carry as their applied stereotype.
        var (work, _, rule) = Setup(typeof(InvalidportsinthePort), "TriggerOnNestedPort", "Other");
        DataItem Stereotyped(string id, string stereotypeId)
        {
            var d = new DataItem { Id = id, OwnerId = "pkg", SchemaId = "s-Class" };
            // The applied stereotypes' ids, kept in the element's metatype property.
            d.DataProperties.Add(new DataProperty { Id = id + "-m", OwnerId = id, SchemaId = "681aa9f0-1d88-485e-a7d8-2b6d52e82519", Value = stereotypeId });
            return d;
        }

        // Neither names a port: that fails the rule only where it applies.
        var (failed, passed) = AddAll(work, rule, Stereotyped("nested", "s-TriggerOnNestedPort"), Stereotyped("other", "s-Other"));

        // other is still reported as passed, so an element outside the rule's scope counts as a
        // pass and is not skipped.
        Assert.Equal(new[] { "nested" }, failed.Select(r => r.Element));
        Assert.Contains(passed, r => r.Element == "other");
    }
}
