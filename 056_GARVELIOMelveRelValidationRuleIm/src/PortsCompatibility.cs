/*
 * Validate accepts every item. The private GetConnectorEndData collects the ConnectorEnd children
 * of a connector item through the data access service and reports whether any were found.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.ValidationRuleImpl
{
    /// <summary>
    ///  Validation Rule For Port Compatibility 
    /// </summary>
    public class PortsCompatibility : AbstractValidationRuleImpl
    {
        public override bool Validate(DataItem dataItem)
        {
            return true;
        }
        /// <summary>
        /// Get case end
        /// </summary>
        /// <param name="ConnectorData">link</param>
        /// <param name="ConnectorEndDatas">Content of the corresponding link</param>
        /// <returns></returns>
        private bool GetConnectorEndData(DataItem ConnectorData, out List<DataItem> ConnectorEndDatas)
        {
            // Starts as an empty list so the out value is set and Count can be read even when the
            // service is unavailable.
            ConnectorEndDatas = new List<DataItem>();
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess dataItemAccess))
            {
                ConnectorEndDatas = dataItemAccess.GetChildDataItemsByGeneralSchemaId(ConnectorData.Id, CustomizationExtend.ToSchemaId("ConnectorEnd"));
            }
            // True only when at least one end was found.
            return ConnectorEndDatas.Count > 0;
        }
    }
}
