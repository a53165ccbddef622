/*
 * Checks three pieces of node handling: the list extensions that insert tree nodes at a chosen
 * position, the equality comparer for tree nodes, and the comparer that orders property rows. The
 * Node helper gives each entity the DataId "d" plus its id, so two nodes share data only when they
 * share an id. These tests touch no singletons.
 */
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.DataService.Tests;

public class TreeNodeOrderTests
{
    static MTreeNodeEntity Node(string id, string pid, int state = 0, bool virtualNode = false, string tag = null) =>
        new MTreeNodeEntity { Id = id, Pid = pid, DataId = "d" + id, State = state, VirtualNode = virtualNode, Tag = tag };

    [Fact]
    public void Tree_list_places_virtual_nodes_first_and_a_first_child_last()
    {
        var list = new List<MTreeNodeEntity> { Node("a", "root") };

        list.TryAdd(Node("b", "other"));                       // no siblings: appended
        list.TryAdd(Node("v", "root", virtualNode: true));     // virtual: front
        list.TryAdd(Node("p", "pkg", virtualNode: true, tag: "Package")); // virtual package: not forced to the front

        // v went to the front, b was appended after a, and the virtual package p was appended
        // after b.
        Assert.Equal(new[] { "v", "a", "b", "p" }, list.Select(o => o.Id));
    }

    [Fact]
    public void Profile_nodes_go_to_the_front_or_right_after_the_last_profile_sibling()
    {
        var list = new List<MTreeNodeEntity> { Node("a", "root") };

        // With no profile sibling yet, p1 goes to the front; p2 then lands right after p1, leaving
        // a last.
        list.TryAddProfile(Node("p1", "root", state: 1));
        list.TryAddProfile(Node("p2", "root", state: 1));

        Assert.Equal(new[] { "p1", "p2", "a" }, list.Select(o => o.Id));
    }

    [Fact]
    public void A_node_whose_data_is_listed_already_is_not_added_again()
    {
        var list = new List<MTreeNodeEntity> { Node("a", "root") };

        // This node's DataId "da" equals the one Node("a") produced, so it is refused despite its
        // different id; b brings new data "db" and is appended.
        list.TryAddNode(new MTreeNodeEntity { Id = "other", DataId = "da" });
        list.TryAddNode(Node("b", "root"));

        Assert.Equal(new[] { "a", "b" }, list.Select(o => o.Id));
    }

    [Fact]
    public void Tree_nodes_are_the_same_when_data_and_owner_match_and_never_without_data()
    {
        var cmp = new MTreeNodeEqualityCompare();
        var x = new MTreeNodeEntity { Id = "1", DataId = "d", OwnerId = "o" };

        // Ids differ, but data and owner match, so the nodes are equal.
        Assert.True(cmp.Equals(x, new MTreeNodeEntity { Id = "2", DataId = "d", OwnerId = "o" }));
        Assert.False(cmp.Equals(x, new MTreeNodeEntity { DataId = "d", OwnerId = "other" }));
        var empty = new MTreeNodeEntity { DataId = "" };
        // Even one node compared with itself counts as different when its DataId is empty.
        Assert.False(cmp.Equals(empty, empty));
    }

    [Fact]
    public void Property_rows_follow_the_fixed_order_and_unlisted_names_come_last()
    {
        var names = new[] { "isStatic", "foo", "type", "name", "Applied Stereotype" };
        var rows = names.Select(n => new SchemaPropertyItem { Name = n }).ToList();

        rows.Sort(new SchemaPropertyCompare());

        // The four known names take their fixed places; foo is unlisted and goes last.
        Assert.Equal(new[] { "name", "type", "Applied Stereotype", "isStatic", "foo" }, rows.Select(r => r.Name));
    }
}
