/*
 * Supplies MessagePack formatters for the collaboration model types, their two enums, and the
 * lists and dictionaries those models hold. A caller asks GeneratedMessagePackResolver.Instance
 * for a formatter of T. The per-type FormatterCache<T> then asks
 * GeneratedMessagePackResolverGetFormatterHelper once, which looks the type up in a Type-to-int
 * table and turns that int into a new formatter through a switch. Closed CooperationResult<X>
 * types are not in that table; they are handled by building CooperationResultFormatter<X> through
 * reflection. Any other type gets null, which tells the caller this resolver has no formatter for
 * it.
 */
using MessagePack;
using System;

#pragma warning disable 618
#pragma warning disable 612
#pragma warning disable 414
#pragma warning disable 168

namespace MessagePack
{
    using System;
    using MessagePack;

    /// <summary>
    /// Implements IFormatterResolver with no instance state. All the work happens in the static
    /// cache below, so one shared instance can answer every caller.
    /// </summary>
    internal class GeneratedMessagePackResolver : global::MessagePack.IFormatterResolver
    {
        /// <summary>
        /// The one instance callers use, for example when composing resolvers; the private
        /// constructor below means no other instance can be made.
        /// </summary>
        public static readonly global::MessagePack.IFormatterResolver Instance = new GeneratedMessagePackResolver();

        /// <summary>
        /// Private so that Instance stays the only object of this type.
        /// </summary>
        GeneratedMessagePackResolver()
        {
        }

        /// <summary>
        /// Returns the cached formatter for T, or null when the helper had none; the table lookup
        /// is paid only on the first call for each T.
        /// </summary>
        public global::MessagePack.Formatters.IMessagePackFormatter<T> GetFormatter<T>()
        {
            // Reading the static field triggers FormatterCache<T>'s static constructor on first
            // use. The runtime runs it once per closed T and makes other threads wait for it, so
            // concurrent first calls all see the same formatter.
            return FormatterCache<T>.Formatter;
        }

        /// <summary>
        /// A separate closed class exists for every T, so each type gets its own static field and
        /// needs no dictionary lookup or lock after the first call.
        /// </summary>
        static class FormatterCache<T>
        {
            /// <summary>
            /// Stays null when the helper knows no formatter for T; a null answer is how a resolver
            /// reports that it cannot handle a type.
            /// </summary>
            public static readonly global::MessagePack.Formatters.IMessagePackFormatter<T> Formatter;

            /// <summary>
            /// Runs once per T, before Formatter is first read.
            /// </summary>
            static FormatterCache()
            {
                // Goes through the non-generic helper with typeof(T), because the helper works on
                // Type values and returns object.
                var f = GeneratedMessagePackResolverGetFormatterHelper.GetFormatter(typeof(T));
                // Only a non-null result is assigned; otherwise the field keeps its default null.
                if (f != null)
                {
                    // The cast holds because each switch case and the reflection path create a
                    // formatter whose type argument is exactly T; a lookup entry paired with the
                    // wrong case would show up here as an InvalidCastException.
                    Formatter = (global::MessagePack.Formatters.IMessagePackFormatter<T>)f;
                }
            }
        }
    }
}

namespace MessagePack
{
    using System;
    using global::System.Buffers;
    using MessagePack;

    /// <summary>
    /// Turns a Type into a formatter object in two steps: a dictionary from Type to a small int,
    /// then a switch from that int to a constructor call.
    /// </summary>
    internal static class GeneratedMessagePackResolverGetFormatterHelper
    {
        /// <summary>
        /// Maps each closed type this resolver supports to its case number in GetFormatter; the
        /// ints here and the case labels must stay in step.
        /// </summary>
        static readonly global::System.Collections.Generic.Dictionary<Type, int> lookup;
        /// <summary>
        /// Maps open generic type definitions to a separate numbering, checked only when the closed
        /// type is not in lookup.
        /// </summary>
        static readonly global::System.Collections.Generic.Dictionary<Type, int> openTypeLookup;

