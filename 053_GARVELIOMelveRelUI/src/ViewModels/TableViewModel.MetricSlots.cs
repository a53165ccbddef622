/*
 * Builds the slots of a matrix metric instance and fills each slot with a literal value computed
 * from the model. CreateMetricInstanceSlots creates a Slot for one configured property, registers
 * it with a createRef relation and a tree node, then adds a typed value child. Integer values are
 * requirement counts over the ranges in RangeDic, gathered by GetIDataItemCountByRanges and
 * GetReqRelationCountByGroupOwner. Real values are percentages that read the integer already
 * stored in the sibling "requirements" slot. Naming and owner lookup helpers pick a unique
 * instance name and the package that receives the instance.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.GarleRen;
using Avalonia.Collections;
using Avalonia.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;

namespace GARVELIO.MelveRel.UI.ViewModels
{
	/// <summary>
	/// 矩阵图视图模型
	/// </summary>
	public partial class TableViewModel : BaseChildViewModel, ITableMatrixOperate
	{
		/// <summary>
		/// 根据日期生成新的实例id
		/// </summary>
		/// <param name="dateStr"></param>
		/// <returns></returns>
		string GetMetricInstaceNameByDate(string dateStr)
		{
			// Counts the rows whose data value starts with dateStr and remembers those names; the
			// count is the first suffix tried.
			var allRows = _BaseTable.GetAllTableRows();
			string newName = $"{dateStr}_{allRows.Count}";
			int newIndex = 0;
			List<string> checkNames = new List<string>();
			foreach (var item in allRows)
			{
				if (SingleApp.Instance().CurrentWork.TryGetDataItem(item.DataId, out DataItem instanceData))
				{
					if (instanceData.Value.StartsWith(dateStr))
					{
						checkNames.Add(instanceData.Value);
						newIndex++;
					}
				}
			}
			// Example: rows named "D_0" and "D_2" give newIndex 2, "D_2" is taken, so the loop
			// returns "D_3".
			newName = $"{dateStr}_{newIndex}";
			while (checkNames.Contains(newName))
			{
				newIndex++;
				newName = $"{dateStr}_{newIndex}";
			}
			return newName;
		}

		/// <summary>
		/// 得到矩阵图实例下的包所有者
		/// </summary>
		/// <returns></returns>
		string GetMetricInstanceOwnerData()
		{
			// Falls back to the matrix's own owner when no matching package is found or the lookup
			// fails.
			string ownerId = MainData.OwnerId;
			try
			{
				if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess accessService))
				{
					var packageList = accessService.GetChildDataBySchemaId(MainData.OwnerId, "Package".ToSchemaId());
					if (packageList?.Count > 0)
					{
						// A child Package of the owner whose Value equals the matrix's Value
						// becomes the owner instead.
						var target = packageList.Find(o => o.Value == MainData.Value);
						if (target != null)
						{
							ownerId = target.Id;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				// Errors are only logged, so the caller still gets the fallback owner id.
				Console.WriteLine("GetMetricInstanceOwnerData异常:" + ex.Message);
			}
			return ownerId;
		}

		/// <summary>
		/// 创建矩阵实例槽
		/// </summary>
		/// <param name="propertyData">配置矩阵的属性</param>
		/// <param name="ownerId">归属数据id</param>
		void CreateMetricInstanceSlots(DataItem propertyData, string ownerId, string classiferDataId)
		{
			string slotSchemaId = "Slot".ToSchemaId();
			try
			{
				//创建槽
				var slotData = SingleApp.Instance().CurrentWork.CreateInstance(slotSchemaId, ownerId);
				// The slot takes the property's name as its Value and points back to the property
				// through definingFeature.
				slotData.Value = propertyData.Value;
				slotData.TrySetDataPropertyValue("definingFeature", propertyData.Id);
				// The slot, its relation, tree node and value child are added only when a package
				// owner of ownerId is found.
				if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(ownerId, out var package))
				{
					SingleApp.Instance().CurrentWork.AddNew(package.Id, slotData);
					// Links the configuring property to the new slot.
					var newRel = new DataRelation { SourceId = propertyData.Id, TargetId = slotData.Id, RelationType = "createRef" };
					SingleApp.Instance().CurrentWork.AddNew(package.Id, newRel);
					ProductTreeServiceProxyer.Instance().AddTreeNode(slotData, TreeOperate.add);
					if (propertyData.TryGetDataProperty("type", out DataProperty typeProp))
					{
						// The value child's kind follows the metadata type of the property's
						// "type"; types not listed here get no value child.
						switch (SingleApp.Instance().CurrentWork.GetMetaDataType(typeProp.Value))
						{
							case MetaDataType.Boolean:
								var boolData = SingleApp.Instance().CurrentWork.CreateInstance("LiteralBoolean".ToSchemaId(), slotData.Id);
								// Stored as the lower-case text "false".
								boolData.TrySetDataPropertyValue("value", false.ToString().ToLower());
								SingleApp.Instance().CurrentWork.AddNew(package.Id, boolData);
								ProductTreeServiceProxyer.Instance().AddTreeNode(boolData, TreeOperate.add);
								break;
							case MetaDataType.Integer:
								// The integer holds a requirement count chosen from the property
								// name and the classifier.
								var intData = CreateLiteralIntegerDataByCondition(classiferDataId, propertyData.Value, slotData.Id);
								SingleApp.Instance().CurrentWork.AddNew(package.Id, intData);
								ProductTreeServiceProxyer.Instance().AddTreeNode(intData, TreeOperate.add);
								break;
							case MetaDataType.Real:
								// The percentage reads the "requirements" slot's stored value
								// under the same owner, so it finds a denominator only if that
								// slot and its integer value were added before this one.
								var realData = CreateLiteralRealDataByCondition(classiferDataId, propertyData, slotData.Id);
								SingleApp.Instance().CurrentWork.AddNew(package.Id, realData);
								ProductTreeServiceProxyer.Instance().AddTreeNode(realData, TreeOperate.add);
								break;
							case MetaDataType.String:
							case MetaDataType.Expression:
								var strData = SingleApp.Instance().CurrentWork.CreateInstance("LiteralString".ToSchemaId(), slotData.Id);
								// A property named "date" is stamped with the current local time;
								// every other string or expression starts empty.
								if (propertyData.Value == "date")
								{
									var now = DateTime.Now;
									string timeNow = now.ToString("yyyy.MM.dd HH.mm");
									strData.TrySetDataPropertyValue("value", timeNow);
								}
								else
								{
									strData.TrySetDataPropertyValue("value", "");
								}
								SingleApp.Instance().CurrentWork.AddNew(package.Id, strData);
								ProductTreeServiceProxyer.Instance().AddTreeNode(strData, TreeOperate.add);
								break;
							case MetaDataType.ElementReference:
								//如果是Package类型，添加element为矩阵图范围标识
								if (SingleApp.Instance().CurrentWork.TryGetDataItem(typeProp.Value, out DataItem typeData) && typeData.Value == "Package" && propertyData.Value == "scope")
								{
									// Only a Package-typed "scope" property gets a value: an
									// ElementValue that points at the matrix's owner as the range
									// marker.
									var eleValData = SingleApp.Instance().CurrentWork.CreateInstance("ElementValue".ToSchemaId(), slotData.Id);
									eleValData.TrySetDataPropertyValue("element", MainData.OwnerId);
									SingleApp.Instance().CurrentWork.AddNew(package.Id, eleValData);
									ProductTreeServiceProxyer.Instance().AddTreeNode(eleValData, TreeOperate.add);
								}
								break;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				// Errors are only logged; items added before the failure stay in place.
				Console.WriteLine("CreateMetricInstanceSlots异常:" + ex.Message);
			}
		}

		/// <summary>
		/// 根据属性创建int度量值
		/// </summary>
		/// <param name="propertyName"></param>
		/// <param name="ownerId"></param>
		/// <returns></returns>
		DataItem CreateLiteralIntegerDataByCondition(string classiferDataId, string propertyName, string ownerId)
		{
			// Created outside the try, so the item is returned even if counting throws, with its
			// value then left unset.
			var returnData = SingleApp.Instance().CurrentWork.CreateInstance("LiteralInteger".ToSchemaId(), ownerId);
			try
			{
				if (returnData != null)
				{
					// The name is compared case-insensitively, matching the lookup in
					// GetReqDataCountBySlots.
					if (propertyName.ToLower() == "requirements")
					{
						var reqCount = 0;
						// With no ranges the count stays 0.
						if (RangeDic.Count > 0)
						{
							var reqCollection = GetIDataItemCountByRanges(RangeDic.Keys.ToList(), "Requirement".ToSchemaId());
							reqCount = reqCollection.Count;
						}
						returnData.TrySetDataPropertyValue("value", reqCount.ToString());
					}
					else
					{
						var tc_count = 0;
						// Any other property name is counted through the classifier's coverage
						// rules; unknown names give 0.
						tc_count = GetReqRelationCountByCondition(propertyName, classiferDataId);
						returnData.TrySetDataPropertyValue("value", tc_count.ToString());
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("CreateLiteralIntegerDataByCondition异常:" + ex.Message);
			}
			return returnData;
		}

		/// <summary>
		/// 根据各范围Id，获取所有范围下指定类型的数据Id集合
		/// </summary>
		/// <param name="RangeIds"></param>
		/// <param name="SchemaId"></param>
		/// <returns></returns>
		List<string> GetIDataItemCountByRanges(List<string> RangeIds, string SchemaId)
		{
			// Returns the distinct ids, not a count; the result's Count is what callers use as the
			// number.
			List<string> dataIds = new List<string>();
			if (RangeIds?.Count > 0)
			{
				if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess accessService))
				{
					foreach (string rangeId in RangeIds)
					{
						// Items found under several ranges are added once thanks to the Exists
						// check.
						var reqCollection = accessService.GetAllDataItemsByGeneralSchemaId(rangeId, SchemaId);
						foreach (var data in reqCollection)
						{
							if (!dataIds.Exists(o => o == data.Id))
							{
								dataIds.Add(data.Id);
							}
						}
					}
				}
			}
			return dataIds;
		}

		/// <summary>
		/// 根据属性名称，得到数量
		/// </summary>
		/// <param name="propertyName"></param>
		/// <param name="classiferDataId"></param>
		/// <returns></returns>
		int GetReqRelationCountByCondition(string propertyName, string classiferDataId)
		{
			// Stays 0 if the classifier is missing, its Value matches no case, the property name
			// matches no branch, or an error is caught.
			var count = 0;
			try
			{
				if (SingleApp.Instance().CurrentWork.TryGetDataItem(classiferDataId, out DataItem classifierData))
				{
					string type = classifierData.Value;
					// The classifier's Value picks the relation kind and whether child
					// requirements of a matched requirement are also counted.
					switch (type)
					{
						case "Requirement Coverage (Treat Owner As Grouping Element)":
							{
								if (propertyName == "coveredByTestCases")
								{
									// Only Verify relations whose source is a TestCase count here;
									// the other branches accept any source.
									count = GetReqRelationCountByGroupOwner("Verify".ToSchemaId(), "TestCase".ToSchemaId(), true);
								}
								else if (propertyName == "coveredByDesign")
								{
									count = GetReqRelationCountByGroupOwner("Satisfy".ToSchemaId(), "", true);
								}
							}
							break;
						case "Requirement Coverage (Treat Owner As Requirement)":
							{
								if (propertyName == "coveredByTestCases")
								{
									count = GetReqRelationCountByGroupOwner("Verify".ToSchemaId(), "TestCase".ToSchemaId(), false);
								}
								else if (propertyName == "coveredByDesign")
								{
									count = GetReqRelationCountByGroupOwner("Satisfy".ToSchemaId(), "", false);
								}
							}
							break;
						case "Requirement Refinement":
							{
								bool isGroup = false;
								if (SingleApp.Instance().CurrentWork.TryGetDataItem(classiferDataId, out DataItem subData)
									 && SingleApp.Instance().CurrentWork.TryGetDataItem(subData.OwnerId, out DataItem ownerData))
								{
									// For these cases grouping is on when the classifier's owner
									// Value contains "Grouping".
									isGroup = ownerData.Value.Contains("Grouping");
								}
								count = GetReqRelationCountByGroupOwner("Refine".ToSchemaId(), "", isGroup);
							}
							break;
						case "Requirement Satisfaction":
							{
								bool isGroup = false;
								if (SingleApp.Instance().CurrentWork.TryGetDataItem(classiferDataId, out DataItem subData)
									 && SingleApp.Instance().CurrentWork.TryGetDataItem(subData.OwnerId, out DataItem ownerData))
								{
									isGroup = ownerData.Value.Contains("Grouping");
								}
								count = GetReqRelationCountByGroupOwner("Satisfy".ToSchemaId(), "", isGroup);
							}
							break;
						case "Requirement Verification":
							{
								bool isGroup = false;
								if (SingleApp.Instance().CurrentWork.TryGetDataItem(classiferDataId, out DataItem subData)
									 && SingleApp.Instance().CurrentWork.TryGetDataItem(subData.OwnerId, out DataItem ownerData))
								{
									isGroup = ownerData.Value.Contains("Grouping");
								}
								count = GetReqRelationCountByGroupOwner("Verify".ToSchemaId(), "", isGroup);
							}
							break;
						case "Requirement Derivation":
							{
								// Derivation always counts child requirements of matched ones.
								count = GetReqRelationCountByGroupOwner("DeriveReqt".ToSchemaId(), "", true);
							}
							break;
						// An unrecognized classifier leaves the count at 0.
						default:
							break;
					}
				}

			}
			catch (Exception ex)
			{
				Console.WriteLine("GetReqRelationCountByCondition异常:" + ex.Message);
			}
			return count;
		}

		/// <summary>
		/// 根据关系不同，获取相关的元素个数
		/// </summary>
		/// <param name="relationSchemaId"></param>
		/// <param name="relationSourceSchemaId"></param>
		/// <param name="isGroup"></param>
		/// <returns></returns>
		int GetReqRelationCountByGroupOwner(string relationSchemaId, string relationSourceSchemaId = "", bool isGroup = true)
		{
			var count = 0;
			try
			{
				List<string> dataIdCollection = new List<string>();
				if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess accessService))
				{
					var reltoRelCol = GetIDataItemCountByRanges(RangeDic.Keys.ToList(), relationSchemaId);
					// Every requirement in the ranges is a candidate; each is checked against the
					// relations that target it.
					var reqCollection = GetIDataItemCountByRanges(RangeDic.Keys.ToList(), "Requirement".ToSchemaId());
					foreach (var dataId in reqCollection)
					{
						if (!dataIdCollection.Exists(x => x == dataId))
						{
							bool isTargetData = false;
							// A requirement matches when any relation targeting it generalizes
							// from relationSchemaId and, if a source schema is given, its source
							// generalizes from that schema; the loop stops at the first match.
							if (SingleApp.Instance().CurrentWork.TryGetDataItemByTarget(dataId, out List<DataItem> relCol))
							{
								foreach (var rel in relCol)
								{
									if (isTargetData)
									{
										break;
									}
									if (rel.SchemaId.IsGeneralizationFrom(relationSchemaId))
									{
										if (!string.IsNullOrEmpty(relationSourceSchemaId))
										{
											if (SingleApp.Instance().CurrentWork.TryGetDataItem(rel.SourceId, out DataItem relSourceData))
											{
												isTargetData = relSourceData.SchemaId.IsGeneralizationFrom(relationSourceSchemaId);
											}
										}
										else
										{
											isTargetData = true;
										}
									}
								}
							}
							// Example: R1 is the target of a Verify from a TestCase and owns
							// requirements R2 and R3 with no relations; with isGroup true the
							// count is 3, with false it is 1.
							if (isTargetData)
							{
								if (!dataIdCollection.Exists(o => o == dataId))
								{
									dataIdCollection.Add(dataId);
								}
								if (isGroup)
								{
									// Children found this way are counted even though they have no
									// matching relation themselves.
									var childList = accessService.GetAllDataItemsByGeneralSchemaId(dataId, "Requirement".ToSchemaId());
									foreach (var childData in childList)
									{
										if (!dataIdCollection.Exists(o => o == childData.Id))
										{
											dataIdCollection.Add(childData.Id);
										}
									}
								}
							}
						}
					}
				}
				// Counts distinct ids, so a requirement reached both directly and as a child is
				// counted once.
				count = dataIdCollection.Count;

			}
			catch (Exception ex)
			{
				Console.WriteLine("GetReqRelationCountByGroupOwner异常:" + ex.Message);
			}
			return count;
		}

		/// <summary>
		/// 根据属性创建real度量值
		/// </summary>
		/// <param name="propertyData"></param>
		/// <param name="ownerId"></param>
		/// <returns></returns>
		DataItem CreateLiteralRealDataByCondition(string classiferDataId, DataItem propertyData, string ownerId)
		{
			// ownerId is the new slot's id; its owner holds the sibling slots read below.
			var returnData = SingleApp.Instance().CurrentWork.CreateInstance("LiteralReal".ToSchemaId(), ownerId);
			// NaN is kept whenever the percentage cannot be computed, i.e. when there are no
			// requirements.
			returnData.TrySetDataPropertyValue("value", "NaN");
			try
			{
				if (SingleApp.Instance().CurrentWork.TryGetDataItem(ownerId, out DataItem slotData)
					&& DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess accessService))
				{
					// All slots of the instance, including the "requirements" slot that supplies
					// the denominator.
					var slotCollection = accessService.GetAllDataItemsByGeneralSchemaId(slotData.OwnerId, "Slot".ToSchemaId());
					if (slotCollection.Count > 0)
					{
						int total = 0;
						//根据当前属性，定义属性值，寻找源需求个数
						total = GetReqDataCountBySlots(slotCollection);
						int adapt = 0;
						//根据属性类型，定义属性值，获取满足该属性的需求个数
						adapt = GetAdaptReqDataCountBySlotsAndPropertyName(slotCollection, propertyData);
						// The value is written only when total is positive, so a zero denominator
						// never replaces the NaN default.
						double percent = CalculatePercentage(adapt, total);
						if (total > 0)
						{
							returnData.TrySetDataPropertyValue("value", percent.ToString());
						}
					}
				}

			}
			catch (Exception ex)
			{
				Console.WriteLine("CreateLiteralRealDataByCondition异常:" + ex.Message);
			}
			return returnData;
		}

		/// <summary>
		/// 计算当前需求分母值
		/// </summary>
		/// <param name="SlotDatas"></param>
		/// <returns></returns>
		int GetReqDataCountBySlots(List<DataItem> SlotDatas)
		{
			int countValue = 0;
			// The denominator slot is found by its Value, compared in lower case.
			var reqSlotData = SlotDatas.Find(o => o.Value.ToLower() == "requirements");
			// Only the first child of that slot is read, which is where CreateMetricInstanceSlots
			// puts the integer.
			if (reqSlotData != null && SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(reqSlotData.Id, out List<DataItem> valList)
				&& valList.FirstOrDefault().TryGetDataProperty("value", out DataProperty valueProp))
			{
				// Missing slot, missing value or unparsable text all give 0, which makes the
				// caller keep NaN.
				int.TryParse(valueProp.Value, out countValue);
			}
			return countValue;
		}
	}
}
