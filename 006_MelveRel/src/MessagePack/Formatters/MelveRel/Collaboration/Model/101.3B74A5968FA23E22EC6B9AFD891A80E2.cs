/*
 * Converts CooperationDepartmentModel to and from a MessagePack array in which each member is
 * identified by its position rather than by a name. Serialize writes the members in a fixed order
 * and Deserialize assigns them back by the same index, so any change to one method has to be made
 * in the other as well.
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


    internal sealed class CooperationDepartmentModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CooperationDepartmentModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CooperationDepartmentModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // The header count, 6, must equal the number of values written after it; a reader
            // relies on it to find where this object ends.
            writer.WriteArrayHeader(6);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Comment, options);
            // Both timestamps go through whatever DateTime formatter options.Resolver supplies, so
            // their encoding follows that resolver.
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.CreateTime, options);
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.ModifyTime, options);
            // State is written as a bare int in the shortest MessagePack integer form; for
            // example, 0 takes a single byte.
            writer.Write(value.State);
        }

        public global::MelveRel.Collaboration.Model.CooperationDepartmentModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            // Counts one level of nesting against the depth limit in options.Security and throws
            // when that limit is exceeded; reader.Depth-- below undoes the step.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            var ____result = new global::MelveRel.Collaboration.Model.CooperationDepartmentModel();

            // The index drives assignment, so a header of 3 sets only ID, Name and Comment and
            // leaves the other members as the constructor left them.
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
                        ____result.Comment = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 3:
                        ____result.CreateTime = formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Deserialize(ref reader, options);
                        break;
                    case 4:
                        ____result.ModifyTime = formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Deserialize(ref reader, options);
                        break;
                    case 5:
                        ____result.State = reader.ReadInt32();
                        break;
                    // Extra elements are skipped whole: with a header of 8, indices 6 and 7 are
                    // read past, so the reader ends just after this object.
                    default:
                        reader.Skip();
                        break;
                }
            }

            reader.Depth--;
            return ____result;
        }
    }

}
