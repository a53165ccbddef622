/*
 * Contract for status updates driven by a diagram's MapSetModel, and for restyling a status bar
 * object.
 */
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.Interface
{
    public interface IStatusService
    {
        bool UpdateStatus(MapSetModel diagram);
        void UpdateStatusTool(MapSetModel diagram, bool visble = true);
        void ChangeMainSubStatus(string diagramID, MapSetModel diagramView);
        void RefreshStyle(object statusBar);
    }
}
