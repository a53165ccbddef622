using Avalonia.Controls;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.PubControl.Views
{
    
    /// <summary>
    /// Header view showing an image, a title and a description
    /// </summary>
    public partial class TitleView: UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TitleView()
        {
            // Loads the markup, which sets a fresh TitleViewModel as its own data context.
            InitializeComponent();
        }
    }
}
