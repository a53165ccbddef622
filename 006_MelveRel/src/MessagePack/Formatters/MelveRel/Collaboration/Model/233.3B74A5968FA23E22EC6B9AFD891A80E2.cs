/*
 * Handles every closed CooperationResult<T> by writing Flag, MsgValue and Target as a
 * three-element MessagePack array and reading them back by index. The resolver builds this
 * formatter by reflection for each T it meets, and the formatter in turn asks options.Resolver for
 * T's own formatter to encode Target.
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


    internal sealed class CooperationResultFormatter<T> : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CooperationResult<T>>
        where T : class, new() 
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CooperationResult<T> value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Three values follow; the first two match the non-generic CooperationResult layout,
            // so a reader of that shape sees Target as an extra element and skips it.
            writer.WriteArrayHeader(3);
            formatterResolver.GetFormatterWithVerify<global::MelveRel.Collaboration.Model.ResultFlag>().Serialize(ref writer, value.Flag, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.MsgValue, options);
            // T's formatter is looked up on each call, and GetFormatterWithVerify throws if
            // options.Resolver has none for T. A null Target is left to that formatter; the model
            // formatters in this resolver write nil for it.
            formatterResolver.GetFormatterWithVerify<T>().Serialize(ref writer, value.Target, options);
        }

        public global::MelveRel.Collaboration.Model.CooperationResult<T> Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (reader.TryReadNil())
            {
                return null;
            }

            // Counts a depth level for the result itself.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // Target stays at its initial value when the header is shorter than 3.
            var ____result = new global::MelveRel.Collaboration.Model.CooperationResult<T>();

            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        ____result.Flag = formatterResolver.GetFormatterWithVerify<global::MelveRel.Collaboration.Model.ResultFlag>().Deserialize(ref reader, options);
                        break;
                    case 1:
                        ____result.MsgValue = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 2:
                        // When T's formatter is one of this resolver's model formatters, it adds
                        // its own depth step on top of the one taken here.
                        ____result.Target = formatterResolver.GetFormatterWithVerify<T>().Deserialize(ref reader, options);
                        break;
                    // Indices from 3 on are skipped.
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
