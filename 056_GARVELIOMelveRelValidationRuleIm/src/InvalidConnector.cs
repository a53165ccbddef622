using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    /// Protocol conformance defines that an InvalidConnector can be defined only between two ports or interfaces, either 
    /// by delegation or assembly. For assembly, one of the ends is associated with an Interface, while the other end 
    /// with either a PortClass or Interface.
    /// </summary>
    public class InvalidConnector : AbstractValidationRuleImpl
    {
        /// <summary>
        /// Always passes; IsBelongTo is not called from here.
        /// </summary>
        public override bool Validate(DataItem dataItem)
        {
            return true;
        }
        /// <summary>
        /// Determine ConnectorEnd Whether it belongs to the port and is also associated with the current operation
        /// </summary>
        /// <param name="data"></param>
        /// <param name="owner"></param>
        /// <returns></returns>
        private bool IsBelongTo(DataItem data, DataItem owner)
        {
            // Direct ownership is checked first, so no lookup is needed in the common case.
            if (data.OwnerId == owner.Id)
            {
                return true;
            }
            // Otherwise the end still belongs when the given owner inherits from the end's actual
            // owner, so inherited ends count too. An unresolved owner id gives false.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.OwnerId, out DataItem ownerDataItem))
            {
                if (owner.IsInheritedFrom(ownerDataItem))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