        /// <summary>
        /// Fills both tables once, before either is read; after that they are only read, never
        /// changed.
        /// </summary>
        static GeneratedMessagePackResolverGetFormatterHelper()
        {
            // A capacity of 52 matches entries 0 through 51, so the table is built without
            // resizing. Adding a type means a new entry here and a new case below with the same
            // number.
            lookup = new global::System.Collections.Generic.Dictionary<Type, int>(52)
            {
                {typeof(global::System.Collections.Generic.Dictionary<string, byte[]>), 0 },
                {typeof(global::System.Collections.Generic.Dictionary<string, global::MelveRel.AppFrame.Interface.BusinessModel>), 1 },
                {typeof(global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.DataItem>>), 2 },
                {typeof(global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.DataRelation>>), 3 },
                {typeof(global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.MapSetModel>>), 4 },
                {typeof(global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.DataItem>), 5 },
                {typeof(global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.DataRelation>), 6 },
                {typeof(global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.MapSetModel>), 7 },
                {typeof(global::System.Collections.Generic.List<global::MelveRel.Collaboration.Model.DataAnalysisInfo>), 8 },
                {typeof(global::System.Collections.Generic.List<global::MelveRel.Collaboration.Model.ModelibEntity>), 9 },
                {typeof(global::System.Collections.Generic.List<global::MelveRel.Collaboration.Model.TreeNodeNameEntity>), 10 },
                {typeof(global::MelveRel.Collaboration.Model.ModelibKind), 11 },
                {typeof(global::MelveRel.Collaboration.Model.ResultFlag), 12 },
                {typeof(global::MelveRel.Collaboration.Model.AdditionalInfo), 13 },
                {typeof(global::MelveRel.Collaboration.Model.BranchAdditional), 14 },
                {typeof(global::MelveRel.Collaboration.Model.BusinessByte), 15 },
                {typeof(global::MelveRel.Collaboration.Model.CollaborativeSpaceModel), 16 },
                {typeof(global::MelveRel.Collaboration.Model.CollaborativeSpacePermissionModel), 17 },
                {typeof(global::MelveRel.Collaboration.Model.CooperationBranchModel), 18 },
                {typeof(global::MelveRel.Collaboration.Model.CooperationCollaborativeSpaceModel), 19 },
                {typeof(global::MelveRel.Collaboration.Model.CooperationDataLockModel), 20 },
                {typeof(global::MelveRel.Collaboration.Model.CooperationDepartmentModel), 21 },
                {typeof(global::MelveRel.Collaboration.Model.CooperationIterationModel), 22 },
                {typeof(global::MelveRel.Collaboration.Model.CooperationNoteModel), 23 },
                {typeof(global::MelveRel.Collaboration.Model.CooperationOperationApplyDetailModel), 24 },
                {typeof(global::MelveRel.Collaboration.Model.CooperationOperationApplyModel), 25 },
                {typeof(global::MelveRel.Collaboration.Model.CooperationOperationLogModel), 26 },
                {typeof(global::MelveRel.Collaboration.Model.CooperationPackagePermissionModel), 27 },
                {typeof(global::MelveRel.Collaboration.Model.CooperationPermissionModel), 28 },
                {typeof(global::MelveRel.Collaboration.Model.CooperationPrjUserRightsRelModel), 29 },
                {typeof(global::MelveRel.Collaboration.Model.CooperationProjectModel), 30 },
                {typeof(global::MelveRel.Collaboration.Model.CooperationProjectReferFileModel), 31 },
                {typeof(global::MelveRel.Collaboration.Model.CooperationResult), 32 },
                {typeof(global::MelveRel.Collaboration.Model.CooperationRevisionModel), 33 },
                {typeof(global::MelveRel.Collaboration.Model.CooperationRoleModel), 34 },
                {typeof(global::MelveRel.Collaboration.Model.CooperationSubsystemProjectModel), 35 },
                {typeof(global::MelveRel.Collaboration.Model.CooperationTeamModel), 36 },
                {typeof(global::MelveRel.Collaboration.Model.CooperationTeamUserRelationModel), 37 },
                {typeof(global::MelveRel.Collaboration.Model.CooperationTemplateModel), 38 },
                {typeof(global::MelveRel.Collaboration.Model.CooperationUserModel), 39 },
                {typeof(global::MelveRel.Collaboration.Model.CooperationUserOnlineModel), 40 },
                {typeof(global::MelveRel.Collaboration.Model.DataAnalysisInfo), 41 },
                {typeof(global::MelveRel.Collaboration.Model.DataAnalysisModel), 42 },
                {typeof(global::MelveRel.Collaboration.Model.FirstModel), 43 },
                {typeof(global::MelveRel.Collaboration.Model.ModelibAccessConfig), 44 },
                {typeof(global::MelveRel.Collaboration.Model.ModelibDatas), 45 },
                {typeof(global::MelveRel.Collaboration.Model.ModelibEntity), 46 },
                {typeof(global::MelveRel.Collaboration.Model.ModelibFileInfo), 47 },
                {typeof(global::MelveRel.Collaboration.Model.PendingDataView), 48 },
                {typeof(global::MelveRel.Collaboration.Model.ProjectByte), 49 },
                {typeof(global::MelveRel.Collaboration.Model.SecondModel), 50 },
                {typeof(global::MelveRel.Collaboration.Model.TreeNodeNameEntity), 51 },
            };
            // CooperationResult<> is listed as an open definition because every
            // CooperationResult<X> is a different closed type, and no fixed table can list them
            // all. The non-generic CooperationResult has its own entry, 32, in lookup.
            openTypeLookup = new global::System.Collections.Generic.Dictionary<Type, int>(1)
            {
                {typeof(global::MelveRel.Collaboration.Model.CooperationResult<>), 0 },
            };
        }
        
