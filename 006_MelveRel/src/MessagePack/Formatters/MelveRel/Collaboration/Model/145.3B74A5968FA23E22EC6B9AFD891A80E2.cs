/*
 * Encodes CooperationOperationApplyModel as a fourteen-element MessagePack array and decodes it
 * back, assigning members by array index. Serialize's order is the index table for Deserialize. A
 * member added at the end of both methods keeps older data readable, because missing trailing
 * elements simply leave members at their initial values.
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


    internal sealed class CooperationOperationApplyModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CooperationOperationApplyModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CooperationOperationApplyModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Null is written as nil, not as an empty array.
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Fourteen values follow; the header has to be updated whenever a member is added or
            // removed.
            writer.WriteArrayHeader(14);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Type, options);
            // State and ApplyType are consecutive ints at indices 3 and 4, written in the shortest
            // integer encoding.
            writer.Write(value.State);
            writer.Write(value.ApplyType);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.TableName, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ApplyReason, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Creator, options);
            // CreateTime and ModifyTime are encoded by the DateTime formatter that
            // options.Resolver provides.
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.CreateTime, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.SecurityAdmin, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ApproveReason, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Modifier, options);
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.ModifyTime, options);
            // ProjectId is the last element, at index 13.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ProjectId, options);
        }

        public global::MelveRel.Collaboration.Model.CooperationOperationApplyModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Only a nil token here produces null; any other token must be an array header.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Raises reader.Depth by one and throws once the limit in options.Security is
            // exceeded; the decrement before return lowers it again.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // Built before reading, so a truncated array gives a partly filled model rather than
            // an error: a header of 9 sets members 0 to 8 and leaves SecurityAdmin through
            // ProjectId unset.
            var ____result = new global::MelveRel.Collaboration.Model.CooperationOperationApplyModel();

            // The loop runs over the count in the data, not over the fourteen members, so the data
            // decides how many members are read.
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
                        // Each int is read with ReadInt32 to match the int that was written; a
                        // larger stored integer throws instead of being cut down.
                        ____result.State = reader.ReadInt32();
                        break;
                    case 4:
                        ____result.ApplyType = reader.ReadInt32();
                        break;
                    case 5:
                        ____result.TableName = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 6:
                        ____result.ApplyReason = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 7:
                        ____result.Creator = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 8:
                        ____result.CreateTime = formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Deserialize(ref reader, options);
                        break;
                    case 9:
                        ____result.SecurityAdmin = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 10:
                        ____result.ApproveReason = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 11:
                        ____result.Modifier = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 12:
                        ____result.ModifyTime = formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Deserialize(ref reader, options);
                        break;
                    case 13:
                        // Index 13 is the last one this class knows; it is set only when the
                        // header is 14 or more.
                        ____result.ProjectId = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    // Indices from 14 on are skipped element by element.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Returns reader.Depth to its value before DepthStep.
            reader.Depth--;
            return ____result;
        }
    }

}
