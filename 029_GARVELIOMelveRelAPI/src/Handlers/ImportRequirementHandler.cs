/*
 * Imports requirements from an Excel sheet into the open package model. The handler checks that
 * the model exists, that its schema is a Package and that it belongs to the current project, then
 * reads the first table of the file and posts the import to the UI thread. The import turns each
 * row into a ReqDataEntity and starts from the rows with an empty Owner. CreateReqModel then
 * recurses into the rows whose Owner equals a parent's id, so each requirement is created under
 * its parent. The command returns success once the import is queued, not when it finishes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using GARVELIO.MelveRel.API.Commands;
using Avalonia.Threading;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;


namespace GARVELIO.MelveRel.API.Handlers
{
    /// <summary>
    /// 导入需求处理器
    /// </summary>
    public class ImportRequirementHandler : IRequestHandler<ImportRequirementCommand, ApiResponse<bool>>
    {
        /// <summary>
        /// The model and schema checks run before the try block, so an exception from them is not
        /// turned into a 500 response.
        /// </summary>
        public async Task<ApiResponse<bool>> Handle(ImportRequirementCommand request, CancellationToken cancellationToken)
        {
            //校验数据
            if (!SingleApp.Instance().CurrentWork.TryGetDataItem(request.modelId, out DataItem dataItem))
            {
                return await Task.FromResult(ApiResponse<bool>.Error("", (int)APIResponseCode.模型不存在));
            }

            //校验打开模型是否是包
            if (!dataItem.SchemaId.IsGeneralizationFrom("Package".ToSchemaId(SchemaOrigin.使用命名空间)))
            {
                return await Task.FromResult(ApiResponse<bool>.Error("", (int)APIResponseCode.请打开包));
            }

            try
            {
                //判断当前项目是否是选择的项目
                ProjectInstance projectOne = DataStorageService.Instance().ProjectInstance;
                // When no project is open, projectOne?.Key is null, so a request with a non-null
                // projectId is rejected here.
                if (request.projectId != projectOne?.Key)
                {
                    return await Task.FromResult(ApiResponse<bool>.Error("", (int)APIResponseCode.模型不在项目中));
                }


                DataSet dataSet = null;
                if (ExcelHelpService.Instance().TryGetDataTableFromExcel(request.filePath, out dataSet))
                {
                    // Only the first table of the DataSet is read; a DataSet without tables throws
                    // here, and the catch below returns that as code 500.
                    var dataTable = dataSet.Tables[0];
                    if (dataTable != null)
                    {

                        if (dataTable.Rows.Count == 0)
                        {
                            return await Task.FromResult(ApiResponse<bool>.Error("", (int)APIResponseCode.公文段落不存在));
                        }

                        // Post queues the import on the UI thread and returns at once, so the
                        // project is marked changed and success is returned before any requirement
                        // exists; errors in the import only reach the console.
                        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                        {
                            // 在 UI 线程中执行的操作
                            ImportNestReqData(dataTable);
                        });
                        CommFunc.MarkProjectChanged();
                        return await Task.FromResult(ApiResponse<bool>.Success(true, "success"));
                    }
                }

                // Reached when the Excel read fails or the first table is null.
                return await Task.FromResult(ApiResponse<bool>.Error("", (int)APIResponseCode.此文件为空));

            }
            catch (Exception ex)
            {
                APISysLog.Output(APILogType.Error, $"导入需求错误: {ex.Message}");
                return await Task.FromResult(ApiResponse<bool>.Error($"导入需求异常:{ex.Message}", 500));
            }

            // 导入需求excel
            void ImportNestReqData(DataTable dataTable)
            {
                try
                {
                    List<ReqDataEntity> reqDatas = new List<ReqDataEntity>();
                    foreach (DataRow row in dataTable.Rows)
                    {
                        ReqDataEntity item = new ReqDataEntity();
                        // An empty cell yields DBNull, whose ToString is an empty string, so a
                        // blank Owner marks a top-level row; a missing column throws and, through
                        // the catch below, stops the whole import.
                        item.ReqId = row["id"]?.ToString();
                        item.ReqName = row["Name"]?.ToString();
                        item.ReqDescription = row["Text"]?.ToString();
                        item.ReqOwner = row["Owner"]?.ToString();
                        reqDatas.Add(item);
                    }

                    if (reqDatas?.Count > 0)
                    {
                        // Rows with an empty Owner are roots and are created directly under the
                        // package; rows whose Owner chain never reaches a root are never created.
                        // Example: rows (id R1, Owner blank) and (id R2, Owner R1) give R1 under
                        // the package and R2 under R1.
                        List<ReqDataEntity> reqDatasTemp = reqDatas.FindAll(o => string.IsNullOrEmpty(o.ReqOwner));
                        foreach (var reqData in reqDatasTemp)
                        {
                            CreateReqModel(reqData, reqDatas, dataItem);
                        }
                    }

                }
                catch (Exception ex)
                {
                    // The API caller is not told of this failure, since Handle does not wait for
                    // this code.
                    Console.WriteLine($"ImportNestReqData异常:{ex.Message}");
                }
            }
        }

        /// <summary>
        /// 递归找当前需求的子
        /// </summary>
        /// <param name="reqData"></param>
        /// <param name="AllReqDatas"></param>
        /// <param name="OwnerData"></param>
        internal static void CreateReqModel(ReqDataEntity reqData, List<ReqDataEntity> AllReqDatas, DataItem OwnerData)
        {
            // Resolved on every call; the creation service is looked up by this schema id.
            string REQUIREMENT = "Requirement".ToSchemaId(SchemaOrigin.使用命名空间);
            try
            {
                //添加需求数据
                var reqItem = DataCreationService.GetService<INonRelationalDataCreation>(REQUIREMENT).CreateXmiNew(OwnerData.Id, "", "");

                // CreateXmiNew gets the owner's Id, so the new requirement is placed under
                // OwnerData; when it returns null, this row and all its descendants are skipped.
                if (reqItem != null)
                {
                    // The name becomes the item's Value before the tree node is added; the id and
                    // text properties are set after it.
                    reqItem.Value = reqData.ReqName;
                    //添加Tree
                    ProductTreeServiceProxyer.Instance().AddTreeNode(reqItem, TreeOperate.增加);
                    //赋值需求控制号
                    reqItem.TrySetDataPropertyValue("id", reqData.ReqId);
                    //赋值需求描述
                    reqItem.TrySetDataPropertyValue("text", reqData.ReqDescription);

                    // Children are every row whose Owner equals this row's id, so with duplicate
                    // ids the same child rows are created under each matching parent.
                    var childNoData = AllReqDatas.FindAll(o => o.ReqOwner == reqData.ReqId);
                    if (childNoData?.Count > 0)
                    {
                        foreach (var reqDataItem in childNoData)
                        {
                            //递归生成需求的子需求
                            CreateReqModel(reqDataItem, AllReqDatas, reqItem);
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                // Each recursive call has its own catch, so a failure only stops this
                // requirement's subtree while the caller's loop goes on with its siblings.
                Console.WriteLine($"CreateReqModel异常:{ex.Message}");
            }
        }
    }
}
