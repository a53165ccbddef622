using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.Property.PropertyValueTrigger
{
    /// <summary>
    /// Passes a changed property value of a data item to the property value triggers: the property's
    /// schema is looked up by the property's SchemaId and handed to PropertyTriggerServiceProxyer.
    /// </summary>
    public class PropertyRefreshService
    {
        private static PropertyRefreshService _instance;

        private PropertyRefreshService() { }

        public static PropertyRefreshService Instance()
        {
            if (_instance == null)
            {
                _instance = new PropertyRefreshService();
            }
            return _instance;
        }

        public void PropertyValueChanged(DataItem dataItem, DataProperty dataProperty, string newValue, string oldValue = "")
        {
            if (dataProperty != null && SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(dataProperty.SchemaId, out SchemaPropertyItem schema))
            {
                PropertyTriggerServiceProxyer.Instance().RefreshDataByPropertyValueChanged(dataItem, schema, newValue, oldValue);
            }
        }
    }
}