        /// <summary>
        /// Returns a new formatter for t, or null. Each call constructs a fresh instance;
        /// FormatterCache&lt;T&gt; keeps the first one per type, so through the resolver each type
        /// ends up with a single formatter.
        /// </summary>
        internal static object GetFormatter(Type t)
        {
            int key;
            // Closed types found here go to the switch; anything else falls through to the
            // open-generic check.
            if (!lookup.TryGetValue(t, out key))
            {
                int openKey;
                // For t = CooperationResult<CooperationUserModel>, IsGenericType is true, the
                // definition is CooperationResult<>, and openKey is 0, so the branch is taken. A
                // non-generic type stops at IsGenericType; && short-circuits before
                // GetGenericTypeDefinition, which would throw for it.
                if (t.IsGenericType && openTypeLookup.TryGetValue(t.GetGenericTypeDefinition(), out openKey) && openKey == 0)
                {
                    // MakeGenericType binds the formatter's T to t's own type argument, giving
                    // CooperationResultFormatter<CooperationUserModel> in the example above. An
                    // argument that breaks the formatter's class and new() constraints makes
                    // MakeGenericType throw ArgumentException.
                    return Activator.CreateInstance(typeof(MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationResultFormatter<>).MakeGenericType(t.GenericTypeArguments));
                }
                // Null means this resolver has no formatter for t; it is not an error at this
                // level.
                return null;
            }

