/*
 * Drives a property-page table that lists the items linked to the shown data item and lets the
 * user add, delete and redefine them. Show picks the redefine property name from Title, stores the
 * shown item and calls ShowAttributes. ShowAttributes builds the row list from the ids stored in
 * the group's first property, plus items inherited through generalization. The create and delete
 * commands run only while the page is editable, and each model edit runs between
 * BeginTransactionCommandSet and EndTransactionCommandSet. Redefining reloads the table, so the
 * replaced inherited row is dropped from it.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using Avalonia.Controls;
using Avalonia.Threading;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Input;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Property.Models;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels
{
    /// <summary>
    /// 组合通用页面
    /// </summary>
    public class UcAddCommonViewModel : BasePropertyItemViewModel
    {
        /// <summary>
        /// The item whose properties the page shows. Show sets it, new items are created under it,
        /// and its id is the root for finding inherited rows.
        /// </summary>
        private DataItem MainData;
        private PropertyGroup propertyGroup;
        /// <summary>
        /// Schema of the group's first property. Its control's DataSourceType limits which schemas
        /// may be created and which inherited items are listed. It keeps its earlier value when the
        /// lookup in ShowAttributes fails.
        /// </summary>
        private SchemaPropertyItem schemaProperty;
        /// <summary>
        /// Name of the property that links a redefining item to the item it replaces:
        /// redefinedOperation or redefinedPort, chosen from Title by SetRefineBtnDisplay.
        /// </summary>
        private string redefineElement;
        /// <summary>
        /// 新增数据按钮
        /// </summary>
        private ReactiveCommand<Button, Unit> CreateRowCommand { get; set; }

        /// <summary>
        /// 删除数据按钮
        /// </summary>
        private ReactiveCommand<Unit, Unit> DeleteRowCommand { get; set; }
        /// <summary>
        /// 重定义命令
        /// </summary>
        private ReactiveCommand<Unit, Unit> RefineCommand { get; set; }
        /// <summary>
        /// 属性表格
        /// </summary>
        public UcCommonTableViewModel BaseTable { get; set; }

        private bool _isVisibleRefine;
        /// <summary>
        /// 重定义按钮是否可见
        /// </summary>
        public bool IsVisibleRefine { get => _isVisibleRefine; set => this.RaiseAndSetIfChanged(ref _isVisibleRefine, value); }

        private bool _isEnabledRefine;
        /// <summary>
        /// 重定义按钮是否可用
        /// </summary>
        public bool IsEnabledRefine { get => _isEnabledRefine; set => this.RaiseAndSetIfChanged(ref _isEnabledRefine, value); }

        /// <summary>
        /// 构造函数
        /// </summary>
        public UcAddCommonViewModel()
        {
            // Create and delete are tied to IsReadOnly, so each can execute only while the page is
            // editable.
            CreateRowCommand = ReactiveCommand.Create<Button>(CreateontextMenu, this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x));
            DeleteRowCommand = ReactiveCommand.Create(DeleteData, this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x));
            // Refine has no can-execute condition; its button follows IsEnabledRefine, which
            // TableRowSelectedChanged sets.
            RefineCommand = ReactiveCommand.Create(RefineData);
            BaseTable = new UcCommonTableViewModel();
            BaseTable.TableSelectedChanged -= TableRowSelectedChanged;
            BaseTable.TableSelectedChanged += TableRowSelectedChanged;
        }

        /// <summary>
        /// 以类型名称为键值
        /// </summary>
        public override string Key { get => "UcAddCommon"; }

        /// <summary>
        /// 界面数据初始化
        /// </summary>
        public override void Show(DataItem dataItem, bool readOnly)
        {
            // Must run before ShowAttributes, because the row list reads redefineElement when
            // collecting items that are already redefined.
            SetRefineBtnDisplay();
            propertyGroup = Additional as PropertyGroup;
            MainData = dataItem;
            ShowAttributes(dataItem, readOnly);
        }

        /// <summary>
        /// 属性显示
        /// </summary>
        private void ShowAttributes(DataItem dataItem, bool readOnly)
        {
            IsReadOnly = readOnly;
            BaseTable.IsReadOnly = readOnly;

            // Without a group, its properties or its columns, the table is left as it was,
            // although the read-only flags above are already applied.
            if (propertyGroup == null || propertyGroup.Properties == null || propertyGroup.Columns == null)
            {
                return;
            }

            // Only the first listed property is used; its schema entry describes the linked data.
            if(SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(propertyGroup.Properties[0], out SchemaPropertyItem schemaProperty))
            {
                this.schemaProperty = schemaProperty;
            }

            if (this.schemaProperty == null)
            {
                return;
            }

            List<string> listColumn = propertyGroup.Columns.ToList();
            List<DataItem> listItem = new List<DataItem>();
            List<string> redfineOperation = new List<string>();
            List<string> abandonElements = new List<string>();

            if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess))
            {
                // The stored value is a ';'-separated id list: for example, "a;b" gives ids a and
                // b. Ids that don't resolve to an item are skipped.
                string[] strs = dataPropertyAccess.GetRealValueOfProperty(dataItem, this.schemaProperty).ToListBySplit(";");

                if (strs != null && strs.Length > 0)
                {

                    foreach (var str in strs)
                    {
                        if(SingleApp.Instance().CurrentWork.TryGetDataItem(str,out DataItem item))
                        {
                            listItem.Add(item);
                            // When a listed item redefines another, the replaced item's id is
                            // remembered so the inherited original is not listed as well.
                            if(item.TryGetDataProperty(redefineElement,out DataProperty redefineProperty))
                            {
                                redfineOperation.Add(redefineProperty.Value);
                            }
                        }
                    }
                }
            }

            if(DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
            {
                List<DataItem> items = dataItemAccess.GetInheritedDataItemsByGeneralization(MainData.Id);
                if (items?.Count > 0)
                {
                    // Inherited items are kept only if their schema generalizes from the control's
                    // data source type, and any whose id is in redfineOperation is removed. For
                    // example, if own item b has redefinedPort = x, inherited item x is dropped
                    // and only b shows.
                    List<DataItem> source = items.Where(o => CustomizationExtend.IsGeneralizationFrom(o.SchemaId, this.schemaProperty.Control.DataSourceType)).ToList();
                    source.RemoveAll(o => redfineOperation.Contains(o.Id));
                    listItem.AddRange(source);
                }
            }
            // Own items come first, followed by the remaining inherited ones.
            BaseTable.InitTable(MainData, listColumn, null, listItem);
        }

        #region 事件
        /// <summary>
        /// 创建数据
        /// </summary>
        private void CreateData()
        {
            //数据选择界面
            ContextMenu contextMenu = new ContextMenu();

            if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out var configDataAccess))
            {
                List<CustomizationItem> schemas = configDataAccess.GetCreateElemnetsInPropertyArea(MainData.SchemaId, new string[] { this.schemaProperty.Control.DataSourceType });
                foreach (var item in schemas)
                {
                    contextMenu.Items.Add(new MenuItem()
                    {
                        Header = item.Caption,
                        Icon = ImageProvider.Instance().GetImageBy(item.Id),
                        Command = ReactiveCommand.Create(() =>
                        {
                            AddNewItem(item.Id);
                        })
                    });
                }
            }
        }

        /// <summary>
        /// 创建右键
        /// </summary>
        public void CreateontextMenu(Button btn)
        {
            //数据选择界面
            ContextMenu contextMenu = new ContextMenu();

            if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out var configDataAccess))
            {
                // Offers the schemas creatable under MainData's schema, restricted to the
                // control's data source type. This relies on schemaProperty having been resolved
                // by ShowAttributes.
                var schemas = configDataAccess.GetCreateElemnetsInPropertyArea(MainData.SchemaId, new string[] { this.schemaProperty.Control.DataSourceType });
                foreach (var item in schemas)
                {
                    contextMenu.Items.Add(new MenuItem()
                    {
                        Header = item.Caption,
                        Icon = ImageProvider.Instance().GetImageBy(item.Id),
                        Command = ReactiveCommand.Create(() =>
                        {
                            // Each entry captures its own loop item, so each menu entry creates
                            // its own schema.
                            AddNewItem(item.Id);
                        })
                    });
                }
            }
            // The menu is anchored to and opened at the clicked button.
            contextMenu.PlacementTarget = btn;
            contextMenu.Open(btn);
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        private void DeleteData()
        {
            if (schemaProperty == null)
            {
                return;
            }

            // The row is removed from the table first. The model item is deleted only if the
            // removed row maps to an existing data item, and that deletion runs inside one named
            // command set.
            if(BaseTable.DeleteSelectRow() is SysRow sysRow &&
                SingleApp.Instance().CurrentWork.TryGetDataItem(sysRow.DataId,out DataItem dataItem))
            {
                WholeCommandService.Instance().BeginTransactionCommandSet("删除模型：" + dataItem.Value);
                ProductTreeServiceProxyer.Instance().DeleteTreeNode(dataItem);
                WholeCommandService.Instance().EndTransactionCommandSet();
            }
        }

        /// <summary>
        /// 重定义按钮点击操作
        /// </summary>
        private void RefineData()
        {
            // Redefining copies the selected item into MainData. The copy gets the same schema,
            // value and type, and its redefine property holds the original's id.
            if(BaseTable.GetSelectRow() is SysRow redefineData)
            {
                WholeCommandService.Instance().BeginTransactionCommandSet("重定义数据");
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(redefineData.DataId, out DataItem dataItem))
                {
                    DataItem outputModel = DataCreationService.GetService<INonRelationalDataCreation>(dataItem.SchemaId).CreateNew(MainData.Id,"",LogicalMark.NotPlaces);
                    outputModel.TrySetDataPropertyValue(redefineElement, dataItem.Id);
                    outputModel.Value = dataItem.Value;
                    if (dataItem.TryGetDataProperty("type", out DataProperty typeProperty))
                    {
                        outputModel.TrySetDataPropertyValue("type", typeProperty.Value);
                    }
                    // Tells MainData's diagram compartment about the added element, using the
                    // schema to choose the refresh type.
                    MainData.RefreshCompartmentElement(outputModel.SchemaId.ToMapRefreshSecondType(), OperType.Add, outputModel);

                    //处理技术模型上也有对应别名操作
                    if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var itemAccess))
                    {
                        // Only the first item associated with MainData through createRef is
                        // updated.
                        List<DataItem> list = itemAccess.GetAssociatedDataItemByTarget(MainData.Id, "createRef");
                        if (list.Count > 0)
                        {
                            ExtendMethodService.ModifyElementItem(list[0]);
                        }
                    }

                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(outputModel);

                    // Reloading lists the copy as an own item and, through redfineOperation, drops
                    // the original inherited row. It also makes the page editable.
                    ShowAttributes(MainData, false);
                }
                // Runs even when the selected id no longer resolves, so the command set opened
                // above is always ended.
                WholeCommandService.Instance().EndTransactionCommandSet();
                // Refine stays off until TableRowSelectedChanged enables it again.
                IsEnabledRefine = false;
            }
            
        }

        /// <summary>
        /// 添加新的数据
        /// </summary>
        private void AddNewItem(string schemaId)
        {
            WholeCommandService.Instance().BeginTransactionCommandSet("创建数据");
            // The new item is owned by MainData. If creation returns null, no row is added and the
            // command set is still closed.
            DataItem newData = DataCreationService.GetService<INonRelationalDataCreation>(schemaId).CreateNew(MainData.Id, "",LogicalMark.NotPlaces);
            if (newData != null)
            {
                BaseTable.AddRow(newData);
                NewDataItem = newData;
            }
            WholeCommandService.Instance().EndTransactionCommandSet();
        }

        /// <summary>
        /// 设置重定义按钮显示/隐藏、重定义属性
        /// </summary>
        private void SetRefineBtnDisplay()
        {
            // Only pages titled 操作 or 端口 support redefining. Any other title hides the button and
            // clears the property name.
            if (this.Title != "操作" && Title != "端口")
            {
                redefineElement = string.Empty;
                IsVisibleRefine = false;
                return;
            }

            if (this.Title == "操作")
            {
                redefineElement = "redefinedOperation";
            }
            else if (this.Title == "端口")
            {
                redefineElement = "redefinedPort";
            }

            IsVisibleRefine = true;
        }

        /// <summary>
        /// 选择行改变时
        /// </summary>
        /// <param name="sysRow"></param>
        private void TableRowSelectedChanged(SysRow sysRow)
        {
            // A null selection leaves IsEnabledRefine unchanged.
            if (sysRow != null)
            {
                // Read-only pages never allow refining.
                if (this.IsReadOnly)
                {
                    IsEnabledRefine = false;
                    return;
                }

                if (SingleApp.Instance().CurrentWork.TryGetDataItem(sysRow.DataId, out DataItem dataItem))
                {
                    // Refine is enabled only for rows not owned by MainData, that is, inherited
                    // rows. An id that doesn't resolve leaves the flag as it was.
                    IsEnabledRefine = dataItem.OwnerId != MainData.Id;
                }
            }
        } 
        #endregion
    }
}
