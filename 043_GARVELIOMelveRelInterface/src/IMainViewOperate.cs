/*
 * Contract for the main window: welcome page, opening and closing forms for data items,
 * navigation, property and tree areas, project status, imports and exports, and model view
 * generation. It links to other contracts in this namespace by handing back the IDiagramOperate or
 * ITableMatrixOperate for an open form. Import methods are asynchronous, and most take an owner id
 * that defaults to an empty string.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Views;
using Avalonia.Media;
using System.Collections.Generic;
using System.Threading.Tasks;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.Interface
{
    public interface IMainViewOperate
    {
        void ShowWelcomePage();
        void CloseWelcomePage();
        /// <summary>
        /// isShow defaults to true, so callers that omit it get the form shown.
        /// </summary>
        void OpenForm(DataItem dataItem, bool isShow = true);
        void CloseForm(DataItem dataItem);
        void DoForward(string dataItemId);
        void DoBackward(string dataItemId);
        void RefreshCanvasCaption(string dataId);
        void SetDiagramOwnerInfo(DataItem dataItem, bool isDisplay);
        /// <summary>
        /// Returns the IDiagramOperate for the form matching id, which carries the per-diagram
        /// operations declared in IDiagramOperate.cs.
        /// </summary>
        IDiagramOperate FindCanvasFormBy(string id);
        /// <summary>
        /// Counterpart for table and matrix forms, matched by data item rather than by id.
        /// </summary>
        ITableMatrixOperate FindTableMatrixFormBy(DataItem dataItem);
        IImage GetImageOfTableMatrix(DataItem dataItem, string fileName);
        /// <summary>
        /// propertyTabType defaults to the enum's zero value.
        /// </summary>
        void OpenPropertyForm(DataItem dataItem, PropertyTabType propertyTabType = default);
        void SetProjectStatus(ProjectStatus projectStatus);
        void ShowOperateArea(OperateAreaType type);
        void CloseOperateArea(OperateAreaType type);
        void ResetOpenedFormState();
        void SetViewsState(bool allowClose, params string[] ids);
        void ResetBinding(bool isOpen);
        void ResetBothSides(bool visible);
        void ShowPropertyArea();
        void ShowTreeArea();
        List<string> GetAllOpenBaseChildIds();
        void OpenRecordDiagrams();
        /// <summary>
        /// exceptId defaults to an empty string.
        /// </summary>
        void CloseAllView(string exceptId = "");
        Task ImportProject();
        Task Req_ImportFromReqIf(string ownerId = "");
        Task Req_ImportFromWord(string ownerId = "");
        Task Req_ImportFromDoors(string ownerId = "");
        Task Req_ImportFromORM(string ownerId = "");
        Task Req_ExportSpecfications();
        Task Req_ExportElements();
        void ChangeFormText(DataItem data);
        void RefreshPropertyGroup(DataItem data);
        Task ImportFile(string ownerId, ImExportFileType fileType);
        void ResetProjectStatus(bool isSave = true);
        void UpdateORMRequirement();
        void ExportToORM();
        string GetORMNewName(string pkgId);
        void SubmitToORM();
        void LoadThumbnail(Diagram canvas);
        object GetCurrentDockContainer();
        bool GetBottomIsCanChangeSize();
        bool GetBottomIsCanPresentation();
        void ImportModelViewByXmiString(string xmiString);
        void GenerateAutoModelView(DataItem data);
        void AutoCreateDiagramView(DataItem data);
    }
}
