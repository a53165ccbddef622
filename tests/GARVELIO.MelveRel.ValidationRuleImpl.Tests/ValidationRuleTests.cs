using System.Reflection;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.ValidationRuleImpl.Tests;

public class ValidationRuleTests
{
    [Fact]
    public void Missing_requirement_stereotype_flags_a_non_requirement_owned_by_a_requirement()
    {
        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        var schema = new SchemaModelItem();
        foreach (var name in new[] { "Element", "Package", "Requirement", "Class" })
            schema.SchemaDatas.Add(new SchemaDataItem { Id = "s-" + name, Name = name, Properties = new() });
        foreach (var name in new[] { "Requirement", "Class" })
            schema.SchemaRelations.Add(new SchemaRelationItem { Id = "g-" + name, SourceId = "s-" + name, TargetId = "s-Element", RelationType = "Generalization" });
        work.ChangeSchema(schema);
        work.ChangeCustomization(new CustomizationMode());
        work.ChangeDiagram(new DiagramMode());
        var rule = new ValidationRule
        {
            Abbreviation = "MRS",
            ConstraintElements = new[] { "s-Element" },
            Implementation = typeof(Missingrequirementstereotype).FullName
        };
        var suite = new ValidationSuite { Id = "suite" };
        suite.ValidationRules.Add(rule);
        var mode = new ValidationMode();
        mode.ValidationSuites.Add(suite);
        work.ChangeValidationMode(mode);
        // The application fills its lookups and loads the rule implementations here.
        typeof(CurrentService).GetMethod("InitCache", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(work, null);

        var bm = new BusinessModel { Id = "pkg", SchemaId = "s-Package" };
        var project = new ProjectInstance { ProjectService = new ProjectServiceNode { Key = "p" } };
        project.ProjectBusiness[bm.Id] = bm;
        work.ChangeProject(project);
        var req = new DataItem { Id = "req", OwnerId = "pkg", SchemaId = "s-Requirement" };
        bm.DataModels[req.Id] = req;

        var failed = new List<ValidationResult>();
        var passed = new List<ValidationResult>();
        SingleApp.ValidationResultsAction = (f, s) => { failed.AddRange(f); passed.AddRange(s); };
        try
        {
            work.AddNew("pkg", new DataItem { Id = "sub", OwnerId = "req", SchemaId = "s-Requirement" });
            work.AddNew("pkg", new DataItem { Id = "cls", OwnerId = "req", SchemaId = "s-Class" });
        }
        finally
        {
            SingleApp.ValidationResultsAction = null;
        }

        var bad = Assert.Single(failed);
        Assert.Equal(("cls", rule.Id, "MRS"), (bad.Element, bad.RuleId, bad.Abbreviation));
        Assert.Contains(passed, r => r.Element == "sub");
        Assert.Contains(passed, r => r.Element == "req");
    }
}
