/*
 * Contract for table and matrix forms: refreshing data and display mode, adding, removing and
 * moving rows or columns, swapping axes, expanding nodes, scaling, exporting to image or Excel,
 * and replaying history commands. isRow defaults to true except in NodeCollegeOrExpand, where it
 * must be passed.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using Avalonia.Media;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.Interface
{
    public interface ITableMatrixOperate
    {
        void RefreshCondition(string propertyName);
        void RefreshDatas();
        void RefreshDataByDisplayModel(TableDisplayMode mode);
        void RemoveFormView(List<DataItem> dataItem, bool isRow = true);
        void AddExisting(List<DataItem> dataItems, bool isRow = true);
        void MoveData(string id, bool isUp, bool isRow = true);
        void ChangeAxes();
        void NodeCollegeOrExpand(string id, bool isExpand, bool isRow);
        void SetColumns();
        /// <summary>
        /// This RemoveFormView overload takes ids and an isRemove flag instead of data items and
        /// isRow.
        /// </summary>
        void RemoveFormView(List<string> ids, bool isRemove = true);
        DataItem getCurrentDataItem();
        Diagram GetCurrentDiagram();
        IImage SavePicture(string imgName);
        bool IsPresentation { get; set; }
        void OnExpand();
        void OnGrid();
        void OnScale(double value);
        bool IsShowProgress { get; set; }
        object GetAllData();
        void HistoryOperUndo(ICommand command);
        void HistoryOperRedo(ICommand command);
        void ResetBackForwardEnable();
        bool ExportExcel(string path);
    }
}
