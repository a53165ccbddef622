/*
 * Turns CooperationOperationLogModel into a twelve-element MessagePack array and back, identifying
 * each member by its index. The order written by Serialize is the order Deserialize's switch
 * expects. SubmitLabel is the only 64-bit member and is written and read as a long.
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


    internal sealed class CooperationOperationLogModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CooperationOperationLogModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CooperationOperationLogModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Twelve values follow; a mismatch here would shift every value after this object for
            // the reader.
            writer.WriteArrayHeader(12);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Type, options);
            // State is a plain int at index 3.
            writer.Write(value.State);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ProjectID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.SubmitText, options);
            // SubmitTime goes through the resolver's DateTime formatter.
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.SubmitTime, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Account, options);
            // SubmitLabel is written as a long, but MessagePack still picks the shortest encoding:
            // a value such as 42 takes one byte and still reads back with ReadInt64.
            writer.Write(value.SubmitLabel);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.IP, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.OperationID, options);
            // Mark closes the array, at index 11.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Mark, options);
        }

        public global::MelveRel.Collaboration.Model.CooperationOperationLogModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // A nil token means the model was null when written.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Takes one depth step for this object, checked against options.Security and paired
            // with reader.Depth-- at the end.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            var ____result = new global::MelveRel.Collaboration.Model.CooperationOperationLogModel();

            // A header shorter than twelve leaves the later members unset; with 7, Account,
            // SubmitLabel, IP, OperationID and Mark stay at their initial values.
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
                        // ReadInt32 here and ReadInt64 at index 8 must match the int and long
                        // types of State and SubmitLabel; either read throws if the stored integer
                        // does not fit.
                        ____result.State = reader.ReadInt32();
                        break;
                    case 4:
                        ____result.ProjectID = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 5:
                        ____result.SubmitText = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 6:
                        ____result.SubmitTime = formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Deserialize(ref reader, options);
                        break;
                    case 7:
                        ____result.Account = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 8:
                        // Accepts any integer encoding that fits in a long, including the one-byte
                        // forms.
                        ____result.SubmitLabel = reader.ReadInt64();
                        break;
                    case 9:
                        ____result.IP = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 10:
                        ____result.OperationID = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 11:
                        ____result.Mark = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    // Elements after index 11 are consumed and ignored.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Restores the depth before returning.
            reader.Depth--;
            return ____result;
        }
    }

}
