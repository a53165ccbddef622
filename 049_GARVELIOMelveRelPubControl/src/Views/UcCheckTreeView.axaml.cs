using Avalonia.Controls;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.PubControl.Views
{
    /// <summary>
    /// Tree view with a check box for each node
    /// </summary>
    public partial class UcCheckTreeView: UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public UcCheckTreeView()
        {
            // Loads the markup; tree bindings resolve against whatever data context the parent
            // supplies.
            InitializeComponent();
        }

    }
}
