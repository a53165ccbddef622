/*
 * Formats simulation log lines and sends each one to a view-supplied output delegate and to the
 * shared SimulationLogCache. Plain text gets a prefix from the simulation clock. LogMessageEntity
 * messages are built into a fixed sentence from the entity's item name, constraint, element and
 * expected/actual values. ClearLog empties the view and the cache together, and closing the panel
 * hides the console area of the simulation button.
 */
using Avalonia.Threading;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Sim.DataService;
using MelveRel.Sim.Interfaces;
using MelveRel.Sim.Interfaces.Models;
using System;

namespace MelveRel.Sim.UserControls.ViewModels
{
    public class UcConsoleViewModel : BaseChildViewModel, IConsoleService
    {
        /// <summary>
        /// The view sets this to display a line; the tuple is passed as (content, type, uriText,
        /// uri). When it is unset, lines still reach the cache.
        /// </summary>
        public Action<(string content, MsgType type, string uriText, string uri)> LogOutputAction;

        /// <summary>
        /// The view sets this to empty its display; ClearLog calls it before it clears the cache.
        /// </summary>
        public Action ClearOutputAction;

        public void WriteLine(string text, MsgType type, bool isShowTime = true, string uri = "", string uriText = "")
        {
            // RunTime is read as milliseconds, and hours come from TotalHours truncated to int, so
            // they keep counting past 24. For example, 3723456 ms gives 01:02:03,456 and 90000000
            // ms gives 25:00:00,000.
            TimeSpan t = TimeSpan.FromMilliseconds(SimulationTime.RunTime);
            string ts = $"{(int)t.TotalHours:00}:{t.Minutes:00}:{t.Seconds:00},{t.Milliseconds:000}";
            string content = isShowTime ? "[" + ts + "] - " + text : text;

            LogOutputAction?.Invoke((content, type, uriText, uri));

            // 同步到日志缓存
            SimulationLogCache.Instance.AddLog(content, type, uriText, uri);
        }

        public void WriteLine(LogMessageEntity msgEntity, bool isShowTime = true, string uri = "", string uriText = "")
        {
            // 格式化日志内容
            string formattedText = FormatLogMessage(msgEntity);
            
            // FormatLogMessage returns empty only when the entity or its DataItem is null, so such
            // messages are neither shown nor cached.
            if (string.IsNullOrWhiteSpace(formattedText))
            {
                return;
            }

            // 如果没有传入uri和uriText，使用DataItem的信息
            if (msgEntity?.DataItem != null)
            {
                // An explicit uri or uriText wins; otherwise the DataItem's Id and Value are used,
                // and empty link text falls back to "_".
                string finalUri = string.IsNullOrEmpty(uri) ? msgEntity.DataItem.Id : uri;
                string finalUriText = string.IsNullOrEmpty(uriText) ? msgEntity.DataItem.Value : uriText;
                if (string.IsNullOrEmpty(finalUriText)) finalUriText = "_";

                LogOutputAction?.Invoke((formattedText, msgEntity.LogResultType, finalUriText, finalUri));
                
                // The cache receives the uri and uriText parameters as passed, not the DataItem
                // fallbacks computed above.
                SimulationLogCache.Instance.AddLog(formattedText, msgEntity.LogResultType, uriText, uri);
            }
        }

        public void ClearLog()
        {
            ClearOutputAction?.Invoke();
            
            // 清空日志缓存
            SimulationLogCache.Instance.ClearLogs();
        }
        /// <summary>
        /// Builds "[level]：name的constraint [element] details" followed by CustomeMsg. The name
        /// prefers DataItem.Value, then DataItemName, then "_". For example, a Warning with
        /// expected 5 and actual 7 gives the details 应该为 [5] ，当前为 [7].
        /// </summary>
        private string FormatLogMessage(LogMessageEntity entity)
        {
            if (entity?.DataItem == null) return string.Empty;

            string itemName;
            if (!string.IsNullOrWhiteSpace(entity.DataItem.Value))
            {
                itemName = entity.DataItem.Value;
            }
            else
            {
                itemName = entity.DataItemName==null?"_": entity.DataItemName;
            }

            string constraint = entity.Constraint.ToString();
            string element = entity.ElementName;
            string expected = entity.ExpectedValue;
            string actual = entity.CurrentValueOrError;

            // Only Warning and Error get a label; any other type leaves the brackets empty.
            string logLevel = "";

            switch (entity.LogResultType)
            {
                case MsgType.Warning:
                    logLevel = "警告";
                    break;
                case MsgType.Error:
                    logLevel = "错误";
                    break;
                default:
                    break;
            }


            string msg = "";

            // Info messages carry no expected/actual details. A nullable-check failure replaces
            // those details with the fixed empty-value text.
            if (entity.LogResultType != MsgType.Info)
            {
                if (entity.IsNullableCheck)
                {

                    msg = "不允许为空,当前为空";
                }
                else
                {
                    if (!string.IsNullOrEmpty(expected))
                    {
                        msg += "应该为 [" + expected + "] ";
                    }
                    if (!string.IsNullOrEmpty(actual))
                    {
                        // The separator is added only when the expected part was written.
                        if (!string.IsNullOrEmpty(msg))
                        {
                            msg += "，";
                        }
                        msg += "当前为 [" + actual + "] ";
                    }
                }
            }

            return $"[{logLevel}]：{itemName}的{constraint} [{element}] {msg}{entity.CustomeMsg}";
        }
        public override void InitData(DataItem dataItem, bool readOnly)
        {
            // The panel's ID and Caption come from the data item's Id and Value.
            ID = dataItem.Id;

            Caption = dataItem.Value;
        }

        public override void OnClosed()
        {
            // Closing hides the console area on the simulation button, if one exists.
            SimoxController.Instance().SimulationButton?.SetOperateAreaVisible(OperateArea.Console, false);
        }
    }
}
