/*
 * Converts CooperationUserOnlineModel to and from an eight-element MessagePack array by index:
 * FirstModelFormatter's four-element layout, then Account, MAC, IP and ConnectTime. Both methods
 * use the same numbering and must change together.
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


    internal sealed class CooperationUserOnlineModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CooperationUserOnlineModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CooperationUserOnlineModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Null becomes nil, which Deserialize returns as null.
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Eight values follow; the header must agree with the writes.
            writer.WriteArrayHeader(8);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Type, options);
            // State is a raw int at index 3.
            writer.Write(value.State);
            // Account, MAC and IP are strings at indices 4, 5 and 6, written as nil when null.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Account, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.MAC, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.IP, options);
            // ConnectTime is the last element and uses the DateTime formatter from
            // options.Resolver.
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.ConnectTime, options);
        }

        public global::MelveRel.Collaboration.Model.CooperationUserOnlineModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Nil stands for a null model.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Counts one nesting level, checked against options.Security.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // Indices that are not read leave the constructor values in place; a header of 7
            // leaves ConnectTime unset.
            var ____result = new global::MelveRel.Collaboration.Model.CooperationUserOnlineModel();

            // Runs for each element the header reports, whatever length the data holds.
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
                        // ReadInt32 throws for integers outside the int range.
                        ____result.State = reader.ReadInt32();
                        break;
                    case 4:
                        ____result.Account = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 5:
                        // MAC is at index 5 and IP at index 6, as written.
                        ____result.MAC = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 6:
                        ____result.IP = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 7:
                        // ConnectTime is read through the resolver's DateTime formatter, matching
                        // its write.
                        ____result.ConnectTime = formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Deserialize(ref reader, options);
                        break;
                    // Elements beyond index 7 are skipped.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Undoes the depth step.
            reader.Depth--;
            return ____result;
        }
    }

}
