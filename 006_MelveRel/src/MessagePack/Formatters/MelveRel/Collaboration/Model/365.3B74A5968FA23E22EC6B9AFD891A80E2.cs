/*
 * Writes ModelibAccessConfig as a four-element MessagePack array, two booleans followed by
 * Password and WhiteMacs, and reads it back by the same positions.
 */
using MessagePack;

#pragma warning disable 618
#pragma warning disable 612
#pragma warning disable 414
#pragma warning disable 168

namespace MessagePack.Formatters.MelveRel.Collaboration.Model
{
    using System.Buffers;
    using MessagePack;


    internal sealed class ModelibAccessConfigFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.ModelibAccessConfig>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.ModelibAccessConfig value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Four values follow; the count must match the writes below.
            writer.WriteArrayHeader(4);
            // IsPasswordUsed and IsWhiteMacUsed are written as MessagePack booleans at indices 0
            // and 1.
            writer.Write(value.IsPasswordUsed);
            writer.Write(value.IsWhiteMacUsed);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Password, options);
            // List<string> is not in this resolver's lookup table, so its formatter must come from
            // another resolver in options.Resolver, or GetFormatterWithVerify throws.
            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<string>>().Serialize(ref writer, value.WhiteMacs, options);
        }

        public global::MelveRel.Collaboration.Model.ModelibAccessConfig Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            // Counts a nesting level toward the limit in options.Security.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // A header of 2 sets only the two flags; Password and WhiteMacs keep their constructor
            // values.
            var ____result = new global::MelveRel.Collaboration.Model.ModelibAccessConfig();

            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        // ReadBoolean throws unless the token is true or false.
                        ____result.IsPasswordUsed = reader.ReadBoolean();
                        break;
                    case 1:
                        ____result.IsWhiteMacUsed = reader.ReadBoolean();
                        break;
                    case 2:
                        ____result.Password = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 3:
                        // Read with the same List<string> formatter from options.Resolver that
                        // Serialize used.
                        ____result.WhiteMacs = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<string>>().Deserialize(ref reader, options);
                        break;
                    // Extra elements are skipped.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Undoes DepthStep.
            reader.Depth--;
            return ____result;
        }
    }

}
