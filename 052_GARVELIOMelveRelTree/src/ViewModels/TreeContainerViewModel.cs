/*
 * View model for the tree container, holding only an empty constructor.
 */
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.Tree.ViewModels;

public class TreeContainerViewModel : ViewModelBase
{
    public TreeContainerViewModel()
    {
    }
}
