/*
 * Tests the ORM requirement import and refresh into the current project. Each test registers its
 * own schemas and loads a project whose package uses the package schema. It also clears ORMProxy's
 * IsOnlyNeed flag. ImportReqItems then creates items according to each entry's nodeType.
 * RefreshReqItems updates the items that an earlier import made.
 */
using GARVELIO.MelveRel.ORM;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;
using static GARVELIO.MelveRel.Extend.Tests.ModelFixture;

namespace GARVELIO.MelveRel.SmallParts.Tests;

public class OrmTests
{
    [Fact]
    public void ImportReqItems_MakesChaptersAgreedRequirementsAndTextNodesNone()
    {
        Schemas(("orm-req", "Requirement", []), ("orm-pkg", "Package", []));
        Load().SchemaId = Customization("orm-pkg");
        ORMProxy.Instance().IsOnlyNeed = false;
        // Node types 0, 1 and 2 give a chapter, a requirement under it, and a text node under the
        // requirement.
        var document = new Requirements
        {
            itemdata =
            {
                new ItemData { id = "1", parentId = "0", nodeType = "0", content = "总体要求", level = "1" },
                new ItemData { id = "2", parentId = "1", nodeType = "1", content = "速度", level = "1.1" },
                new ItemData { id = "3", parentId = "2", nodeType = "2", content = "不低于80km/h" },
            }
        };

        ORMService.ImportReqItems(document, "business");

        var work = SingleApp.Instance().CurrentWork;
        Assert.True(work.TryGetDataItemsBySchemas(new[] { Customization("orm-req") }, out var items));
        // Only the chapter and the requirement become items, both agreed; sorting by length puts
        // 总体要求 before 速度, and the text node 不低于80km/h makes no item.
        Assert.Equal(new[] { "总体要求", "速度" }, items.Select(o => o.Value).OrderByDescending(o => o.Length));
        Assert.All(items, o => Assert.Equal((int)DataItemState.Agreed, o.State));
    }

    [Fact]
    public void RefreshReqItems_KeepsANameHoldingNullAndTakesAnAbsentContentAsEmpty()
    {
        Schemas(("orm-req2", "Requirement", []), ("orm-pkg2", "Package", []));
        // The refresh finds the items made by the import through the server id they keep.
        SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == "orm-req2")!.Properties.Add(new SchemaPropertyItem { Id = "reqID", Name = "reqID", NameAs = "reqID" });
        Load().SchemaId = Customization("orm-pkg2");
        ORMProxy.Instance().IsOnlyNeed = false;
        var document = new Requirements
        {
            itemdata =
            {
                new ItemData { id = "1", parentId = "0", nodeType = "0", content = "Annulled orders", level = "1" },
                new ItemData { id = "2", parentId = "0", nodeType = "0", content = "速度", level = "2" },
            }
        };
        ORMService.ImportReqItems(document, "business");
        // Nulling the content before the refresh checks that an absent content becomes an empty
        // name.
        document.itemdata[1].content = null;

        ORMService.RefreshReqItems(document, "business");

        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(new[] { Customization("orm-req2") }, out var items));
        // "" sorts first, so the refreshed item 2 now has an empty name and item 1 keeps its text.
        Assert.Equal(new[] { "", "Annulled orders" }, items.Select(o => o.Value).OrderBy(o => o));
    }
}
