/*
 * Static shortcut library. Initialize loads key bindings from a JSON file into KeyEntities and
 * records the path that Save later writes them back to; enum values are read and written as names.
 * Key events become gesture text through KeyGesture. GetKeyCombination also splits that text into
 * CurrentKeys, while OnKeyDown matches it against bindings for the global region or
 * RegionManager.CurrentRegion and publishes one KeyPressedEvent per hit through the shared
 * EventAggregator.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using Avalonia.Input;
using GARVELIO.MelveRel.ShortcutService.Events;
using GARVELIO.MelveRel.ShortcutService.Models;

namespace GARVELIO.MelveRel.ShortcutService
{
    /// <summary>
    /// 快捷键库：读写快捷键配置（Key.json），把按键转换成组合键文本，并把命中的命令发布出去
    /// </summary>
    public static class KeyBindingLibraryInitializer
    {
        /// <summary>
        /// UnsafeRelaxedJsonEscaping writes non-ASCII characters as they are instead of as escapes.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            WriteIndented = true,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            Converters = { new JsonStringEnumConverter() }
        };

        /// <summary>
        /// 快捷键配置文件路径
        /// </summary>
        public static string? ConfigPath { get; private set; }

        /// <summary>
        /// 全部快捷键绑定
        /// </summary>
        public static ObservableCollection<KeyEntity> KeyEntities { get; } = new();

        /// <summary>
        /// 当前键组合（修饰键与主键）
        /// </summary>
        public static List<string> CurrentKeys { get; } = new();

        public static EventAggregator EventAggregator { get; } = new();

        public static RegionManager RegionManager { get; } = new();

        /// <summary>
        /// 读取快捷键配置；文件不存在时没有任何绑定，保存时再创建
        /// </summary>
        public static void Initialize(string configPath)
        {
            ConfigPath = configPath;
            // Clearing first means a second Initialize call replaces the previous bindings instead
            // of adding to them.
            KeyEntities.Clear();
            if (!File.Exists(configPath))
                return;

            // A JSON null document deserializes to null and leaves the list empty; malformed JSON
            // throws here.
            var entities = JsonSerializer.Deserialize<List<KeyEntity>>(File.ReadAllText(configPath), JsonOptions);
            if (entities == null)
                return;
            foreach (var entity in entities)
            {
                KeyEntities.Add(entity);
            }
        }

        /// <summary>
        /// 保存快捷键配置
        /// </summary>
        public static void Save()
        {
            // Before Initialize has set a path, Save does nothing.
            if (string.IsNullOrEmpty(ConfigPath))
                return;
            File.WriteAllText(ConfigPath, JsonSerializer.Serialize(KeyEntities.ToList(), JsonOptions));
        }

        /// <summary>
        /// 把按键转换成组合键文本（如 Ctrl+Shift+S）；只按下修饰键时返回空字符串
        /// </summary>
        public static string GetKeyCombination(KeyEventArgs e)
        {
            CurrentKeys.Clear();
            // CurrentKeys is cleared first, so a press of only a modifier leaves it empty.
            if (IsModifierKey(e.Key))
                return string.Empty;

            var gesture = new KeyGesture(e.Key, e.KeyModifiers).ToString();
            // For Ctrl+Shift+S, CurrentKeys becomes Ctrl, Shift and S.
            CurrentKeys.AddRange(gesture.Split('+', StringSplitOptions.RemoveEmptyEntries));
            return gesture;
        }

        /// <summary>
        /// 主窗体按键：找到当前区域（或全局）绑定了该组合键的命令并发布
        /// </summary>
        public static void OnKeyDown(KeyEventArgs e)
        {
            if (IsModifierKey(e.Key))
                return;

            var combination = new KeyGesture(e.Key, e.KeyModifiers).ToString();
            var region = RegionManager.CurrentRegion;
            // Stored keys must match the text exactly as KeyGesture prints it.
            var hits = KeyEntities
                .Where(k => k.Key == combination && (k.Region == RegionType.Global || k.Region == region))
                .ToList();
            // Several bindings on the same keys each publish; e.g. one global and one for the
            // current region give two events.
            foreach (var hit in hits)
            {
                EventAggregator.Publish(new KeyPressedEvent(hit.Command));
            }
        }

        private static bool IsModifierKey(Key key)
        {
            return key is Key.None or Key.LeftCtrl or Key.RightCtrl or Key.LeftShift or Key.RightShift
                or Key.LeftAlt or Key.RightAlt or Key.LWin or Key.RWin or Key.System;
        }
    }
}
