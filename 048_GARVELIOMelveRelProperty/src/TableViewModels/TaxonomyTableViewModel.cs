/*
 * Supplies a property table for data items. InitData picks, by the main data's schema id, the
 * fixedCols and CustomHideColumns lists; GetSpecialSysColumn and CreateSysCellBy build cells for
 * the two captions with no schema property id, "定义" and "被符合", and every other caption falls back
 * to the base class. A "定义" cell shows and edits the "body" property of the row's Definition
 * child, and edits return through TableCellValueChanged, which either writes that body or creates
 * a new Definition child. A "被符合" cell lists, read only, the items whose "conformsTo" text
 * contains the row's id, found by a recursive walk over owner links from the item keyed by the
 * current work's ProjectMode.Key. That walk fills the ListConformsDatas field, which
 * CreateSysCellBy reads right after each search, so the field holds only the latest row's result.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Modelib;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;

namespace GARVELIO.MelveRel.Property.TableViewModels
{
    /// <summary>
    /// Extends BaseTableViewModel by overriding InitData, GetSpecialSysColumn and CreateSysCellBy;
    /// the private methods below serve the "定义" and "被符合" columns.
    /// </summary>
    public class TaxonomyTableViewModel : BaseTableViewModel
    {
        /// <summary>
        /// Shared result buffer for the conformsTo search. TryGetConformDatasByDataId clears it,
        /// GetConformsToStanderDatas appends to it without duplicate ids, and the "被符合" branch of
        /// CreateSysCellBy reads it straight after. Each search replaces the previous row's
        /// results, so a reader must use the list before the next search starts.
        /// </summary>
        private List<DataItem> ListConformsDatas = new List<DataItem>();
        public TaxonomyTableViewModel()
        {
        }

        /// <summary>
        /// Chooses the column set for MainData.SchemaId. keys comes from GetCustomIds and is passed
        /// to GetSchemaProperty with each property name; when a name is not found, ?.Id gives that
        /// column a null id. A schema id that matches no case assigns neither fixedCols nor
        /// CustomHideColumns here, so both keep whatever value they already had.
        /// </summary>
        protected override void InitData()
        {
            var keys = GetCustomIds();
            switch (MainData.SchemaId)
            {
                // In every case fixedCols starts with "名称", "定义" and "URI", while
                // CustomHideColumns leaves those three out and ends with "元素ID", mapped to the
                // "id" property, which fixedCols does not contain. "定义" always has an empty id
                // because its cell is built from a Definition child rather than from a schema
                // property of the row.
                case "6eca223d-1b6d-4227-aa84-233f3a55b176":
                    fixedCols = new List<TableColumnEntity>()
                    {
                        new TableColumnEntity("名称", GetSchemaProperty(keys,"name")?.Id),
                        new TableColumnEntity("定义", ""),
                        new TableColumnEntity("URI", GetSchemaProperty(keys,"URI")?.Id),
                        new TableColumnEntity("由能力组成", GetSchemaProperty(keys,"isComposedOfCapabilities")?.Id),
                        new TableColumnEntity("由运行活动提供", GetSchemaProperty(keys,"IsProvidedByOperationalActivity")?.Id),
                        new TableColumnEntity("由资源执行者展示", GetSchemaProperty(keys,"isExhibitedByResourcePerformer")?.Id),
                        new TableColumnEntity("由运行执行者展示",GetSchemaProperty(keys,"isExhibitedByOperationalPerformer")?.Id),
                        new TableColumnEntity("符合", GetSchemaProperty(keys,"conformsTo")?.Id),
                        new TableColumnEntity("所属元素",GetSchemaProperty(keys,"owner")?.Id),
                        new TableColumnEntity("包含属性", GetSchemaProperty(keys,"ownedAttribute")?.Id),
                        new TableColumnEntity("图像", GetSchemaProperty(keys,"Image")?.Id),
                        new TableColumnEntity("描述", GetSchemaProperty(keys,"To Do")?.Id),
                        new TableColumnEntity("文档", GetSchemaProperty(keys,"Documention")?.Id)
                    };
                    // Holds the same captions and property ids as the fixedCols entries after
                    // "URI", in the same order here, plus "元素ID" at the end.
                    CustomHideColumns = new List<TableColumnEntity>()
                    {
                        new TableColumnEntity("由能力组成", GetSchemaProperty(keys,"isComposedOfCapabilities")?.Id),
                        new TableColumnEntity("由运行活动提供", GetSchemaProperty(keys,"IsProvidedByOperationalActivity")?.Id),
                        new TableColumnEntity("由资源执行者展示", GetSchemaProperty(keys,"isExhibitedByResourcePerformer")?.Id),
                        new TableColumnEntity("由运行执行者展示",GetSchemaProperty(keys,"isExhibitedByOperationalPerformer")?.Id),
                        new TableColumnEntity("符合", GetSchemaProperty(keys,"conformsTo")?.Id),
                        new TableColumnEntity("所属元素",GetSchemaProperty(keys,"owner")?.Id),
                        new TableColumnEntity("包含属性", GetSchemaProperty(keys,"ownedAttribute")?.Id),
                        new TableColumnEntity("图像", GetSchemaProperty(keys,"Image")?.Id),
                        new TableColumnEntity("描述", GetSchemaProperty(keys,"To Do")?.Id),
                        new TableColumnEntity("文档", GetSchemaProperty(keys,"Documention")?.Id),
                        new TableColumnEntity("元素ID", GetSchemaProperty(keys,"id")?.Id)
                    };
                    break;
                // Unlike the first case, this set has "输入", "运行交互" and "输出" columns, read from the
                // "inputs", "operationalExchanges" and "outputs" properties.
                case "6f37270a-b78f-49b4-8e75-ea32b48e80c0":
                     fixedCols = new List<TableColumnEntity>()
                    {
                        new TableColumnEntity("名称", GetSchemaProperty(keys,"name")?.Id),
                        new TableColumnEntity("定义", ""),
                        new TableColumnEntity("URI", GetSchemaProperty(keys,"URI")?.Id),
                        new TableColumnEntity("符合", GetSchemaProperty(keys,"conformsTo")?.Id),
                        new TableColumnEntity("文档", GetSchemaProperty(keys,"Documention")?.Id),
                        new TableColumnEntity("所属元素",GetSchemaProperty(keys,"owner")?.Id),
                        new TableColumnEntity("包含属性", GetSchemaProperty(keys,"ownedAttribute")?.Id),
                        new TableColumnEntity("图像", GetSchemaProperty(keys,"Image")?.Id),
                        new TableColumnEntity("描述", GetSchemaProperty(keys,"To Do")?.Id),
                        new TableColumnEntity("输入", GetSchemaProperty(keys,"inputs")?.Id),
                        new TableColumnEntity("运行交互", GetSchemaProperty(keys,"operationalExchanges")?.Id),
                        new TableColumnEntity("输出", GetSchemaProperty(keys,"outputs")?.Id)
                    };
                    // In this list "文档" comes after "描述", while in the fixedCols above it follows
                    // "符合", so the two lists are not in the same order.
                    CustomHideColumns = new List<TableColumnEntity>()
                    {
                        new TableColumnEntity("符合", GetSchemaProperty(keys,"conformsTo")?.Id),
                        new TableColumnEntity("所属元素",GetSchemaProperty(keys,"owner")?.Id),
                        new TableColumnEntity("包含属性", GetSchemaProperty(keys,"ownedAttribute")?.Id),
                        new TableColumnEntity("图像", GetSchemaProperty(keys,"Image")?.Id),
                        new TableColumnEntity("描述", GetSchemaProperty(keys,"To Do")?.Id),
                        new TableColumnEntity("文档", GetSchemaProperty(keys,"Documention")?.Id),
                        new TableColumnEntity("输入", GetSchemaProperty(keys,"inputs")?.Id),
                        new TableColumnEntity("运行交互", GetSchemaProperty(keys,"operationalExchanges")?.Id),
                        new TableColumnEntity("输出", GetSchemaProperty(keys,"outputs")?.Id),
                        new TableColumnEntity("元素ID", GetSchemaProperty(keys,"id")?.Id)
                    };
                    break;
                // Adds one "展现能力" column, read from the "ExhibitsCapability" property, between
                // "描述" and "文档".
                case "a495f371-e364-484a-99e8-0ef0c86bb085":
                    fixedCols = new List<TableColumnEntity>()
                    {
                        new TableColumnEntity("名称", GetSchemaProperty(keys,"name")?.Id),
                        new TableColumnEntity("定义", ""),
                        new TableColumnEntity("URI", GetSchemaProperty(keys,"URI")?.Id),
                        new TableColumnEntity("符合", GetSchemaProperty(keys,"conformsTo")?.Id),
                        new TableColumnEntity("所属元素",GetSchemaProperty(keys,"owner")?.Id),
                        new TableColumnEntity("包含属性", GetSchemaProperty(keys,"ownedAttribute")?.Id),
                        new TableColumnEntity("图像", GetSchemaProperty(keys,"Image")?.Id),
                        new TableColumnEntity("描述", GetSchemaProperty(keys,"To Do")?.Id),
                        new TableColumnEntity("展现能力", GetSchemaProperty(keys,"ExhibitsCapability")?.Id),
                        new TableColumnEntity("文档", GetSchemaProperty(keys,"Documention")?.Id)
                    };
                    CustomHideColumns = new List<TableColumnEntity>()
                    {
                        new TableColumnEntity("符合", GetSchemaProperty(keys,"conformsTo")?.Id),
                        new TableColumnEntity("所属元素",GetSchemaProperty(keys,"owner")?.Id),
                        new TableColumnEntity("包含属性", GetSchemaProperty(keys,"ownedAttribute")?.Id),
                        new TableColumnEntity("图像", GetSchemaProperty(keys,"Image")?.Id),
                        new TableColumnEntity("描述", GetSchemaProperty(keys,"To Do")?.Id),
                        new TableColumnEntity("展现能力", GetSchemaProperty(keys,"ExhibitsCapability")?.Id),
                        new TableColumnEntity("文档", GetSchemaProperty(keys,"Documention")?.Id),
                        new TableColumnEntity("元素ID", GetSchemaProperty(keys,"id")?.Id)
                    };
                    break;
                // After the first three columns, this set holds only "符合", "文档", "所属元素", "包含属性",
                // "图像" and "描述", with no further columns.
                case "a16d0804-4d8e-4fd9-9785-3a55112f4fc5":
                    fixedCols = new List<TableColumnEntity>()
                    {
                        new TableColumnEntity("名称", GetSchemaProperty(keys,"name")?.Id),
                        new TableColumnEntity("定义", ""),
                        new TableColumnEntity("URI", GetSchemaProperty(keys,"URI")?.Id),
                        new TableColumnEntity("符合", GetSchemaProperty(keys,"conformsTo")?.Id),
                        new TableColumnEntity("文档", GetSchemaProperty(keys,"Documention")?.Id),
                        new TableColumnEntity("所属元素",GetSchemaProperty(keys,"owner")?.Id),
                        new TableColumnEntity("包含属性", GetSchemaProperty(keys,"ownedAttribute")?.Id),
                        new TableColumnEntity("图像", GetSchemaProperty(keys,"Image")?.Id),
                        new TableColumnEntity("描述", GetSchemaProperty(keys,"To Do")?.Id)
                    };
                    CustomHideColumns = new List<TableColumnEntity>()
                    {
                        new TableColumnEntity("符合", GetSchemaProperty(keys,"conformsTo")?.Id),
                        new TableColumnEntity("所属元素",GetSchemaProperty(keys,"owner")?.Id),
                        new TableColumnEntity("包含属性", GetSchemaProperty(keys,"ownedAttribute")?.Id),
                        new TableColumnEntity("图像", GetSchemaProperty(keys,"Image")?.Id),
                        new TableColumnEntity("描述", GetSchemaProperty(keys,"To Do")?.Id),
                        new TableColumnEntity("文档", GetSchemaProperty(keys,"Documention")?.Id),
                        new TableColumnEntity("元素ID", GetSchemaProperty(keys,"id")?.Id)
                    };       
                    break;
                // Adds "包含端口", "输入", "资源交互" and "输出", read from the "ownedPort", "inputs",
                // "resourceExchanges" and "outputs" properties.
                case "2586e85f-90d0-4cae-b5db-2abb800a8986":
                    fixedCols = new List<TableColumnEntity>()
                    {
                        new TableColumnEntity("名称", GetSchemaProperty(keys,"name")?.Id),
                        new TableColumnEntity("定义", ""),
                        new TableColumnEntity("URI", GetSchemaProperty(keys,"URI")?.Id),
                        new TableColumnEntity("符合", GetSchemaProperty(keys,"conformsTo")?.Id),
                        new TableColumnEntity("所属元素",GetSchemaProperty(keys,"owner")?.Id),
                        new TableColumnEntity("包含属性", GetSchemaProperty(keys,"ownedAttribute")?.Id),
                        new TableColumnEntity("图像", GetSchemaProperty(keys,"Image")?.Id),
                        new TableColumnEntity("描述", GetSchemaProperty(keys,"To Do")?.Id),
                        new TableColumnEntity("包含端口", GetSchemaProperty(keys,"ownedPort")?.Id),
                        new TableColumnEntity("输入", GetSchemaProperty(keys,"inputs")?.Id),
                        new TableColumnEntity("资源交互", GetSchemaProperty(keys,"resourceExchanges")?.Id),
                        new TableColumnEntity("输出", GetSchemaProperty(keys,"outputs")?.Id)
                    };
                    CustomHideColumns = new List<TableColumnEntity>()
                    {
                         new TableColumnEntity("符合", GetSchemaProperty(keys,"conformsTo")?.Id),
                        new TableColumnEntity("所属元素",GetSchemaProperty(keys,"owner")?.Id),
                        new TableColumnEntity("包含属性", GetSchemaProperty(keys,"ownedAttribute")?.Id),
                        new TableColumnEntity("图像", GetSchemaProperty(keys,"Image")?.Id),
                        new TableColumnEntity("描述", GetSchemaProperty(keys,"To Do")?.Id),
                        new TableColumnEntity("文档", GetSchemaProperty(keys,"Documention")?.Id),
                        new TableColumnEntity("包含端口", GetSchemaProperty(keys,"ownedPort")?.Id),
                        new TableColumnEntity("输入", GetSchemaProperty(keys,"inputs")?.Id),
                        new TableColumnEntity("资源交互", GetSchemaProperty(keys,"resourceExchanges")?.Id),
                        new TableColumnEntity("输出", GetSchemaProperty(keys,"outputs")?.Id),
                        new TableColumnEntity("元素ID", GetSchemaProperty(keys,"id")?.Id)
                    };
                    break;
                // The same captions as the set above for the fourth schema id, with "符合" moved to
                // the end of both lists.
                case "c9ae9e97-0ad5-4530-94ac-e82f0d3fbe3f":
                    fixedCols = new List<TableColumnEntity>()
                    {
                        new TableColumnEntity("名称", GetSchemaProperty(keys,"name")?.Id),
                        new TableColumnEntity("定义", ""),
                        new TableColumnEntity("URI", GetSchemaProperty(keys,"URI")?.Id),
                        new TableColumnEntity("所属元素",GetSchemaProperty(keys,"owner")?.Id),
                        new TableColumnEntity("包含属性", GetSchemaProperty(keys,"ownedAttribute")?.Id),
                        new TableColumnEntity("图像", GetSchemaProperty(keys,"Image")?.Id),
                        new TableColumnEntity("描述", GetSchemaProperty(keys,"To Do")?.Id),
                        new TableColumnEntity("文档", GetSchemaProperty(keys,"Documention")?.Id),
                        new TableColumnEntity("符合", GetSchemaProperty(keys,"conformsTo")?.Id)
                    };
                    CustomHideColumns = new List<TableColumnEntity>()
                    {
                        new TableColumnEntity("所属元素",GetSchemaProperty(keys,"owner")?.Id),
                        new TableColumnEntity("包含属性", GetSchemaProperty(keys,"ownedAttribute")?.Id),
                        new TableColumnEntity("图像", GetSchemaProperty(keys,"Image")?.Id),
                        new TableColumnEntity("描述", GetSchemaProperty(keys,"To Do")?.Id),
                        new TableColumnEntity("文档", GetSchemaProperty(keys,"Documention")?.Id),
                        new TableColumnEntity("符合", GetSchemaProperty(keys,"conformsTo")?.Id),
                        new TableColumnEntity("元素ID", GetSchemaProperty(keys,"id")?.Id)
                    };
                    break;
                // Adds "里程碑" and "功能" after "符合", read from the "milestone" and "function"
                // properties.
                case "d15dddec-50ad-4b6a-bc9f-26782b545d10":
                     fixedCols = new List<TableColumnEntity>()
                    {
                        new TableColumnEntity("名称", GetSchemaProperty(keys,"name")?.Id),
                        new TableColumnEntity("定义", ""),
                        new TableColumnEntity("URI", GetSchemaProperty(keys,"URI")?.Id),
                        new TableColumnEntity("所属元素",GetSchemaProperty(keys,"owner")?.Id),
                        new TableColumnEntity("包含属性", GetSchemaProperty(keys,"ownedAttribute")?.Id),
                        new TableColumnEntity("图像", GetSchemaProperty(keys,"Image")?.Id),
                        new TableColumnEntity("描述", GetSchemaProperty(keys,"To Do")?.Id),
                        new TableColumnEntity("文档", GetSchemaProperty(keys,"Documention")?.Id),
                        new TableColumnEntity("符合", GetSchemaProperty(keys,"conformsTo")?.Id),
                        new TableColumnEntity("里程碑", GetSchemaProperty(keys,"milestone")?.Id),
                        new TableColumnEntity("功能", GetSchemaProperty(keys,"function")?.Id)
                    };
                    CustomHideColumns = new List<TableColumnEntity>()
                    {
                        new TableColumnEntity("所属元素",GetSchemaProperty(keys,"owner")?.Id),
                        new TableColumnEntity("包含属性", GetSchemaProperty(keys,"ownedAttribute")?.Id),
                        new TableColumnEntity("图像", GetSchemaProperty(keys,"Image")?.Id),
                        new TableColumnEntity("描述", GetSchemaProperty(keys,"To Do")?.Id),
                        new TableColumnEntity("文档", GetSchemaProperty(keys,"Documention")?.Id),
                        new TableColumnEntity("符合", GetSchemaProperty(keys,"conformsTo")?.Id),
                        new TableColumnEntity("里程碑", GetSchemaProperty(keys,"milestone")?.Id),
                        new TableColumnEntity("功能", GetSchemaProperty(keys,"function")?.Id),
                        new TableColumnEntity("元素ID", GetSchemaProperty(keys,"id")?.Id)
                    };
                    break;
                // The only case with a "被符合" column. Like "定义" it has an empty id, because
                // CreateSysCellBy fills it by searching the work for items that point at the row,
                // not by reading a property of the row.
                case "aeb6faa2-55c0-4d22-b94b-a8fdcf8ddcd2":
                    fixedCols = new List<TableColumnEntity>()
                    {
                        new TableColumnEntity("名称", GetSchemaProperty(keys,"name")?.Id),
                        new TableColumnEntity("定义", ""),
                        new TableColumnEntity("URI", GetSchemaProperty(keys,"URI")?.Id),
                        new TableColumnEntity("所属元素",GetSchemaProperty(keys,"owner")?.Id),
                        new TableColumnEntity("包含属性", GetSchemaProperty(keys,"ownedAttribute")?.Id),
                        new TableColumnEntity("图像", GetSchemaProperty(keys,"Image")?.Id),
                        new TableColumnEntity("描述", GetSchemaProperty(keys,"To Do")?.Id),
                        new TableColumnEntity("文档", GetSchemaProperty(keys,"Documention")?.Id),
                        new TableColumnEntity("符合", GetSchemaProperty(keys,"conformsTo")?.Id),
                        new TableColumnEntity("被符合", ""),
                        new TableColumnEntity("授权日期", GetSchemaProperty(keys,"mandatedDate")?.Id)
                    };
                    CustomHideColumns = new List<TableColumnEntity>()
                    {
                        new TableColumnEntity("所属元素",GetSchemaProperty(keys,"owner")?.Id),
                        new TableColumnEntity("包含属性", GetSchemaProperty(keys,"ownedAttribute")?.Id),
                        new TableColumnEntity("图像", GetSchemaProperty(keys,"Image")?.Id),
                        new TableColumnEntity("描述", GetSchemaProperty(keys,"To Do")?.Id),
                        new TableColumnEntity("文档", GetSchemaProperty(keys,"Documention")?.Id),
                        new TableColumnEntity("符合", GetSchemaProperty(keys,"conformsTo")?.Id),
                        new TableColumnEntity("被符合", ""),
                        new TableColumnEntity("授权日期", GetSchemaProperty(keys,"mandatedDate")?.Id),
                        new TableColumnEntity("元素ID", GetSchemaProperty(keys,"id")?.Id)
                    };
                    break;
            }
        }

        /// <summary>
        /// Every caption, "定义" and "被符合" included, gets a new column whose Key and Caption both
        /// equal the caption text, so the two special captions are later told apart by that text
        /// alone.
        /// </summary>
        public override SysColumn GetSpecialSysColumn(TableColumnEntity tableColumn)
        {
            var column = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
            switch (tableColumn.Caption)
            {
                case "定义":
                    column = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
                    break;
                case "被符合":
                    column = new SysColumn() { Caption = tableColumn.Caption, Key = tableColumn.Caption };
                    break;
            }
            return column;
        }
        /// <summary>
        /// Builds one cell for a row and a column. RowId, ColumnId and ColumnCaption are set first,
        /// but the default branch replaces the whole cell with the base result, so those
        /// assignments only last for "定义" and "被符合".
        /// </summary>
        public override SysCell CreateSysCellBy(DataItem data, SysColumn column)
        {
            var cell = new SysCell();
            cell.RowId = data.Id;
            // When the column came from GetSpecialSysColumn, Key is the caption text, so ColumnId
            // here equals ColumnCaption.
            cell.ColumnId = column.Key;
            cell.ColumnCaption = column.Caption;
            switch (column.Caption)
            {
                case "定义":
                    string body = string.Empty;
                    // Only the first Definition child is used when there are several; with no
                    // child, or no "body" property on it, the editor starts with an empty string.
                    if (GetChildDefinitionData(data, out var definitionDatas))
                    {
                        if (definitionDatas.First().TryGetDataProperty("body", out var property))
                        {
                            body = property.Value;
                        }
                    }

                    // The editor is enabled and wired to TableCellValueChanged, so typing in a row
                    // that has no Definition child creates one on the first change.
                    var nodeEditor = new TableStringEditor();
                    nodeEditor.InstantiatedEditor();
                    nodeEditor.SetDefaultValue(body);
                    nodeEditor.SetEditorEnable(true);
                    nodeEditor.TableEditorValueChanged += TableCellValueChanged;
                    cell.Editor = nodeEditor;
                    break;
                case "被符合":
                    // Collects the items whose conformsTo text contains this row's id; with no
                    // match the cell keeps no editor and the column shows nothing for the row.
                    if (TryGetConformDatasByDataId(data.Id))
                    { 
                         var list_BusinessModel = new List<DisplayModel>();
                         foreach (var item in ListConformsDatas)
                         {
                              // Each match is shown with its schema id as Icon and its Value as
                              // Text, and carries its Id in DataId.
                              var itemModel = new DisplayModel()
                              {
                                  Icon = item.SchemaId,
                                  Text = item.Value,
                                  DataId = item.Id
                              };
                              list_BusinessModel.Add(itemModel);
                          }
                          //创建
                          var multiNameEditor = new TableMultiElementReadonlyEditor(true);
                          multiNameEditor.InstantiatedEditor();
                          cell.Editor = multiNameEditor;
                          multiNameEditor.InitDefaultValue(list_BusinessModel);
                    }
                    break;
                default:
                    cell = base.CreateSysCellBy(data, column);
                    break;
            }

            return cell;
        }

        /// <summary>
        /// Reacts only to edits of the "定义" column; a null cell and other captions are ignored. The
        /// row is looked up again by cell.RowId in the current work, and nothing happens if it is
        /// not found. Example: typing "abc" in a row with Definition children sets "abc" as the
        /// first child's body; in a row with none, AddDefinitionData creates a child holding "abc".
        /// </summary>
        private void TableCellValueChanged(SysCell cell, object? newValue)
        {
            if (cell == null)
                return;
            if (cell.ColumnCaption == "定义")
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(cell.RowId, out var dataItem))
                {
                    if (GetChildDefinitionData(dataItem, out var definitionDatas))
                    {
                        var definitionData = definitionDatas.First();
                        if (definitionData != null)
                        {
                            // Writes the new text into the body property, then asks the product
                            // tree to refresh that Definition item's node name.
                            definitionData.TrySetDataPropertyValue("body", newValue.ToString());
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(definitionData);
                        }
                    }
                    else
                    {
                        AddDefinitionData(cell.RowId, newValue?.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Fetches, through IDataItemAccess, the children of the item whose general schema id is
        /// that of "Definition". If the service cannot be obtained, the out list stays empty and
        /// the result is false; otherwise the result is true only when at least one child was
        /// found. Callers in this class use only the first child.
        /// </summary>
        private bool GetChildDefinitionData(DataItem dataItem, out List<DataItem> definitionDatas)
        {
            definitionDatas = new List<DataItem>();
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var access))
            {
                var childs = access.GetChildDataItemsByGeneralSchemaId(dataItem.Id, "Definition".ToSchemaId());
                definitionDatas = childs;
            }
            return definitionDatas.Count > 0;
        }
        /// <summary>
        /// 查询引用了本数据的数据
        /// </summary>
        private bool TryGetConformDatasByDataId(string standerId)
        {
            // Clearing first keeps matches of an earlier row out of the result. The search then
            // starts at the item keyed by the current work's ProjectMode.Key, so only items
            // reachable from it through owner links are checked; the result is true when at least
            // one match was collected.
            ListConformsDatas.Clear();
            string startNodeId = SingleApp.Instance().CurrentWork.ProjectMode.Key;
            GetConformsToStanderDatas(standerId, startNodeId);
            return ListConformsDatas.Count > 0;
        }

        /// <summary>
        /// 查询引用了本数据的数据
        /// </summary>
        private void GetConformsToStanderDatas(string standerId, string startNodeId)
        {
            // Depth-first walk: the start item is checked first, then each child from
            // TryGetChildDataItemsByOwner is searched the same way, and an id already in the list
            // is not added again. Example: R owns A and B, B owns C, and the conformsTo text of A
            // and C contains S; searching S from R leaves the list as [A, C], in visiting order.
            // Recursion depth grows with the depth of the owner tree.
            if(DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, startNodeId, out var dataItem))
            {
                if(dataItem.TryGetDataProperty("conformsTo", out var dataProperty))
                {
                    // A substring test on the property's whole text, not a comparison with parsed
                    // ids.
                    if (dataProperty.Value.Contains(standerId))
                    {
                        if (!ListConformsDatas.Exists(o => o.Id == dataItem.Id))
                            ListConformsDatas.Add(dataItem);
                    }
                }
            }
            // Children are searched even when the start item is missing or has no conformsTo
            // property, so such items do not stop the walk.
            if(DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, startNodeId, out var childDatas))
            {
                foreach (var item in childDatas)
                {
                    GetConformsToStanderDatas(standerId, item.Id);
                }
            }
        }

        /// <summary>
        /// Creates a Definition item through QuickCreationService with rowId, sets both its Value
        /// and its "body" property to the typed text, and adds it to the product tree. It then
        /// looks up the row item and, when PropertyOperate is set, shows that row's properties. If
        /// creation fails, none of these steps run.
        /// </summary>
        private void AddDefinitionData(string rowId, string? newValue)
        {
            if (QuickCreationService.Instance().TryCreateAddDataItem("Definition".ToSchemaId(), rowId, out var dataItem, out var _))
            {
                dataItem.Value = newValue;
                dataItem.TrySetDataPropertyValue("body", newValue);
                ProductTreeServiceProxyer.Instance().AddTreeNode(dataItem);
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, rowId, out var dataItem1))
                    GlobalInterfaceController.Instance().PropertyOperate?.ShowProperty(dataItem1);
            }
        }
    }
}
