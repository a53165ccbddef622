/*
 * Declares an internal class in the ORM namespace that has no members.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace GARVELIO.MelveRel.ORM
{
    class BitmapConverter
    {
    }
}
