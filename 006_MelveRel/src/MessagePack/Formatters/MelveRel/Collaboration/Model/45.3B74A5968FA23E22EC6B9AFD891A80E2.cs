/*
 * Writes CollaborativeSpaceModel as a four-element MessagePack array with the same order and types
 * as FirstModelFormatter, and reads it back by index; the two methods share one numbering.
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


    internal sealed class CollaborativeSpaceModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CollaborativeSpaceModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CollaborativeSpaceModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Null becomes nil.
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
            // State is written as a raw int in its shortest integer form.
            writer.Write(value.State);
        }

        public global::MelveRel.Collaboration.Model.CollaborativeSpaceModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // A nil token returns null.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Counts a nesting level toward the limit in options.Security.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            // Throws if the next token is not an array.
            var length = reader.ReadArrayHeader();
            // A header of 2 sets ID and Name and leaves Type and State unset.
            var ____result = new global::MelveRel.Collaboration.Model.CollaborativeSpaceModel();

            // Loops over the count from the data.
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
                        // ReadInt32 throws for an integer outside the int range.
                        ____result.State = reader.ReadInt32();
                        break;
                    // Anything after index 3 is skipped.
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
