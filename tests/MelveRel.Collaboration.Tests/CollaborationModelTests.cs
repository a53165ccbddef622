/*
 * Checks that collaboration contracts serialize through the MessagePack formatters generated for
 * their assembly, with no dynamic fallback. The bytes must match those from Generated.Wire, the
 * contractless resolver used on the wire, so either side can read the other. The last test covers
 * PendingDataView's emptiness rule, the order of GetChangedBusiness and ClearView.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.Collaboration.Model;
using MessagePack;
using MessagePack.Resolvers;
using Xunit;

namespace MelveRel.Collaboration.Tests
{
    public class CollaborationModelTests
    {
        /// <summary>
        /// The options are resolved once from the assembly that holds CooperationUserModel. A
        /// contract missing a generated formatter makes serialization throw.
        /// </summary>
        private static readonly MessagePackSerializerOptions Options = Generated.OptionsFor(typeof(CooperationUserModel));

        [Fact]
        public void UserListResult_RoundTripsThroughGeneratedFormatters_WithTheWireLayout()
        {
            // CreateTime is set as UTC because MessagePack's timestamp form stores UTC. A local
            // time would come back shifted and fail the comparison below.
            var result = new CooperationResult<CooperationUserModel>
            {
                Flag = ResultFlag.True,
                MsgValue = "ok",
                Target = new CooperationUserModel
                {
                    ID = "u1", Name = "Ann", State = 2, AccName = "ann", Email = "a@x", CreateProjectFlag = true,
                    CreateTime = new DateTime(2021, 3, 4, 15, 20, 0, DateTimeKind.Utc), RoleID = "r",
                },
            };

            var bytes = MessagePackSerializer.Serialize(result, Options);
            var back = MessagePackSerializer.Deserialize<CooperationResult<CooperationUserModel>>(bytes, Options);

            // Equal bytes show that the generated layout matches what the wire resolver writes.
            Assert.Equal(MessagePackSerializer.Serialize(result, Generated.Wire), bytes);
            Assert.Equal((ResultFlag.True, "ok"), (back.Flag, back.MsgValue));
            var u = back.Target;
            Assert.Equal(("u1", "Ann", 2, "ann", "a@x", true, "r"), (u.ID, u.Name, u.State, u.AccName, u.Email, u.CreateProjectFlag, u.RoleID));
            Assert.Equal(result.Target.CreateTime, u.CreateTime);
        }

        [Fact]
        public void PendingDataView_RoundTripsThroughGeneratedFormatters_WithTheWireLayout()
        {
            // BusinessModel, DataItem and DataRelation come from 002's own [MessagePackObject] contracts.
            var options = MessagePackSerializerOptions.Standard.WithResolver(
                CompositeResolver.Create(Options.Resolver, StandardResolver.Instance));
            // Each kind of pending change is keyed by business id: added items, deleted relations,
            // deleted models and image bytes.
            var view = new PendingDataView { ProjectId = "p" };
            view.AddDataItems["b1"] = new List<DataItem> { new DataItem { Id = "d1" } };
            view.DeleteRelations["b2"] = new List<DataRelation> { new DataRelation { Id = "r1" } };
            view.DeleteBussinessModels.Add("b3");
            view.ModifyProjectImages["img"] = new byte[] { 7 };

            var bytes = MessagePackSerializer.Serialize(view, options);
            var back = MessagePackSerializer.Deserialize<PendingDataView>(bytes, options);

            // The composite options still have to produce the same bytes as the wire resolver.
            Assert.Equal(MessagePackSerializer.Serialize(view, Generated.Wire), bytes);
            Assert.Equal("p", back.ProjectId);
            Assert.Equal("d1", Assert.Single(back.AddDataItems["b1"]).Id);
            Assert.Equal("r1", Assert.Single(back.DeleteRelations["b2"]).Id);
            Assert.Equal(new[] { "b3" }, back.DeleteBussinessModels);
            Assert.Equal(new byte[] { 7 }, back.ModifyProjectImages["img"]);
        }

        [Fact]
        public void PendingDataView_ChangedBusiness_IsDistinctInFirstSeenOrder_AndEmptinessIgnoresModelsAndImages()
        {
            var view = new PendingDataView();
            // The model and image collections do not count, so the view stays empty and reports no
            // changed business even with entries in them.
            view.AddBussinessModels["m"] = null;
            view.DeleteBussinessModels.Add("m");
            view.ModifyProjectImages["img"] = new byte[0];
            Assert.True(view.IsEmpty());
            Assert.Empty(view.GetChangedBusiness());

            // Keys arrive as A, B, A again, C and B again across the item, relation and map-set
            // collections. The result keeps each key once, in first-seen order: A, B, C.
            view.AddDataItems["A"] = new List<DataItem>();
            view.ModifyDataItems["B"] = new List<DataItem>();
            view.ModifyDataItems["A"] = new List<DataItem>();
            view.AddRelations["C"] = new List<DataRelation>();
            view.DeleteMapsetModels["B"] = new List<MapSetModel>();
            Assert.False(view.IsEmpty());
            Assert.Equal(new[] { "A", "B", "C" }, view.GetChangedBusiness());

            // ClearView empties the item and relation collections, so IsEmpty becomes true again.
            view.ClearView();
            Assert.True(view.IsEmpty());
        }
    }
}
