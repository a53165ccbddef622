/*
 * Contract for a property panel: showing a data item, refreshing rows by key, toggling the style
 * tab and switching refresh on or off.
 */
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.Interface
{
    public interface IProperty
    {
        void ShowProperty(DataItem dataItem, bool readOnly);

        void RefreshPropertyRow(string key, DataItem dataItem = null);

        void RefreshStyleRow(string key);

        bool TabStylePageVisible { get; set; }

        void EnableRefresh();
        void DisableRefresh();
    }
}
