/*
 * Builds a small schema and project in memory, runs InitSelfElements on the shared current work,
 * and checks what ends up in the customization mode and its lookup tables. Each test first
 * replaces the schema and the customization mode on that shared object, then loads, then asserts.
 * Property values are linked to schema properties through a SchemaId of "prop-" plus the property
 * name. So the order is: schema, empty mode, project, load, assert.
 */
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace MelveRel.AppFrame.Core.Tests;

public class CurrentServiceTests
{
    /// <summary>
    /// Items with this SchemaId are the ones the load reads as customizations, as the assertions on
    /// c1 and cu show; the value itself is opaque here.
    /// </summary>
    private const string CustomizationSchema = "901fa0de-ef9b-bdde-a9c4-e4f6ec28d91a";
    /// <summary>
    /// Items with this SchemaId whose OwnerId is a customization become that customization's
    /// derived property specifications.
    /// </summary>
    private const string DerivedSchema = "e37da3b3-fa4c-3e1a-8fe5-e55b3372e3b6";

    [Fact]
    public void Customizations_of_a_project_are_loaded_with_their_rules_and_derived_properties()
    {
        var work = TestSupport.Work;
        var schema = new SchemaModelItem();
        // Each name becomes a schema property with Id "prop-" + name, which is how Set and the
        // literal properties below tie a value to its rule.
        var names = new[] { "CustomizationTarget", "HideMetatype", "SuggestedOwnedTypes", "PossibleOwners", "isReadOnly", "isOrdered" };
        schema.SchemaDatas.Add(new SchemaDataItem
        {
            Id = "CustomizationMeta",
            Name = "Customization",
            Properties = names.Select(n => new SchemaPropertyItem { Id = "prop-" + n, Name = n }).ToList()
        });
        work.ChangeSchema(schema);
        work.ChangeCustomization(new CustomizationMode());

        var custom = new DataItem { Id = "c1", SchemaId = CustomizationSchema, Value = "MyBlock" };
        // Adds one property value to an item, with a fresh Guid as its Id and State 1, the state
        // used for every property in this file.
        void Set(DataItem d, string name, string value) =>
            d.DataProperties.Add(new DataProperty { Id = Guid.NewGuid().ToString(), OwnerId = d.Id, SchemaId = "prop-" + name, Value = value, State = 1 });
        // The trailing semicolon gives an empty entry, which is dropped, so the target list is
        // just Block.
        Set(custom, "CustomizationTarget", "Block;");
        Set(custom, "HideMetatype", "true");
        // The doubled separator likewise gives Part and Port, with no empty entry between them.
        Set(custom, "SuggestedOwnedTypes", "Part;;Port");
        Set(custom, "PossibleOwners", "Package");
        var derived = new DataItem { Id = "dp", OwnerId = "c1", SchemaId = DerivedSchema, Value = "mass" };
        Set(derived, "isReadOnly", "true");
        // c2 has no CustomizationTarget property, so it is not loaded and Customizations holds
        // only c1.
        var noTarget = new DataItem { Id = "c2", SchemaId = CustomizationSchema, Value = "Dropped" };
        var bm = new BusinessModel { Id = "b" };
        foreach (var d in new[] { custom, derived, noTarget }) bm.DataModels[d.Id] = d;
        var project = new ProjectInstance { ProjectService = new ProjectServiceNode { Key = "p" } };
        project.ProjectBusiness[bm.Id] = bm;

        work.InitSelfElements(project);

        var item = Assert.Single(work.CustomizationMode.Customizations);
        Assert.Equal(("c1", "MyBlock"), (item.Id, item.Name));
        Assert.Equal(new[] { "Block" }, item.CustomizationTarget);
        Assert.Equal(new[] { "Part", "Port" }, item.SuggestedOwnedTypes);
        var spec = Assert.Single(item.DerivedPropertySpecifications);
        Assert.True(spec.IsReadOnly);
        // isOrdered was never set on the derived item, so it stays false.
        Assert.False(spec.IsOrdered);
        // HideMetatype customizations record what their target may own and be owned by.
        Assert.Equal(new[] { "Part", "Port" }, work.CreatedDic["Block"].OrderBy(o => o));
        Assert.Contains("Block", work.CreatedDic["Package"]);
        // The derived property's name, mass, maps to the Id of its item, dp.
        Assert.Equal("dp", work.PropertySchemaDic["mass"]);
    }

    [Fact]
    public void A_derived_property_isUnique_entry_sets_uniqueness_and_leaves_ordering()
    {
        var work = TestSupport.Work;
        var schema = new SchemaModelItem();
        var names = new[] { "CustomizationTarget", "isUnique" };
        schema.SchemaDatas.Add(new SchemaDataItem
        {
            Id = "CustomizationMeta",
            Name = "Customization",
            Properties = names.Select(n => new SchemaPropertyItem { Id = "prop-" + n, Name = n }).ToList()
        });
        work.ChangeSchema(schema);
        work.ChangeCustomization(new CustomizationMode());

        var custom = new DataItem { Id = "cu", SchemaId = CustomizationSchema, Value = "UniqueBlock" };
        custom.DataProperties.Add(new DataProperty { Id = "t", OwnerId = "cu", SchemaId = "prop-CustomizationTarget", Value = "Block", State = 1 });
        var derived = new DataItem { Id = "du", OwnerId = "cu", SchemaId = DerivedSchema, Value = "tags" };
        derived.DataProperties.Add(new DataProperty { Id = "u", OwnerId = "du", SchemaId = "prop-isUnique", Value = "true", State = 1 });
        var bm = new BusinessModel { Id = "bu" };
        bm.DataModels[custom.Id] = custom;
        bm.DataModels[derived.Id] = derived;
        var project = new ProjectInstance { ProjectService = new ProjectServiceNode { Key = "pu" } };
        project.ProjectBusiness[bm.Id] = bm;

        work.InitSelfElements(project);

        // The outer Single proves the one customization was loaded; the inner Single proves it has
        // exactly one derived specification.
        var spec = Assert.Single(Assert.Single(work.CustomizationMode.Customizations).DerivedPropertySpecifications);
        Assert.True(spec.IsUnique);
        // Setting only isUnique leaves ordering at its default of false.
        Assert.False(spec.IsOrdered);
    }
}
