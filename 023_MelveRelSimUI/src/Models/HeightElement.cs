/*
 * Plain data holder pairing an id and name with a color and an integer width.
 */
using Avalonia.Media;
using System.Reactive;

namespace MelveRel.Sim.UI.Models
{
    public class HeightElement
    {
        public string Id { get; set; }
        public Color Color { get; set; }
        public int Width { get; set; }
        public string Name { get; set; }
    }
}
