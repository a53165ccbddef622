/*
 * A view model class whose only member is an empty constructor.
 */
namespace GARVELIO.MelveRel.UI.CompareProjects.ViewModels
{
    public class DifferenceMapViewModel
    {
        public DifferenceMapViewModel()
        {

        }
    }
}
