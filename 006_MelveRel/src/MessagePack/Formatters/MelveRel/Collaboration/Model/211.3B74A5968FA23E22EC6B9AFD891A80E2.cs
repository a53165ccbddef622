/*
 * Writes CooperationProjectReferFileModel as a thirteen-element MessagePack array of strings and
 * booleans, and reads it back by index. The three flags IsPreset, IsReadOnly and IsCooperate are
 * written as MessagePack booleans at indices 6, 11 and 12; every other member is a string written
 * through the resolver. The two methods share one index order.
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


    internal sealed class CooperationProjectReferFileModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CooperationProjectReferFileModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CooperationProjectReferFileModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            // A null model is encoded as nil, so Deserialize returns null for it.
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Thirteen values follow; the count must keep pace with the writes below.
            writer.WriteArrayHeader(13);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Id, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ProjectId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Key, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Caption, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.FullPath, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.RefPath, options);
            // IsPreset sits at index 6, between the path strings and TemporaryWorkDir, as a
            // single-byte true or false.
            writer.Write(value.IsPreset);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.TemporaryWorkDir, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.MetaModel, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ModelVersion, options);
            // ModelFile is the last string, at index 10; only the two flags come after it.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ModelFile, options);
            // IsReadOnly and IsCooperate close the array, at indices 11 and 12.
            writer.Write(value.IsReadOnly);
            writer.Write(value.IsCooperate);
        }

        public global::MelveRel.Collaboration.Model.CooperationProjectReferFileModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Consumes a nil token and returns null; any other token is left for the header read.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Raises reader.Depth by one and throws past the limit in options.Security.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // Members keep their constructor values until their index is read; a header of 11
            // leaves both trailing flags unset.
            var ____result = new global::MelveRel.Collaboration.Model.CooperationProjectReferFileModel();

            // The loop is bounded by the data's count, so arrays of any length can be read.
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        ____result.Id = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 1:
                        ____result.ProjectId = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 2:
                        ____result.Key = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 3:
                        ____result.Caption = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 4:
                        ____result.FullPath = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 5:
                        ____result.RefPath = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 6:
                        // ReadBoolean throws unless the element is a true or false token, so a 0
                        // or 1 integer in this slot fails here.
                        ____result.IsPreset = reader.ReadBoolean();
                        break;
                    case 7:
                        ____result.TemporaryWorkDir = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 8:
                        ____result.MetaModel = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 9:
                        ____result.ModelVersion = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 10:
                        ____result.ModelFile = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 11:
                        ____result.IsReadOnly = reader.ReadBoolean();
                        break;
                    case 12:
                        // Index 12, IsCooperate, is the last element this class reads.
                        ____result.IsCooperate = reader.ReadBoolean();
                        break;
                    // Indices from 13 on are skipped, each as one complete element.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Balances DepthStep before returning.
            reader.Depth--;
            return ____result;
        }
    }

}
