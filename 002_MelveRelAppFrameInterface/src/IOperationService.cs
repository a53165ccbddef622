/*
 * A service for one user operation. It gives the operation's caption, image, enabled, visible and
 * started states, and holds its DoAction handler.
 */
using System;

namespace MelveRel.AppFrame.Interface
{
    public interface IOperationService: IService
    {
        string Caption {get; }
        string ImageUri { get; }
        bool Enable { get; }
        bool Visble { get; }
        bool IsStart { get; }

        EventHandler DoAction { get; set; }
    }
}
