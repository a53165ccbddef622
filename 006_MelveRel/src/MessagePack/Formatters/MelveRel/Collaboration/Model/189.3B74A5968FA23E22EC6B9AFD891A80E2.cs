/*
 * Converts CooperationPrjUserRightsRelModel to and from a thirteen-element MessagePack array, one
 * element per member in a fixed order. Its first nine elements have the same order and types as
 * SecondModelFormatter's, followed by ObjectID, Account, Rights and ProjectID. State is the only
 * member written as a raw integer.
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


    internal sealed class CooperationPrjUserRightsRelModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CooperationPrjUserRightsRelModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CooperationPrjUserRightsRelModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Null turns into nil, which Deserialize maps back to null.
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Thirteen values follow; the header and the writes must agree, or the reader loses
            // its place.
            writer.WriteArrayHeader(13);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Type, options);
            // State is the lone int, at index 3.
            writer.Write(value.State);
            // Recision is kept under its own name; like the other strings, it is written as nil
            // when null.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Recision, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Title, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.CollaborativeSpace, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Owner, options);
            // Modified uses the DateTime formatter from options.Resolver.
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.Modified, options);
            // From here on, the members differ from SecondModelFormatter's layout: ObjectID,
            // Account, Rights, ProjectID.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ObjectID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Account, options);
            // Rights is a string here, not a number or a list, and is written through the string
            // formatter.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Rights, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ProjectID, options);
        }

        public global::MelveRel.Collaboration.Model.CooperationPrjUserRightsRelModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // A nil token short-circuits to null.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Counts this object against the nesting limit in options.Security by raising
            // reader.Depth by one.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            // Throws if the next token is not an array header.
            var length = reader.ReadArrayHeader();
            // Members not covered by the data keep their constructor values; for example, a header
            // of 11 leaves Rights and ProjectID unset.
            var ____result = new global::MelveRel.Collaboration.Model.CooperationPrjUserRightsRelModel();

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
                        // ReadInt32 matches the int write of State; an out-of-range integer
                        // throws.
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
                        ____result.Modified = formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Deserialize(ref reader, options);
                        break;
                    case 9:
                        ____result.ObjectID = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 10:
                        ____result.Account = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 11:
                        // Read as a string, matching the string write at index 11.
                        ____result.Rights = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 12:
                        // ProjectID is set only when the header counts 13 or more elements.
                        ____result.ProjectID = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    // Elements beyond index 12 are skipped whole.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Undoes the DepthStep above.
            reader.Depth--;
            return ____result;
        }
    }

}
