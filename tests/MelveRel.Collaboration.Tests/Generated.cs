using System.Reflection;
using MessagePack;
using MessagePack.Resolvers;

namespace MelveRel.Collaboration.Tests
{
    /// <summary>
    /// Options whose only resolver for the contract types is the generated MessagePack.GeneratedMessagePackResolver
    /// of the assembly that holds <paramref name="contractType"/> (each assembly has its own, internal one),
    /// followed by the library's built-in and generic-collection resolvers; no dynamic object resolver, so a
    /// contract type without a generated formatter fails instead of falling back.
    /// </summary>
    internal static class Generated
    {
        public static MessagePackSerializerOptions OptionsFor(Type contractType)
        {
            var resolverType = contractType.Assembly.GetType("MessagePack.GeneratedMessagePackResolver", throwOnError: true)!;
            var generated = (IFormatterResolver)resolverType.GetField("Instance", BindingFlags.Public | BindingFlags.Static)!.GetValue(null)!;
            return MessagePackSerializerOptions.Standard.WithResolver(
                CompositeResolver.Create(generated, BuiltinResolver.Instance, DynamicGenericResolver.Instance));
        }

        /// <summary>What the MagicOnion client puts on the wire.</summary>
        public static readonly MessagePackSerializerOptions Wire =
            MessagePackSerializerOptions.Standard.WithResolver(ContractlessStandardResolver.Instance);
    }
}
