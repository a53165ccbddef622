/*
 * Carries the name of the command whose bound shortcut was pressed; the name is fixed at
 * construction.
 */
namespace GARVELIO.MelveRel.ShortcutService.Models
{
    /// <summary>
    /// 按下了绑定快捷键的命令
    /// </summary>
    public class KeyPressedEvent
    {
        public KeyPressedEvent(string commandName)
        {
            CommandName = commandName;
        }

        public string CommandName { get; }
    }
}
