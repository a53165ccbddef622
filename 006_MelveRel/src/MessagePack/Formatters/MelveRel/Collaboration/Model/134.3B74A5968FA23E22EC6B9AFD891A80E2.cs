/*
 * Maps CooperationOperationApplyDetailModel onto a ten-element MessagePack array by position, and
 * back. Serialize's write order fixes each member's index and Deserialize's switch uses the same
 * indices, so reordering members in only one method would place values into the wrong members.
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


    internal sealed class CooperationOperationApplyDetailModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CooperationOperationApplyDetailModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CooperationOperationApplyDetailModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Ten values follow: eight strings and the two ints State and OperaType.
            writer.WriteArrayHeader(10);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Type, options);
            // State at index 3 and OperaType at index 5 are plain ints written without the
            // resolver.
            writer.Write(value.State);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ApplyID, options);
            writer.Write(value.OperaType);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.TableName, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.TargetDataID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ApplyData, options);
            // The string formatter writes a null string as nil, and it reads back as null.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.OriginalData, options);
        }

        public global::MelveRel.Collaboration.Model.CooperationOperationApplyDetailModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // A nil in place of the array yields a null model.
            if (reader.TryReadNil())
            {
                return null;
            }

            // DepthStep counts this object toward the depth limit in options.Security and throws
            // when the limit is passed.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            var ____result = new global::MelveRel.Collaboration.Model.CooperationOperationApplyDetailModel();

            // For a header of 4, the loop sets ID, Name, Type and State, while ApplyID through
            // OriginalData keep their constructor values.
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
                        ____result.State = reader.ReadInt32();
                        break;
                    case 4:
                        ____result.ApplyID = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 5:
                        // Both ints are read with ReadInt32, matching the int writes in Serialize;
                        // an integer outside the int range throws.
                        ____result.OperaType = reader.ReadInt32();
                        break;
                    case 6:
                        ____result.TableName = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 7:
                        ____result.TargetDataID = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 8:
                        ____result.ApplyData = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 9:
                        ____result.OriginalData = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    // Any index of 10 or more is skipped, consuming the whole element, including
                    // any nested arrays or maps.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Undoes the depth step taken after the nil check.
            reader.Depth--;
            return ____result;
        }
    }

}
