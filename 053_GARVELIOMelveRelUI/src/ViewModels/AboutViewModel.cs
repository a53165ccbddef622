/*
 * Empty view model for the about view, adding nothing to ViewModelBase.
 */
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.UI.ViewModels;

public class AboutViewModel : ViewModelBase
{
    public AboutViewModel()
    {
    }
}
