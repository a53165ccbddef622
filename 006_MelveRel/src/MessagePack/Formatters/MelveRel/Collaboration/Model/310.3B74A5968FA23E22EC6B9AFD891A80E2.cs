/*
 * Writes CooperationUserModel as a fourteen-element MessagePack array and reads it back by index.
 * The first four elements follow FirstModelFormatter's layout. The rest are account strings, the
 * bool CreateProjectFlag, the creator and two timestamps, and the DepartmentID and RoleID strings.
 * Serialize and Deserialize share the numbering, so both change together.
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


    internal sealed class CooperationUserModelFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.CooperationUserModel>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.CooperationUserModel value, global::MessagePack.MessagePackSerializerOptions options)
        {
            // Null is written as nil.
            if (value == null)
            {
                writer.WriteNil();
                return;
            }

            var formatterResolver = options.Resolver;
            // Fourteen values follow; the count has to match the writes exactly.
            writer.WriteArrayHeader(14);
            // ID, Name and Type are strings at indices 0 to 2.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Type, options);
            // State is a raw int at index 3.
            writer.Write(value.State);
            // AccName, Password, Email and Tel are strings at indices 4 to 7, each written as
            // given, or as nil when null.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.AccName, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Password, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Email, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Tel, options);
            // CreateProjectFlag is a MessagePack boolean at index 8.
            writer.Write(value.CreateProjectFlag);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Creator, options);
            // CreateTime and ModifyTime use the DateTime formatter from options.Resolver.
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.CreateTime, options);
            formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Serialize(ref writer, value.ModifyTime, options);
            // DepartmentID and RoleID, at indices 12 and 13, are strings; they are not turned into
            // department or role models here.
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.DepartmentID, options);
            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.RoleID, options);
        }

        /// <summary>
        /// Reads a model written by Serialize above, or by any writer that uses the same index
        /// order.
        /// </summary>
        public global::MelveRel.Collaboration.Model.CooperationUserModel Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // A nil token yields null.
            if (reader.TryReadNil())
            {
                return null;
            }

            // Adds this object to reader.Depth and throws past the limit in options.Security.
            options.Security.DepthStep(ref reader);
            var formatterResolver = options.Resolver;
            var length = reader.ReadArrayHeader();
            // A header of 8 sets members up to Tel and leaves the flag, creator, timestamps,
            // DepartmentID and RoleID at their constructor values.
            var ____result = new global::MelveRel.Collaboration.Model.CooperationUserModel();

            // The data's count bounds the loop; each index sets at most one member.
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
                        // ReadInt32 matches the int write of State.
                        ____result.State = reader.ReadInt32();
                        break;
                    case 4:
                        ____result.AccName = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 5:
                        // Password is read as the string that was written at index 5.
                        ____result.Password = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 6:
                        ____result.Email = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 7:
                        ____result.Tel = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 8:
                        // ReadBoolean throws unless the token is true or false.
                        ____result.CreateProjectFlag = reader.ReadBoolean();
                        break;
                    case 9:
                        ____result.Creator = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 10:
                        ____result.CreateTime = formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Deserialize(ref reader, options);
                        break;
                    case 11:
                        ____result.ModifyTime = formatterResolver.GetFormatterWithVerify<global::System.DateTime>().Deserialize(ref reader, options);
                        break;
                    case 12:
                        ____result.DepartmentID = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    case 13:
                        // RoleID is read only when all fourteen elements are present.
                        ____result.RoleID = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                        break;
                    // Later elements are skipped.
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
