/*
 * Writes the non-generic CooperationResult as a two-element MessagePack array, Flag then MsgValue,
 * and reads it back by position. Flag is encoded by the ResultFlag formatter found through
 * options.Resolver, which in this resolver writes it as an int.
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


    internal sealed class CooperationResultFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CooperationResult>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CooperationResult value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Two values follow: the flag and the message string.
            writer.WriteArrayHeader(2);
            // GetFormatterWithVerify throws if options.Resolver has no ResultFlag formatter; this
            // resolver registers one under key 12.
            formatterResolver.GetFormatterWithVerify<global::MelveRel.Collaboration.Model.ResultFlag>().Serialize(ref writer, value.Flag, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.MsgValue, options);
        }

        public global::MelveRel.Collaboration.Model.CooperationResult Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Nil becomes a null result.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Counts a depth level; reader.Depth-- before return undoes it.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // A header of 1 sets only Flag; MsgValue keeps its constructor value.
            var ____result = new global::MelveRel.Collaboration.Model.CooperationResult();

            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        // With ResultFlagFormatter, any int is cast to ResultFlag, including
                        // values that match no named member.
                        ____result.Flag = formatterResolver.GetFormatterWithVerify<global::MelveRel.Collaboration.Model.ResultFlag>().Deserialize(ref reader, options);
                        break;
                    case 1:
                        ____result.MsgValue = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    // Extra elements are skipped.
                    default:
                        reader.Skip();
                        break;
                }
            }

            reader.Depth--;
            return ____result;
        }
    }

}
