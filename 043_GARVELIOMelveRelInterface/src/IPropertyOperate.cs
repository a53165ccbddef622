/*
 * Contract for the property area: showing data or canvas style properties, refreshing rows,
 * toggling the style tab, and showing model library, annotations and a canvas thumbnail.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Views;

namespace GARVELIO.MelveRel.Interface
{
    public interface IPropertyOperate
    {
        void ShowProperty(DataItem dataItem);
        void RefreshPropertyRow(string schemaProperty, DataItem dataItem = null);
        void ShowStyleProperty(Diagram canvas, object obj, bool readOnly);
        bool TabStylePageVisible { get; set; }
        void ShowModelib();
        void ShowAnnotate();
        void HideAnnotate();
        void SelectedProperty();
        void ShowThumbnail(Diagram canvas);
    }
}
