/*
 * Writes CooperationCollaborativeSpaceModel as a four-element MessagePack array in
 * FirstModelFormatter's order (ID, Name, Type, State) and reads it back by index. Serialize and
 * Deserialize share this numbering, so they must change together.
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


    internal sealed class CooperationCollaborativeSpaceModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CooperationCollaborativeSpaceModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CooperationCollaborativeSpaceModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Null becomes nil.
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Four values follow; the count must equal the number of writes.
            writer.WriteArrayHeader(4);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Type, options);
            // State is written as a raw int in its shortest form.
            writer.Write(value.State);
        }

        public global::MelveRel.Collaboration.Model.CooperationCollaborativeSpaceModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // A nil token yields null.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Counts a nesting level toward the limit in options.Security.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            // Throws if the next token is not an array header.
            var length = reader.ReadArrayHeader();
            // A header of 3 leaves State at its constructor value.
            var ____result = new global::MelveRel.Collaboration.Model.CooperationCollaborativeSpaceModel();

            // Bounded by the data's count, not by the four members.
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
                        // ReadInt32 throws if the stored integer does not fit in an int.
                        ____result.State = reader.ReadInt32();
                        break;
                    // Later elements are skipped.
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
