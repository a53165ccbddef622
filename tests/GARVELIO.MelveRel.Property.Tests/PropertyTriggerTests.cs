/*
 * Drives two property-value triggers directly with an item, the changed property's name, and new
 * and old values, then reads the stored values back through Value. One trigger keeps a Property's
 * aggregation in step with its isComposite flag. The other mirrors a classifier's use-case list
 * onto each use case's subject. A trigger returns false for a property it does not handle.
 */
using GARVELIO.MelveRel.Property.PropertyValueTrigger;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Xunit;
using static GARVELIO.MelveRel.Extend.Tests.ModelFixture;

namespace GARVELIO.MelveRel.Property.Tests;

public class PropertyTriggerTests
{
    /// <summary>
    /// Looks up a stored value by schema id and returns null when the item has no such property.
    /// </summary>
    private static string Value(DataItem item, string property) => item.DataProperties.Find(o => o.SchemaId == property)?.Value;

    [Fact]
    public void SettingIsCompositeKeepsTheAggregationInStep()
    {
        Schemas(("tr-Property", "Property", []));
        var part = Item("tr-p1", "tr-Property", "wheel", properties: [("isComposite", "True"), ("aggregation", "none")]);
        Load(part);
        var trigger = new HToNStartPorpertyTrigger();

        // The third argument is the new value and the fourth the old one; a new "True" turns
        // aggregation from "none" to "composite".
        Assert.True(trigger.RefreshDataByPropertyValueChanged(part, new SchemaPropertyItem { Name = "isComposite" }, "True", "False"));
        Assert.Equal("composite", Value(part, "aggregation"));

        // A value that is not a bool counts as false.
        trigger.RefreshDataByPropertyValueChanged(part, new SchemaPropertyItem { Name = "isComposite" }, "maybe", "True");
        // "maybe" is read as false, so aggregation goes back to "none".
        Assert.Equal("none", Value(part, "aggregation"));
    }

    [Fact]
    public void AUseCaseOfAClassifierNamesTheClassifierAsItsSubject()
    {
        Schemas(("tr-Classifier", "Classifier", []), ("tr-UseCase", "UseCase", []));
        var system = Item("tr-sys", "tr-Classifier", "System", properties: ("useCase", "tr-uc1"));
        var uc1 = Item("tr-uc1", "tr-UseCase", "Login", properties: ("subject", "tr-other"));
        var uc2 = Item("tr-uc2", "tr-UseCase", "Logout", properties: ("subject", "tr-sys"));
        Load(system, uc1, uc2);
        var trigger = new UToZStartPorpertyTrigger();

        // uc1 is added to the classifier's use cases and uc2 removed: the reference follows on the other side.
        Assert.True(trigger.RefreshDataByPropertyValueChanged(system, new SchemaPropertyItem { Name = "useCase" }, "tr-uc1", "tr-uc2"));
        // uc1's subject gains the classifier id after its existing one, separated by ";", and
        // uc2's subject loses "tr-sys" and is left empty.
        Assert.Equal("tr-other;tr-sys", Value(uc1, "subject"));
        Assert.Equal("", Value(uc2, "subject"));
    }

    [Fact]
    public void ATriggerReportsFalseForAPropertyItDoesNotHandle()
    {
        Schemas(("tr-Class", "Class", []));
        var item = Item("tr-c1", "tr-Class", "A");
        Load(item);

        Assert.False(new UToZStartPorpertyTrigger().RefreshDataByPropertyValueChanged(item, new SchemaPropertyItem { Name = "unknownProperty" }, "x", ""));
    }
}
