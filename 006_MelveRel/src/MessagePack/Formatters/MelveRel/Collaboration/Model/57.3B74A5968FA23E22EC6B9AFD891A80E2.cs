/*
 * Converts CollaborativeSpacePermissionModel to and from a five-element MessagePack array:
 * FirstModelFormatter's four-element layout plus PermissionType at index 4. Both methods share one
 * numbering.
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


    internal sealed class CollaborativeSpacePermissionModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CollaborativeSpacePermissionModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CollaborativeSpacePermissionModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Null is written as nil.
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Five values follow; the header must equal the number of writes.
            writer.WriteArrayHeader(5);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Type, options);
            // State and PermissionType are adjacent raw ints, at indices 3 and 4.
            writer.Write(value.State);
            writer.Write(value.PermissionType);
        }

        public global::MelveRel.Collaboration.Model.CollaborativeSpacePermissionModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // A nil token yields null.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Counts a nesting level toward the limit in options.Security.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            // Throws if the next token is not an array header.
            var length = reader.ReadArrayHeader();
            // A header of 4 leaves PermissionType unset, so data shaped like FirstModel still
            // reads.
            var ____result = new global::MelveRel.Collaboration.Model.CollaborativeSpacePermissionModel();

            // Bounded by the data's count.
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        ____result.ID = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 1:
                        ____result.Name = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 2:
                        ____result.Type = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 3:
                        // State, at index 3, must be an integer token.
                        ____result.State = reader.ReadInt32();
                        break;
                    case 4:
                        // Both ints use ReadInt32, matching the writes; an out-of-range integer
                        // throws.
                        ____result.PermissionType = reader.ReadInt32();
                        break;
                    // Elements past index 4 are skipped.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Undoes DepthStep.
            reader.Depth--;
            return ____result;
        }
    }

}
