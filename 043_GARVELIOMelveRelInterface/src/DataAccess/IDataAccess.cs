/*
 * Hands back a service of type T through the out parameter, alongside a bool result.
 */
namespace GARVELIO.MelveRel.Interface.DataAccess
{
    public interface IDataAccess
    {
        bool GetService<T>(out T service);
    }
}
