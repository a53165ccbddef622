/*
 * Declares small capability interfaces that model elements implement to expose content, document
 * order, an observable id, params, a parsed value or executable actions. It also declares enums
 * for the transition kind and the parsed-value format.
 */
using MelveRel.Engine.Scxml2.Env;
using MelveRel.Engine.Scxml2.Invoke;
using System;

namespace MelveRel.Engine.Scxml2.Model
{
    public interface IContentContainer
    {
        Content Content { get; set; }
    }
}

namespace MelveRel.Engine.Scxml2.Model
{
    public interface IDocumentOrder
    {
        /// <summary>
        /// The order of element declaration in XML document.
        /// </summary>
        int Order { get; }
    }
}

namespace MelveRel.Engine.Scxml2.Model
{
    public interface IObservable
    {
        int ObservableId { get; }
    }
}

namespace MelveRel.Engine.Scxml2.Model
{
    public interface IParamsContainer
    {
        Param[] Params { get; }

        void Add(Param param);
    }
}

namespace MelveRel.Engine.Scxml2.Model
{
    public interface IParsedValue
    {
        /// <summary>
        /// ValueType here is this namespace's enum, not System.ValueType, and calls made through an
        /// IParsedValue reference bind to this member rather than object.GetType.
        /// </summary>
        ValueType GetType();

        Object GetValue();
    }
}

namespace MelveRel.Engine.Scxml2.Model
{
    public interface IParsedValueContainer
    {
        IParsedValue ParsedValue { get; set; }
    }
}

namespace MelveRel.Engine.Scxml2.Model
{
    public interface IScActionsContainer
    {
        ScAction[] ScActions { get; }

        void Add(ScAction action);
    }
}


namespace MelveRel.Engine.Scxml2.Model
{
    [Serializable]
    public enum TransitionType
    {
        Internal,
        External
    }
}


namespace MelveRel.Engine.Scxml2.Model
{
    [Serializable]
    public enum ValueType
    {
        TEXT, JSON, NODE, NODE_LIST, NODE_TEXT
    }
}
