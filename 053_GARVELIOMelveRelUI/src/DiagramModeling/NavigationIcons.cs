/*
 * Keeps one lazily created shared instance whose settable dictionary maps canvas context-menu item
 * names to icon objects; the dictionary stays null until a caller assigns it.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    /// <summary>
    /// 画布右键菜单的图标：键为菜单项名(AttributeBtn、RemoveButton、PasteToCenter ...)，值为菜单项的 Icon。
    /// 没有登记图标时为 null，菜单项不显示图标。
    /// </summary>
    public class NavigationIcons
    {
        private static NavigationIcons _instance;

        public static NavigationIcons Instance() => _instance ??= new NavigationIcons();

        public Dictionary<string, object> CanvasContextMenuIconDic { get; set; }
    }
}
