/*
 * A data-access contract that hands out a service of the requested type and returns whether one
 * was found.
 */
using MelveRel.AppFrame.Interface;

namespace MelveRel.AppFrame.Interface.IDAL
{
    public interface IDAL
    {
        bool GetService<T>(out T service);
    }
}
