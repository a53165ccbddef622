/*
 * Writes BusinessByte as a two-element MessagePack array, the PackageId string and then the Bytes
 * array as MessagePack binary, and reads it back by position.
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


    internal sealed class BusinessByteFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.BusinessByte>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.BusinessByte value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            writer.WriteArrayHeader(2);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.PackageId, options);
            // Bytes is written as one binary token rather than as an array of numbers; a null
            // array is written as nil.
            writer.Write(value.Bytes);
        }

        public global::MelveRel.Collaboration.Model.BusinessByte Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            // Counts a nesting level toward the limit in options.Security.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // A header of 1 leaves Bytes unset.
            var ____result = new global::MelveRel.Collaboration.Model.BusinessByte();

            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        ____result.PackageId = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 1:
                        // ReadBytes gives null for nil and a byte sequence otherwise;
                        // GetArrayFromNullableSequence turns that into null or a new byte array,
                        // so the result does not point into the reader's buffer.
                        ____result.Bytes = global::MessagePack.Internal.CodeGenHelpers.GetArrayFromNullableSequence(reader.ReadBytes());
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
