/*
 * Wraps ModelibDatas in a one-element MessagePack array that holds its AccessDatas list, and reads
 * it back; each list item is encoded by the ModelibEntity formatter that options.Resolver
 * provides.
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


    internal sealed class ModelibDatasFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.ModelibDatas>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.ModelibDatas value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Even with a single member, the value is an array of one, so the list sits one level
            // inside it.
            writer.WriteArrayHeader(1);
            // Maps to ListFormatter<ModelibEntity> through this resolver's lookup.
            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::MelveRel.Collaboration.Model.ModelibEntity>>().Serialize(ref writer, value.AccessDatas, options);
        }

        public global::MelveRel.Collaboration.Model.ModelibDatas Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // A header of 0 returns a model whose AccessDatas is left at its constructor value.
            var ____result = new global::MelveRel.Collaboration.Model.ModelibDatas();

            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        // The list formatter returns null for nil and builds a new list otherwise.
                        ____result.AccessDatas = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::MelveRel.Collaboration.Model.ModelibEntity>>().Deserialize(ref reader, options);
                        break;
                    // Any second or later element is skipped.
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
