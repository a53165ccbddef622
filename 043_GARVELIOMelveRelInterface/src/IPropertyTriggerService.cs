/*
 * Key-identified services reacting to a data item's property value change with old and new values,
 * plus a registry adding services and removing them by key.
 */
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.Interface
{
    public interface IPropertyTriggerService
    {
        string Key { get; }

        bool RefreshDataByPropertyValueChanged(DataItem dataItem, SchemaPropertyItem schema, string newValue, string oldValue);
    }

    public interface IPropertyTriggerServiceSubscriber
    {
        void AddSubscriber(IPropertyTriggerService treeNodeService);
        void RemoveSubscriber(string treeKey);
    }
}
