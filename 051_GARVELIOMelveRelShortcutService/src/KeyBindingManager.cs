/*
 * Looks up the key gesture to show for a command by scanning the shared binding list for the first
 * entry with that command name and a non-blank key, then parsing its key text.
 */
using Avalonia.Input;

namespace GARVELIO.MelveRel.ShortcutService
{
    /// <summary>
    /// 按命令名取菜单上显示的快捷键
    /// </summary>
    public static class KeyBindingManager
    {
        /// <summary>
        /// 命令未绑定按键，或按键文本无法解析时返回 null
        /// </summary>
        public static KeyGesture? GetKeyGesture(string commandName)
        {
            var entity = KeyBindingLibraryInitializer.KeyEntities
                .FirstOrDefault(k => k.Command == commandName && !string.IsNullOrWhiteSpace(k.Key));
            if (entity == null)
                return null;
            try
            {
                // Key text that KeyGesture.Parse rejects with an ArgumentException yields null
                // instead of failing the caller.
                return KeyGesture.Parse(entity.Key);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
