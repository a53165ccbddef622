/*
 * Moves requirement data between the current work's model and ReqIF files. Each export method
 * picks elements, either through tree-selection dialogs or from an array it is given. It resolves
 * them in SingleApp.Instance().CurrentWork, flattens requirements and relation lines into
 * ReqifDataModel records, and hands the array to ReqifHelper.WriteRequrimentToReqif; the
 * specification export also passes a map of package id to package name. Import runs the reverse
 * path: ReqifHelper.GetRequrimentFromReqif fills the records and a specification map, then
 * packages, requirements and relations are created or updated, stored through DataStorageService
 * and only afterwards added to the project tree. Ids from the file are reused as model ids, so
 * importing the same file again finds and updates the items made the first time.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.UI.Views;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Utils;
using Avalonia.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ursa.Controls;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.Reqif.Views;

namespace GARVELIO.MelveRel.Reqif
{
    /// <summary>
    /// Holder of static entry points with no state of its own; every method reads and writes
    /// SingleApp.Instance().CurrentWork.
    /// </summary>
    public class ReqifService
    {
        /// <summary>
        /// Exports the requirements the user picks in the project tree to a ReqIF file chosen in a
        /// second dialog. Each selected id becomes one ReqifDataModel, and a parent link is kept
        /// only when the parent was selected too. It returns without writing when the selection is
        /// cancelled or empty, when the file answer is empty, or when no id resolves to an item.
        /// </summary>
        public static async Task ExportReqifElements()
        {
            //选择元素
            ProjectTreeMultiSelectionView dialog = new ProjectTreeMultiSelectionView(new MultiSelectionViewModel()
            {
                FilterSchemaIds = new List<string>
                {
                    "Requirement".ToSchemaId()
                }
            });
            dialog.Title = "选择元素";
            // The dialogs are owned by the desktop main window; under a lifetime that is not a
            // classic desktop one, parent is null.
            var winLifetime = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            Avalonia.Controls.Window? parent = winLifetime?.MainWindow;
            // The result is the list of selected element ids, or null when the dialog is closed
            // without a choice.
            var result = await dialog.ShowDialog<List<string>>(parent);

            if (result == null || result.Count == 0)
                return;

            if (result.Count > 0)
            {
                ExportReqIFFileView exportReqIFFileView = new ExportReqIFFileView();
                // The dialog answers with the target file path, which goes unchanged to the
                // writer; null or empty means the user backed out and nothing happens.
                var response = await exportReqIFFileView.ShowDialog<string>(parent);



                if (!string.IsNullOrEmpty(response))
                {
                    // The progress window covers only the building of models; it is closed again
                    // before the file is written.
                    ProgressService.Instance().Show("ReqIF文件正在导出……");

                    //需求集合
                    List<ReqifDataModel> reqrements = new List<ReqifDataModel>();

                    //限定导出范围
                    List<string> itemOwnership = new List<string>(result);

                    #region 处理导出数据

                    // itemOwnership is a copy of the selection and is the set a requirement's
                    // owner must belong to for its parent link to be written.
                    foreach (var e in result)
                    {
                        //开始导出 需求

                        if (!string.IsNullOrEmpty(e))
                        {

                            // An id that does not resolve is skipped. A resolved item that is
                            // neither a requirement nor a line is still added, carrying only
                            // SchemaId, dataId and Name.
                            ReqifDataModel model = new ReqifDataModel();

                            //取得目标 element
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, e, out DataItem toItem))
                            {
                                model.SchemaId = toItem.SchemaId;
                                model.dataId = toItem.Id;
                                model.Name = toItem.Value;

                                // The requirement test runs first, so a requirement schema never
                                // reaches the line branch. Each property is copied only when the
                                // item has it; a missing one leaves the model field at its
                                // default.
                                if (toItem.SchemaId.IsGeneralizationFrom("Requirement".ToSchemaId()))
                                {
                                    model.Type = "Requirement";

                                    if (toItem.TryGetDataProperty("id", out DataProperty id))
                                    {
                                        model.ID = id.Value;
                                    }
                                    if (toItem.TryGetDataProperty("text", out DataProperty text))
                                    {
                                        model.Text = text.Value;
                                    }
                                    if (toItem.TryGetDataProperty("Bounds", out DataProperty bounds))
                                    {
                                        model.Bounds = bounds.Value;
                                    }
                                    if (toItem.TryGetDataProperty("Hierarchy Id", out DataProperty hierarchyId))
                                    {
                                        model.HierarchyId = hierarchyId.Value;
                                    }

                                    if (toItem.TryGetDataProperty("Req If.identifier", out DataProperty identifier))
                                    {
                                        model.Identifier = identifier.Value;
                                    }


                                    //判断是否含有父元素，以及父元素有没有在指定范围内
                                    if (itemOwnership.Contains(toItem.OwnerId))
                                    {
                                        // Example: selecting A and its child B gives B.PId = A,
                                        // while selecting B alone leaves B.PId unset.
                                        model.PId = toItem.OwnerId;
                                    }
                                }
                                else if (toItem.GetDataType() == EnumDataType.DIAGRAMLINE)
                                {
                                    //线元素
                                    if (toItem.SchemaId.IsGeneralizationFrom("Refine".ToSchemaId()))
                                    {
                                        // The chain is checked in order and the first match wins,
                                        // so a line schema that generalizes from two of these
                                        // kinds takes the earlier name. A line that matches none
                                        // keeps the model's default Type.
                                        model.Type = "Refine";
                                    }
                                    else if (toItem.SchemaId.IsGeneralizationFrom("Derive".ToSchemaId()))
                                    {
                                        // Derive lines are written under the name DeriveReqt, the
                                        // key the import maps back to the Derive schema.
                                        model.Type = "DeriveReqt";
                                    }
                                    else if (toItem.SchemaId.IsGeneralizationFrom("Satisfy".ToSchemaId()))
                                    {
                                        model.Type = "Satisfy";
                                    }
                                    else if (toItem.SchemaId.IsGeneralizationFrom("Verify".ToSchemaId()))
                                    {
                                        model.Type = "Verify";
                                    }
                                    else if (toItem.SchemaId.IsGeneralizationFrom("Trace".ToSchemaId()))
                                    {
                                        model.Type = "Trace";
                                    }
                                    else if (toItem.SchemaId.IsGeneralizationFrom("Copy".ToSchemaId()))
                                    {
                                        model.Type = "Copy";
                                    }
                                    else if (toItem.SchemaId.IsGeneralizationFrom("Allocate".ToSchemaId()))
                                    {
                                        model.Type = "Refine";
                                    }

                                    // The ends are copied from the line item as they stand,
                                    // whatever elements they point at.
                                    model.TargetId = toItem.TargetId;
                                    model.SourceId = toItem.SourceId;
                                }

                                reqrements.Add(model);
                            }

                        }

                    }



                    #endregion

                    // Closing here means the write itself runs with no progress window shown.
                    ProgressService.Instance().Close();

                    // When no model was built, nothing is written and no message appears.
                    if (reqrements.Count > 0)
                    {
                        // The writer's boolean result picks the success or the failure message.
                        if (ReqifHelper.WriteRequrimentToReqif(response, reqrements.ToArray()))
                            SysMessageBox.Show("导出成功");
                        else SysMessageBox.Show("导出失败");
                    }

                }

            }


        }

        /// <summary>
        /// 导出需求规格说明书
        /// </summary>
        /// <returns></returns>
        public static async Task ExportReqifSpecifications()
        {
            //选择元素
            ProjectTreeMultiSelectionView dialog = new ProjectTreeMultiSelectionView(new MultiSelectionViewModel()
            {
                FilterSchemaIds = new List<string>
                {
                    "Package".ToSchemaId()
                }
            });
            dialog.Title = "选择元素";
            var winLifetime = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            Avalonia.Controls.Window? parent = winLifetime?.MainWindow;
            // Only Package schemas are offered, and every picked package must also carry the
            // ReqIF-origin Specification stereotype.
            var result = await dialog.ShowDialog<List<string>>(parent);

            if (result == null || result.Count == 0)
                return;

            if (result.Count > 0)
            {
                // The whole selection is checked before the file dialog opens. The first package
                // without the stereotype shows a message and ends the export. An id that does not
                // resolve is passed over here and again in the export loop.
                foreach (var i in result)
                {
                    //判断选中的元素是否应用了构造型
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, i, out DataItem toItem))
                    {
                        if (!DataExtends.IsApplyStereotypes(SingleApp.Instance().CurrentWork, toItem, "Specification".ToStereotypeId(SchemaOrigin.ReqIF)))
                        {
                            //只能选择应用构造型【规格说明书】的包元素
                            SysMessageBox.Show("只能选择应用了《Specification》构造型的包元素导出。\r\n请给选择的元素应用《Specification》构造型。");
                            return;
                        }
                    }
                }


                ExportReqIFFileView exportReqIFFileView = new ExportReqIFFileView();
                // As in the element export, the answer is the file path, and an empty answer ends
                // the export.
                var response = await exportReqIFFileView.ShowDialog<string>(parent);



                if (!string.IsNullOrEmpty(response))
                {
                    ProgressService.Instance().Show("ReqIF文件正在导出……");

                    //需求集合
                    List<ReqifDataModel> reqrements = new List<ReqifDataModel>();
                    //规格说明书元素，标题，内容
                    Dictionary<string,string> spec = new Dictionary<string, string>();

                    //限定导出范围
                    List<string> itemOwnership = new List<string>(result);

                    #region 处理导出数据

                    // dataItems is reassigned by each package's owner lookup, so it holds only the
                    // current package's contents.
                    List<DataItem> dataItems = null;

                    // For each package, its owned items and the relations between them become
                    // models, and the package's id and name go into spec.
                    foreach (var k in result)
                    {
                        //开始导出 需求

                        //取出包下元素
                        if (!string.IsNullOrEmpty(k) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, k, out DataItem toItem))
                        {
                            // If the owner lookup fails, the package still enters spec but adds no
                            // models.
                            if (DataExtends.TryGetAllDataItemsByOwner(SingleApp.Instance().CurrentWork, k, out dataItems))
                            {
                                // A relation drawn on a diagram is owned by the package that stores its source (the
                                // project's root), so the relations joining two of this package's elements are added.
                                var owned = dataItems.Select(o => o.Id).ToHashSet();
                                // Example: the owned set is {R1, R2}, and a Satisfy line L with
                                // SourceId R1 and TargetId R2 is stored elsewhere, so L is
                                // appended. A line from R1 to an element outside the package is
                                // not appended. Null ends become "" so they never match an id, and
                                // items already owned are excluded so nothing is listed twice.
                                // Every business model in the project is scanned.
                                dataItems.AddRange(SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values.SelectMany(o => o.DataModels.Values)
                                    .Where(o => !owned.Contains(o.Id) && owned.Contains(o.SourceId ?? "") && owned.Contains(o.TargetId ?? "")).ToList());
                                foreach (var t in dataItems)
                                {
                                    ReqifDataModel model = new ReqifDataModel();

                                    //取得目标 element

                                    model.SchemaId = t.SchemaId;
                                    model.dataId = t.Id;
                                    model.Name = t.Value;


                                    if (t.SchemaId.IsGeneralizationFrom("Requirement".ToSchemaId()))
                                    {
                                        model.Type = "Requirement";

                                        if (t.TryGetDataProperty("id", out DataProperty id))
                                        {
                                            model.ID = id.Value;
                                        }
                                        if (t.TryGetDataProperty("text", out DataProperty text))
                                        {
                                            model.Text = text.Value;
                                        }
                                        if (t.TryGetDataProperty("Bounds", out DataProperty bounds))
                                        {
                                            model.Bounds = bounds.Value;
                                        }
                                        if (t.TryGetDataProperty("Hierarchy Id", out DataProperty hierarchyId))
                                        {
                                            model.HierarchyId = hierarchyId.Value;
                                        }

                                        if (t.TryGetDataProperty("Req If.identifier", out DataProperty identifier))
                                        {
                                            model.Identifier = identifier.Value;
                                        }

                                        // Unlike the element export, PId is always the owner id,
                                        // because the set being exported is the package's own
                                        // content rather than a user selection.
                                        model.PId = t.OwnerId;
                                    }
                                    else if (t.GetDataType() == EnumDataType.DIAGRAMLINE)
                                    {
                                        //线元素
                                        if (t.SchemaId.IsGeneralizationFrom("Refine".ToSchemaId()))
                                        {
                                            model.Type = "Refine";
                                        }
                                        else if (t.SchemaId.IsGeneralizationFrom("Derive".ToSchemaId()) || t.SchemaId.IsGeneralizationFrom("DeriveReqt".ToSchemaId()))
                                        {
                                            // Both Derive and DeriveReqt schemas are written as
                                            // DeriveReqt here.
                                            model.Type = "DeriveReqt";
                                        }
                                        else if (t.SchemaId.IsGeneralizationFrom("Satisfy".ToSchemaId()))
                                        {
                                            model.Type = "Satisfy";
                                        }
                                        else if (t.SchemaId.IsGeneralizationFrom("Verify".ToSchemaId()))
                                        {
                                            model.Type = "Verify";
                                        }
                                        else if (t.SchemaId.IsGeneralizationFrom("Trace".ToSchemaId()))
                                        {
                                            model.Type = "Trace";
                                        }
                                        else if (t.SchemaId.IsGeneralizationFrom("Copy".ToSchemaId()))
                                        {
                                            model.Type = "Copy";
                                        }
                                        else if (t.SchemaId.IsGeneralizationFrom("Allocate".ToSchemaId()))
                                        {
                                            model.Type = "Refine";
                                        }

                                        model.TargetId = t.TargetId;
                                        model.SourceId = t.SourceId;
                                    }
                                    else
                                    {
                                        // 图等其它元素既非需求也非关系，不写入
                                        continue;
                                    }

                                    // Only requirements and lines reach this point; every other
                                    // kind was skipped by continue.
                                    reqrements.Add(model);
                                }
                            }


                            // Indexer assignment means a package picked twice keeps one entry.
                            spec[toItem.Id] = toItem.Value;
                        }

                    }



                    #endregion

                    ProgressService.Instance().Close();

                    if (reqrements.Count > 0)
                    {
                        // spec goes to the writer together with the records, so the package ids
                        // and names reach it as well.
                        if (ReqifHelper.WriteRequrimentToReqif(response, reqrements.ToArray(), true, spec))
                            SysMessageBox.Show("导出成功");
                        else SysMessageBox.Show("导出失败");
                    }

                }

            }
        }

        /// <summary>
        /// Imports a ReqIF file into the current work. ownerId is the node that receives new
        /// elements; if it is empty, the user is asked. isORM imports only requirements and marks
        /// them as ORM. Returns false when the file cannot be read, the user cancels a prompt or any
        /// exception is thrown.
        /// </summary>
        public static async Task<bool> ImportRequrimentFromReqif(string fileName, string ownerId, bool isORM = false)
        {
            // isSuccess stays false on every early return and on any exception; only a run that
            // reaches the end of the import sets it.
            bool isSuccess = false;
            try
            {
                Dictionary<string,string> dic = new Dictionary<string, string>();
                // Fills the records and dic. The keys of dic become package ids and its values
                // their names, and an empty dic selects the branch without specifications below.
                if (ReqifHelper.GetRequrimentFromReqif(fileName, out ReqifDataModel[] requrimentDataModels, isORM, dic))
                {
                    // With specifications, each one becomes or updates a Package stored under the
                    // project instance, and ownerId is never asked for. Without them, the user may
                    // be asked where new items go.
                    if (dic.Count > 0)
                    {
                        //生成包元素，然后填值到相应属性
                        List<DataItem> newPackage = new List<DataItem>();
                        //有规格说明书
                        foreach (var han in dic)
                        {
                            // An existing package with the same id is kept; after confirmation,
                            // only its "value" property is set to the name.
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, han.Key, out DataItem existElement))
                            {
                                // Cancel returns false at once; changes made for earlier
                                // specifications in this loop stay in place.
                                var mb = await MessageBox.ShowAsync("需求将被覆盖，请确认继续导入吗？", "询问", MessageBoxIcon.Question, MessageBoxButton.OKCancel);
                                if (mb == MessageBoxResult.Cancel)
                                {
                                    return false;
                                }
                                //修改值属性为内容
                                existElement.TrySetDataPropertyValue("value", han.Value);
                            }
                            else
                            {
                                // This question depends on whether any record in the file already
                                // exists in the work, so it is asked again for each new
                                // specification while that holds.
                                if (requrimentDataModels.ToList().FirstOrDefault(a =>
                                {
                                    return DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, a.dataId, out DataItem dataItem2);
                                }) is not null)
                                {
                                    //提示是否覆盖
                                    var messageboxResult = await MessageBox.ShowAsync("需求将被覆盖，请确认继续导入吗？", "询问", MessageBoxIcon.Question, MessageBoxButton.OKCancel);
                                    if (messageboxResult == MessageBoxResult.Cancel)
                                    {
                                        return false;
                                    }
                                }

                                //新建元素
                                var newElement = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "Package".ToSchemaId(), SingleApp.Instance().CurrentWork.ProjectMode.Key);

                                // A null result from CreateInstance skips this specification.
                                // Otherwise OwnerId is reset to the project instance key, which is
                                // also the node the package is stored under.
                                if (newElement is not null)
                                {
                                    // Id and ElementID both take the file's id, so a later import
                                    // finds this package through TryGetDataItem.
                                    newElement.Id = han.Key;
                                    newElement.Value = han.Value;
                                    newElement.TrySetDataPropertyValue("ElementID", han.Key);

                                    newElement.OwnerId = DataStorageService.Instance().ProjectInstance.Key;
                                    // A ReqManager document's package (需求文档) keeps the document's id, which
                                    // names the file (ORMService.GetReqif writes TempData/<documentId>.reqif).
                                    if (isORM && DataExtends.TryAttachExtraStereotypes(SingleApp.Instance().CurrentWork, newElement, "ORMRequirementDocument".ToStereotypeId()))
                                        newElement.TrySetDataPropertyValue(PropertyConst.DocumentID, System.IO.Path.GetFileNameWithoutExtension(fileName));
                                    // The Specification stereotype is attached in both modes, and
                                    // its result is not checked.
                                    DataExtends.TryAttachExtraStereotypes(SingleApp.Instance().CurrentWork, newElement, "Specification".ToStereotypeId(SchemaOrigin.ReqIF));

                                    DataStorageService.Instance().AddNewData(newElement, newElement.OwnerId);

                                    newPackage.Add(newElement);
                                }

                            }
                        }

                        // Tree nodes for new packages are added only after all of them are stored.
                        foreach (var x in newPackage)
                        {
                            ProductTreeServiceProxyer.Instance().AddTreeNode(x);
                        }

                    }
                    else
                    {
                        // Without specifications, the overwrite question is asked once, and only
                        // if any record already exists in the work.
                        if (requrimentDataModels.ToList().FirstOrDefault(a =>
                        {
                            return DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, a.dataId, out DataItem dataItem2);
                        }) is not null)
                        {
                            //提示是否覆盖
                            var messageboxResult = await MessageBox.ShowAsync("需求将被覆盖，请确认继续导入吗？", "询问", MessageBoxIcon.Question, MessageBoxButton.OKCancel);
                            if (messageboxResult == MessageBoxResult.Cancel)
                            {
                                return false;
                            }
                        }


                        // A node has to be picked only when some record is new and no ownerId was
                        // passed. The dialog offers requirements and packages, and closing it
                        // without a choice returns false.
                        if (requrimentDataModels.ToList().FindAll(a =>
                        {
                            return !DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, a.dataId, out DataItem dataItem2);
                        }).Count > 0 && string.IsNullOrEmpty(ownerId))
                        {
                            //选择放在哪个节点
                            ProjectTreeSingleSelectionView dialog = new ProjectTreeSingleSelectionView(new SingleSelectionViewModel()
                            {
                                FilterSchemaIds = new List<string>
                            {
                                "Requirement".ToSchemaId(),
                                "Package".ToSchemaId()
                            }
                            });
                            dialog.Title = "选择需求挂载节点";
                            var winLifetime = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                            Avalonia.Controls.Window? parent = winLifetime?.MainWindow;
                            var result = await dialog.ShowDialog<string>(parent);

                            if (result is not null)
                                ownerId = result;
                            else return false;
                        }

                    }

                    // The progress window opens only after every prompt has been answered.
                    ProgressService.Instance().Show("ReqIF文件正在导入...");


                    //线关系字典说明
                    Dictionary<string, string> relationshipsDic = new Dictionary<string, string>();
                    // Keys are the Type names used in the file. DeriveReqt maps to the Derive
                    // schema, matching the name the exports write.
                    relationshipsDic["Refine"] = "Refine".ToSchemaId();
                    relationshipsDic["DeriveReqt"] = "Derive".ToSchemaId();
                    relationshipsDic["Satisfy"] = "Satisfy".ToSchemaId();
                    relationshipsDic["Verify"] = "Verify".ToSchemaId();
                    relationshipsDic["Trace"] = "Trace".ToSchemaId();
                    relationshipsDic["Copy"] = "Copy".ToSchemaId();
                    relationshipsDic["Allocate"] = "Allocate".ToSchemaId();

                    string reqifSchema = "Requirement".ToSchemaId();

                    //将数据转换为上层模型
                    List<DataItem> staticElements = new List<DataItem>();
                    BusinessModel packageDataItem = null;
                    // Records are processed in file order. An item found by dataId is updated,
                    // otherwise one is created, and new items collect in staticElements for the
                    // tree and for parent lookup.
                    foreach (var e in requrimentDataModels)
                    {
                        bool isReqif = false;
                        string schemaId = string.Empty;
                        string type = e.Type;
                        // A record with an empty Type is dropped.
                        if (!string.IsNullOrEmpty(type))
                        {
                            switch (type)
                            {
                                case "Requirement":
                                    schemaId = reqifSchema;
                                    isReqif = true;
                                    break;
                                case "Refine":
                                    schemaId = relationshipsDic["Refine"];
                                    break;
                                case "DeriveReqt":
                                    schemaId = relationshipsDic["DeriveReqt"];
                                    break;
                                case "Satisfy":
                                    schemaId = relationshipsDic["Satisfy"];
                                    break;
                                case "Verify":
                                    schemaId = relationshipsDic["Verify"];
                                    break;
                                case "Trace":
                                    schemaId = relationshipsDic["Trace"];
                                    break;
                                case "Copy":
                                    schemaId = relationshipsDic["Copy"];
                                    break;
                                case "Allocate":
                                    schemaId = relationshipsDic["Allocate"];
                                    break;
                                default:
                                    //【需求】开头和【designConstraint】
                                    if (type.Contains("Requirement") || type == "designConstraint")
                                    {

                                        // Example: "Business Requirement" loses its spaces to
                                        // become "BusinessRequirement", and its first letter is
                                        // lowered to give "businessRequirement" before ToSchemaId;
                                        // "designConstraint" stays as it is. A Type that matches
                                        // no case leaves schemaId empty, and the record is
                                        // dropped.
                                        schemaId = $"{type.Replace(" ", string.Empty).Substring(0, 1).ToLower()}{type.Replace(" ", string.Empty).Remove(0, 1)}".ToSchemaId();
                                        isReqif = true;
                                    }
                                    break;
                            }

                            if (!string.IsNullOrEmpty(schemaId))
                            {
                                //ORM导入时只导入需求，过滤掉关系
                                if (!isORM || isReqif)
                                {
                                    // In ORM mode only requirement records get this far, and
                                    // relations are dropped. An existing item is matched by the
                                    // record's dataId.
                                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, e.dataId, out DataItem existDataItem))
                                    {
                                        if (!string.IsNullOrEmpty(e.PId))
                                        {
                                            // A record with a PId moves the existing item under
                                            // that id and relocates its tree node; without a PId
                                            // the item stays where it is.
                                            DataExtends.SetDataItemOwnership(SingleApp.Instance().CurrentWork, existDataItem.Id, e.PId);
                                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(existDataItem);
                                        }

                                        //修改名称
                                        existDataItem.Value = e.Name;


                                        // Only requirements get their properties refreshed. An
                                        // existing relation gets just its new name and keeps its
                                        // ends.
                                        if (isReqif)
                                        {
                                            existDataItem.Id = e.dataId;

                                            existDataItem.TrySetDataPropertyValue("id", e.ID);
                                            existDataItem.TrySetDataPropertyValue("text", e.Text);

                                            existDataItem.TrySetDataPropertyValue("ElementID", e.dataId);



                                            // reqID is written only in ORM mode.
                                            if (isORM)
                                            {
                                                existDataItem.TrySetDataPropertyValue("reqID", e.dataId);
                                            }


                                            // Both ReqIf values are written only when the
                                            // HierarchyElement stereotype attaches; if it fails,
                                            // neither is set.
                                            if (DataExtends.TryAttachExtraStereotypes(SingleApp.Instance().CurrentWork, existDataItem, "HierarchyElement".ToStereotypeId()))
                                            {
                                                existDataItem.TrySetDataPropertyValue("ReqIf.longName", e.Name);
                                                existDataItem.TrySetDataPropertyValue("ReqIf.identifier", e.dataId);
                                            }

                                            if (!string.IsNullOrEmpty(e.Bounds))
                                            {
                                                // Bounds is written only when the file carries
                                                // bounds and the ObjectProperties stereotype
                                                // attaches.
                                                if (DataExtends.TryAttachExtraStereotypes(SingleApp.Instance().CurrentWork, existDataItem, "ObjectProperties".ToStereotypeId()))
                                                {
                                                    existDataItem.TrySetDataPropertyValue("Bounds", e.Bounds);
                                                }
                                            }

                                            // The tree label is refreshed in place, since the item
                                            // already has a node.
                                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(existDataItem);

                                        }

                                    }
                                    else
                                    {

                                        // The owner falls back from the record's PId to ownerId,
                                        // which is the passed or picked node. In the specification
                                        // branch ownerId may be empty, so records there depend on
                                        // their PId.
                                        string owner = ownerId;

                                        if (!string.IsNullOrEmpty(e.PId))
                                        {
                                            owner = e.PId;
                                        }

                                        //导入需求时，默认将包含它的包元素确定为它的ownerId
                                        //导入线关系时，默认以树上选择的包确定为ownerId
                                        var newData = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, schemaId, owner);

                                        // A null result skips the record. Its fields are filled
                                        // only once TryGetPackageOwner finds a storage package for
                                        // owner, and that package, held in packageDataItem across
                                        // iterations, is where AddNewData stores the item.
                                        if (newData is not null)
                                        {
                                            //ORM需求设置为ORM状态
                                            if (isORM)
                                            {
                                                // ORM requirements start in the Agreed state and get
                                                // the ORMRequirement stereotype; the result of that
                                                // attach is not checked.
                                                newData.State = (int)DataItemState.Agreed;
                                                DataExtends.TryAttachExtraStereotypes(SingleApp.Instance().CurrentWork, newData, "ORMRequirement".ToStereotypeId());
                                            }

                                            //划分存储包
                                            if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, owner, out packageDataItem))
                                            {
                                                //需求和线关系都会有的操作
                                                // The new element takes the id from the file, so a later
                                                // import of the same file updates it instead of
                                                // duplicating it.
                                                newData.Id = e.dataId;
                                                newData.Value = e.Name;

                                                //线关系的两端：文件中的源、目标需求
                                                if (!isReqif)
                                                {
                                                    // The ends are ids from the file, so a relation
                                                    // joins real elements only if its source and target
                                                    // exist in the work or arrive in this import under
                                                    // the same ids.
                                                    newData.SourceId = e.SourceId;
                                                    newData.TargetId = e.TargetId;
                                                }

                                                //只有需求会有的操作
                                                if (isReqif)
                                                {
                                                    newData.TrySetDataPropertyValue("id", e.ID);
                                                    newData.TrySetDataPropertyValue("text", e.Text);

                                                    newData.TrySetDataPropertyValue("ElementID", e.dataId);

                                                    if (isORM)
                                                    {
                                                        newData.TrySetDataPropertyValue("reqID", e.dataId);
                                                    }

                                                    if (DataExtends.TryAttachExtraStereotypes(SingleApp.Instance().CurrentWork, newData, "HierarchyElement".ToStereotypeId()))
                                                    {
                                                        newData.TrySetDataPropertyValue("ReqIf.longName", e.Name);
                                                        newData.TrySetDataPropertyValue("ReqIf.identifier", e.dataId);
                                                    }
                                                    if (!string.IsNullOrEmpty(e.Bounds))
                                                    {
                                                        if (DataExtends.TryAttachExtraStereotypes(SingleApp.Instance().CurrentWork, newData, "ObjectProperties".ToStereotypeId()))
                                                        {
                                                            newData.TrySetDataPropertyValue("Bounds", e.Bounds);
                                                        }

                                                    }

                                                }

                                                // A PId may name a parent by its "id" property
                                                // rather than its element id. A requirement created
                                                // earlier in this import with that "id" becomes the
                                                // owner. Example: a parent record with ID REQ-1
                                                // comes first and a child has PId REQ-1, so the
                                                // child's OwnerId becomes the parent's Id. A parent
                                                // that appears later in the file is not found.
                                                if (!string.IsNullOrEmpty(e.PId))
                                                {
                                                    var intentKeyItem = staticElements.Find(o =>
                                                    {
                                                        return o.TryGetDataProperty("id", out DataProperty id) && id.Value == e.PId;
                                                    });

                                                    if (intentKeyItem is not null)
                                                    {
                                                        newData.OwnerId = intentKeyItem.Id;
                                                    }
                                                }
                                            }

                                            // Storage goes under packageDataItem.Id, independently
                                            // of the OwnerId set above.
                                            DataStorageService.Instance().AddNewData(newData, packageDataItem.Id);

                                            staticElements.Add(newData);
                                        }

                                    }

                                }

                            }

                        }

                    }



                    // Nodes are added after the whole file is stored, when every OwnerId set
                    // through the parent lookup is final. Updated items were already refreshed in
                    // place.
                    foreach (var newData in staticElements)
                    {
                        ProductTreeServiceProxyer.Instance().AddTreeNode(newData);
                    }
                    // What the file brought (导入 > ReqIF, 导入 > ReqManager) marks the project changed.
                    GlobalInterfaceController.Instance().MainViewOperate?.SetProjectStatus(ProjectStatus.Changed);

                    ProgressService.Instance().Close();
                    // Reached only when no prompt was cancelled and nothing threw.
                    isSuccess = true;
                }
            }
            catch (Exception)
            {
            }

            // The empty catch turns any exception into a false return with no message.
            return isSuccess;
        }


        //将一个块的需求导出到指定reqif文件中
        public static bool ExportORMReqif(string path, DataItem[] dataItems)
        {
            //需求集合
            List<ReqifDataModel> reqrements = new List<ReqifDataModel>();

            //处理数据
            foreach (var e in dataItems)
            {
                //开始导出 需求
                ReqifDataModel model = new ReqifDataModel();

                //取得目标 element
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, e.Id, out DataItem toItem))
                {
                    // Each passed item is looked up again by its Id in the current work, so models
                    // reflect the stored item, and items absent from the work are skipped.
                    // Requirements carry only name, id and text, with no Bounds, hierarchy,
                    // identifier or PId.
                    model.SchemaId = toItem.SchemaId;
                    model.dataId = toItem.Id;
                    model.Name = toItem.Value;


                    if (toItem.SchemaId.IsGeneralizationFrom("Requirement".ToSchemaId()))
                    {
                        model.Type = "Requirement";

                        if (toItem.TryGetDataProperty("id", out DataProperty id))
                        {
                            model.ID = id.Value;
                        }
                        if (toItem.TryGetDataProperty("text", out DataProperty text))
                        {
                            model.Text = text.Value;
                        }
                    }
                    else if (toItem.GetDataType() == EnumDataType.DIAGRAMLINE)
                    {
                        //线元素
                        if (toItem.SchemaId.IsGeneralizationFrom("Refine".ToSchemaId()))
                        {
                            model.Type = "Refine";
                        }
                        else if (toItem.SchemaId.IsGeneralizationFrom("Derive".ToSchemaId()))
                        {
                            model.Type = "DeriveReqt";
                        }
                        else if (toItem.SchemaId.IsGeneralizationFrom("Satisfy".ToSchemaId()))
                        {
                            model.Type = "Satisfy";
                        }
                        else if (toItem.SchemaId.IsGeneralizationFrom("Verify".ToSchemaId()))
                        {
                            model.Type = "Verify";
                        }
                        else if (toItem.SchemaId.IsGeneralizationFrom("Trace".ToSchemaId()))
                        {
                            model.Type = "Trace";
                        }
                        else if (toItem.SchemaId.IsGeneralizationFrom("Copy".ToSchemaId()))
                        {
                            model.Type = "Copy";
                        }
                        else if (toItem.SchemaId.IsGeneralizationFrom("Allocate".ToSchemaId()))
                        {
                            model.Type = "Refine";
                        }

                        // The ends are copied as they stand, whether or not those elements are in
                        // dataItems.
                        model.TargetId = toItem.TargetId;
                        model.SourceId = toItem.SourceId;
                    }

                    // Resolved items that are neither requirements nor lines are still added, with
                    // only SchemaId, dataId and Name set.
                    reqrements.Add(model);
                }



            }

            // The result is true only when at least one model was built and the writer reports
            // success; unlike the dialog exports, no message is shown.
            if (reqrements.Count > 0)
            {
                if (ReqifHelper.WriteRequrimentToReqif(path, reqrements.ToArray()))
                    return true;
            }

            return false;
        }
    }
}
