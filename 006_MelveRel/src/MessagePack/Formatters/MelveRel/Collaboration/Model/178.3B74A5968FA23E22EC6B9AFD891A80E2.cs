/*
 * Encodes CooperationPermissionModel as a fourteen-element MessagePack array and decodes it back
 * by index. The first nine positions follow the same member order as SecondModelFormatter, and
 * five permission-specific members come after them. Serialize and Deserialize share one numbering,
 * so they must be edited together.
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


    internal sealed class CooperationPermissionModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CooperationPermissionModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CooperationPermissionModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Fourteen values follow; the reader takes this count as the whole extent of the
            // object.
            writer.WriteArrayHeader(14);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Type, options);
            // State is written as a raw int at index 3.
            writer.Write(value.State);
            // Recision, Title, CollaborativeSpace and Owner are plain strings; null values become
            // nil.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Recision, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Title, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.CollaborativeSpace, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Owner, options);
            // Modified is handled by the DateTime formatter from options.Resolver.
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.Modified, options);
            // ObjectID, DataID and Account begin the members that SecondModelFormatter does not
            // write.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ObjectID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.DataID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Account, options);
            // PermissionType is a second raw int, at index 12.
            writer.Write(value.PermissionType);
            // ProjectID is the last element, at index 13.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ProjectID, options);
        }

        public global::MelveRel.Collaboration.Model.CooperationPermissionModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Returns null when the data holds nil in place of the array.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Takes one depth level for this object, checked against options.Security and undone
            // by reader.Depth-- at the end.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // A fresh instance is made first and then filled: with a header of 9, the result gets
            // only the SecondModel-shaped members, and the permission members keep their defaults.
            var ____result = new global::MelveRel.Collaboration.Model.CooperationPermissionModel();

            // The data's count, not the number of members, bounds the loop.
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
                        // ReadInt32 throws if the stored integer is outside the int range.
                        ____result.State = reader.ReadInt32();
                        break;
                    case 4:
                        ____result.Recision = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 5:
                        ____result.Title = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 6:
                        ____result.CollaborativeSpace = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 7:
                        ____result.Owner = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 8:
                        // Reads the timestamp with the DateTime formatter from options.Resolver,
                        // as Serialize wrote it.
                        ____result.Modified = formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Deserialize(ref reader, options);
                        break;
                    case 9:
                        ____result.ObjectID = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 10:
                        ____result.DataID = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 11:
                        ____result.Account = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 12:
                        // Index 12 must be read as an int because Serialize wrote PermissionType
                        // as an int.
                        ____result.PermissionType = reader.ReadInt32();
                        break;
                    case 13:
                        ____result.ProjectID = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    // Extra elements from index 14 on are skipped.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Brings reader.Depth back to its value before this object.
            reader.Depth--;
            return ____result;
        }
    }

}
