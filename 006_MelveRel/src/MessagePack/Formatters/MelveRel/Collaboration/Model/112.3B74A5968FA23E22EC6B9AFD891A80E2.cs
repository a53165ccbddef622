/*
 * Writes CooperationIterationModel as a nine-element MessagePack array and rebuilds it from one,
 * matching members to array positions. The index a member has in Deserialize is its place in
 * Serialize's write order, so the two lists of members must stay in the same order.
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


    internal sealed class CooperationIterationModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CooperationIterationModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CooperationIterationModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            // A null model becomes a single nil token and nothing else, which Deserialize turns
            // back into null.
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            // The resolver is read once and reused for each member's formatter lookup.
            var formatterResolver = options.Resolver;
            // Nine values follow; adding or removing a member means changing this count too, or
            // readers will misplace every later value.
            writer.WriteArrayHeader(9);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.MainLineProjectId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ProjectId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Comment, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.RevisionId, options);
            // IterationIndex is an int written directly rather than through the resolver, so
            // Deserialize must read it with ReadInt32 at index 5.
            writer.Write(value.IterationIndex);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.HeadFile, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Modifier, options);
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.ModifyTime, options);
        }

        public global::MelveRel.Collaboration.Model.CooperationIterationModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // TryReadNil consumes the token only when it is nil; otherwise the reader stays on the
            // array header read below.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Raises reader.Depth by one and throws once the maximum in options.Security is
            // passed.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            // ReadArrayHeader throws if the next token is not an array, for instance when a map is
            // found here.
            var length = reader.ReadArrayHeader();
            // Created with the parameterless constructor before any element is read, so members
            // missing from a short array keep their initial values.
            var ____result = new global::MelveRel.Collaboration.Model.CooperationIterationModel();

            // The count from the data bounds the loop: a header of 5 stops before IterationIndex,
            // HeadFile, Modifier and ModifyTime are read.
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
                        ____result.Comment = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 4:
                        ____result.RevisionId = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 5:
                        // A stored integer larger than int.MaxValue makes ReadInt32 throw rather
                        // than wrap.
                        ____result.IterationIndex = reader.ReadInt32();
                        break;
                    case 6:
                        ____result.HeadFile = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 7:
                        ____result.Modifier = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 8:
                        ____result.ModifyTime = formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Deserialize(ref reader, options);
                        break;
                    // Unknown trailing elements are skipped, so data with more than nine elements
                    // still loads.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Balances DepthStep; it is not reached if a member read throws.
            reader.Depth--;
            return ____result;
        }
    }

}
