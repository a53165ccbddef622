/*
 * Holds what one entry of a property group shows (caption, optional icon, title, description, data
 * id, extra object) and the view model that renders the entry.
 */
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using GARVELIO.MelveRel.Property.Views;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.Property.Models
{
    public class PropertyGroupItem
    {
        public string Caption { get; set; } = default!;
        public Avalonia.Media.Imaging.Bitmap? Icon { get; set; }
        public string? DataId { get; set; }
        public string Title { get; set; }=string.Empty;
        public string Description { get; set; } = default!;
        public object? Additional { get; set; }

        /// <summary>
        /// It starts as default!, so it stays null until the code that builds the item assigns it.
        /// </summary>
        public BasePropertyItemViewModel BandingViewModel { get; set; } = default!;
    }
}
