/*
 * The base contract of every application service: identity (Key, Kind and the owning service), a
 * target object, and an initialize and release lifecycle with handler properties around each step.
 * _IService is the writable counterpart for identity and target.
 */
using System;

namespace MelveRel.AppFrame.Interface
{
    public interface IService
    {
        string Key { get; }
        string Kind { get; }
        IService OwnerService { get; }

        void InitalizeService();
        void ReleaseService();

        EventHandler Initalizing { get; set; }
        EventHandler Initalized { get; set; }
        EventHandler Releasing { get; set; }
        EventHandler Released { get; set; }

        object Target { get; }
    }

    public interface _IService
    {
        string Key { get; set; }
        string Kind { get; set; }
        IService OwnerService { get; set; }
        object Target { get; set; }
    }
}
