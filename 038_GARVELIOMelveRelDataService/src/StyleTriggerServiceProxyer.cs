/*
 * Routes style-value changes on a diagram to registered handlers, each chosen by the category that
 * its key names. The static proxy methods forward to one lazily created inner instance. That
 * instance keeps subscribers in a dictionary keyed by their Key. Callers register handlers through
 * AddSubscriber, then call RefreshMapByStyleValueChanged on the object returned by Instance().
 */
using System.Collections.Generic;
using MelveRel.DiagramMap.Core.Views;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.DataService;

public class StyleTriggerServiceProxyer
{
    StyleTriggerServiceProxyer()
    {
    }
    public static IStyleTriggerService Instance()
    {
        return InnerTreeNodeService.Instance;
    }

    public static void AddSubscriber(IStyleTriggerService service)
    {
        InnerTreeNodeService.Instance.AddSubscriber(service);
    }
    public static void RemoveSubscriber(string key)
    {
        InnerTreeNodeService.Instance.RemoveSubscriber(key);
    }
    class InnerTreeNodeService : IStyleTriggerService, IStyleTriggerServiceSubscriber
    {
        private static InnerTreeNodeService _instance;

        /// <summary>
        /// Maps a subscriber key to the style mark ids it handles, so a subscriber whose key is
        /// absent here is never called. The shape and additional entries share one mark id, so a
        /// style with that id reaches both unless the first one reached returns true.
        /// </summary>
        private Dictionary<string, List<string>> categoryDic = new Dictionary<string, List<string>>
        {
            { "diagram", new List<string>{ "图", "图外框" } },
            { "shape", new List<string>{"基础（面）","属性", "端口", "操作","接收", "行为" } },
            { "line", new List<string>{ "基础（线）" } },
            { "additional", new List<string>{ "基础（面）" } },
        };

        private Dictionary<string, IStyleTriggerService> dics = new Dictionary<string, IStyleTriggerService>();

        InnerTreeNodeService()
        {
        }
        public static InnerTreeNodeService Instance
        {
            get
            {
                // The instance is created on first access and reused by every later call.
                if (_instance == null)
                {
                    _instance = new InnerTreeNodeService();
                }
                return _instance;
            }
        }
        public string Key { get; private set; }

        public void AddSubscriber(IStyleTriggerService service)
        {
            // A second service with an already registered key is ignored, so the first
            // registration stays.
            if (!dics.ContainsKey(service.Key))
            {
                dics.Add(service.Key, service);
            }
        }
        public void RemoveSubscriber(string key)
        {
            if (dics.ContainsKey(key))
            {
                dics.Remove(key);
            }
        }

        public bool RefreshMapByStyleValueChanged(Diagram Canvas, object obj, ElementStyleDefinition styleDefinition, string newValue, string oldValue)
        {
            // Dispatch stops at the first matching subscriber that returns true, and the method
            // returns true whether or not any subscriber handled the change.
            foreach (var service in dics.Values)
            {
                if (categoryDic.TryGetValue(service.Key, out var values))
                {
                    if (values.Contains(styleDefinition.MarkId))
                    {
                        if (service.RefreshMapByStyleValueChanged(Canvas, obj, styleDefinition, newValue, oldValue))
                            break;
                    }
                }
            }
            return true;
        }
    }
}
