/*
 * A keyed collection of services of one type, with add, remove and clear operations and an array
 * of all its members.
 */
namespace MelveRel.AppFrame.Interface
{
    public interface IManagerService<T>
        where T : IService
    {
        T[] Services { get; }

        T this[string key] { get; }

        void AddService(T s);

        void RemoveService(T s);

        void ClearServices();
    }
}
