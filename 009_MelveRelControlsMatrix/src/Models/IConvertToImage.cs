/*
 * Declares one method that implementers use to return an Avalonia image.
 */
using Avalonia.Controls;
using Avalonia.Media;

namespace MelveRel.Controls.Matrix.Models
{
    public interface IConvertToImage
    {
        IImage GetImage(bool currScreen = true);
    }
}
