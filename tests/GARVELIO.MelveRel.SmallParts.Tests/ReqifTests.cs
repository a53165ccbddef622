/*
 * Tests ReqIF import and export. ReqifFile writes a minimal ReqIF document with one requirement
 * type, whose name and text attributes are XHTML, and one spec object whose identifier the caller
 * chooses. ImportRequrimentFromReqif reads that document into the current project under a given
 * owner and reports success as a bool. The export test writes a ReqifDataModel back out and checks
 * the type name. A file that is not ReqIF makes the import return false.
 */
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend.Tests;
using GARVELIO.MelveRel.Reqif;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.SmallParts.Tests;

public class ReqifTests
{
    /// <summary>
    /// One requirement type with name and text attributes, and one requirement of it.
    /// </summary>
    private static string ReqifFile(string identifier)
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "in.reqif");
        // The identifier is interpolated so each test controls the imported item's id. The div
        // inside the ReqIF.Name value becomes the item's name.
        File.WriteAllText(path, $"""
            <REQ-IF>
              <THE-HEADER><REQ-IF-HEADER IDENTIFIER="h"><REQ-IF-TOOL-ID>Other</REQ-IF-TOOL-ID></REQ-IF-HEADER></THE-HEADER>
              <CORE-CONTENT><REQ-IF-CONTENT>
                <SPEC-TYPES>
                  <SPEC-OBJECT-TYPE IDENTIFIER="T1" LONG-NAME="Requirement">
                    <SPEC-ATTRIBUTES>
                      <ATTRIBUTE-DEFINITION-XHTML IDENTIFIER="A-NAME" LONG-NAME="ReqIF.Name" />
                      <ATTRIBUTE-DEFINITION-XHTML IDENTIFIER="A-TEXT" LONG-NAME="ReqIF.Text" />
                    </SPEC-ATTRIBUTES>
                  </SPEC-OBJECT-TYPE>
                </SPEC-TYPES>
                <SPEC-OBJECTS>
                  <SPEC-OBJECT IDENTIFIER="{identifier}">
                    <TYPE><SPEC-OBJECT-TYPE-REF>T1</SPEC-OBJECT-TYPE-REF></TYPE>
                    <VALUES>
                      <ATTRIBUTE-VALUE-XHTML><DEFINITION><ATTRIBUTE-DEFINITION-XHTML-REF>A-NAME</ATTRIBUTE-DEFINITION-XHTML-REF></DEFINITION><THE-VALUE><div>最高速度</div></THE-VALUE></ATTRIBUTE-VALUE-XHTML>
                      <ATTRIBUTE-VALUE-XHTML><DEFINITION><ATTRIBUTE-DEFINITION-XHTML-REF>A-TEXT</ATTRIBUTE-DEFINITION-XHTML-REF></DEFINITION><THE-VALUE><div>不低于80km/h</div></THE-VALUE></ATTRIBUTE-VALUE-XHTML>
                    </VALUES>
                  </SPEC-OBJECT>
                </SPEC-OBJECTS>
              </REQ-IF-CONTENT></CORE-CONTENT>
            </REQ-IF>
            """);
        return path;
    }

    [Fact]
    public async Task Import_CreatesTheRequirementUnderTheChosenOwner()
    {
        ModelFixture.Schemas(("reqif-req", "Requirement", Array.Empty<string>()), ("reqif-req-pkg", "Package", Array.Empty<string>()));
        // The package loaded here gets the package schema registered on the line above.
        ModelFixture.Load().SchemaId = ModelFixture.Customization("reqif-req-pkg");

        bool ok = await ReqifService.ImportRequrimentFromReqif(ReqifFile("REQ-1"), "business");

        Assert.True(ok);
        // The spec object's identifier becomes the item id unchanged, and its name text becomes
        // the value.
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem("REQ-1", out DataItem requirement));
        Assert.Equal("最高速度", requirement.Value);
        Assert.Equal("business", requirement.OwnerId);
        Assert.Equal(ModelFixture.Customization("reqif-req"), requirement.SchemaId);
    }

    [Fact]
    public async Task OrmImport_MarksTheRequirementAsAgreed()
    {
        ModelFixture.Schemas(("reqif-orm", "Requirement", Array.Empty<string>()), ("reqif-orm-pkg", "Package", Array.Empty<string>()));
        ModelFixture.Load().SchemaId = ModelFixture.Customization("reqif-orm-pkg");

        // With isORM, the prefix ORM9_ is dropped from the id, so the item is found as REQ-2 and
        // is marked agreed.
        bool ok = await ReqifService.ImportRequrimentFromReqif(ReqifFile("ORM9_REQ-2"), "business", isORM: true);

        Assert.True(ok);
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem("REQ-2", out DataItem requirement));
        Assert.Equal((int)DataItemState.Agreed, requirement.State);
    }

    [Fact]
    public void Export_OfARequirementWhoseSchemaNameHasNoCapitalR_WritesItsType()
    {
        ModelFixture.Schemas(("reqif-dc", "designConstraint", Array.Empty<string>()));
        ModelFixture.Load();
        // The storage service is pointed at the same project that Load made current.
        DataStorageService.Instance().SetProjectInstance(SingleApp.Instance().CurrentWork.ProjectMode);
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "out.reqif");
        // Type says Requirement but the schema's name is designConstraint; the written LONG-NAME
        // is that schema name with its first letter capitalised, DesignConstraint.
        var requirement = new ReqifDataModel { Type = "Requirement", SchemaId = ModelFixture.Customization("reqif-dc"), dataId = "DC-1", Name = "质量上限" };

        bool ok = ReqifHelper.WriteRequrimentToReqif(path, new[] { requirement });

        Assert.True(ok);
        Assert.Contains("LONG-NAME=\"DesignConstraint\"", File.ReadAllText(path));
    }

    [Fact]
    public async Task Import_OfAFileThatIsNotReqIF_ReportsFailure()
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "in.reqif");
        // Plain text that is not XML at all, so the import returns false rather than throwing.
        File.WriteAllText(path, "最高速度 不低于80km/h");

        bool ok = await ReqifService.ImportRequrimentFromReqif(path, "business");

        Assert.False(ok);
    }
}
