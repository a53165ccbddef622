/*
 * Contract for showing a view model's window, either awaited for a T result or shown without a
 * return value.
 */
using System.Threading.Tasks;

namespace GARVELIO.MelveRel.Interface
{
    public interface IWindowService
    {
        Task<T> ShowWindow<T>(ViewModelBase viewModel);
        void Show(ViewModelBase viewModel);
    }
}
