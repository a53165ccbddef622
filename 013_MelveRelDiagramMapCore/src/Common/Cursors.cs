/*
 * Exposes a shared Avalonia Cursor instance for each standard cursor type it lists, so callers
 * reuse the same objects instead of creating new cursors. Every instance is created once, when the
 * type is first used, and each field wraps the StandardCursorType member of the same name.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Platform;

namespace MelveRel.DiagramMap.Core.Common
{
    public class Cursors
    {
        /// <summary>
        /// Has no instance state; every member is a static field.
        /// </summary>
        public Cursors()
        {

        }

        /// <summary>
        /// Reuses Avalonia's own default cursor object instead of constructing a new one.
        /// </summary>
        public static Cursor Default = Cursor.Default;

        /// <summary>
        /// These are public static fields, not readonly, so assigning one replaces the cursor for
        /// every caller that reads it afterwards.
        /// </summary>
        public static Cursor Arrow = new Cursor(StandardCursorType.Arrow);

        //
        // 摘要:
        //     Text Cursors and Carat are the same.
        public static Cursor Ibeam = new Cursor(StandardCursorType.Ibeam);

        public static Cursor Wait = new Cursor(StandardCursorType.Wait);

        public static Cursor Cross = new Cursor(StandardCursorType.Cross);

        public static Cursor UpArrow = new Cursor(StandardCursorType.UpArrow);

        //
        // 摘要:
        //     Horizontal arrow.
        public static Cursor SizeWestEast = new Cursor(StandardCursorType.SizeWestEast);

        //
        // 摘要:
        //     Vertical arrow.
        public static Cursor SizeNorthSouth = new Cursor(StandardCursorType.SizeNorthSouth);

        //
        // 摘要:
        //     Four-pointed arrow.
        public static Cursor SizeAll = new Cursor(StandardCursorType.SizeAll);

        //
        // 摘要:
        //     Slashed circle.
        public static Cursor No = new Cursor(StandardCursorType.No);

        public static Cursor Hand = new Cursor(StandardCursorType.Hand);

        public static Cursor AppStarting = new Cursor(StandardCursorType.AppStarting);

        public static Cursor Help = new Cursor(StandardCursorType.Help);

        /// <summary>
        /// The side and corner cursors map one to one onto the StandardCursorType values of the
        /// same name; each is a distinct object, so comparing cursors by reference works only
        /// against these fields.
        /// </summary>
        public static Cursor TopSide = new Cursor(StandardCursorType.TopSide);

        public static Cursor BottomSide = new Cursor(StandardCursorType.BottomSide);

        public static Cursor LeftSide = new Cursor(StandardCursorType.LeftSide);

        public static Cursor RightSide = new Cursor(StandardCursorType.RightSide);

        public static Cursor TopLeftCorner = new Cursor(StandardCursorType.TopLeftCorner);

        public static Cursor TopRightCorner = new Cursor(StandardCursorType.TopRightCorner);

        public static Cursor BottomLeftCorner = new Cursor(StandardCursorType.BottomLeftCorner);

        public static Cursor BottomRightCorner = new Cursor(StandardCursorType.BottomRightCorner);

        public static Cursor DragMove = new Cursor(StandardCursorType.DragMove);

        public static Cursor DragCopy = new Cursor(StandardCursorType.DragCopy);

        public static Cursor DragLink = new Cursor(StandardCursorType.DragLink);
    }
}
