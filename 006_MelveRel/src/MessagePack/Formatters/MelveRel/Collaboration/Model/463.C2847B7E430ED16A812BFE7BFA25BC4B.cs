/*
 * Encodes ModelibKind as a bare int and decodes it by casting that int back, with no null handling
 * because an enum value cannot be null.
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


    internal sealed class ModelibKindFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Collaboration.Model.ModelibKind>
    {

        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Collaboration.Model.ModelibKind value, global::MessagePack.MessagePackSerializerOptions options)
        {
            writer.Write((int)value);
        }

        public global::MelveRel.Collaboration.Model.ModelibKind Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
        {
            // ReadInt32 throws for a stored integer outside the int range; any value inside it is
            // cast without checking that it names a member.
            return (global::MelveRel.Collaboration.Model.ModelibKind)reader.ReadInt32();
        }
    }

}
