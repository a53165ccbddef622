/*
 * Encodes CooperationSubsystemProjectModel as an eight-element MessagePack array of strings and
 * decodes it back by index. Because every member is a string, swapping two writes would not fail
 * on read; it would put values into the wrong members. Serialize's order and Deserialize's cases
 * therefore have to be kept identical.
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


    internal sealed class CooperationSubsystemProjectModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CooperationSubsystemProjectModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CooperationSubsystemProjectModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Null becomes nil, not an empty array.
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Eight values follow, all of them strings.
            writer.WriteArrayHeader(8);
            // Each string goes through the resolver's string formatter, which writes nil for a
            // null value.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Id, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ProjectId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ProjectNumber, options);
            // AllocationPackage and MasterProject are at indices 4 and 5.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.AllocationPackage, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.MasterProject, options);
            // SubItem and SubItemName close the array, at 6 and 7.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.SubItem, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.SubItemName, options);
        }

        public global::MelveRel.Collaboration.Model.CooperationSubsystemProjectModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Nil produces a null model.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Raises the nesting depth by one; the limit comes from options.Security.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // Members missing from a short array keep their constructor values: a header of 3 sets
            // only Id, ProjectId and Name.
            var ____result = new global::MelveRel.Collaboration.Model.CooperationSubsystemProjectModel();

            // The count in the data bounds the loop, not the eight members here.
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
                        ____result.Name = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 3:
                        ____result.ProjectNumber = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 4:
                        ____result.AllocationPackage = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 5:
                        ____result.MasterProject = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 6:
                        // Index 6 is SubItem and index 7 is SubItemName, as written.
                        ____result.SubItem = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 7:
                        ____result.SubItemName = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    // Elements after index 7 are skipped.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Undoes the DepthStep.
            reader.Depth--;
            return ____result;
        }
    }

}
