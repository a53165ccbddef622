/*
 * Converts SecondModel to and from a nine-element MessagePack array: FirstModel's four-element
 * layout, then Recision, Title, CollaborativeSpace, Owner and Modified. Several other formatters
 * here begin with this same nine-element prefix. CooperationProjectModelFormatter writes this
 * type's CollaborativeSpace through a cast at index 6.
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


    internal sealed class SecondModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.SecondModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.SecondModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Null is written as nil.
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Nine values follow; readers use this count as the end of the object.
            writer.WriteArrayHeader(9);
            // ID, Name and Type lead, at indices 0 to 2.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Type, options);
            // State is the only raw int, at index 3.
            writer.Write(value.State);
            // Recision is kept under its own name and written as a string.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Recision, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Title, options);
            // CollaborativeSpace is a plain string here, not a nested CollaborativeSpaceModel.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.CollaborativeSpace, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Owner, options);
            // Modified closes the array through the DateTime formatter from options.Resolver.
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.Modified, options);
        }

        public global::MelveRel.Collaboration.Model.SecondModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Nil yields a null model.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Adds a nesting level and throws past the limit in options.Security.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // A header of 4 reads only the FirstModel-shaped prefix; the other five members keep
            // their constructor values.
            var ____result = new global::MelveRel.Collaboration.Model.SecondModel();

            // Bounded by the count in the data.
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
                    case 4:
                        ____result.Recision = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 5:
                        ____result.Title = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 6:
                        // Index 6 sets the member as declared on SecondModel, the same one
                        // CooperationProjectModelFormatter reaches through its cast.
                        ____result.CollaborativeSpace = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 7:
                        ____result.Owner = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 8:
                        // Read through the DateTime formatter from options.Resolver, as it was
                        // written.
                        ____result.Modified = formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Deserialize(ref reader, options);
                        break;
                    // Elements after index 8 are skipped.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Reverses DepthStep.
            reader.Depth--;
            return ____result;
        }
    }

}
