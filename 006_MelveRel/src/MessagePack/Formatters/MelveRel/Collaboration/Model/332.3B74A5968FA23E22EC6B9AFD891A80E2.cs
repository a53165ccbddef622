/*
 * Writes DataAnalysisInfo as a three-element MessagePack array of strings (Id, Name and Value) and
 * reads it back by the same positions. When options.Resolver includes this resolver, this is also
 * the item format for the list inside DataAnalysisModel.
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


    internal sealed class DataAnalysisInfoFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.DataAnalysisInfo>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.DataAnalysisInfo value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Three values follow; all are strings, so a reordered write would misplace values
            // without raising any error.
            writer.WriteArrayHeader(3);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Id, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
            // Value is written as a string, not as a number.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Value, options);
        }

        public global::MelveRel.Collaboration.Model.DataAnalysisInfo Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            // Counts a nesting level against the limit in options.Security.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // A header of 2 leaves Value unset.
            var ____result = new global::MelveRel.Collaboration.Model.DataAnalysisInfo();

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
                        // Value is read last, at index 2.
                        ____result.Value = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    // Elements past index 2 are skipped.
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
