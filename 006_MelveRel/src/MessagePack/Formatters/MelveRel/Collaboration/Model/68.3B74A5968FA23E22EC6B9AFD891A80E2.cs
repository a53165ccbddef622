/*
 * Maps CooperationBranchModel onto a fourteen-element MessagePack array and back, one member per
 * index. BranchIndex at index 3 is the only raw int and ModifyTime at index 7 the only DateTime;
 * the other members are strings, with six From members at indices 8 to 13. Serialize's write order
 * is the numbering Deserialize's cases follow.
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


    internal sealed class CooperationBranchModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CooperationBranchModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CooperationBranchModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Null turns into nil, which Deserialize returns as null.
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Fourteen values follow; the count must match the writes, or the reader loses its
            // place in the stream.
            writer.WriteArrayHeader(14);
            // ID, MainLineProjectId and ProjectId are strings at indices 0 to 2.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.MainLineProjectId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ProjectId, options);
            // BranchIndex is written as an int in its shortest form; for example, 2 takes one
            // byte.
            writer.Write(value.BranchIndex);
            // Name, Comment and Modifier are strings at indices 4 to 6.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Comment, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Modifier, options);
            // ModifyTime uses the DateTime formatter from options.Resolver.
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.ModifyTime, options);
            // The From members come in pairs, an Id string then a name string, for branch,
            // revision and iteration in that order.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.FromBranchId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.FromBranch, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.FromRevisionId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.FromRevision, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.FromIterationId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.FromIteration, options);
        }

        public global::MelveRel.Collaboration.Model.CooperationBranchModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // A nil token returns null before the depth step.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Raises reader.Depth by one and throws past the limit in options.Security;
            // reader.Depth-- at the end lowers it again.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            // Throws if the next token is not an array header.
            var length = reader.ReadArrayHeader();
            // Starts from constructor values; a header of 8 fills everything up to ModifyTime and
            // leaves all six From members unset.
            var ____result = new global::MelveRel.Collaboration.Model.CooperationBranchModel();

            // Runs once per element counted in the header.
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
                        // ReadInt32 matches the int write of BranchIndex; an out-of-range integer
                        // throws.
                        ____result.BranchIndex = reader.ReadInt32();
                        break;
                    case 4:
                        ____result.Name = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 5:
                        ____result.Comment = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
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
                        // Each From pair is read back in written order: the Id at the even index,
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
                        // FromIteration, at index 13, is set only when the header counts all
                        // fourteen elements.
                        ____result.FromIteration = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    // Elements past index 13 are skipped.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Restores reader.Depth before returning.
            reader.Depth--;
            return ____result;
        }
    }

}
