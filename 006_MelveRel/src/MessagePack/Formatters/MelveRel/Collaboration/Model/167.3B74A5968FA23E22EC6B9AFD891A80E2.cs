/*
 * Writes CooperationPackagePermissionModel as a ten-element MessagePack array and reads it back by
 * index. Deserialize's case numbers are the positions Serialize writes, so a member's index can
 * change only if both methods change. The int PermissionType and the bool IsAllChild are written
 * directly rather than through the resolver.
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


    internal sealed class CooperationPackagePermissionModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CooperationPackagePermissionModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CooperationPackagePermissionModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Ten values follow; the count must stay equal to the number of writes below, or the
            // reader will drift into the next object.
            writer.WriteArrayHeader(10);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ProjectId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.PackageId, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.UserId, options);
            // PermissionType is a plain int at index 4.
            writer.Write(value.PermissionType);
            // IsAllChild is written as a MessagePack true or false token, one byte either way.
            writer.Write(value.IsAllChild);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Creator, options);
            // Creator is paired with CreateTime and Modifier with ModifyTime; both times use the
            // resolver's DateTime formatter.
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.CreateTime, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Modifier, options);
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.ModifyTime, options);
        }

        public global::MelveRel.Collaboration.Model.CooperationPackagePermissionModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // A nil token yields null without reading further.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Adds this object to reader.Depth and throws if the limit in options.Security is
            // passed.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            var ____result = new global::MelveRel.Collaboration.Model.CooperationPackagePermissionModel();

            // A header of 6 sets the members up to IsAllChild; the creator and modifier fields
            // then keep their constructor values.
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        ____result.ID = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 1:
                        ____result.ProjectId = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 2:
                        ____result.PackageId = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 3:
                        ____result.UserId = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 4:
                        // The element must be an integer token that fits in an int, or ReadInt32
                        // throws.
                        ____result.PermissionType = reader.ReadInt32();
                        break;
                    case 5:
                        // ReadBoolean throws if the token at index 5 is not true or false, for
                        // example an integer 1.
                        ____result.IsAllChild = reader.ReadBoolean();
                        break;
                    case 6:
                        ____result.Creator = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 7:
                        ____result.CreateTime = formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Deserialize(ref reader, options);
                        break;
                    case 8:
                        ____result.Modifier = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 9:
                        ____result.ModifyTime = formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Deserialize(ref reader, options);
                        break;
                    // Unknown trailing elements are skipped so that wider arrays still load.
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Matches the earlier DepthStep.
            reader.Depth--;
            return ____result;
        }
    }

}
