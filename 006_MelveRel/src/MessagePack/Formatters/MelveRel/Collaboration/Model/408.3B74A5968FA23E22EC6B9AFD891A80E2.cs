/*
 * Writes ModelibFileInfo as a two-element MessagePack array, FileName and then FileData as binary,
 * and reads it back by position.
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


    internal sealed class ModelibFileInfoFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.ModelibFileInfo>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.ModelibFileInfo value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Two values follow; the header must match the writes.
            writer.WriteArrayHeader(2);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.FileName, options);
            // FileData goes out as one binary token holding the whole array; a null array becomes
            // nil.
            writer.Write(value.FileData);
        }

        public global::MelveRel.Collaboration.Model.ModelibFileInfo Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            // Counts one nesting level toward the limit in options.Security.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // A header of 1 leaves FileData unset.
            var ____result = new global::MelveRel.Collaboration.Model.ModelibFileInfo();

            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        ____result.FileName = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 1:
                        // A nil token yields null; otherwise the bytes are copied into a new array
                        // of the same length.
                        ____result.FileData = global::MessagePack.Internal.CodeGenHelpers.GetArrayFromNullableSequence(reader.ReadBytes());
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
