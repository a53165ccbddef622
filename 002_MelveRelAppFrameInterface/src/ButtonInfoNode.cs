/*
 * Describes operation buttons as ServiceNode subclasses, and both classes pass the kind
 * "OperationButton" to the base constructor. ButtonInfoNode also implements IOperationService, so
 * it can be registered with OperationManagerService. _ButtonInfoNode keeps the same caption, image
 * URI and flags but has no image bytes and no DoAction handler.
 */
using MessagePack;
using System;

namespace MelveRel.AppFrame.Interface
{
    [Serializable]
	public sealed class ButtonInfoNode : ServiceNode, _IOperationService,IOperationService
    {

		public ButtonInfoNode()
           : base("OperationButton")
        {

        }

        public string Caption { get; set; }
        public string ImageUri { get; set; }
        public byte[] Image { get; set; }
        /// <summary>
        /// This class only stores the handler; no code in this class invokes it.
        /// </summary>
        public EventHandler DoAction { get; set; }
        public bool Enable { get; set; }
        public bool Visble { get; set; }
        public bool IsStart { get; set; }

    }
    [Serializable]
    public sealed class _ButtonInfoNode : ServiceNode
    {

        public _ButtonInfoNode()
           : base("OperationButton")
        {
        }
        public string Caption { get; set; }
        public string ImageUri { get; set; }

        public bool Enable { get; set; }
        public bool Visble { get; set; }
        public bool IsStart { get; set; }
        
    }

}
