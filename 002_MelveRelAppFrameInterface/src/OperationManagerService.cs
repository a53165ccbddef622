/*
 * The ManagerService registry specialized to IOperationService entries such as ButtonInfoNode,
 * with Key and Kind both set to "OperationManagerService".
 */
using System;
namespace MelveRel.AppFrame.Interface
{
    [Serializable]
    public sealed class OperationManagerService : ManagerService<IOperationService>, _IOperationManagerService
    {

        public OperationManagerService() 
        {
            Key = "OperationManagerService";
            Kind = "OperationManagerService"; 
        }

    }
}
