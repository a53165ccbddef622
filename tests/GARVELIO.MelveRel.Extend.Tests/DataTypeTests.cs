using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Xunit;
using static GARVELIO.MelveRel.Extend.Tests.ModelFixture;

namespace GARVELIO.MelveRel.Extend.Tests;

public class DataTypeTests
{
    [Fact]
    public void An_item_is_typed_by_its_schema_category_packages_relations_and_diagrams_apart()
    {
        Schemas(("dt-Element", "Element", []), ("dt-Package", "Package", ["dt-Element"]),
                ("dt-Class", "Class", ["dt-Element"]), ("dt-Dependency", "Dependency", ["dt-Element"]),
                ("dt-Diagram", "Diagram", ["dt-Element"]), ("dt-ClassDiagram", "ClassDiagram", ["dt-Diagram", "dt-Element"]));
        SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == "dt-Dependency")!.IsRelation = true;
        var package = Item("dt-p", "dt-Package", "P");
        var block = Item("dt-c", "dt-Class", "C");
        var uses = Item("dt-d", "dt-Dependency", "uses");
        var diagram = Item("dt-g", "dt-ClassDiagram", "D");
        Load(package, block, uses, diagram);

        Assert.Equal(EnumDataType.Package, package.GetDataType());
        Assert.Equal(EnumDataType.Node, block.GetDataType());
        Assert.Equal(EnumDataType.Relationship, uses.GetDataType());
        Assert.Equal(EnumDataType.Diagram, diagram.GetDataType());
        Assert.Equal(EnumDataType.Unkown, ((DataItem)null!).GetDataType());
    }
}
