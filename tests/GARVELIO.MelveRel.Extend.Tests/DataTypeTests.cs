using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Xunit;
using static GARVELIO.MelveRel.Extend.Tests.ModelFixture;

namespace GARVELIO.MelveRel.Extend.Tests;

public class DataTypeTests
{
    [Fact]
    public void An_item_is_typed_by_its_schema_category_packages_and_relations_apart()
    {
        Schemas(("dt-Element", "Element", []), ("dt-Package", "Package", ["dt-Element"]),
                ("dt-Class", "Class", ["dt-Element"]), ("dt-Dependency", "Dependency", ["dt-Element"]));
        SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == "dt-Dependency")!.IsRelation = true;
        var package = Item("dt-p", "dt-Package", "P");
        var block = Item("dt-c", "dt-Class", "C");
        var uses = Item("dt-d", "dt-Dependency", "uses");
        Load(package, block, uses);

        Assert.Equal(EnumDataType.Package, package.GetDataType());
        Assert.Equal(EnumDataType.Node, block.GetDataType());
        Assert.Equal(EnumDataType.Relationship, uses.GetDataType());
        Assert.Equal(EnumDataType.Unkown, ((DataItem)null!).GetDataType());
    }
}
