/*
 * Contract for operating one open diagram: reading its map set and Diagram, selecting and
 * displaying elements, toggling frame, info, grid and presentation, scaling, exporting to image or
 * SVG, replaying history commands, and dropping a data item onto a shape at a point.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using Avalonia;
using Avalonia.Media;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.Interface
{
    public interface IDiagramOperate
    {
        MapSetModel GetCurrentMapSet();
        void SetElementsSeleted(string[] elementIds);
        void DisplayElements(List<NestedStructureEntity> structureEntities);
        void ResetDiagramHeaderInfo();
        void ResetModelLanguage();
        IImage SavePicture(string imgName);
        void SavaSVG(string fileName);
        void SetDiagramFrameVisible();
        void SetDiagramInfoVisible( bool isVisible);
        void OnExpand();
        void OnGrid();
        void OnScale(double value);
        void OnPresentation();
        void HistoryOperUndo(ICommand command);
        void HistoryOperRedo(ICommand command);
        void DeleteView(List<IElement> elements);
        Diagram GetCurrentDiagram();
        void ImportDiagramConfig(string configString);
        void ResetBackForwardEnable();
        /// <summary>
        /// Overloads the nested-structure DisplayElements with data items and lines; isLayout
        /// defaults to true.
        /// </summary>
        void DisplayElements(List<DataItem> dataItems, List<DataItem> lines, bool isLayout = true);
        bool DragDrop(DataItem dataItem, IElement shape, Point point);
    }
}