            // key is always one of the values placed in lookup, so the default branch is reached
            // only if a table entry lacks a matching case.
            switch (key)
            {
                // Keys 0 to 10 are the library's DictionaryFormatter and ListFormatter closed over
                // the model element types; they fetch their key, value and item formatters from
                // the options' resolver at run time.
                case 0: return new global::MessagePack.Formatters.DictionaryFormatter<string, byte[]>();
                case 1: return new global::MessagePack.Formatters.DictionaryFormatter<string, global::MelveRel.AppFrame.Interface.BusinessModel>();
                case 2: return new global::MessagePack.Formatters.DictionaryFormatter<string, global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.DataItem>>();
                case 3: return new global::MessagePack.Formatters.DictionaryFormatter<string, global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.DataRelation>>();
                case 4: return new global::MessagePack.Formatters.DictionaryFormatter<string, global::System.Collections.Generic.List<global::MelveRel.AppFrame.Interface.MapSetModel>>();
                case 5: return new global::MessagePack.Formatters.ListFormatter<global::MelveRel.AppFrame.Interface.DataItem>();
                case 6: return new global::MessagePack.Formatters.ListFormatter<global::MelveRel.AppFrame.Interface.DataRelation>();
                case 7: return new global::MessagePack.Formatters.ListFormatter<global::MelveRel.AppFrame.Interface.MapSetModel>();
                case 8: return new global::MessagePack.Formatters.ListFormatter<global::MelveRel.Collaboration.Model.DataAnalysisInfo>();
                case 9: return new global::MessagePack.Formatters.ListFormatter<global::MelveRel.Collaboration.Model.ModelibEntity>();
                case 10: return new global::MessagePack.Formatters.ListFormatter<global::MelveRel.Collaboration.Model.TreeNodeNameEntity>();
                // Keys 11 and 12 are the enum formatters, which write the enum as a plain int.
                case 11: return new MessagePack.Formatters.MelveRel.Collaboration.Model.ModelibKindFormatter();
                case 12: return new MessagePack.Formatters.MelveRel.Collaboration.Model.ResultFlagFormatter();
                // Keys 13 to 51 are the per-model formatters, each of which writes its model as a
                // fixed-order array.
                case 13: return new MessagePack.Formatters.MelveRel.Collaboration.Model.AdditionalInfoFormatter();
                case 14: return new MessagePack.Formatters.MelveRel.Collaboration.Model.BranchAdditionalFormatter();
                case 15: return new MessagePack.Formatters.MelveRel.Collaboration.Model.BusinessByteFormatter();
                case 16: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CollaborativeSpaceModelFormatter();
                case 17: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CollaborativeSpacePermissionModelFormatter();
                case 18: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationBranchModelFormatter();
                case 19: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationCollaborativeSpaceModelFormatter();
                case 20: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationDataLockModelFormatter();
                case 21: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationDepartmentModelFormatter();
                case 22: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationIterationModelFormatter();
                case 23: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationNoteModelFormatter();
                case 24: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationOperationApplyDetailModelFormatter();
                case 25: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationOperationApplyModelFormatter();
                case 26: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationOperationLogModelFormatter();
                case 27: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationPackagePermissionModelFormatter();
                case 28: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationPermissionModelFormatter();
                case 29: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationPrjUserRightsRelModelFormatter();
                case 30: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationProjectModelFormatter();
                case 31: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationProjectReferFileModelFormatter();
                // Key 32 serves only the non-generic CooperationResult; closed
                // CooperationResult<X> types never reach this switch.
                case 32: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationResultFormatter();
                case 33: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationRevisionModelFormatter();
                case 34: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationRoleModelFormatter();
                case 35: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationSubsystemProjectModelFormatter();
                case 36: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationTeamModelFormatter();
                case 37: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationTeamUserRelationModelFormatter();
                case 38: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationTemplateModelFormatter();
                case 39: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationUserModelFormatter();
                case 40: return new MessagePack.Formatters.MelveRel.Collaboration.Model.CooperationUserOnlineModelFormatter();
                case 41: return new MessagePack.Formatters.MelveRel.Collaboration.Model.DataAnalysisInfoFormatter();
                case 42: return new MessagePack.Formatters.MelveRel.Collaboration.Model.DataAnalysisModelFormatter();
                case 43: return new MessagePack.Formatters.MelveRel.Collaboration.Model.FirstModelFormatter();
                case 44: return new MessagePack.Formatters.MelveRel.Collaboration.Model.ModelibAccessConfigFormatter();
                case 45: return new MessagePack.Formatters.MelveRel.Collaboration.Model.ModelibDatasFormatter();
                case 46: return new MessagePack.Formatters.MelveRel.Collaboration.Model.ModelibEntityFormatter();
                case 47: return new MessagePack.Formatters.MelveRel.Collaboration.Model.ModelibFileInfoFormatter();
                case 48: return new MessagePack.Formatters.MelveRel.Collaboration.Model.PendingDataViewFormatter();
                case 49: return new MessagePack.Formatters.MelveRel.Collaboration.Model.ProjectByteFormatter();
                case 50: return new MessagePack.Formatters.MelveRel.Collaboration.Model.SecondModelFormatter();
                case 51: return new MessagePack.Formatters.MelveRel.Collaboration.Model.TreeNodeNameEntityFormatter();
                // Reached only if lookup holds a number with no case here; it yields null, the
                // same as an unknown type.
                default: return null;
            }
        }
    }
}

#pragma warning restore 168
#pragma warning restore 414
#pragma warning restore 618
#pragma warning restore 612
