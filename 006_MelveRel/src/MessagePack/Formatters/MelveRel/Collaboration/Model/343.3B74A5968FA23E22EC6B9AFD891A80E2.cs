/*
 * Encodes DataAnalysisModel as a two-element MessagePack array, Version then the DataAnalysisInfos
 * list, and decodes it by position. The list goes to the List formatter from options.Resolver,
 * which this resolver maps to ListFormatter<DataAnalysisInfo>; that formatter encodes each item
 * with the DataAnalysisInfo formatter it gets from the same resolver.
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


    internal sealed class DataAnalysisModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.DataAnalysisModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.DataAnalysisModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Two values follow: a string and a list.
            writer.WriteArrayHeader(2);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Version, options);
            // A null list and an empty list differ on the wire: the list formatter writes nil for
            // the first and an array header of 0 for the second.
            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::MelveRel.Collaboration.Model.DataAnalysisInfo>>().Serialize(ref writer, value.DataAnalysisInfos, options);
        }

        public global::MelveRel.Collaboration.Model.DataAnalysisModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            // Takes one depth level for the model itself.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // A header of 1 leaves DataAnalysisInfos unset.
            var ____result = new global::MelveRel.Collaboration.Model.DataAnalysisModel();

            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        ____result.Version = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 1:
                        // Each item the list formatter reads takes its own depth step inside
                        // DataAnalysisInfoFormatter.
                        ____result.DataAnalysisInfos = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::MelveRel.Collaboration.Model.DataAnalysisInfo>>().Deserialize(ref reader, options);
                        break;
                    // Extra elements are skipped.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Restores the depth for this object.
            reader.Depth--;
            return ____result;
        }
    }

}
