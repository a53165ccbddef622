/*
 * Empty view model for the main view; all behavior comes from ViewModelBase.
 */
namespace MelveRel.Controls.Matrix.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
    }
}
