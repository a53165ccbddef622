/*
 * Encodes BranchAdditional as a two-element MessagePack array, Name then Comment, and decodes it
 * by the same positions; a null model maps to nil and back.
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


    internal sealed class BranchAdditionalFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.BranchAdditional>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.BranchAdditional value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Two values follow; swapping the two writes would swap Name and Comment on every
            // read.
            writer.WriteArrayHeader(2);
            // A null Name or Comment is written as nil.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Comment, options);
        }

        public global::MelveRel.Collaboration.Model.BranchAdditional Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // A nil token returns null before the depth step.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Counts this object toward the depth limit in options.Security.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            var ____result = new global::MelveRel.Collaboration.Model.BranchAdditional();

            // A header of 1 sets only Name; a header of 0 returns an instance with both members
            // unset.
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        ____result.Name = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 1:
                        ____result.Comment = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    // Elements after the second are skipped.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Undoes the depth step.
            reader.Depth--;
            return ____result;
        }
    }

}
