/*
 * Builds the UML metamodel's enumeration types and their literals and registers each one with the
 * mapping under a UML package name. For every enumeration the factory creates it from a name and
 * an identifier, and MapEnumeration records it under its package. Each literal is then created
 * against that enumeration and recorded with MapEnumerationLiteral under the same package. The
 * method relies on the inherited factory and mapping members being ready before it runs, and it
 * passes this assembler along with every registration.
 */
using Fuml.Elbenix;
using Fuml;
using Fuml.Syntax.SimpleClassifiers;
using Fuml.Elbenix.Repository.Model;

namespace Fuml.Elbenix.Repository.Model
{
    public partial class UMLAssembler : ModelAssembler,IRepositoryArtifact
    {
        /// <summary>
        /// Runs one fixed sequence of thirteen enumerations: one in UML.Activities, one in
        /// UML.StructuredClassifiers, two in UML.StateMachines, three in UML.Interactions, one in
        /// UML.CommonStructure, four in UML.Classification and one in UML.Actions. Each create call
        /// is followed at once by its map call, so each object reaches the mapping right after the
        /// factory builds it. The method takes no input and returns nothing. Its only effects are
        /// the objects the factory builds and the entries the mapping records.
        /// </summary>
        private void constructEnumerations()
        { 
            // Both locals are reused as cursors. The enumeration variable holds whichever
            // enumeration was created last, and each literal is attached to that enumeration.
            // Moving a literal line above or below another createEnumeration call would attach it
            // to a different enumeration.
            Enumeration enumeration = null;
            // Each literal create call overwrites this variable, so its map call has to come
            // before the next create. Otherwise the mapping would receive the wrong literal, and
            // the earlier literal would never be registered.
            EnumerationLiteral enumerationLiteral = null;
            // Enumeration identifiers repeat the name. Literal identifiers join the enumeration
            // name and the literal name with a hyphen, as in ObjectNodeOrderingKind plus FIFO
            // giving ObjectNodeOrderingKind-FIFO. New literals should keep this pattern so their
            // identifiers stay distinct across enumerations.
            enumeration = factory.createEnumeration("ObjectNodeOrderingKind", "ObjectNodeOrderingKind");
            // The package string given to the enumeration is repeated for each of its literals.
            // Changing it in one place and not the others would file the literals under a
            // different package from their enumeration.
            this.mapping.MapEnumeration(enumeration, "UML.Activities", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "unordered", "ObjectNodeOrderingKind-unordered");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Activities", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "ordered", "ObjectNodeOrderingKind-ordered");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Activities", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "LIFO", "ObjectNodeOrderingKind-LIFO");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Activities", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "FIFO", "ObjectNodeOrderingKind-FIFO");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Activities", this);
            // ConnectorKind is the only enumeration under UML.StructuredClassifiers, and it has
            // two literals. From here on, literals attach to ConnectorKind until the next
            // createEnumeration call replaces the cursor.
            enumeration = factory.createEnumeration("ConnectorKind", "ConnectorKind");
            this.mapping.MapEnumeration(enumeration, "UML.StructuredClassifiers", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "assembly", "ConnectorKind-assembly");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.StructuredClassifiers", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "delegation", "ConnectorKind-delegation");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.StructuredClassifiers", this);
            // PseudostateKind has ten literals, the most of any enumeration here, all mapped under
            // UML.StateMachines. Its identifiers follow the same hyphen pattern, for example
            // PseudostateKind-entryPoint.
            enumeration = factory.createEnumeration("PseudostateKind", "PseudostateKind");
            this.mapping.MapEnumeration(enumeration, "UML.StateMachines", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "initial", "PseudostateKind-initial");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.StateMachines", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "deepHistory", "PseudostateKind-deepHistory");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.StateMachines", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "shallowHistory", "PseudostateKind-shallowHistory");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.StateMachines", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "join", "PseudostateKind-join");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.StateMachines", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "fork", "PseudostateKind-fork");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.StateMachines", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "junction", "PseudostateKind-junction");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.StateMachines", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "choice", "PseudostateKind-choice");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.StateMachines", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "entryPoint", "PseudostateKind-entryPoint");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.StateMachines", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "exitPoint", "PseudostateKind-exitPoint");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.StateMachines", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "terminate", "PseudostateKind-terminate");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.StateMachines", this);
            // TransitionKind is the second enumeration in UML.StateMachines. Its three literals
            // are internal, local and external.
            enumeration = factory.createEnumeration("TransitionKind", "TransitionKind");
            this.mapping.MapEnumeration(enumeration, "UML.StateMachines", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "internal", "TransitionKind-internal");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.StateMachines", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "local", "TransitionKind-local");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.StateMachines", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "external", "TransitionKind-external");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.StateMachines", this);
            // InteractionOperatorKind has twelve literals under UML.Interactions. Several literal
            // names, such as break and assert, are C# keywords, but they are passed only as string
            // values, so the language places no limit on them here.
            enumeration = factory.createEnumeration("InteractionOperatorKind", "InteractionOperatorKind");
            this.mapping.MapEnumeration(enumeration, "UML.Interactions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "seq", "InteractionOperatorKind-seq");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Interactions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "alt", "InteractionOperatorKind-alt");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Interactions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "opt", "InteractionOperatorKind-opt");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Interactions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "break", "InteractionOperatorKind-break");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Interactions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "par", "InteractionOperatorKind-par");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Interactions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "strict", "InteractionOperatorKind-strict");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Interactions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "loop", "InteractionOperatorKind-loop");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Interactions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "critical", "InteractionOperatorKind-critical");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Interactions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "neg", "InteractionOperatorKind-neg");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Interactions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "assert", "InteractionOperatorKind-assert");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Interactions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "ignore", "InteractionOperatorKind-ignore");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Interactions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "consider", "InteractionOperatorKind-consider");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Interactions", this);
            // MessageKind has four literals under UML.Interactions. They are registered only after
            // the whole InteractionOperatorKind block is done, because the enumeration cursor
            // changes on this line.
            enumeration = factory.createEnumeration("MessageKind", "MessageKind");
            this.mapping.MapEnumeration(enumeration, "UML.Interactions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "complete", "MessageKind-complete");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Interactions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "lost", "MessageKind-lost");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Interactions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "found", "MessageKind-found");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Interactions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "unknown", "MessageKind-unknown");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Interactions", this);
            // MessageSort is the third and last enumeration in UML.Interactions, with six literals
            // ending in reply.
            enumeration = factory.createEnumeration("MessageSort", "MessageSort");
            this.mapping.MapEnumeration(enumeration, "UML.Interactions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "synchCall", "MessageSort-synchCall");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Interactions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "asynchCall", "MessageSort-asynchCall");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Interactions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "asynchSignal", "MessageSort-asynchSignal");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Interactions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "createMessage", "MessageSort-createMessage");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Interactions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "deleteMessage", "MessageSort-deleteMessage");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Interactions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "reply", "MessageSort-reply");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Interactions", this);
            // VisibilityKind is the only enumeration under UML.CommonStructure. Its literal names
            // public, private, protected and package are plain strings and have no effect on C#
            // access modifiers.
            enumeration = factory.createEnumeration("VisibilityKind", "VisibilityKind");
            this.mapping.MapEnumeration(enumeration, "UML.CommonStructure", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "public", "VisibilityKind-public");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.CommonStructure", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "private", "VisibilityKind-private");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.CommonStructure", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "protected", "VisibilityKind-protected");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.CommonStructure", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "package", "VisibilityKind-package");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.CommonStructure", this);
            // AggregationKind starts the UML.Classification group, which runs through
            // ParameterEffectKind with four enumerations in a row under the same package string.
            enumeration = factory.createEnumeration("AggregationKind", "AggregationKind");
            this.mapping.MapEnumeration(enumeration, "UML.Classification", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "none", "AggregationKind-none");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Classification", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "shared", "AggregationKind-shared");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Classification", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "composite", "AggregationKind-composite");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Classification", this);
            // CallConcurrencyKind has three literals: sequential, guarded and concurrent.
            enumeration = factory.createEnumeration("CallConcurrencyKind", "CallConcurrencyKind");
            this.mapping.MapEnumeration(enumeration, "UML.Classification", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "sequential", "CallConcurrencyKind-sequential");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Classification", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "guarded", "CallConcurrencyKind-guarded");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Classification", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "concurrent", "CallConcurrencyKind-concurrent");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Classification", this);
            // ParameterDirectionKind has four literals, in, inout, out and return, passed as
            // strings, so their names as C# keywords do not matter.
            enumeration = factory.createEnumeration("ParameterDirectionKind", "ParameterDirectionKind");
            this.mapping.MapEnumeration(enumeration, "UML.Classification", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "in", "ParameterDirectionKind-in");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Classification", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "inout", "ParameterDirectionKind-inout");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Classification", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "out", "ParameterDirectionKind-out");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Classification", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "return", "ParameterDirectionKind-return");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Classification", this);
            // ParameterEffectKind is the last enumeration under UML.Classification. Its four
            // literals are create, read, update and delete.
            enumeration = factory.createEnumeration("ParameterEffectKind", "ParameterEffectKind");
            this.mapping.MapEnumeration(enumeration, "UML.Classification", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "create", "ParameterEffectKind-create");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Classification", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "read", "ParameterEffectKind-read");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Classification", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "update", "ParameterEffectKind-update");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Classification", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "delete", "ParameterEffectKind-delete");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Classification", this);

            // ExpansionKind is the only enumeration under UML.Actions and the last one built. New
            // enumerations added after it need their own createEnumeration call first, or their
            // literals would attach to ExpansionKind.
            enumeration = factory.createEnumeration("ExpansionKind", "ExpansionKind");
            this.mapping.MapEnumeration(enumeration, "UML.Actions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "parallel", "ExpansionKind-parallel");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Actions", this);
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "iterative", "ExpansionKind-iterative");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Actions", this);
            // The stream literal is the final registration. After it returns, both local cursors
            // go out of scope, and the created objects stay reachable only through whatever the
            // factory and mapping kept.
            enumerationLiteral = factory.createEnumerationLiteral(enumeration, "stream", "ExpansionKind-stream");
            this.mapping.MapEnumerationLiteral(enumerationLiteral, "UML.Actions", this);
        }
    }
}
