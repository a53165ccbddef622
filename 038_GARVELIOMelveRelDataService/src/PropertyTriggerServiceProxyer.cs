/*
 * Keeps one lazily created object that passes property-change notifications on to registered
 * IPropertyTriggerService subscribers, stored by their Key. The outer class offers only static
 * access: Instance returns that object, while AddSubscriber and RemoveSubscriber edit its
 * dictionary. On a change, subscribers are asked in turn until one reports it handled the change.
 * The legend is then told, and if no subscriber handled it, the item's properties are also shown.
 */
using System.Collections.Generic;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.DataService
{
    public class PropertyTriggerServiceProxyer
    {
        private PropertyTriggerServiceProxyer() { }
        public static IPropertyTriggerService Instance() => InnerTreeNodeService.Instance;

        public static void AddSubscriber(IPropertyTriggerService service) => InnerTreeNodeService.Instance.AddSubscriber(service);

        public static void RemoveSubscriber(string key) => InnerTreeNodeService.Instance.RemoveSubscriber(key);

        private class InnerTreeNodeService : IPropertyTriggerService, IPropertyTriggerServiceSubscriber
        {
            private InnerTreeNodeService() { }
            private static InnerTreeNodeService _instance;
            public static InnerTreeNodeService Instance
            {
                get
                {
                    // Created on first access. Every later call returns the same object, so all
                    // callers share one subscriber dictionary.
                    if (_instance == null)
                    {
                        _instance = new InnerTreeNodeService();
                    }
                    return _instance;
                }
            }

            public string Key { get; private set; }

            private Dictionary<string, IPropertyTriggerService> dics = new Dictionary<string, IPropertyTriggerService>();

            /// <summary>
            /// 增加代理人
            /// </summary>
            /// <param name="service"></param>
            public void AddSubscriber(IPropertyTriggerService service)
            {
                // When the key is already present, the first service stays and the new one is
                // ignored rather than replacing it. A null Key makes the dictionary throw.
                if (!dics.ContainsKey(service.Key))
                {
                    dics.Add(service.Key, service);
                }
            }

            public void RemoveSubscriber(string key)
            {
                // Removing a key that is not registered does nothing.
                if (dics.ContainsKey(key))
                {
                    dics.Remove(key);
                }
            }

            /// <summary>
            /// 属性发生变化了
            /// </summary>
            /// <param name="dataItem"></param>
            /// <param name="schema"></param>
            /// <param name="newValue"></param>
            /// <param name="oldValue"></param>
            /// <returns></returns>
            public bool RefreshDataByPropertyValueChanged(DataItem dataItem, SchemaPropertyItem schema, string newValue, string oldValue)
            {
                foreach (var item in dics.Values)
                {
                    // The first subscriber that returns true ends the loop, so later subscribers
                    // are not asked.
                    if (item.RefreshDataByPropertyValueChanged(dataItem, schema, newValue, oldValue))
                    {
                        LegendService.Instance().PropertyChanged(dataItem, null);
                        return true;
                    }
                }
                // Reached when no subscriber returned true, including when none are registered.
                // Only this path shows the property panel, and the method returns true on both
                // paths.
                LegendService.Instance().PropertyChanged(dataItem, null);
                GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(dataItem);
                return true;
            }
        }
    }
}
