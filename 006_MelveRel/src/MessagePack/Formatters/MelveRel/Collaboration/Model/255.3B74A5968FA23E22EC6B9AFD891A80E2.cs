/*
 * Converts CooperationRoleModel to and from a six-element MessagePack array by position. The first
 * four elements have FirstModelFormatter's order and types, followed by Description and Rights.
 * Reading and writing use the same numbering.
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


    internal sealed class CooperationRoleModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CooperationRoleModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CooperationRoleModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Six values follow; the count must match the number of writes.
            writer.WriteArrayHeader(6);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Type, options);
            // State is a plain int at index 3.
            writer.Write(value.State);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Description, options);
            // Rights is a string, written as nil when null.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Rights, options);
        }

        public global::MelveRel.Collaboration.Model.CooperationRoleModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // A nil token returns null.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Counts a depth level against options.Security; the step is undone before return.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // A header of 4 fills the FirstModel-shaped members and leaves Description and Rights
            // unset.
            var ____result = new global::MelveRel.Collaboration.Model.CooperationRoleModel();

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
                        // ReadInt32 throws when the stored value is not an integer or is outside
                        // the int range.
                        ____result.State = reader.ReadInt32();
                        break;
                    case 4:
                        ____result.Description = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 5:
                        // Rights is read as a string, matching its write at index 5.
                        ____result.Rights = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    // Later elements are skipped.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Restores reader.Depth.
            reader.Depth--;
            return ____result;
        }
    }

}
