/*
 * Converts CooperationProjectModel to and from a seventeen-element MessagePack array by position.
 * The first nine elements repeat SecondModelFormatter's order, with the one at index 6 read and
 * written through a cast to SecondModel. The project-specific members follow, including a second
 * CollaborativeSpace at index 13 taken through CooperationProjectModel itself. Serialize and
 * Deserialize share this numbering, so both must change together.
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


    internal sealed class CooperationProjectModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CooperationProjectModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CooperationProjectModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Seventeen values follow; the reader treats exactly that many elements as belonging
            // to this object.
            writer.WriteArrayHeader(17);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Type, options);
            // State is a raw int at index 3.
            writer.Write(value.State);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Recision, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Title, options);
            // The cast makes the compiler bind CollaborativeSpace as declared on SecondModel. If
            // CooperationProjectModel declares its own member of that name, hiding the base one,
            // this element and the one at index 13 carry two separate values; otherwise they carry
            // the same value twice.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, ((global::MelveRel.Collaboration.Model.SecondModel)value).CollaborativeSpace, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Owner, options);
            // Modified is handled by the DateTime formatter from options.Resolver.
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.Modified, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ObjectID, options);
            // From index 10 on, the elements are the project's own: ProjectName, ShortName,
            // DataType, CollaborativeSpace, ProductLibrary, Secret and MainLineProjectId.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ProjectName, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ShortName, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.DataType, options);
            // This CollaborativeSpace is bound through CooperationProjectModel, unlike the one at
            // index 6.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.CollaborativeSpace, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ProductLibrary, options);
            // Secret is the second raw int, at index 15.
            writer.Write(value.Secret);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.MainLineProjectId, options);
        }

        public global::MelveRel.Collaboration.Model.CooperationProjectModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Nil stands for a null model.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Counts one nesting level against the limit in options.Security; reader.Depth-- at
            // the end reverses it.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // Fields are filled into a new instance as elements arrive, so a header of 10 leaves
            // every project-specific member unset.
            var ____result = new global::MelveRel.Collaboration.Model.CooperationProjectModel();

            // Loops over the count found in the data; for a header of 17, every case runs once, in
            // index order.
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
                        // ReadInt32 pairs with the int written for State.
                        ____result.State = reader.ReadInt32();
                        break;
                    case 4:
                        ____result.Recision = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 5:
                        ____result.Title = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    // Assigning through the cast sets the SecondModel-declared member, mirroring
                    // index 6 in Serialize; when the derived class hides that member, dropping the
                    // cast would send this value to the member set at index 13.
                    case 6:
                        ((global::MelveRel.Collaboration.Model.SecondModel)____result).CollaborativeSpace = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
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
                        ____result.ProjectName = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 11:
                        ____result.ShortName = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 12:
                        ____result.DataType = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 13:
                        // Sets the member bound through CooperationProjectModel; when the two
                        // CollaborativeSpace members are distinct, both survive the round trip.
                        ____result.CollaborativeSpace = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 14:
                        ____result.ProductLibrary = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 15:
                        // ReadInt32 must match the int write of Secret; an integer outside the int
                        // range throws.
                        ____result.Secret = reader.ReadInt32();
                        break;
                    case 16:
                        // MainLineProjectId is read only when the header reports 17 or more
                        // elements.
                        ____result.MainLineProjectId = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    // Elements past index 16 are skipped.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Restores reader.Depth to its value before DepthStep.
            reader.Depth--;
            return ____result;
        }
    }

}
