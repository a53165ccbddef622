/*
 * Plain data holder pairing an identifier, name and checked flag with an Avalonia bitmap image.
 */
using Avalonia.Media.Imaging;

namespace GARVELIO.MelveRel.App.ViewModels
{
    public class SwitchNode
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool Checked { get; set; }
        public Bitmap Image { get; set; }
    }
}
