/*
 * Writes ProjectByte as a two-element MessagePack array, the Bytes array as binary and then the
 * NameEntities list, and reads it back by position.
 */
using MessagePack;

#pragma warning disable 618
#pragma warning disable 612
#pragma warning disable 414
#pragma warning disable 168

namespace MessagePack.Formatters.MelveRel.Collaboration.Model
{
    using System.Buffers;
    using MessagePack;


    internal sealed class ProjectByteFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.ProjectByte>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.ProjectByte value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            writer.WriteArrayHeader(2);
            // Bytes comes first, as a single binary token, or nil when null.
            writer.Write(value.Bytes);
            // NameEntities maps to ListFormatter<TreeNodeNameEntity>, key 10 in this resolver; its
            // items use TreeNodeNameEntityFormatter when options.Resolver includes this resolver.
            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::MelveRel.Collaboration.Model.TreeNodeNameEntity>>().Serialize(ref writer, value.NameEntities, options);
        }

        public global::MelveRel.Collaboration.Model.ProjectByte Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            // Counts a nesting level toward the limit in options.Security.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // A header of 1 leaves NameEntities unset.
            var ____result = new global::MelveRel.Collaboration.Model.ProjectByte();

            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        // Gives null for nil; otherwise a new array copied from the reader's
                        // bytes.
                        ____result.Bytes = global::MessagePack.Internal.CodeGenHelpers.GetArrayFromNullableSequence(reader.ReadBytes());
                        break;
                    case 1:
                        // Read with the same list type that was written, so the order of the
                        // entities is kept.
                        ____result.NameEntities = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::MelveRel.Collaboration.Model.TreeNodeNameEntity>>().Deserialize(ref reader, options);
                        break;
                    // Extra elements are skipped.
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
