using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend.Tests;
using Xunit;

namespace GARVELIO.MelveRel.DataService.Tests;

[Collection("Singletons")]
public class ElementNumberingTests
{
    [Fact]
    public void Requirements_are_numbered_by_owner_path_or_prefix_and_never_reuse_an_id()
    {
        ModelFixture.Schemas(("enr.AbstractRequirement", "AbstractRequirement", new string[0]), ("enr.Package", "Package", new string[0]), ("enr.Stereotype", "Stereotype", new string[0]));
        var business = ModelFixture.Load(
            ModelFixture.Item("st", "enr.Stereotype", "NumberOwner"),
            ModelFixture.Item("pkg", "enr.Package", "Pkg"),
            // A NumberOwner package with its own rule: consecutive numbers after the prefix "REQ-".
            ModelFixture.Item("own", "enr.Package", "Owner", "business", ("Applied Stereotype", "st"),
                ("customNumberingData", "{\"Separator\":\"\",\"Prefix\":\"REQ-\",\"NumberingScheme\":0}")),
            ModelFixture.Item("q", "enr.Package", "Sub", "own"),
            ModelFixture.Item("q1", "enr.AbstractRequirement", "Q1", "q", ("id", "REQ-4")),
            ModelFixture.Item("r1", "enr.AbstractRequirement", "R1", "pkg", ("id", "1")),
            ModelFixture.Item("r2", "enr.AbstractRequirement", "R2", "pkg", ("id", "2")),
            ModelFixture.Item("r21", "enr.AbstractRequirement", "R21", "r2", ("id", "2.1")),
            // Elsewhere already holding the id the owner-path rule would give next under r2.
            ModelFixture.Item("x", "enr.AbstractRequirement", "X", "pkg", ("id", "2.2")));
        // Schema lookups visit the business model itself too, which a project always types.
        business.SchemaId = ModelFixture.Customization("enr.Package");

        // Default rule: under a requirement, the owner's id + "." + next child number.
        Assert.Equal("2.3", ElementNumberingService.Instance().GetUniqueNumber("r2"));
        // Under a package: prefix (empty) + next child number.
        Assert.Equal("3", ElementNumberingService.Instance().GetUniqueNumber("pkg"));
        // The nearest NumberOwner above decides the rule.
        Assert.Equal("REQ-5", ElementNumberingService.Instance().GetUniqueNumber("q"));
        Assert.True(ElementNumberingService.Instance().IsExistSameID("2.1", null));
    }

    [Fact]
    public void A_rule_survives_its_json_round_trip()
    {
        var service = ElementNumberingService.Instance();
        var rule = service.DeserializeToRuleData(service.SerializeToJson(new NumberingRule("-", "REQ", NumberingScheme.OwnerPath)));

        Assert.Equal(("-", "REQ", NumberingScheme.OwnerPath), (rule.Separator, rule.Prefix, rule.NumberingScheme));
        Assert.Null(service.DeserializeToRuleData(""));
    }
}
