/*
 * Exercises data-property extension methods on DataItem against a fixture model. Each test
 * registers schemas with Schemas, builds items with Item and calls Load before querying. The tests
 * cover reading and setting values by property name, turning value-specification references into
 * display text, deriving a state kind from boolean flags, and setting an inherent property by a
 * name ending.
 */
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Xunit;
using static GARVELIO.MelveRel.Extend.Tests.ModelFixture;

namespace GARVELIO.MelveRel.Extend.Tests;

public class DataPropertyTests
{
    [Fact]
    public void Data_properties_are_read_and_set_by_name_and_an_empty_value_counts_as_absent()
    {
        Schemas(("dp-Class", "Class", []));
        // The empty "name" value is why the first TryGetDataProperty("name") below reports false
        // even though the property is stored.
        var item = Item("dp-1", "dp-Class", "Car", properties: [("body", "speed > 0"), ("name", "")]);
        Load(item);

        Assert.True(item.TryGetDataProperty("body", out var body));
        Assert.Equal("speed > 0", body.Value);
        Assert.False(item.TryGetDataProperty("name", out _));
        Assert.False(item.TryGetDataProperty("missing", out _));

        // Setting "name" succeeds although reading it failed above, so an empty value is absent
        // for reads but still settable; "missing" has no entry at all and the set fails.
        Assert.True(item.TrySetDataPropertyValue("name", "Truck"));
        Assert.True(item.TryGetDataProperty("name", out var name));
        Assert.Equal("Truck", name.Value);
        Assert.False(item.TrySetDataPropertyValue("missing", "x"));
    }

    [Fact]
    public void Display_value_of_a_value_specification_comes_from_the_item_the_property_refers_to()
    {
        Schemas(("vs-Constraint", "Constraint", []), ("vs-Opaque", "OpaqueExpression", []),
                ("vs-Interval", "Interval", []), ("vs-Integer", "LiteralInteger", []));
        var spec = Item("vs-spec", "vs-Opaque", properties: ("body", "x > 0"));
        var constraint = Item("vs-c", "vs-Constraint", "positive", properties: ("specification", "vs-spec"));
        // Bounds that are ids (GUIDs) are read from the items they name.
        var min = Item("6a0c1f3e-0000-4000-8000-000000000001", "vs-Integer", properties: ("value", "1"));
        var max = Item("6a0c1f3e-0000-4000-8000-000000000002", "vs-Integer", properties: ("value", "5"));
        var range = Item("vs-range", "vs-Interval", properties: [("min", min.Id), ("max", max.Id)]);
        // "guard" points at "vs-gone", which is never loaded, so the display lookup for it fails
        // further down.
        var holder = Item("vs-h", "vs-Constraint", properties: [("specification", "vs-range"), ("guard", "vs-gone")]);
        Load(spec, constraint, min, max, range, holder);

        Assert.True(constraint.TryGetDisplayValueOfValueSpecification("specification", out var text, out var category));
        Assert.Equal(("x > 0", ValueCategory.OpaqueExpressions), (text, category));
        Assert.True(holder.TryGetDisplayValueOfValueSpecification("specification", out var interval, out _));
        // The interval text is its bounds' values joined by "..": min item value 1 and max item
        // value 5 give "1..5".
        Assert.Equal("1..5", interval);
        Assert.False(holder.TryGetDisplayValueOfValueSpecification("guard", out _, out _));
    }

    [Fact]
    public void A_state_combines_its_kind_flags_and_is_named_after_the_most_specific_one()
    {
        Schemas(("st-State", "State", []));
        var state = Item("st-1", "st-State", properties: [("isComposite", "true"), ("isOrthogonal", "true"), ("isSimple", "false")]);
        Load(state);

        // The flags isComposite "true", isOrthogonal "true" and isSimple "false" combine into
        // CompositeState | OrthogonalState, while the string name and EqualType use only
        // OrthogonalState.
        Assert.Equal(StateType.CompositeState | StateType.OrthogonalState, state.GetStateType());
        Assert.Equal("OrthogonalState", state.GetStateTypeString());
        Assert.True(state.EqualType("OrthogonalState"));
        Assert.False(state.EqualType("CompositeState"));
    }

    [Fact]
    public void An_inherent_property_set_with_a_name_end_sets_the_sub_field_ending_with_it()
    {
        Schemas(("ip-Class", "Class", []));
        // Adds a schema property whose id and name end in ":可逆字段", so the item's stored
        // "Rule:可逆字段" value has a matching schema entry.
        SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == "ip-Class")!.Properties
            .Add(new SchemaPropertyItem { Id = "Rule:可逆字段", Name = "Rule:可逆字段" });
        var item = Item("ip-1", "ip-Class", "Car", properties: [("Rule:可逆字段", "old")]);
        Load(item);

        // The base name "Rule" plus the ending ":可逆字段" selects the property whose name ends with
        // that ending, replacing "old" with "new".
        Assert.True(item.TrySetInherentDataPropertyValue("Rule", "new", ":可逆字段"));
        Assert.Equal("new", item.DataProperties.Single().Value);
    }
}
