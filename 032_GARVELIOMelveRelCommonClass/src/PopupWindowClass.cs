using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;

namespace GARVELIO.MelveRel.CommonClass
{
    /// <summary>
    /// Placement helpers for popup windows.
    /// </summary>
    public static class PopupWindowClass
    {
        /// <summary>
        /// Returns the top-left screen position for a popup of the given size opened at point, moved
        /// so the popup stays inside the working area of the screen that holds point (or, failing
        /// that, the screen of the control). Without screen information point is returned unchanged.
        /// </summary>
        public static PixelPoint ClampPopupPosition(Control control, PixelPoint point, int width, int height)
        {
            var screens = control == null ? null : TopLevel.GetTopLevel(control)?.Screens;
            Screen screen = screens?.ScreenFromPoint(point) ?? (control == null ? null : screens?.ScreenFromVisual(control)) ?? screens?.Primary;
            if (screen == null)
            {
                return point;
            }
            var area = screen.WorkingArea;
            // Popup sizes are given in device-independent units; the working area is in pixels.
            int w = (int)(width * screen.Scaling);
            int h = (int)(height * screen.Scaling);
            int x = point.X;
            int y = point.Y;
            if (x + w > area.Right)
            {
                x = area.Right - w;
            }
            if (y + h > area.Bottom)
            {
                y = area.Bottom - h;
            }
            if (x < area.X)
            {
                x = area.X;
            }
            if (y < area.Y)
            {
                y = area.Y;
            }
            return new PixelPoint(x, y);
        }
    }
}
