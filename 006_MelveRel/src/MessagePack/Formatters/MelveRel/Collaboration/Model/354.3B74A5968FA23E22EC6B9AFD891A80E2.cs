/*
 * Converts FirstModel to and from a four-element MessagePack array of ID, Name, Type and State.
 * Several other formatters here start their arrays with these four elements in this same order, so
 * this layout is the prefix they share.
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


    internal sealed class FirstModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.FirstModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.FirstModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Four values follow; the header must match the writes.
            writer.WriteArrayHeader(4);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Type, options);
            // State is the only integer, written directly in its shortest form.
            writer.Write(value.State);
        }

        public global::MelveRel.Collaboration.Model.FirstModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Nil produces null.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Counts a nesting level, which is undone just before return.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // A header of 3 leaves State at its constructor value.
            var ____result = new global::MelveRel.Collaboration.Model.FirstModel();

            // Bounded by the count in the data.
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
                        // ReadInt32 throws if the value is not an integer that fits in an int.
                        ____result.State = reader.ReadInt32();
                        break;
                    // Anything after index 3 is skipped.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Balances DepthStep.
            reader.Depth--;
            return ____result;
        }
    }

}
