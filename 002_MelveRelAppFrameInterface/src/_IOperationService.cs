/*
 * The writable counterpart of IOperationService's state: caption, image, enabled, started and
 * visible, each with a setter. DoAction is declared only on IOperationService.
 */
namespace MelveRel.AppFrame.Interface
{
    public interface _IOperationService : IService
    {
        string Caption { get; set; }
        string ImageUri { get; set; }
        bool Enable { get; set; }
        bool IsStart { get; set; }
        bool Visble { get; set; }
    }
}
