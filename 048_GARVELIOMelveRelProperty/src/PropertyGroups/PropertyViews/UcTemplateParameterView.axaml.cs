/*
 * Avalonia user control code-behind; its constructor only loads the paired XAML layout.
 */
using Avalonia.Controls;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews
{
    public partial class UcTemplateParameterView : UserControl
    {
        public UcTemplateParameterView()
        {
            InitializeComponent();
        }
    }
}
