/*
 * Works out what one template mark rule puts into the generated document: text, a DataTable, or a
 * list of bitmaps, along with the data items the content came from.
 * GetDataContentByMarkRuleItemAsync switches on the rule type. Rules that need data collect it
 * through GetRuleDataItems, which reads the rule's explicit range ids or else every item of a
 * schema. FilterByDataSource can then narrow those items to the ids chosen in FillRuleDataSource.
 * Template name and document name are read from DocumentTemplateViewService, so they depend on its
 * last config read and on GenerateDocPath being set first. The work runs synchronously and is
 * returned as an already completed task.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Word.DocTemplate;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.Word.DocGenerate
{
    /// <summary>
    /// 按模板的标记规则项（MarkRuleItem）查找要填入文档的内容：文本、表格（DataTable）或图（图片集合），
    /// 以及内容所来自的数据项
    /// </summary>
    public class FillDataRuleService
    {
        private static FillDataRuleService instance;

        private FillDataRuleService()
        {
        }

        /// <summary>
        /// The instance is created lazily on first call, and the same one is returned afterwards,
        /// so a FillRuleDataSource set once is seen by every later rule lookup.
        /// </summary>
        public static FillDataRuleService Instance()
        {
            if (instance == null)
            {
                instance = new FillDataRuleService();
            }
            return instance;
        }

        /// <summary>
        /// 输出内容数据源（生成时选定的项目、元素等）
        /// </summary>
        public List<MTreeNodeEntity> FillRuleDataSource { get; set; }

        /// <summary>
        /// 按规则项查找内容；isInDataSource为true时规则的数据只取输出内容数据源中选定的数据项（数据源为空时不限）
        /// </summary>
        public Task<(object contentData, List<DataItem> dataItems)> GetDataContentByMarkRuleItemAsync(MarkRuleItem ruleItem, bool isInDataSource)
        {
            // For a rule type the switch does not handle, content stays null and dataItems stays
            // empty; the text-only rules also return an empty item list.
            object content = null;
            List<DataItem> dataItems = new List<DataItem>();
            var work = SingleApp.Instance().CurrentWork;
            switch (ruleItem.RuleType)
            {
                case FillContentRule.FindTemplateName:
                    content = DocumentTemplateViewService.Instance().TemplateName;
                    break;
                case FillContentRule.FindGenerateDocName:
                    // When no path has been set, the empty-string fallback gives an empty name
                    // instead of an exception.
                    content = Path.GetFileNameWithoutExtension(DocumentTemplateViewService.Instance().GenerateDocPath ?? string.Empty);
                    break;
                case FillContentRule.FindProjectName:
                    // This is null when no work or project is open.
                    content = work?.ProjectMode?.ProjectService?.ProjectName;
                    break;
                case FillContentRule.FindCurrentDateTime:
                    content = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    break;
                case FillContentRule.FindDataPropertyValue:
                    dataItems = GetRuleDataItems(ruleItem, isInDataSource);
                    // Each item gives one line, joined with the platform newline; for example, two
                    // items with texts "A" and "B" give "A\nB" on Unix.
                    content = string.Join(Environment.NewLine, dataItems.Select(o => GetPropertyText(o, ruleItem.PropertySchemaId)));
                    break;
                case FillContentRule.FindTable:
                    dataItems = GetRuleDataItems(ruleItem, isInDataSource);
                    content = CreateTable(dataItems, ruleItem.PropertySchemaId);
                    break;
                case FillContentRule.FindDiagram:
                    // 只取能得到图片的图
                    List<Bitmap> images = new List<Bitmap>();
                    // Only diagram items are tried. An item is added to dataItems only when its
                    // image is a Bitmap, so images and dataItems stay the same length and in the
                    // same order.
                    foreach (var item in GetRuleDataItems(ruleItem, isInDataSource).Where(o => o.GetDataType() == EnumDataType.Diagram))
                    {
                        if (ProductImageService.Instance().TryGetImageOfDiagram(item.Id, out Avalonia.Media.IImage image) && image is Bitmap bitmap)
                        {
                            images.Add(bitmap);
                            dataItems.Add(item);
                        }
                    }
                    content = images;
                    break;
                case FillContentRule.FindProjectAllDatas:
                    // The project key is used as the owner. When the lookup fails, dataItems stays
                    // empty and content becomes an empty string.
                    if (work != null && work.TryGetAllDataItemsByOwner(work.ProjectMode.ProjectService.Key, out List<DataItem> allItems))
                    {
                        dataItems = FilterByDataSource(allItems, isInDataSource);
                    }
                    content = string.Join(Environment.NewLine, dataItems.Select(o => o.Value));
                    break;
            }
            return Task.FromResult((content, dataItems));
        }

        /// <summary>
        /// 规则的数据项：有范围数据时取范围内的数据项，否则取模式为（或泛化自）ContentDataSchemaId的全部数据项
        /// </summary>
        private List<DataItem> GetRuleDataItems(MarkRuleItem ruleItem, bool isInDataSource)
        {
            var work = SingleApp.Instance().CurrentWork;
            List<DataItem> items = new List<DataItem>();
            // Explicit range ids take priority over the schema id. Ids that no longer resolve are
            // skipped without error.
            if (ruleItem.RangeDataIds?.Count > 0)
            {
                foreach (var id in ruleItem.RangeDataIds)
                {
                    if (work.TryGetDataItem(id, out DataItem item))
                    {
                        items.Add(item);
                    }
                }
            }
            else if (!string.IsNullOrEmpty(ruleItem.ContentDataSchemaId) && work.TryGetDataItemsBySchemas(new[] { ruleItem.ContentDataSchemaId }, out List<DataItem> schemaItems))
            {
                items.AddRange(schemaItems);
            }
            return FilterByDataSource(items, isInDataSource);
        }

        private List<DataItem> FilterByDataSource(List<DataItem> items, bool isInDataSource)
        {
            // The input list itself is returned when filtering is off or nothing was chosen, so an
            // empty data source means no restriction. For example, chosen ids {a, b} and items a,
            // c leave only a.
            if (!isInDataSource || FillRuleDataSource == null || FillRuleDataSource.Count == 0)
            {
                return items;
            }
            var ids = new HashSet<string>(FillRuleDataSource.Select(o => o.DataId));
            return items.FindAll(o => ids.Contains(o.Id));
        }

        /// <summary>
        /// 属性的显示文本；未指定属性时为数据项名称
        /// </summary>
        private string GetPropertyText(DataItem dataItem, string propertySchemaId)
        {
            if (string.IsNullOrEmpty(propertySchemaId))
            {
                return dataItem.Value;
            }
            if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess))
            {
                // If the property's stored value is the id of a data item that has a default value
                // type, that item's default value is shown. Otherwise the service's simple display
                // text is used.
                return SingleApp.Instance().CurrentWork.TryGetDataItem(dataPropertyAccess.GetDataPropertyBy(dataItem, propertySchemaId)?.Value, out DataItem valueItem) && valueItem.GetDefaultValueType().Length > 0 ? valueItem.GetValueOfDefaultValue() : dataPropertyAccess.GetSimpleDisplayValueOfProperty(dataItem, propertySchemaId);
            }
            // Reached only when the property access service is unavailable.
            return string.Empty;
        }

        /// <summary>
        /// 表格：每个数据项一行，列为名称与指定属性
        /// </summary>
        private DataTable CreateTable(List<DataItem> dataItems, string propertySchemaId)
        {
            DataTable table = new DataTable();
            table.Columns.Add("名称");
            string propertyCaption = null;
            if (!string.IsNullOrEmpty(propertySchemaId))
            {
                // The column caption is the schema property's NameAs when it is found, otherwise
                // the raw property id; rows are later filled by that same caption.
                propertyCaption = SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, propertySchemaId, out var schemaProperty) ? schemaProperty.NameAs : propertySchemaId;
                table.Columns.Add(propertyCaption);
            }
            foreach (var item in dataItems)
            {
                var row = table.NewRow();
                row["名称"] = item.Value;
                if (propertyCaption != null)
                {
                    row[propertyCaption] = GetPropertyText(item, propertySchemaId);
                }
                table.Rows.Add(row);
            }
            return table;
        }
    }
}
