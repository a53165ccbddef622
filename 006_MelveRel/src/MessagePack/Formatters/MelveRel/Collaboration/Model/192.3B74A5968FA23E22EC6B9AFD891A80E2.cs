/*
 * Writes AdditionalInfo as a two-element MessagePack array, with ProductLibrary first and the int
 * Secret second, and reads it back by the same positions.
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


    internal sealed class AdditionalInfoFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.AdditionalInfo>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.AdditionalInfo value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Two values follow; both methods rely on ProductLibrary being at index 0 and Secret
            // at index 1.
            writer.WriteArrayHeader(2);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ProductLibrary, options);
            // Secret is written directly as an int, in its shortest integer form.
            writer.Write(value.Secret);
        }

        public global::MelveRel.Collaboration.Model.AdditionalInfo Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            var ____result = new global::MelveRel.Collaboration.Model.AdditionalInfo();

            // A header of 1 sets only ProductLibrary; Secret keeps its constructor value.
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        ____result.ProductLibrary = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 1:
                        // ReadInt32 throws if the stored integer does not fit in an int.
                        ____result.Secret = reader.ReadInt32();
                        break;
                    // Any third or later element is skipped.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Pairs with the DepthStep taken before the header was read.
            reader.Depth--;
            return ____result;
        }
    }

}
