/*
 * Avalonia user control for a property tab; its constructor loads the markup, then runs a combo
 * box setup step.
 */
using Avalonia.Controls;
using GARVELIO.MelveRel.UI.ConfigCustomTemplate.ViewModels;

namespace GARVELIO.MelveRel.UI.ConfigCustomTemplate.Views
{
    public partial class UcPropertyTabView : UserControl
    {
        public UcPropertyTabView()
        {
            // Runs first so the controls defined in markup exist before any setup step touches
            // them.
            InitializeComponent();

            InitComboBoxData();
        }

        private void InitComboBoxData()
        {
            var vm = this.DataContext as UcPropertyTabViewModel;
        }

    }
}
