/*
 * Returns the element info of every element in a model's map set. After checking that the request
 * targets the current project and that the model exists, it gets the map set through
 * CommFunc.GetMapSet and copies each ElementModels value's ElementInfo into a list.
 */
using MediatR;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GARVELIO.MelveRel.API.Commands;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.API.Handlers
{
    /// <summary>
    /// 获取模型图元处理器
    /// </summary>
    public class ShapesHandler : IRequestHandler<GetShapesByModelCommand, ApiResponse<List<object>>>
    {
        public async Task<ApiResponse<List<object>>> Handle(GetShapesByModelCommand request, CancellationToken cancellationToken)
        {
            try
            {
                List<object> objects = new List<object>();

                //检查項目是否存在
                ProjectInstance projectOne = DataStorageService.Instance().ProjectInstance;
                if (request.projectId != projectOne?.Key)
                {
                    return await Task.FromResult(ApiResponse<List<object>>.Error("", (int)APIResponseCode.模型不在项目中));
                }

                if (!SingleApp.Instance().CurrentWork.TryGetDataItem(request.modelId, out DataItem dataItem))
                {
                    return await Task.FromResult(ApiResponse<List<object>>.Error("", (int)APIResponseCode.模型不存在));
                }

                var mapSetModel = CommFunc.GetMapSet(dataItem);

                // The result follows the enumeration order of ElementModels.Values; an empty map
                // set gives an empty successful list.
                foreach (var item in mapSetModel.ElementModels.Values)
                {
                    objects.Add(item.ElementInfo);
                }

                return await Task.FromResult(ApiResponse<List<object>>.Success(objects, "success"));
            }
            catch (Exception ex)
            {
                // Any exception in the body, including one from a null map set, is logged and
                // answered with code 500.
                APISysLog.Output(APILogType.Error, $"GetChildren 错误: {ex.Message}");
                return await Task.FromResult(ApiResponse<List<object>>.Error($"获取图数据异常:{ex.Message}", 500));
            }
        }

    }
}
