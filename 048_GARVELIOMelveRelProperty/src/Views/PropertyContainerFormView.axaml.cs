/*
 * Avalonia user control whose constructor only builds its declared layout.
 */
using Avalonia.Controls;

namespace GARVELIO.MelveRel.Property.Views
{
    public partial class PropertyContainerFormView :UserControl
    {
        public PropertyContainerFormView()
        {
            this.InitializeComponent();
        }
    }
}
