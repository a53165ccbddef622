/*
 * Resolves MessagePack formatters for the Modelib contract types and implements those formatters.
 * GetFormatter<T> reads a per-type static cache, whose initializer asks a lookup helper that
 * matches exact types by Type and CooperationResult<T> by its generic definition, and returns null
 * for any other type so another resolver in the chain can supply it. Each class formatter writes
 * its object as an array in Key order, or as nil for null, and reads such an array back position
 * by position, skipping extra elements. The two enum formatters write their values as plain
 * integers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MessagePack;

#pragma warning disable 618
#pragma warning disable 612
#pragma warning disable 414
#pragma warning disable 168

namespace MessagePack
{
    using System;
    using MessagePack;

    /// <summary>
    /// Knows only the types in its two tables; string and List&lt;string&gt;, used inside these
    /// contracts, are not listed and must come from another resolver in options.Resolver.
    /// </summary>
    internal class GeneratedMessagePackResolver : global::MessagePack.IFormatterResolver
    {
        /// <summary>
        /// Private, so Instance is the only instance; no state lives in the instance, and all
        /// caching sits in static classes.
        /// </summary>
        GeneratedMessagePackResolver()
        {
        }

#pragma warning disable SA1312 // Variable names should begin with lower-case letter
        public static readonly global::MessagePack.IFormatterResolver Instance = new GeneratedMessagePackResolver();
#pragma warning restore SA1312 // Variable names should begin with lower-case letter

        /// <summary>
        /// Resolve <see cref="IMessagePackFormatter{T}"/> instance.
        /// </summary>
        public global::MessagePack.Formatters.IMessagePackFormatter<T> GetFormatter<T>()
        {
            // Each distinct T gets its own closed FormatterCache<T>, so the lookup and any
            // reflection happen once per type, on first request, and later calls only read a
            // static field.
            return FormatterCache<T>.Formatter;
        }

        /// <summary>
        /// Resolve generated message pack formatter."/&gt;.
        /// </summary>
        private static class FormatterCache<T>
        {
            /// <summary>
            /// Stays null when the helper does not know T, which signals that this resolver cannot
            /// handle that type.
            /// </summary>
            public static readonly global::MessagePack.Formatters.IMessagePackFormatter<T> Formatter;

            /// <summary>
            /// The runtime runs this at most once per T, before Formatter is first read.
            /// </summary>
            static FormatterCache()
            {
                var f = GeneratedMessagePackResolverGetFormatterHelper.GetFormatter(typeof(T));
                if (f != null)
                {
                    // For every listed type the table entry leads to a formatter for that same
                    // type, e.g. ResultFlag gives key 2 and ResultFlagFormatter, so the cast
                    // matches.
                    Formatter = (global::MessagePack.Formatters.IMessagePackFormatter<T>)f;
                    return;
                }
            }
        }

        private static class GeneratedMessagePackResolverGetFormatterHelper
        {
            /// <summary>
            /// The numbers are only case labels for the first switch in GetFormatter and must stay
            /// in step with those cases.
            /// </summary>
            private static readonly global::System.Collections.Generic.Dictionary<global::System.Type, int> closedTypeLookup;
            /// <summary>
            /// Holds generic type definitions, so CooperationResult&lt;T&gt; for any T maps to case
            /// 0 here.
            /// </summary>
            private static readonly global::System.Collections.Generic.Dictionary<global::System.Type, int> openTypeLookup;

            static GeneratedMessagePackResolverGetFormatterHelper()
            {
                closedTypeLookup = new global::System.Collections.Generic.Dictionary<global::System.Type, int>(8)
                {
                    { typeof(global::System.Collections.Generic.List<global::MelveRel.Modelib.Common.ModelibEntity>), 0 },
                    { typeof(global::MelveRel.Modelib.Common.ModelibKind), 1 },
                    { typeof(global::MelveRel.Modelib.Common.ResultFlag), 2 },
                    { typeof(global::MelveRel.Modelib.Common.CooperationResult), 3 },
                    { typeof(global::MelveRel.Modelib.Common.ModelibAccessConfig), 4 },
                    { typeof(global::MelveRel.Modelib.Common.ModelibDatas), 5 },
                    { typeof(global::MelveRel.Modelib.Common.ModelibEntity), 6 },
                    { typeof(global::MelveRel.Modelib.Common.ModelibFileInfo), 7 },
                };

                openTypeLookup = new global::System.Collections.Generic.Dictionary<global::System.Type, int>(1)
                {
                    { typeof(global::MelveRel.Modelib.Common.CooperationResult<>), 0 },
                };
            }

            /// <summary>
            /// Returns an untyped object; FormatterCache&lt;T&gt; casts it to the typed formatter
            /// interface.
            /// </summary>
            internal static object GetFormatter(global::System.Type t)
            {
                int key;
                // Exact matches are checked first, so List<ModelibEntity>, though generic, is
                // served by case 0 and never reaches the open lookup.
                if (closedTypeLookup.TryGetValue(t, out key))
                {
                    switch (key)
                    {
                        // ListFormatter writes each element through options.Resolver, which needs
                        // a formatter for ModelibEntity such as the one from case 6.
                        case 0: return new global::MessagePack.Formatters.ListFormatter<global::MelveRel.Modelib.Common.ModelibEntity>();
                        case 1: return new GeneratedMessagePackResolver.MelveRel.Modelib.Common.ModelibKindFormatter();
                        case 2: return new GeneratedMessagePackResolver.MelveRel.Modelib.Common.ResultFlagFormatter();
                        case 3: return new GeneratedMessagePackResolver.MelveRel.Modelib.Common.CooperationResultFormatter();
                        case 4: return new GeneratedMessagePackResolver.MelveRel.Modelib.Common.ModelibAccessConfigFormatter();
                        case 5: return new GeneratedMessagePackResolver.MelveRel.Modelib.Common.ModelibDatasFormatter();
                        case 6: return new GeneratedMessagePackResolver.MelveRel.Modelib.Common.ModelibEntityFormatter();
                        case 7: return new GeneratedMessagePackResolver.MelveRel.Modelib.Common.ModelibFileInfoFormatter();
                        default: return null;
                    }
                }
                else if (t.IsGenericType && openTypeLookup.TryGetValue(t.GetGenericTypeDefinition(), out key))
                {
                    switch (key)
                    {
                        // Trace for CooperationResult<ModelibDatas>: the exact table misses, the
                        // type is generic, its definition CooperationResult<> gives key 0, and
                        // reflection builds CooperationResultFormatter<ModelibDatas>.
                        case 0: return global::System.Activator.CreateInstance(typeof(GeneratedMessagePackResolver.MelveRel.Modelib.Common.CooperationResultFormatter<>).MakeGenericType(t.GenericTypeArguments));
                        default: return null;
                    }
                }

                // Non-generic types missing from the exact table, such as string, end here with
                // null.
                return null;
            }
        }

        /// <summary>
        /// These nested classes mirror the MelveRel.Modelib.Common namespace so each formatter name
        /// matches its contract type.
        /// </summary>
        internal class MelveRel
        {
            /// <summary>
            /// Inside this nesting the name MelveRel means these classes, so every contract type
            /// below is written with global:: to reach the real namespace.
            /// </summary>
            internal class Modelib
            {
                internal class Common
                {
                    /// <summary>
                    /// Writes Flag and MsgValue as a two-element array and reads them back by
                    /// position.
                    /// </summary>
                    internal sealed class CooperationResultFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Modelib.Common.CooperationResult>
                    {

                        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Modelib.Common.CooperationResult value, global::MessagePack.MessagePackSerializerOptions options)
                        {
                            // Null is written as nil so Deserialize can return null for it;
                            // without this check the property reads below would throw.
                            if (value == null)
                            {
                                writer.WriteNil();
                                return;
                            }

                            // Nested values are resolved through options.Resolver rather than this
                            // resolver, and GetFormatterWithVerify throws if nothing in that chain
                            // covers the type.
                            IFormatterResolver formatterResolver = options.Resolver;
                            // The header count equals the number of keyed properties, and elements
                            // follow in Key order, Flag then MsgValue, which is the order
                            // Deserialize assumes.
                            writer.WriteArrayHeader(2);
                            formatterResolver.GetFormatterWithVerify<global::MelveRel.Modelib.Common.ResultFlag>().Serialize(ref writer, value.Flag, options);
                            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.MsgValue, options);
                        }

                        public global::MelveRel.Modelib.Common.CooperationResult Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                        {
                            // Nil, which Serialize writes for null, returns null before any depth
                            // tracking starts.
                            if (reader.TryReadNil())
                            {
                                return null;
                            }

                            // DepthStep raises the nesting depth and throws once it passes the
                            // configured maximum; the Depth-- before returning undoes it, so the
                            // two must stay paired.
                            options.Security.DepthStep(ref reader);
                            IFormatterResolver formatterResolver = options.Resolver;
                            // The length comes from the data: with one element only Flag is read
                            // and MsgValue keeps its constructor value, string.Empty; with three
                            // elements the third is skipped.
                            var length = reader.ReadArrayHeader();
                            var ____result = new global::MelveRel.Modelib.Common.CooperationResult();

                            for (int i = 0; i < length; i++)
                            {
                                switch (i)
                                {
                                    case 0:
                                        ____result.Flag = formatterResolver.GetFormatterWithVerify<global::MelveRel.Modelib.Common.ResultFlag>().Deserialize(ref reader, options);
                                        break;
                                    case 1:
                                        ____result.MsgValue = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                        break;
                                    default:
                                        // Skip consumes one whole element, however deeply nested,
                                        // so the reader stays aligned on the next one.
                                        reader.Skip();
                                        break;
                                }
                            }

                            reader.Depth--;
                            return ____result;
                        }
                    }


                    /// <summary>
                    /// Created by reflection from the open lookup; same layout as the non-generic
                    /// formatter, with Target as a third element.
                    /// </summary>
                    internal sealed class CooperationResultFormatter<T> : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Modelib.Common.CooperationResult<T>> where T : class, new()
                    {

                        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Modelib.Common.CooperationResult<T> value, global::MessagePack.MessagePackSerializerOptions options)
                        {
                            if (value == null)
                            {
                                writer.WriteNil();
                                return;
                            }

                            IFormatterResolver formatterResolver = options.Resolver;
                            writer.WriteArrayHeader(3);
                            formatterResolver.GetFormatterWithVerify<global::MelveRel.Modelib.Common.ResultFlag>().Serialize(ref writer, value.Flag, options);
                            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.MsgValue, options);
                            // Target is written by T's formatter from options.Resolver, so T must
                            // be covered by that resolver chain or this call throws.
                            formatterResolver.GetFormatterWithVerify<T>().Serialize(ref writer, value.Target, options);
                        }

                        public global::MelveRel.Modelib.Common.CooperationResult<T> Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                        {
                            if (reader.TryReadNil())
                            {
                                return null;
                            }

                            options.Security.DepthStep(ref reader);
                            IFormatterResolver formatterResolver = options.Resolver;
                            var length = reader.ReadArrayHeader();
                            var ____result = new global::MelveRel.Modelib.Common.CooperationResult<T>();

                            for (int i = 0; i < length; i++)
                            {
                                switch (i)
                                {
                                    case 0:
                                        ____result.Flag = formatterResolver.GetFormatterWithVerify<global::MelveRel.Modelib.Common.ResultFlag>().Deserialize(ref reader, options);
                                        break;
                                    case 1:
                                        ____result.MsgValue = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                        break;
                                    case 2:
                                        // A two-element array never reaches this case, which
                                        // leaves Target null from the constructor.
                                        ____result.Target = formatterResolver.GetFormatterWithVerify<T>().Deserialize(ref reader, options);
                                        break;
                                    default:
                                        reader.Skip();
                                        break;
                                }
                            }

                            reader.Depth--;
                            return ____result;
                        }
                    }


                    internal sealed class ModelibAccessConfigFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Modelib.Common.ModelibAccessConfig>
                    {

                        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Modelib.Common.ModelibAccessConfig value, global::MessagePack.MessagePackSerializerOptions options)
                        {
                            if (value == null)
                            {
                                writer.WriteNil();
                                return;
                            }

                            IFormatterResolver formatterResolver = options.Resolver;
                            // Five elements in Key order; the two booleans are written directly
                            // rather than through a resolved formatter.
                            writer.WriteArrayHeader(5);
                            writer.Write(value.IsPasswordUsed);
                            writer.Write(value.IsWhiteMacUsed);
                            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Password, options);
                            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.AdminPassword, options);
                            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<string>>().Serialize(ref writer, value.WhiteMacs, options);
                        }

                        public global::MelveRel.Modelib.Common.ModelibAccessConfig Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                        {
                            if (reader.TryReadNil())
                            {
                                return null;
                            }

                            options.Security.DepthStep(ref reader);
                            IFormatterResolver formatterResolver = options.Resolver;
                            var length = reader.ReadArrayHeader();
                            var ____result = new global::MelveRel.Modelib.Common.ModelibAccessConfig();

                            for (int i = 0; i < length; i++)
                            {
                                switch (i)
                                {
                                    case 0:
                                        // ReadBoolean accepts only a MessagePack true or false, so
                                        // any other value at position 0 or 1 throws.
                                        ____result.IsPasswordUsed = reader.ReadBoolean();
                                        break;
                                    case 1:
                                        ____result.IsWhiteMacUsed = reader.ReadBoolean();
                                        break;
                                    case 2:
                                        ____result.Password = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                        break;
                                    case 3:
                                        ____result.AdminPassword = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                        break;
                                    case 4:
                                        // A nil element here sets WhiteMacs to null, replacing the
                                        // empty list that the constructor made.
                                        ____result.WhiteMacs = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<string>>().Deserialize(ref reader, options);
                                        break;
                                    default:
                                        reader.Skip();
                                        break;
                                }
                            }

                            reader.Depth--;
                            return ____result;
                        }
                    }


                    internal sealed class ModelibDatasFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Modelib.Common.ModelibDatas>
                    {

                        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Modelib.Common.ModelibDatas value, global::MessagePack.MessagePackSerializerOptions options)
                        {
                            if (value == null)
                            {
                                writer.WriteNil();
                                return;
                            }

                            IFormatterResolver formatterResolver = options.Resolver;
                            writer.WriteArrayHeader(1);
                            // AccessDatas is the only element, and a null list goes to the list
                            // formatter, which writes it as nil.
                            formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::MelveRel.Modelib.Common.ModelibEntity>>().Serialize(ref writer, value.AccessDatas, options);
                        }

                        public global::MelveRel.Modelib.Common.ModelibDatas Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                        {
                            if (reader.TryReadNil())
                            {
                                return null;
                            }

                            options.Security.DepthStep(ref reader);
                            IFormatterResolver formatterResolver = options.Resolver;
                            var length = reader.ReadArrayHeader();
                            var ____result = new global::MelveRel.Modelib.Common.ModelibDatas();

                            for (int i = 0; i < length; i++)
                            {
                                switch (i)
                                {
                                    case 0:
                                        // As with WhiteMacs, a nil list replaces the constructor's
                                        // empty list with null.
                                        ____result.AccessDatas = formatterResolver.GetFormatterWithVerify<global::System.Collections.Generic.List<global::MelveRel.Modelib.Common.ModelibEntity>>().Deserialize(ref reader, options);
                                        break;
                                    default:
                                        reader.Skip();
                                        break;
                                }
                            }

                            reader.Depth--;
                            return ____result;
                        }
                    }


                    internal sealed class ModelibEntityFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Modelib.Common.ModelibEntity>
                    {

                        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Modelib.Common.ModelibEntity value, global::MessagePack.MessagePackSerializerOptions options)
                        {
                            if (value == null)
                            {
                                writer.WriteNil();
                                return;
                            }

                            IFormatterResolver formatterResolver = options.Resolver;
                            // Eight elements in Key order, so Name precedes OwnerId even though
                            // the constructor assigns them the other way round.
                            writer.WriteArrayHeader(8);
                            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Id, options);
                            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Name, options);
                            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.OwnerId, options);
                            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.LibType, options);
                            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.ImageKey, options);
                            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Description, options);
                            formatterResolver.GetFormatterWithVerify<global::MelveRel.Modelib.Common.ModelibKind>().Serialize(ref writer, value.LibKind, options);
                            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.Path, options);
                        }

                        public global::MelveRel.Modelib.Common.ModelibEntity Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                        {
                            if (reader.TryReadNil())
                            {
                                return null;
                            }

                            options.Security.DepthStep(ref reader);
                            IFormatterResolver formatterResolver = options.Resolver;
                            var length = reader.ReadArrayHeader();
                            var ____result = new global::MelveRel.Modelib.Common.ModelibEntity();

                            for (int i = 0; i < length; i++)
                            {
                                switch (i)
                                {
                                    case 0:
                                        ____result.Id = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                        break;
                                    case 1:
                                        ____result.Name = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                        break;
                                    case 2:
                                        ____result.OwnerId = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                        break;
                                    case 3:
                                        ____result.LibType = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                        break;
                                    case 4:
                                        ____result.ImageKey = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                        break;
                                    case 5:
                                        ____result.Description = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                        break;
                                    case 6:
                                        // LibKind is read through options.Resolver, which reaches
                                        // ModelibKindFormatter when this resolver is in the chain.
                                        ____result.LibKind = formatterResolver.GetFormatterWithVerify<global::MelveRel.Modelib.Common.ModelibKind>().Deserialize(ref reader, options);
                                        break;
                                    case 7:
                                        ____result.Path = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                        break;
                                    default:
                                        reader.Skip();
                                        break;
                                }
                            }

                            reader.Depth--;
                            return ____result;
                        }
                    }


                    internal sealed class ModelibFileInfoFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Modelib.Common.ModelibFileInfo>
                    {

                        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Modelib.Common.ModelibFileInfo value, global::MessagePack.MessagePackSerializerOptions options)
                        {
                            if (value == null)
                            {
                                writer.WriteNil();
                                return;
                            }

                            IFormatterResolver formatterResolver = options.Resolver;
                            // FileData is written straight as a MessagePack binary value, and a
                            // null array becomes nil.
                            writer.WriteArrayHeader(2);
                            formatterResolver.GetFormatterWithVerify<string>().Serialize(ref writer, value.FileName, options);
                            writer.Write(value.FileData);
                        }

                        public global::MelveRel.Modelib.Common.ModelibFileInfo Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                        {
                            if (reader.TryReadNil())
                            {
                                return null;
                            }

                            options.Security.DepthStep(ref reader);
                            IFormatterResolver formatterResolver = options.Resolver;
                            var length = reader.ReadArrayHeader();
                            // Unlike the other formatters, values are gathered in locals and
                            // assigned after the loop, so a missing element gives null rather than
                            // the constructor's empty value: a one-element array sets FileName and
                            // leaves FileData null.
                            var __FileName__ = default(string);
                            var __FileData__ = default(byte[]);

                            for (int i = 0; i < length; i++)
                            {
                                switch (i)
                                {
                                    case 0:
                                        __FileName__ = formatterResolver.GetFormatterWithVerify<string>().Deserialize(ref reader, options);
                                        break;
                                    case 1:
                                        // ReadBytes accepts binary or nil, and
                                        // GetArrayFromNullableSequence copies the bytes into a new
                                        // array, or returns null for nil.
                                        __FileData__ = global::MessagePack.Internal.CodeGenHelpers.GetArrayFromNullableSequence(reader.ReadBytes());
                                        break;
                                    default:
                                        reader.Skip();
                                        break;
                                }
                            }

                            var ____result = new global::MelveRel.Modelib.Common.ModelibFileInfo();
                            ____result.FileName = __FileName__;
                            ____result.FileData = __FileData__;
                            // Depth is restored only after the object is built, pairing with the
                            // DepthStep above.
                            reader.Depth--;
                            return ____result;
                        }
                    }


                    internal sealed class ModelibKindFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Modelib.Common.ModelibKind>
                    {

                        /// <summary>
                        /// No nil branch: the enum is a value type, so there is always a value to
                        /// write.
                        /// </summary>
                        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Modelib.Common.ModelibKind value, global::MessagePack.MessagePackSerializerOptions options)
                        {
                            // Writes the underlying int, so aliases share one wire value: DB, 库
                            // and Sys all go out as 2.
                            writer.Write((int)value);
                        }

                        public global::MelveRel.Modelib.Common.ModelibKind Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                        {
                            // Any integer that fits in Int32 is cast as it stands, with no check
                            // for a named member; 2 comes back as the value shared by DB, 库 and
                            // Sys.
                            return (global::MelveRel.Modelib.Common.ModelibKind)reader.ReadInt32();
                        }
                    }


                    internal sealed class ResultFlagFormatter : global::MessagePack.Formatters.IMessagePackFormatter<global::MelveRel.Modelib.Common.ResultFlag>
                    {

                        public void Serialize(ref MessagePackWriter writer, global::MelveRel.Modelib.Common.ResultFlag value, global::MessagePack.MessagePackSerializerOptions options)
                        {
                            // True and all its aliases go out as 1, Error as 0, False as -1 and
                            // NotAllowed as -2.
                            writer.Write((int)value);
                        }

                        public global::MelveRel.Modelib.Common.ResultFlag Deserialize(ref MessagePackReader reader, global::MessagePack.MessagePackSerializerOptions options)
                        {
                            // A read of 1 gives the single value behind True, Success, Ok and the
                            // other aliases, so which alias was used on the sending side is not
                            // kept.
                            return (global::MelveRel.Modelib.Common.ResultFlag)reader.ReadInt32();
                        }
                    }
                }
            }
        }
    }
}

#pragma warning restore 168
#pragma warning restore 414
#pragma warning restore 618
#pragma warning restore 612
