/*
 * Answers a relationship query for one model element, filtered by relationship type and direction.
 * The requested type names are converted to schema ids first, and then the project id and model id
 * are checked. Depending on direction, it scans items whose source is the model (outgoing,
 * recording TargetId) and items whose target is the model (incoming, recording SourceId). A
 * candidate is kept only when the item fetched by its id has a schema id in the converted list.
 */
using System;
using System.Collections.Generic;

using System.Threading;
using System.Threading.Tasks;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MediatR;
using GARVELIO.MelveRel.API.Commands;
using GARVELIO.MelveRel.API.Dto;
using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.API.Handlers
{

	/// <summary>
	/// 模型关系查询处理器
	/// </summary>
	public class RelationShipHandler : IRequestHandler<GetRelationshipModelCommand, ApiResponse<DataRelationView>>
	{

		/// <summary>
		/// 处理GetRelationship命令
		/// </summary>
		/// <param name="request">GetRelationship 命令</param>
		/// <param name="cancellationToken">命令取消 </param>
		/// <returns>GetRelationship 命令返回值 Task<ApiResponse<DataRelationView>></returns>
		public async Task<ApiResponse<DataRelationView>> Handle(GetRelationshipModelCommand request, CancellationToken cancellationToken)
		{
			try
			{
				// 将字符串类型的关系转换为  Schemaid 类型
				List<string> targetTypeId = new List<string>();
				// A null relationType makes this loop throw, which the catch reports as 500. An
				// empty list makes every candidate fail the filter, so success comes back with
				// empty lists.
				foreach (var type in request.relationType)
				{
					targetTypeId.Add(type.ToSchemaId());
				}


				DataRelationView view = new DataRelationView();

				// 判断 projectid
				if (request.projectId != DataStorageService.Instance().ProjectInstance?.Key)
				{
					return await Task.FromResult(ApiResponse<DataRelationView>.Error("", 1001));
				}

				// 判断 modelId
				if (!SingleApp.Instance().CurrentWork.TryGetDataItem(request.modelId, out DataItem dataItem))
				{
					return await Task.FromResult(ApiResponse<DataRelationView>.Error("", 2000));
				}


				// Directions 2 or 3 fill the outgoing list and 1 or 3 the incoming list, so 3
				// fills both, while a value such as 0 returns success with both lists empty.
				if (request.direction == 2 || request.direction == 3)
				{
					if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(request.modelId, out List<DataItem> dataItemsBySource))
					{
						foreach(var dataItemBySource in dataItemsBySource)
						{
							// Contains only tests membership, so duplicate type names in the
							// request never add a candidate twice.
							if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItemBySource.Id, out DataItem dataItemBySourceId) && targetTypeId.Contains(dataItemBySourceId.SchemaId))
							{
								view.OutgoingRelatedElements.Add(new RelationElement()
								{
									relatedElementId = dataItemBySource.TargetId,
                                    relationShipId = dataItemBySource.Id
								});
							}
						}
					}
				}

				if (request.direction == 1 || request.direction == 3)
				{
					if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(request.modelId, out List<DataItem> dataItemsByTarget))
					{
						foreach (var dataItemByTarget in dataItemsByTarget)
						{
							if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItemByTarget.Id, out DataItem dataItemByTargetId) && targetTypeId.Contains(dataItemByTargetId.SchemaId))
							{
								view.IncomingRelatedElements.Add(new RelationElement()
								{
									relatedElementId = dataItemByTarget.SourceId,
									relationShipId = dataItemByTarget.Id
								});
							}
						}
					}
				}

				return await Task.FromResult(ApiResponse<DataRelationView>.Success(view,"success"));
			}
			catch (Exception ex)
			{
				// Failures in conversion or lookup both end here as a 500 response.
				APISysLog.Output(APILogType.Error, $"GetChildren 错误: {ex.Message}");
				return await Task.FromResult(ApiResponse<DataRelationView>.Error($"获取关系数据异常:{ex.Message}", 500));
			}
		}
	}

}
