/*
 * Serializes CooperationNoteModel as an eleven-element MessagePack array and reads it back, with
 * each member tied to a fixed array index. The write order in Serialize defines those indices and
 * Deserialize's switch follows the same numbering, so the two methods change together.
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


    internal sealed class CooperationNoteModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CooperationNoteModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CooperationNoteModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Null models are encoded as nil so that Deserialize can return null for them.
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Eleven values follow this header; it must match exactly, because readers skip or
            // stop by count.
            writer.WriteArrayHeader(11);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Id, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ProjectId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.DataId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.PropertyId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Title, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Content, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Noter, options);
            // CreateTime and DeleteTime use the DateTime formatter from options.Resolver; if that
            // resolver has none, GetFormatterWithVerify throws.
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.CreateTime, options);
            // State sits between the two timestamps, at index 8, and is written as a raw int.
            writer.Write(value.State);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Deleter, options);
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.DeleteTime, options);
        }

        public global::MelveRel.Collaboration.Model.CooperationNoteModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            // Adds one to reader.Depth and throws if that passes the maximum set in
            // options.Security; reader.Depth-- at the end restores it.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            var ____result = new global::MelveRel.Collaboration.Model.CooperationNoteModel();

            // length comes from the data, not from this class: a header of 9 leaves Deleter and
            // DeleteTime unset, and a header of 12 has its twelfth element skipped.
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        ____result.Id = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 1:
                        ____result.ProjectId = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 2:
                        ____result.DataId = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 3:
                        ____result.PropertyId = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 4:
                        ____result.Title = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 5:
                        ____result.Content = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 6:
                        ____result.Noter = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 7:
                        ____result.CreateTime = formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Deserialize(ref reader, options);
                        break;
                    case 8:
                        // Read with ReadInt32 because Serialize wrote an int; the token must be a
                        // MessagePack integer or the read throws.
                        ____result.State = reader.ReadInt32();
                        break;
                    case 9:
                        ____result.Deleter = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 10:
                        ____result.DeleteTime = formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Deserialize(ref reader, options);
                        break;
                    // Skipping rather than failing lets arrays longer than eleven elements be
                    // read.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Restores the depth raised by DepthStep before the result is handed back.
            reader.Depth--;
            return ____result;
        }
    }

}
