/*
 * Key-identified services reacting to a style value change on a canvas object, given old and new
 * values, plus a registry adding services and removing by key.
 */
using MelveRel.DiagramMap.Core.Views;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.Interface
{
    public interface IStyleTriggerService
    {
        string Key { get; }

        bool RefreshMapByStyleValueChanged(Diagram Canvas, object obj, ElementStyleDefinition styleDefinition, string newValue, string oldValue);
    }

    public interface IStyleTriggerServiceSubscriber
    {
        void AddSubscriber(IStyleTriggerService treeNodeService);
        void RemoveSubscriber(string treeKey);
    }
}
