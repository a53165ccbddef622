/*
 * Converts CooperationDataLockModel to and from a fourteen-element MessagePack array by index. The
 * first nine elements follow SecondModelFormatter's order and types. ObjectID, DataID, Account and
 * ProjectID follow as strings, and the bool IsLockedAllChild closes the array. Serialize and
 * Deserialize share this numbering, so a change to one must be made in the other.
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


    internal sealed class CooperationDataLockModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CooperationDataLockModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CooperationDataLockModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Null becomes nil, so Deserialize can return null.
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Fourteen values follow; readers take this count as the whole extent of the object.
            writer.WriteArrayHeader(14);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Type, options);
            // State is the only raw int, at index 3.
            writer.Write(value.State);
            // Recision, Title, CollaborativeSpace and Owner are strings at indices 4 to 7.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Recision, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Title, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.CollaborativeSpace, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Owner, options);
            // Modified, at index 8, uses the DateTime formatter from options.Resolver.
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.Modified, options);
            // ObjectID through ProjectID, at indices 9 to 12, are the lock-specific strings.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ObjectID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.DataID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Account, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ProjectID, options);
            // IsLockedAllChild is written as a MessagePack true or false at index 13.
            writer.Write(value.IsLockedAllChild);
        }

        public global::MelveRel.Collaboration.Model.CooperationDataLockModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // A nil token gives a null model.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Raises reader.Depth and throws past the limit in options.Security; the depth is
            // lowered again before return.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            // Throws if the next token is not an array header.
            var length = reader.ReadArrayHeader();
            // Members start at constructor values; a header of 13 leaves IsLockedAllChild unset,
            // and a header of 9 leaves every lock-specific member unset.
            var ____result = new global::MelveRel.Collaboration.Model.CooperationDataLockModel();

            // Runs once per element the header reports.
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
                        // ReadInt32 matches the int write of State and throws for integers outside
                        // the int range.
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
                        // Read through the DateTime formatter from options.Resolver, matching the
                        // write at index 8.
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
                        // ProjectID is at index 12, the last string.
                        ____result.ProjectID = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 13:
                        // ReadBoolean throws unless the token is true or false.
                        ____result.IsLockedAllChild = reader.ReadBoolean();
                        break;
                    // Elements past index 13 are skipped.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Restores reader.Depth before returning.
            reader.Depth--;
            return ____result;
        }
    }

}
