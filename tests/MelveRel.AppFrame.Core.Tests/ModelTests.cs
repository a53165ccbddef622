/*
 * Unit checks for the model types and services: change events from DataItem setters, MessagePack
 * round trips of a business model, key handling in the operation manager, and the meta data types
 * of built-in schema ids. None of these checks needs a loaded project. The event test swaps a
 * handler on the shared event service and removes it again so that later tests see no handler.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using MessagePack;
using Xunit;

namespace MelveRel.AppFrame.Core.Tests;

public class ModelTests
{
    [Fact]
    public void DataItem_setters_report_only_real_changes_to_the_event_service()
    {
        var events = new List<ObjectChangedEventArgs>();
        var item = new DataItem { Id = "a", Value = "old", SortIndex = 3 };
        // EventService is a singleton, so the handler is cleared in finally even if a setter
        // throws.
        EventService.Single().ObjectChangedHandler = (_, e) => events.Add(e);
        try
        {
            // Assigning the current value raises no event, which is why the expected list starts
            // with the change to new.
            item.Value = "old";
            item.Value = "new";
            item.SortIndex = 4;
            item.SourceId = "s";
        }
        finally
        {
            EventService.Single().ObjectChangedHandler = null;
        }

        Assert.Equal(new[] { "Value", "SortIndex", "SourceId" }, events.Select(e => e.ObjectName));
        Assert.Equal("old", events[0].OldValue);
        Assert.Equal("new", events[0].NewValue);
        // Name follows Value, so it reads the new text although it was never set.
        Assert.Equal("new", item.Name);
    }

    [Fact]
    public void Business_model_round_trips_through_MessagePack_with_its_items_relations_and_maps()
    {
        var bm = new BusinessModel { Id = "b", Value = "pkg", State = 2 };
        var di = new DataItem { Id = "d", OwnerId = "b", SchemaId = "s", SourceId = "x", TargetId = "y" };
        di.DataProperties.Add(new DataProperty { Id = "p", OwnerId = "d", Value = "v", SortIndex = 5 });
        bm.SetDataItem(di);
        bm.SetDataRelation(new DataRelation { Id = "r", SourceId = "d", TargetId = "b", RelationType = "createRef" });
        var map = new MapSetModel { Id = "m", Value = "diagram", MapSetInfo = "info" };
        map.ElementModels["e"] = new ElementItem { Id = "e", OwnerId = "m" };
        bm.SetMapModel(map);

        // Serializing and then deserializing gives a separate object graph, on which every field
        // set above is compared.
        var back = MessagePackSerializer.Deserialize<BusinessModel>(MessagePackSerializer.Serialize(bm));

        Assert.Equal(("b", "pkg", 2), (back.Id, back.Value, back.State));
        var d = back.DataModels["d"];
        Assert.Equal(("b", "s", "x", "y"), (d.OwnerId, d.SchemaId, d.SourceId, d.TargetId));
        Assert.Equal(("p", "v", 5), (d.DataProperties[0].Id, d.DataProperties[0].Value, d.DataProperties[0].SortIndex));
        Assert.Equal("createRef", back.Relations["r"].RelationType);
        Assert.Equal(("diagram", "info"), (back.MapModels["m"].Value, back.MapModels["m"].MapSetInfo));
        Assert.Equal("m", back.MapModels["m"].ElementModels["e"].OwnerId);
    }

    [Fact]
    public void Manager_service_keys_entries_by_the_services_own_key()
    {
        var manager = new OperationManagerService();
        var a = new FakeOperation("a");
        manager.AddService(a);
        // An operation with an empty key is not stored, so only a remains.
        manager.AddService(new FakeOperation(""));
        Assert.Single(manager.Services);

        // Setting under "a" a service whose key is "b" moves the entry to "b".
        manager["a"] = new FakeOperation("b");
        Assert.Null(manager["a"]);
        Assert.Equal("b", manager["b"].Key);
        // An unknown key is not added by the indexer.
        manager["c"] = new FakeOperation("c");
        Assert.Null(manager["c"]);

        // A different instance that has key b still removes the entry, so removal matches by key,
        // not by reference.
        manager.RemoveService(new FakeOperation("b"));
        Assert.Empty(manager.Services);
    }

    [Fact]
    public void Meta_data_type_of_the_built_in_types_uses_the_names_the_editors_switch_on()
    {
        // A fresh CurrentService is enough here, because these ids resolve without any schema
        // being loaded.
        var work = new CurrentService();
        Assert.Equal(MetaDataType.Boolean, work.GetMetaDataType("b14bd0d2-091a-a84e-5dab-f0c8735ce864"));
        Assert.Equal(MetaDataType.Integer, work.GetMetaDataType("f9739d2e-8103-52ef-ac5f-de7689090328"));
        Assert.Equal(MetaDataType.Metaclass, work.GetMetaDataType("67ff58ce-5b5f-c050-c130-ef2b33ae074e"));
    }

    /// <summary>
    /// A minimal operation whose only meaningful member is Key, the one member the manager checks
    /// above depend on.
    /// </summary>
    private sealed class FakeOperation : IOperationService
    {
        public FakeOperation(string key) { Key = key; }
        public string Key { get; }
        public string Kind => "op";
        public IService OwnerService => null;
        public void InitalizeService() { }
        public void ReleaseService() { }
        public EventHandler Initalizing { get; set; }
        public EventHandler Initalized { get; set; }
        public EventHandler Releasing { get; set; }
        public EventHandler Released { get; set; }
        public object Target => null;
        public string Caption => Key;
        public string ImageUri => null;
        public bool Enable => true;
        public bool Visble => true;
        public bool IsStart => false;
        public EventHandler DoAction { get; set; }
    }
}
