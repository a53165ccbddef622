/*
 * Converts ModelibEntity to and from an eight-element MessagePack array by index. Seven members
 * are strings. LibKind, at index 6, is a ModelibKind encoded by the enum formatter from
 * options.Resolver; this resolver maps it to ModelibKindFormatter, which writes it as an int. Both
 * methods use the same index order.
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


    internal sealed class ModelibEntityFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.ModelibEntity>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.ModelibEntity value, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Null becomes nil, so Deserialize can return null.
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Eight values follow; the count must match the writes.
            writer.WriteArrayHeader(8);
            // Id, Name and OwnerId start the array, at indices 0 to 2.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Id, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.OwnerId, options);
            // LibType is a string, separate from the enum LibKind written at index 6.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.LibType, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ImageKey, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Description, options);
            // Going through the resolver rather than writing an int here lets options.Resolver
            // decide how the enum is encoded.
            formatterResolver.GetFormatterWithVerify<global::MelveRel.Collaboration.Model.ModelibKind>().Serialize(ref writer, value.LibKind, options);
            // Path is the last element, at index 7.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Path, options);
        }

        public global::MelveRel.Collaboration.Model.ModelibEntity Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // A nil token gives a null entity.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Adds a nesting level and throws once the limit in options.Security is passed.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // A header of 6 leaves LibKind and Path at their constructor values.
            var ____result = new global::MelveRel.Collaboration.Model.ModelibEntity();

            // Bounded by the count in the data.
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        ____result.Id = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 1:
                        ____result.Name = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 2:
                        ____result.OwnerId = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 3:
                        ____result.LibType = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 4:
                        ____result.ImageKey = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 5:
                        ____result.Description = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 6:
                        // With ModelibKindFormatter, the stored int is cast to ModelibKind whether
                        // or not it names a defined member.
                        ____result.LibKind = formatterResolver.GetFormatterWithVerify<global::MelveRel.Collaboration.Model.ModelibKind>().Deserialize(ref reader, options);
                        break;
                    case 7:
                        // Path is read only when all eight elements are present.
                        ____result.Path = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    // Elements after index 7 are skipped.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Reverses DepthStep.
            reader.Depth--;
            return ____result;
        }
    }

}
