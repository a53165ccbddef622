/*
 * Extension helpers over the current work's model data and its tree nodes. They build tagged-value
 * captions, set the two information-flow labels on a connector line, choose a tagged-value style,
 * and resolve a tree node's caption and image key. They also search node trees and map a schema id
 * to a compartment type. String, dictionary, image-byte and project-copy helpers finish the set.
 * Most lookups resolve ids against SingleApp.Instance().CurrentWork through DataExtends,
 * CustomizationExtend or MetaDiagramExtend, so they see only items present in the currently open
 * work.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.CompilerServices;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.Extend
{
	public static partial class ExtendMethodService
	{
		// 获取标记值描述
		public static bool TryGetTaggedValue(this string newValue, SchemaPropertyItem schemaProperty, out string caption)
		{
			// 绑定属性标签
			caption = LocalConfiger.Instance().IsStereotypeChinese ?
				schemaProperty.NameAs + "=" : schemaProperty.Name + "=";
			// caption already holds the "name=" label before this check, so even a false return
			// hands the caller that label through the out parameter.
			if (string.IsNullOrEmpty(newValue))
				return false;

			List<string> guids;
			var schemaId = schemaProperty.Id;
			// 需要排除限定值“tag”和“body”，不处理以下两个属性
			if (schemaId == "5c18346b-f222-e696-9ee6-122c66f1e334" || schemaId == "bdd9bc50-5141-4d52-79fa-f14a8c8c6a91")
				return false;
			else if (GeneralExtensionClass.IsGuids(newValue, out guids))
			{
				// Each id is tried first as a custom diagram, then as a data item; ids matching
				// neither add nothing. For example, two ids naming diagrams "A" and "B" give
				// "name=A, B" after the trim below.
				foreach (var itemId in guids)
				{
					if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, itemId, out var customDiagram))
					{
						caption += customDiagram.Caption + ", ";
						continue;
					}

					if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, itemId, out var dataItem))
					{
						// A data item's "title" property is preferred over its Value when present.
						if (TryGetDataProperty(dataItem, "title", out var dataProperty))
							caption += dataProperty.Value + ", ";
						else
							caption += dataItem.Value + ", ";

					}
				}

				// TrimEnd with characters strips the whole trailing run of commas and spaces,
				// removing the last ", " separator; if no id resolved, the label ends in '=' and
				// is left as it was.
				caption = caption.TrimEnd(',', ' ');
			}
			else if (SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork, schemaProperty.Control.DataSourceType) == MetaDataType.String)
				caption += "\"" + newValue.ToString() + "\"";
			else
				caption += newValue.ToString();

			// Non-GUID values reach here too: when the property's data source type is String the
			// value is quoted, so abc becomes name="abc"; other types are appended raw, as in
			// name=5.
			return true;
		}

		/// <summary>
		/// Collects what the information flows attached to this line convey, splits the values by
		/// direction and pushes one label per direction to the map element. Nothing happens when
		/// the IDataItemAccess service cannot be obtained.
		/// </summary>
		public static void RefreshInformationFlow(this DataItem attachedLine)
		{
			if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
			{
				// Items linked to the line through the "internalRef" association; only
				// InformationFlow-derived items among them are used.
				var attachedItems = dataItemAccess.GetAssociatedDataItemBySource(
					attachedLine.Id, "internalRef", "");
				var isas_rightText = string.Empty;
				var rightText = string.Empty;

				bool toULeft = false;
				bool toURight = false;
				foreach (var dataItem in attachedItems)
				{
					if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InformationFlow"))
						&& TryGetDataProperty(dataItem, "conveyed", out var dataProperty))
					{
						// The "conveyed" value is a ';'-separated list of data item ids; ids that
						// do not resolve are skipped.
						var valueIds = dataProperty.Value.ToListBySplit(';');
						foreach (var valueId in valueIds)
						{
							if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, valueId, out var valueItem))
							{
								// A flow whose source and target equal the line's ends fills the
								// source-to-target label, and any other flow fills the reverse
								// label. With line ends S,T, a flow S→T conveying X and a flow T→S
								// conveying Y give "X" and "Y" respectively.
								attachedLine.GetItemFlowEndsBy(out var sourceId, out var targetId);

								if (dataItem.SourceId == sourceId && dataItem.TargetId == targetId)
								{
									isas_rightText += $"{valueItem.Value},\r\n";
									toULeft = true;
								}
								else
								{
									rightText += $"{valueItem.Value},\r\n";
									toURight = true;
								}
							}
						}
					}
				}
				// Every entry was appended with ",\r\n", so trimming that tail once leaves one
				// value per line with no trailing separator.
				isas_rightText = isas_rightText.TrimEndString(",\r\n");
				rightText = rightText.TrimEndString(",\r\n");

				// 图例左侧文本未设置继续赋值为null时会影响绘图
				if (toULeft)
				{
					attachedLine.RefreshMapElement(MapRefreshFirstType.FlowFromSrcToTrg, MapRefreshSecondType.None,
						new PropertyItem("", "", isas_rightText));
				}
				else
				{
					// With no value found in this direction, the label is sent with
					// OperType.Remove rather than as text.
					attachedLine.RefreshMapElement(MapRefreshFirstType.FlowFromSrcToTrg, MapRefreshSecondType.None,
						new PropertyItem("", "", isas_rightText, OperType.Remove));
				}

				// 图例右侧文本未设置继续赋值为null时会影响绘图
				if (toURight)
				{
					attachedLine.RefreshMapElement(MapRefreshFirstType.FlowFromTrgToSrc, MapRefreshSecondType.None,
						new PropertyItem("", "", rightText));
				}
				else
				{
					// Same rule for the target-to-source label, driven by toURight.
					attachedLine.RefreshMapElement(MapRefreshFirstType.FlowFromTrgToSrc, MapRefreshSecondType.None,
						new PropertyItem("", "", rightText, OperType.Remove));
				}
			}
		}

		/// <summary>
		/// 获取标记语言的样式
		/// </summary>
		/// <param name="dataItem"></param>
		/// <returns>1.无样式的文本语言内容，2.仅Body内容，3.无括号的样式内容，4.有括号的样式内容</returns>
		public static TaggedValueStyle GetTaggedValueStyle(this DataItem dataItem)
		{
			// 不含括号样式{}
			if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Customization"), false)
				|| dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("AbstractRequirement"), false)
				|| dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("SimulationConfig"), false)
				|| dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TimelineChart"), false)
				|| dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TimeSeriesChart"), false)
				|| dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ImageSwitcher"), false)
				|| dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Viewpoint"), false)
				|| dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ModelBus"), false))
				return TaggedValueStyle.InTagSty;
			// 仅Body内容
			else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Button"), false)
				|| dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ProgressBar"), false)
				|| dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Diagram"), false)
				|| dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Frame"), false)
				|| dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("FlowPort"), false))
				return TaggedValueStyle.HasBody;
			// 仅包含标记名与标记值内容和带括号两种样式，一种有可能是无样式（如textbox的文本内容），所以剔除其他的可枚举值
			else
				return TaggedValueStyle.InLine;
		}

		/// <summary>
		/// Resolves the node to a data item first; IdValueTag items use the relation caption, other
		/// items the node caption, and an unresolved node gives an empty string.
		/// </summary>
		public static string GetNodeCaption(this MTreeNodeEntity entity)
		{
			var dataIem = entity.TransfromDataItem();
			if (dataIem is not null)
			{
				if (dataIem.GetDataType() == EnumDataType.IdValueTag)
					return dataIem.GetRelationNodeCaption();
				else
						return dataIem.GetCaptionOfNode();
			}
			return string.Empty;
		}

		/// <summary>
		/// Looks the node's DataId up in the data store; if it is missing, two fixed KindID values
		/// produce a stand-alone DataItem whose Id and SchemaId both equal that kind, and any other
		/// node yields null.
		/// </summary>
		public static DataItem? TransfromDataItem(this MTreeNodeEntity entity)
		{
			if (DataExtends.TryGetDataItem(currentService, entity.DataId, out var dataItem))
				return dataItem;
			else if (entity.KindID == "UAF_GRID-CF96-A0CB-9423-9E372B29C2C0")
			{
				return new DataItem
				{
					Id = "UAF_GRID-CF96-A0CB-9423-9E372B29C2C0",
					SchemaId = "UAF_GRID-CF96-A0CB-9423-9E372B29C2C0"
				};
			}
			else if (entity.KindID == "UAF_BHGUIDER-F39D-9805-623F-83ED7AB892CF")
			{
				return new DataItem
				{
					Id = "UAF_BHGUIDER-F39D-9805-623F-83ED7AB892CF",
					SchemaId = "UAF_BHGUIDER-F39D-9805-623F-83ED7AB892CF"
				};
			}
			return null;
		}

		public static string GetImageKey(this MTreeNodeEntity entity)
		{
			// Virtual nodes are matched only against the three listed kinds; unmatched virtual
			// nodes fall through to the final return of KindID, as do real nodes with no special
			// case.
			if (entity.VirtualNode)
			{
				// SchemaId
				if (entity.KindID == CustomizationExtend.ToSchemaId("Package"))
					return CustomizationExtend.ToSchemaId("Package");
				// 根节点字符串
				else if (entity.KindID == "模板")
					return "模板";
				// 未指定节点字符串
				else if (entity.KindID == "unspecified")
					return "unspecified";
			}
			else if (!string.IsNullOrEmpty(entity.KindID))
			{
				if (entity.KindID.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Message")))
				{
					if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, entity.DataId, out var dataItem))
					{
						// SynchCall and AsynchCall share the "CallMessage" key, AsynchSignal maps
						// to "SendMessage", and any other message type string is used as the key
						// directly.
						var messageType = dataItem.GetMessageType();
						switch (messageType)
						{
							case "SynchCall":
							case "AsynchCall":
								return "CallMessage";
							case "AsynchSignal":
								return "SendMessage";
							default:
								return messageType;
						}
					}
				}
				else if (entity.KindID.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("State")))
				{
					if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, entity.DataId, out var dataItem))
						return dataItem.GetStateTypeString();
				}
				else if (entity.KindID.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Pseudostate")))
				{
					if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, entity.DataId, out var dataItem))
						return dataItem.GetPseudostateType();
				}
				else if (entity.KindID.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InstanceSpecification")))
				{
					// A found instance with both SourceId and TargetId set is drawn as "Link"; a
					// found instance without both ends, or one that is not found, ends up
					// returning KindID.
					if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, entity.DataId, out var dataItem))
					{
						// 连线SpecificationDiagram
						if (!string.IsNullOrEmpty(dataItem.SourceId) && !string.IsNullOrEmpty(dataItem.TargetId))
							return "Link";
					}
					else
						return entity.KindID;
				}
				// 标记语言ElementTaggedValue绑定属性
				else if (entity.KindID.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ElementTaggedValue")))
				{
					// The tagged value's "value" property holds an item id, and the referenced
					// item's SchemaId becomes the key so the icon follows that item's type.
					if (entity.TransfromDataItem() is DataItem dataItem && TryGetDataProperty(dataItem, "value", out var dataProperty)
						&& DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var valueDataItem))
					{
						return valueDataItem.SchemaId;
					}
				}
				else if (entity.KindID.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("StringTaggedValue")))
				{
					if (entity.TransfromDataItem() is DataItem dataItem && TryGetDataProperty(dataItem, "value", out var dataProperty))
					{
						// Only a "http:" prefix selects "webUrl"; a value starting with "https:"
						// does not match and keeps the KindID key.
						if (dataProperty.Value.StartsWith(@"http:"))
							return "webUrl";
					}
				}
			}
			return entity.KindID;
		}

		/// <summary>
		/// The copy gets a fresh Guid Id, and pid replaces the parent only when non-empty; SubNodes
		/// is not set in this initializer, so children are not carried over.
		/// </summary>
		public static MTreeNodeEntity Copy(this MTreeNodeEntity entity, string pid = "") => new MTreeNodeEntity
		{
			Id = Guid.NewGuid().ToString(),
			Pid = string.IsNullOrEmpty(pid) ? entity.Pid : pid,
			Index = entity.Index,
			Name = entity.Name,
			DataId = entity.DataId,
			OwnerId = entity.OwnerId,
			VirtualNode = entity.VirtualNode,
			KindID = entity.KindID,
			IsExpanded = entity.IsExpanded,
			IsChecked = entity.IsChecked,
			Tag = entity.Tag,
			State = entity.State,
			Style = entity.Style,
		};

		/// <summary>
		/// 从集合中查找所在的索引值
		/// </summary>
		public static int FindIndex<T>(this ObservableCollection<T> collection, Predicate<T> match)
		{
			// Linear scan returning the first matching index, or -1 when nothing matches,
			// including for an empty collection.
			for (int i = 0; i < collection.Count; i++)
			{
				if (match(collection[i]))
					return i;
			}
			return -1; // 如果没有找到匹配的项，返回-1
		}

		/// <summary>
		/// 循环比较，搜索dataSource中，dataId与DataId匹配的结点
		/// </summary>
		/// <param name="dataSource">根集合</param>
		/// <param name="dataId">ID比对标记</param>
		public static MTreeNodeEntity FindNodeBy(this ObservableCollection<MTreeNodeEntity> dataSource, string dataId)
		{
			// Depth-first, pre-order search: each root is checked, then its whole subtree, before
			// the next root. If several nodes carry the same DataId, the first in that order is
			// returned; null if none.
			foreach (var entity in dataSource)
			{
				// 若最顶层数据为所需，直接返回
				if (entity.DataId == dataId)
					return entity;

				var node = RecursiveFindNodeBy(entity, dataId);
				if (node is not null)
					return node;
			}

			return null;
		}

		/// <summary>
		/// 递归至子结点，搜索parent中，dataId与DataId匹配的结点
		/// </summary>
		/// <param name="parent">父节点</param>
		/// <param name="dataId">ID比对标记</param>
		private static MTreeNodeEntity? RecursiveFindNodeBy(MTreeNodeEntity parent, string dataId)
		{
			// Each child is tested before its own descendants, which keeps the pre-order used by
			// FindNodeBy.
			foreach (var entity in parent.SubNodes)
			{
				// 子集合中查找匹配
				if (entity.DataId == dataId)
					return entity;

				// 递归至子结点，搜索后代节点
				var node = RecursiveFindNodeBy(entity, dataId);
				if (node is not null)
					return node;
			}

			return null;
		}

		/// <summary>
		/// 循环比较，搜索dataSource中，Id与id匹配的结点
		/// </summary>
		/// <param name="dataSource">根集合</param>
		/// <param name="id">ID比对标记</param>
		public static MTreeNodeEntity FindNodeById(this ObservableCollection<MTreeNodeEntity> dataSource, string id)
		{
			// Same traversal order as FindNodeBy, but matching the node's own Id instead of its
			// DataId.
			foreach (var entity in dataSource)
			{
				// 若最顶层数据为所需，直接返回
				if (entity.Id == id)
					return entity;

				var node = RecursiveFindNodeById(entity, id);
				if (node is not null)
					return node;
			}

			return null;
		}

		/// <summary>
		/// 递归至子结点，搜索parent中，Id与id匹配的结点
		/// </summary>
		/// <param name="parent">父节点</param>
		/// <param name="id">ID比对标记</param>
		private static MTreeNodeEntity? RecursiveFindNodeById(MTreeNodeEntity parent, string id)
		{
			foreach (var entity in parent.SubNodes)
			{
				if (entity.Id == id)
					return entity;

				// 递归至子结点，搜索后代节点
				var node = RecursiveFindNodeById(entity, id);
				if (node is not null)
					return node;
			}

			return null;
		}

		// =================目标象限简化的类型为MapRefreshSecondType====================
		public static MapRefreshSecondType ToMapRefreshSecondType(this string schemaId)
		{
			// The first stereotype is tried before the main metaclass, so a stereotype with a
			// compartment entry wins. Each candidate's customization id is compared with the
			// CompartmentTypeDefinition entries and the matching entry's Type is cast. None is
			// returned when nothing matches.
			if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(SingleApp.Instance().CurrentWork, schemaId, out var mainMetaClass, out var stereotypes))
			{
				// 返回继承构造型图形
				if (stereotypes != null && stereotypes.Length > 0)
				{
					if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, stereotypes[0].Id, out var customization))
					{
						// 列表遍历
						foreach (var item in CompartmentTypeDefinition.Instance().GetIteratorBy(""))
						{
							if (customization!.Id == item.SchemaId)
								return (MapRefreshSecondType)item.Type;
						}
					}
				}

				// 继承自类构造型
				if (mainMetaClass != null && CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, mainMetaClass!.Id, out var mainCust))
				{
					// 列表遍历
					foreach (var item in CompartmentTypeDefinition.Instance().GetIteratorBy(""))
					{
						// Reached only when no stereotype produced a match; the main metaclass
						// customization is checked against the same entry list.
						if (mainCust!.Id == item.SchemaId)
							return (MapRefreshSecondType)item.Type;
					}
				}
			}
			return MapRefreshSecondType.None;
		}

		/// <summary>
		/// 大写字母分空格符显示
		/// </summary>
		public static string SplitByCapital(this string str)
		{
			// Null or empty input is returned unchanged.
			if (string.IsNullOrEmpty(str))
				return str;

			string result = string.Empty;

			// 读每个字符，大写前（不含第一个）添加空格
			for (int i = 0; i < str.Length; i++)
			{
				// Every uppercase letter after the first character gets a space before it, so
				// "FlowPort" becomes "Flow Port" and "ABC" becomes "A B C".
				if (i > 0 && char.IsUpper(str[i]))
					result += " " + $"{str[i]}";
				else
					result += $"{str[i]}";
			}
			return result;
		}

		/// <summary>
		/// 尝试从字典中查找值,若没有找到或者key为null时，返回空字符串
		/// </summary>
		public static string GetValueOrEmpty(this Dictionary<string, string> dic, string key)
		{
			// A null or empty key returns an empty string without a lookup, so TryGetValue is
			// never called with a null key.
			if (!string.IsNullOrEmpty(key) && dic.TryGetValue(key, out var value))
				return value;
			else
				return string.Empty;
		}

		/// <summary>
		/// 尝试从字典中根据key获取值,找到了返回value,没有找到返回key本身
		/// </summary>
		public static string GetValueOrKey(this Dictionary<string, string> dic, string key)
		{
			// A missing key, or a null or empty key, is returned as given, which may itself be
			// null.
			if (!string.IsNullOrEmpty(key) && dic.ContainsKey(key))
				return dic[key];
			return key;
		}

		/// <summary>
		/// 合并两个字典，处理重复的键
		/// </summary>
		public static void Merge(this Dictionary<string, string> first, Dictionary<string, string> second)
		{
			if (first == null)
				first = new Dictionary<string, string>();

			if (second == null)
				return;

			// Keys already in first keep their values; only keys new to first are added. Merging
			// {a:1} with {a:2, b:3} gives {a:1, b:3}.
			foreach (var item in second)
			{
				if (!first.ContainsKey(item.Key))
				{
					first.Add(item.Key, item.Value);
				}
			}
		}

		public static string ExpressToBody(this string express)
		{
			if (string.IsNullOrEmpty(express))
				return string.Empty;

			// Text lacking "language" or either brace is returned unchanged.
			if (!express.Contains("language") || !express.Contains("{") || !express.Contains("}"))
				return express;

			// 包含标记
			string temp = express.Substring(express.IndexOf("}") + 1).Trim(new[] { '\r', '\n' });
			// Example: "{language=C#}\r\n{a=b;}" is cut after the first '}' and trimmed of CR/LF
			// to "{a=b;}"; removing the last '}' and then the first '{' leaves "a=b;".
			string newBody = temp.Remove(temp.LastIndexOf("}"), 1);
			return newBody.Remove(newBody.IndexOf("{"), 1);
		}

		public static bool IsInheritedFrom(this string dataItemA, string dataItemB)
		{
			Func<string, bool> func = null;
			// The lambda calls itself through func, so func must be assigned before it is invoked.
			// The walk follows Generalization links depth first from dataItemA and returns true on
			// the first target equal to dataItemB. Each id is walked once, so a cycle of
			// generalizations ends the walk.
			HashSet<string> visitedIds = new HashSet<string>();
			func = new((sourceId) =>
			{
				if (!visitedIds.Add(sourceId))
					return false;
				if (DataExtends.TryGetDataItemBySource(SingleApp.Instance().CurrentWork, sourceId, out var items))
				{
					foreach (var item in items)
					{
						// Only Generalization-derived items leaving sourceId are followed; other
						// relations from the same source are ignored.
						if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Generalization")))
						{
							if (item.TargetId == dataItemB)
								return true;
							else if (func(item.TargetId))
								return true;
						}
					}
				}
				return false;
			});
			return func(dataItemA);
		}

		// 图像转换：Bitmap转byte[]
		public static byte[] ToBytes(this Bitmap bitmap)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				// The bitmap is written into the memory stream and the stream's whole contents are
				// returned as a new array.
				bitmap.Save(ms);
				return ms.ToArray();
			}
		}

		public static byte[] ToBytes(this IImage img)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				// Only a Bitmap is written; any other IImage leaves the stream empty, and an empty
				// array is returned.
				if (img is Bitmap bitmap)
					bitmap.Save(ms);

				return ms.ToArray();
			}
		}

		/// <summary>
		/// 用于300版本clone一份工程实例
		/// </summary>
		public static ProjectInstance ShallowCloneProjectInstance(this ProjectInstance instance)
		{
			ProjectInstance newProjectInstance = new ProjectInstance();
			newProjectInstance.Key = instance.Key;
			newProjectInstance.CompressAction = instance.CompressAction;
			// ProjectService is the only member copied through Clone(); Key and CompressAction are
			// assigned directly.
			newProjectInstance.ProjectService = instance.ProjectService.Clone();

			// Business entries are re-keyed by each item's Id in the new dictionary, and resources
			// keep their original keys; entries themselves are added as they stand.
			foreach (var item in instance.ProjectBusiness.Values)
				newProjectInstance.ProjectBusiness[item.Id] = item;
			foreach (KeyValuePair<string, ResourceObject> elements in instance.AuxiliaryResources)
				newProjectInstance.AuxiliaryResources[elements.Key] = elements.Value;

			return newProjectInstance;
		}
	}
}
