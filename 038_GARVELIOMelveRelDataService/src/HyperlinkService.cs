/*
 * Shows hyperlink icons on diagram shapes and opens hyperlinks. The icon comes from the hyperlink
 * item and is passed to shapes as base64 PNG text. If the item has a "value" property and that
 * value is an element id in the current work, the icon is the target's type icon. If the value is
 * anything else, the icon is a web icon. If there is no "value" property, the icon is the item's
 * own type icon. Opening follows "value" properties recursively. Diagrams open in the main or
 * presentation view, and other elements open their property form. Text that is not an element id
 * goes to the operating system as a URL or file path.
 */
using GARVELIO.MelveRel.Extend;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia.Media.Imaging;
using System;
using System.Diagnostics;
using System.IO;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 超链接服务：元素的活动超链接图标与超链接打开。
    /// 超链接是带 "value" 属性的标记值（元素标记值的值为目标元素 Id，字符串标记值的值为 "http://"/"file://" 地址），或拥有的图
    /// </summary>
    public static class HyperlinkService
    {
        /// <summary>
        /// 给数据的全部图形显示超链接图标
        /// </summary>
        public static void SetHyperlinkImage(DataItem hyperlinkItem, DataItem dataItem)
        {
            // A null data item does nothing, but a null hyperlink item still refreshes the shapes,
            // with empty icon text.
            if (dataItem == null) return;
            dataItem.RefreshMapElement(MapRefreshFirstType.HyperlinkImage, MapRefreshSecondType.Default, new PropertyItem("", "", GetHyperlinkImageText(hyperlinkItem)));
        }

        /// <summary>
        /// 给一个图形显示超链接图标
        /// </summary>
        public static void SetHyperlinkImageOnElement(DataItem hyperlinkItem, IElement element)
        {
            if (element == null) return;
            element.RefreshMapElement(MapRefreshFirstType.HyperlinkImage, MapRefreshSecondType.Default, new PropertyItem("", "", GetHyperlinkImageText(hyperlinkItem)));
        }

        /// <summary>
        /// 超链接图标（base64）：元素链接取目标类型图标，URL 取 webUrl 图标，图取图的类型图标
        /// </summary>
        private static string GetHyperlinkImageText(DataItem hyperlinkItem)
        {
            // Empty text is what shapes receive when there is no hyperlink item.
            if (hyperlinkItem == null) return string.Empty;
            Bitmap image;
            if (hyperlinkItem.TryGetDataProperty("value", out DataProperty value))
            {
                // The value is tried as an element id first; any other value, such as an address,
                // gets the webUrl icon.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(value.Value, out DataItem target))
                    image = ProductImageService.Instance().GetImageBySchemaId(target.SchemaId, 16);
                else
                    image = ProductImageService.Instance().GetImageByUrl("webUrl");
            }
            else
            {
                image = ProductImageService.Instance().GetImageBySchemaId(hyperlinkItem.SchemaId, 16);
            }
            return CommonFun.ToBase64(image, CommonFun.BitmapFormat.Png);
        }

        /// <summary>
        /// 打开超链接：标记值按其值打开；图打开图；其他元素打开其属性；URL/文件交给系统打开
        /// </summary>
        public static bool TryOpenHyperlinkBy(string value) => TryOpen(value, false);

        /// <summary>
        /// 演示模式中打开超链接：图在演示窗口中打开
        /// </summary>
        public static bool TryPresentationOpenHyperlinkBy(string value) => TryOpen(value, true);

        private static bool TryOpen(string value, bool isPresentation)
        {
            // Null, empty or whitespace input opens nothing and returns false.
            if (string.IsNullOrWhiteSpace(value)) return false;
            var work = SingleApp.Instance().CurrentWork;
            if (!work.TryGetDataItem(value, out DataItem item))
            {
                // Text that is not an element id in the current work is treated as an address.
                return TryOpenAddress(value);
            }
            if (item.TryGetDataProperty("value", out DataProperty link))
            {
                // A tagged value with a "value" property is opened through recursion on that
                // value, so a chain of links ends at its last target.
                return TryOpen(link.Value, isPresentation);
            }
            var controller = GlobalInterfaceController.Instance();
            // An item that has a map set is a diagram. Presentation mode prefers the presentation
            // view and falls back to the main view, and the result is false only when neither view
            // is registered.
            if (work.TryGetMapSet(item.Id, out MapSetModel _))
            {
                if (isPresentation && controller.PresentationOperate != null)
                    controller.PresentationOperate.OpenForm(item, string.Empty, true);
                else if (controller.MainViewOperate != null)
                    controller.MainViewOperate.OpenForm(item);
                else
                    return false;
                return true;
            }
            // Other elements open their property form, which needs the main view to be registered.
            if (controller.MainViewOperate == null) return false;
            controller.MainViewOperate.OpenPropertyForm(item);
            return true;
        }

        /// <summary>
        /// URL 或文件地址交给系统默认程序打开
        /// </summary>
        private static bool TryOpenAddress(string address)
        {
            var path = address.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? address.Substring("file://".Length) : address;
            bool isUrl = Uri.TryCreate(address, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
            // A non-URL address must name an existing file or directory; otherwise nothing is
            // started and the result is false.
            if (!isUrl && !File.Exists(path) && !Directory.Exists(path)) return false;
            try
            {
                // UseShellExecute lets the operating system choose the default browser or program
                // for the URL or path.
                Process.Start(new ProcessStartInfo(isUrl ? address : path) { UseShellExecute = true });
                return true;
            }
            catch (Exception ex)
            {
                // Start failures are written to the console and reported as false instead of being
                // thrown.
                Console.WriteLine("TryOpenHyperlinkBy异常:" + ex.Message);
                return false;
            }
        }
    }
}
