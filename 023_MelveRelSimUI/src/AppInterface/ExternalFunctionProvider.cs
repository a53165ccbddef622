/*
 * Looks up blocks and their value properties in the current work service for callers that arrive
 * through the notification hub. Init subscribes a handler to FunctionCalled and captures the
 * service. The handler finds a public method of this class by the message's function name and
 * invokes it on the singleton with the string argument. It then passes the result to the message's
 * callback. Both lookups read the captured service, so Init must run first.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Engine.SchedulingEngine;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.Sim.UI.AppInterface;

public class ExternalFunctionProvider
{
    private static ExternalFunctionProvider _instance;

    public static ExternalFunctionProvider Instance =>
        _instance ??= new ExternalFunctionProvider();

    private ICurrentService _currentService;

    public void Init()
    {
        // Removing before adding keeps repeated Init calls from registering the handler twice.
        NotificationEventHub.FunctionCalled -= NotificationEventHub_FunctionCalled;
        NotificationEventHub.FunctionCalled += NotificationEventHub_FunctionCalled;
        // Later Init calls keep the first captured service.
        _currentService ??= SingleApp.Instance().CurrentWork;
    }

    private void NotificationEventHub_FunctionCalled(string arg1, Engine.SchedulingEngine.MQ.CallMessageEventArg arg2)
    {
        var method = typeof(ExternalFunctionProvider).GetMethod(arg2.Message.Function);
        // If no method has that name, res is null and the callback still receives null.
        var res = method?.Invoke(_instance, new object[] { arg1 });
        ((Action<object>)arg2.Message.CallBack).Invoke(res);
    }

    /// <summary>
    /// 获取模块下所有条目
    /// </summary>
    /// <param name="blockName">模块名称</param>
    /// <returns>[条目名称，条目Id]</returns>
    public Dictionary<string, string> GetBlockAllItems(string blockName)
    {
        var dic = new Dictionary<string, string>();
        if (_currentService.TryGetDataItemsBySchemas(new[]
        {
            CustomizationExtend.ToSchemaId("Block")
        }, out var list))
        {
            // Only the first block whose Value equals the name is used.
            var block = list.FirstOrDefault(c => c.Value == blockName);
            if (block != null)
            {
                if (!_currentService.TryGetChildDataItemsByOwner(block.Id, out var resultList))
                {
                    // A failed child lookup returns null, whereas a missing block returns an empty
                    // dictionary.
                    return null;
                }

                var itemList = resultList.Where(c => c.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ValueProperty")))
                    .ToList();
                string value = default;
                ValueCategory category = default;
                foreach (var imp in itemList)
                {
                    // Only properties whose defaultValue yields a display value are included; the
                    // value and category themselves are discarded.
                    if (imp.TryGetDisplayValueOfValueSpecification("defaultValue", out value, out category))
                    {
                        // If two value properties share a name, the later one is kept.
                        dic[imp.Value] = imp.Id;
                    }
                }

                return dic;
            }
        }

        return dic;
    }

    /// <summary>
    /// 获取模块Id
    /// </summary>
    /// <param name="blockName">模块名称</param>
    public string GetBlockId(string blockName)
    {
        if (_currentService.TryGetDataItemsBySchemas(new[]
        {
            CustomizationExtend.ToSchemaId("Block")
        }, out var list))
        {
            var block = list.FirstOrDefault(c => c.Value == blockName);
            if (block != null)
            {
                return block.Id;
            }
        }

        // Returned both when the lookup fails and when no block has that name.
        return string.Empty;
    }
}
