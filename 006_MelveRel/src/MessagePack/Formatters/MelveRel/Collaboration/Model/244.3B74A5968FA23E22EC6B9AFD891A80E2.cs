/*
 * Maps CooperationRevisionModel onto a fifteen-element MessagePack array and back, one member per
 * index. Every member is a string written through the resolver except ModifyTime at index 7, which
 * uses the resolver's DateTime formatter. The six From members occupy indices 8 to 13. Serialize's
 * order defines the indices Deserialize switches on.
 */
using MessagePack;
using System;

#pragma warning disable 618
#pragma warning disable 612
#pragma warning disable 414
#pragma warning disable 168

namespace MessagePack.Formatters.MelveRel.Collaboration.Model
{
    using System;
    using System.Buffers;
    using MessagePack;


    internal sealed class CooperationRevisionModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CooperationRevisionModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CooperationRevisionModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            // A null model becomes nil, and Deserialize returns null for it.
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            // Taken once, so the repeated formatter lookups below all use the same resolver.
            var formatterResolver = options.Resolver;
            // Fifteen values follow; readers use this count to know when the object ends, so it
            // must match the writes exactly.
            writer.WriteArrayHeader(15);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.MainLineProjectId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ProjectId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Comment, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.BranchId, options);
            // Modifier and ModifyTime are adjacent, at indices 6 and 7.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Modifier, options);
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.ModifyTime, options);
            // The From members come in pairs, an Id string followed by a name string, for branch,
            // revision and iteration in that order.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.FromBranchId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.FromBranch, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.FromRevisionId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.FromRevision, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.FromIterationId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.FromIteration, options);
            // HeadFile is the last element, at index 14.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.HeadFile, options);
        }

        public global::MelveRel.Collaboration.Model.CooperationRevisionModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Consumes a nil token and returns null without touching the depth.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Raises reader.Depth and throws past the limit set in options.Security.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // The model starts with constructor values; a header of 8 fills only up to ModifyTime
            // and leaves all From members and HeadFile unset.
            var ____result = new global::MelveRel.Collaboration.Model.CooperationRevisionModel();

            // Runs once per element in the data, and each index selects at most one member.
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        ____result.ID = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 1:
                        ____result.MainLineProjectId = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 2:
                        ____result.ProjectId = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 3:
                        ____result.Name = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 4:
                        ____result.Comment = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 5:
                        ____result.BranchId = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 6:
                        ____result.Modifier = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 7:
                        // Read through the DateTime formatter from options.Resolver, matching the
                        // write at index 7.
                        ____result.ModifyTime = formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Deserialize(ref reader, options);
                        break;
                    case 8:
                        // Each From pair is read in the order written: the Id at the even index,
                        // the name at the odd one after it.
                        ____result.FromBranchId = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 9:
                        ____result.FromBranch = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 10:
                        ____result.FromRevisionId = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 11:
                        ____result.FromRevision = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 12:
                        ____result.FromIterationId = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 13:
                        ____result.FromIteration = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 14:
                        // HeadFile is read only when the header counts all fifteen elements.
                        ____result.HeadFile = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    // Anything past index 14 is skipped.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Returns reader.Depth to where DepthStep found it.
            reader.Depth--;
            return ____result;
        }
    }

}
