/*
 * Round-trips the model library contracts through the generated formatters of their assembly. It
 * checks that those formatters write the same bytes as the wire resolver. It also shows that an
 * array shorter than the contract, as an older peer would send, leaves the missing members at
 * their defaults.
 */
using MelveRel.Modelib.Common;
using MessagePack;
using Xunit;

namespace MelveRel.Collaboration.Tests
{
    public class ModelibCommonTests
    {
        /// <summary>
        /// The options come from the assembly that holds ModelibEntity, so only its generated
        /// formatters serve the contracts.
        /// </summary>
        private static readonly MessagePackSerializerOptions Options = Generated.OptionsFor(typeof(ModelibEntity));

        [Fact]
        public void ModelibDatasResult_RoundTripsThroughGeneratedFormatters()
        {
            // A False flag still carries its message and Target, and both must come back intact.
            var result = new CooperationResult<ModelibDatas> { Flag = ResultFlag.False, MsgValue = "m" };
            result.Target = new ModelibDatas();
            result.Target.AccessDatas.Add(new ModelibEntity
            {
                Id = "1", Name = "n", OwnerId = "o", LibType = "t", ImageKey = "i", Description = "d",
                LibKind = ModelibKind.DB, Path = "p",
            });

            var back = MessagePackSerializer.Deserialize<CooperationResult<ModelibDatas>>(
                MessagePackSerializer.Serialize(result, Options), Options);

            Assert.Equal(ResultFlag.False, back.Flag);
            Assert.Equal("m", back.MsgValue);
            var e = Assert.Single(back.Target.AccessDatas);
            Assert.Equal(("1", "n", "o", "t", "i", "d", ModelibKind.DB, "p"),
                (e.Id, e.Name, e.OwnerId, e.LibType, e.ImageKey, e.Description, e.LibKind, e.Path));
        }

        [Fact]
        public void GeneratedFormatters_WriteTheSameBytesAsTheWireResolver()
        {
            var config = new ModelibAccessConfig
            {
                IsPasswordUsed = true, Password = "pw", AdminPassword = "admin", WhiteMacs = new List<string> { "aa-bb" },
            };
            var file = new CooperationResult<ModelibFileInfo>
            {
                Flag = ResultFlag.True,
                Target = new ModelibFileInfo { FileName = "f.mdl", FileData = new byte[] { 1, 2, 3 } },
            };

            // Byte equality with the wire resolver holds for a plain contract and for a generic
            // result that wraps a byte array.
            Assert.Equal(MessagePackSerializer.Serialize(config, Generated.Wire), MessagePackSerializer.Serialize(config, Options));
            Assert.Equal(MessagePackSerializer.Serialize(file, Generated.Wire), MessagePackSerializer.Serialize(file, Options));
        }

        [Fact]
        public void ShorterPayloadFromAnOlderPeer_LeavesTheMissingFieldsAtTheirDefaults()
        {
            // The array has two elements, which fill keys 0 and 1: Id and Name, as the assertion
            // confirms. Every later key is absent.
            var writer = new System.Buffers.ArrayBufferWriter<byte>();
            var w = new MessagePackWriter(writer);
            w.WriteArrayHeader(2);
            w.Write("id");
            w.Write("name");
            w.Flush();

            var e = MessagePackSerializer.Deserialize<ModelibEntity>(writer.WrittenMemory, Options);

            Assert.Equal(("id", "name"), (e.Id, e.Name));
            // The absent Path comes back as an empty string rather than null, and the absent
            // LibKind comes back as Folder.
            Assert.Equal(string.Empty, e.Path);
            Assert.Equal(ModelibKind.Folder, e.LibKind);
        }
    }
}
