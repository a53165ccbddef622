/*
 * Writes CooperationTeamModel as an eight-element MessagePack array and reads it back by index.
 * Its first four elements follow FirstModelFormatter's layout, and Manager, Creator and the two
 * timestamps come after them. Serialize and Deserialize must keep the same order.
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


    internal sealed class CooperationTeamModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CooperationTeamModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CooperationTeamModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Eight values follow; this count must equal the writes below.
            writer.WriteArrayHeader(8);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Type, options);
            // State is a raw int at index 3.
            writer.Write(value.State);
            // Manager and Creator are strings at indices 4 and 5.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Manager, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Creator, options);
            // CreateTime and ModifyTime, at indices 6 and 7, use the DateTime formatter that
            // options.Resolver supplies.
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.CreateTime, options);
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.ModifyTime, options);
        }

        public global::MelveRel.Collaboration.Model.CooperationTeamModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // A nil token yields null.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Adds a nesting level and throws once the limit in options.Security is passed.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // A header of 6 fills everything up to Creator and leaves both timestamps unset.
            var ____result = new global::MelveRel.Collaboration.Model.CooperationTeamModel();

            // Runs over the count in the data, reading each element into the member with that
            // index.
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
                        // ReadInt32 matches the int write of State and throws for integers outside
                        // the int range.
                        ____result.State = reader.ReadInt32();
                        break;
                    case 4:
                        ____result.Manager = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 5:
                        ____result.Creator = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 6:
                        // The timestamps are read through the same options.Resolver route used to
                        // write them.
                        ____result.CreateTime = formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Deserialize(ref reader, options);
                        break;
                    case 7:
                        ____result.ModifyTime = formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Deserialize(ref reader, options);
                        break;
                    // Indices from 8 on are skipped.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Reverses the depth step.
            reader.Depth--;
            return ____result;
        }
    }

}
