/*
 * Sets a requirement model's id property to a new value. It checks the project, that the model
 * exists and that its schema derives from AbstractRequirement. It then writes request.newId to the
 * id property, queues a refresh of the model's tree node name on the UI thread, and marks the
 * project changed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using GARVELIO.MelveRel.API.Commands;
using Avalonia.Threading;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;


namespace GARVELIO.MelveRel.API.Handlers
{
    /// <summary>
    /// 编辑需求ID处理器
    /// </summary>
    public class UpdateRequirementIDHandler : IRequestHandler<UpdateRequirementIdCommand, ApiResponse<bool>>
    {
        /// <summary>
        /// The three checks run outside the try block, so exceptions from them are not turned into
        /// a 500 response.
        /// </summary>
        public async Task<ApiResponse<bool>> Handle(UpdateRequirementIdCommand request, CancellationToken cancellationToken)
        {
            //判断当前项目是否是选择的项目
            ProjectInstance projectOne = DataStorageService.Instance().ProjectInstance;
            if (request.projectId != projectOne?.Key)
            {
                return await Task.FromResult(ApiResponse<bool>.Error("", (int)APIResponseCode.模型不在项目中));
            }

            //校验数据
            if (!SingleApp.Instance().CurrentWork.TryGetDataItem(request.modelId, out DataItem dataItem))
            {
                return await Task.FromResult(ApiResponse<bool>.Error("", (int)APIResponseCode.模型不存在));
            }

            //校验打开模型是否是需求
            if (!dataItem.SchemaId.IsGeneralizationFrom("AbstractRequirement".ToSchemaId(SchemaOrigin.使用命名空间)))
            {
                return await Task.FromResult(ApiResponse<bool>.Error("", (int)APIResponseCode.当前打开模型不是需求));
            }

            try
            {
                DataProperty dataProperty = null;
                if (dataItem.TryGetDataProperty("id", out dataProperty))
                {
                    // The value is written on the calling thread right away; only the tree node
                    // refresh is posted to the UI thread, and the response does not wait for it.
                    dataProperty.Value = request.newId;
                    Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                    {
                        // 在 UI 线程中执行的操作
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem);
                    });
                    CommFunc.MarkProjectChanged();
                    return await Task.FromResult(ApiResponse<bool>.Success(true, "success"));
                }
                // A requirement model without an id property gets this error, and nothing is
                // changed.
                return await Task.FromResult(ApiResponse<bool>.Error("", (int)APIResponseCode.模型不存在需求控制号));

            }
            catch (Exception ex)
            {
                APISysLog.Output(APILogType.Error, $"编辑需求ID错误: {ex.Message}");
                return await Task.FromResult(ApiResponse<bool>.Error($"服务异常:{ex.Message}", 500));
            }
        }


    }
}
