/*
 * Backs a property panel that lists one model element's hyperlinks and owned diagrams in a grouped
 * grid, and lets the user open, add, edit and delete links and pick the active one. The same file
 * also holds a table view model for an element list with a name column and a type column. Show
 * stores the element and rebuilds the rows. Each row's Active setter raises ActiveChanged, which
 * this view model handles to keep one row active, retarget or create the element's HyperlinkRef
 * relation, and write the "Active Hyperlink" property. The _isTrigger flag is off while rows are
 * built and while ActiveChanged runs, so Active changes made by code in those spans do not write
 * back to the model.
 */
using MelveRel.Collaboration.Model;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core;
using Avalonia.Collections;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using ReactiveUI;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Property.Views;
using GARVELIO.MelveRel.PubControl;
using DataItem = MelveRel.AppFrame.Interface.DataItem;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels
{
    /// <summary>
    /// 超链接元素属性视图模型
    /// </summary>
    public class UcHyperlinkViewModel : BasePropertyItemViewModel
    {
        /// <summary>
        /// Element whose links are shown. Show sets it, and every later handler and command reads
        /// it, so Show must run before any of them.
        /// </summary>
        private DataItem MainData;

        /// <summary>
        /// 触发器变量
        /// </summary>
        private bool _isTrigger;
        /// <summary>
        /// 表格数据源
        /// </summary>
        private DataGridCollectionView _dataGridDataSource;
        /// <summary>
        /// ShowHyperlink replaces this view as a whole, which raises a change notification. Add,
        /// edit and delete only call Refresh on it, because it wraps _gridRows, the same list they
        /// modify.
        /// </summary>
        public DataGridCollectionView DataGridDataSource
        {
            get => _dataGridDataSource;
            set => this.RaiseAndSetIfChanged(ref _dataGridDataSource, value);
        }

        /// <summary>
        /// 选中的超链接
        /// </summary>
        private HyperlinkViewModel _selectedDataModel;

        /// <summary>
        /// 选中的超链接
        /// </summary>
        public HyperlinkViewModel SelectedDataModel
        {
            get { return _selectedDataModel; }
            // The setter raises no change notification for itself. It resets both permissions
            // first, so a null selection, the default row (empty DataId) or an owned-diagram row
            // leaves edit and delete disabled.
            set
            {
                _selectedDataModel = value;
                IsAllowEdit = false;
                IsAllowRemove = false;

                if (value != null)
                {
                    // 根据当前选中类型判断交互功能
                    if (!string.IsNullOrEmpty(value.DataId))
                    {
                        // 如果存在hyperlink关系或关系数据，编辑按钮可用
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, value.DataId, out var item)
                        && (item.SchemaId.IsGeneralizationFrom("StringTaggedValue".ToSchemaId(SchemaOrigin.User)) || item.SchemaId.IsGeneralizationFrom("ElementTaggedValue".ToSchemaId(SchemaOrigin.User))))
                        {
                            // Only rows backed by a StringTaggedValue or ElementTaggedValue item,
                            // or a subtype of either, unlock the Edit and Delete commands through
                            // their can-execute observables.
                            IsAllowEdit = true;
                            IsAllowRemove = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 是否允许编辑,IsAllowEdit
        /// </summary>
        private bool isEdit = false;
        /// <summary>
        /// 是否允许编辑
        /// </summary>
        public bool IsAllowEdit
        {
            get { return isEdit; }
            set { this.RaiseAndSetIfChanged(ref isEdit, value); }
        }
        /// <summary>
        /// 是否允许删除,IsAllowRemove
        /// </summary>
        private bool isRemove = false;
        /// <summary>
        /// 是否允许删除
        /// </summary>
        public bool IsAllowRemove
        {
            get { return isRemove; }
            set { this.RaiseAndSetIfChanged(ref isRemove, value); }
        }

        ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> OpenCommand { get; set; }

        /// <summary>
        /// Create over an async method gives a command whose result is the Task itself, so the
        /// command completes when the method returns its task, not when the dialog closes.
        /// </summary>
        ReactiveCommand<System.Reactive.Unit, Task> EditCommand { get; set; }

        ReactiveCommand<System.Reactive.Unit, Task> AddCommand { get; set; }

        ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> DeleteCommand { get; set; }

        /// <summary>
        /// Backing list for the grid and the source for every Active lookup. ShowHyperlink replaces
        /// it and rebuilds the grid view over the new list.
        /// </summary>
        private List<HyperlinkViewModel> _gridRows = new List<HyperlinkViewModel>();

        /// <summary>
        /// 构造
        /// </summary>
        public UcHyperlinkViewModel() : base()
        {
            // IsReadOnly comes from the base class. Open and Add are enabled only while it is
            // false; Edit and Delete follow the flags that SelectedDataModel sets.
            OpenCommand = ReactiveCommand.Create(OpenHyperlink, this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x));
            EditCommand = ReactiveCommand.Create(EditHyperlink, this.WhenAnyValue(x => x.IsAllowEdit));
            AddCommand = ReactiveCommand.Create(AddHyperlink, this.WhenAnyValue(x => x.IsReadOnly).Select(x => !x));
            DeleteCommand = ReactiveCommand.Create(DeleteHyperlink, this.WhenAnyValue(x => x.IsAllowRemove));
        }
        /// <summary>
        /// 字符标识
        /// </summary>
        public override string Key => "UcHyperlink";
        /// <summary>
        /// 显示属性
        /// </summary>
        /// <param name="dataItem"></param>
        public override void Show(DataItem dataItem, bool readOnly)
        {
            // IsReadOnly and MainData are set before the rows are built, so the command states and
            // later handlers see the new element.
            IsReadOnly = readOnly;
            MainData = dataItem;
            ShowHyperlink(dataItem, readOnly);
        }
        /// <summary>
        /// 显示
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="readOnly"></param>
        public void ShowHyperlink(DataItem dataItem, bool readOnly)
        {
            // A new list is built each time, so rows of the previous element, still subscribed to
            // ActiveChanged, drop out of the grid.
            _gridRows = new List<HyperlinkViewModel>();

            // Off while rows are built, so setting Active here only mirrors stored state and
            // writes no relation or property back.
            _isTrigger = false;
            //查询超链接
            var links = new List<DataItem>();
            // If the data access service is not available, only the default row is shown.
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
            {
                // Hyperlinks are added before owned diagrams, and rows keep this order within
                // their group.
                links.AddRange(dataItemAccess.GetHyperlinks(dataItem.Id));

                //图的拥有者
                links.AddRange(dataItemAccess.TryGetOwnedDiagrams(dataItem));
            }

            string activeValue = string.Empty;
            if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess))
            {
                // Holds the stored active link id. It stays empty when the property service is
                // missing, and becomes null when the property does not exist; then no row matches
                // and the default row stays active.
                activeValue = dataPropertyAccess.GetDataPropertyBy(dataItem, "Active Hyperlink")?.Value;
            }

            // 默认导航项
            HyperlinkViewModel defaultActive = new HyperlinkViewModel() { DataId = "", Active = true, Name = "默认导航", Group = "基本" };
            // The default row has an empty DataId. Activating it later passes an empty id to
            // ActiveChanged, which clears the stored link.
            defaultActive.ActiveChanged += ActiveChanged;
            _gridRows.Add(defaultActive);
            foreach (var itemLink in GetHyperlinkViewModels(links))
            {
                // Example: if "Active Hyperlink" holds the id of the second link, that row is set
                // active and the default row is switched off.
                if (itemLink.DataId == activeValue)
                {
                    itemLink.Active = true;
                    defaultActive.Active = false;
                }
                _gridRows.Add(itemLink);
            }

            DataGridDataSource = new DataGridCollectionView(_gridRows);
            // Rows are grouped by their Group text, which GetHyperlinkViewModel sets to one of two
            // labels; the default row has its own label.
            DataGridDataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));

            // Turned on only once the grid is ready, so the user's later Active changes are
            // written to the model.
            _isTrigger = true;
        }

        /// <summary>
        /// 获取超链接视图模型
        /// </summary>
        /// <param name="dataItems"></param>
        /// <returns></returns>
        private List<HyperlinkViewModel> GetHyperlinkViewModels(List<DataItem> dataItems)
        {
            // One row per item, in input order; an empty list gives no rows.
            List<HyperlinkViewModel> hyperlinks = new List<HyperlinkViewModel>();
            foreach (var item in dataItems)
            {
                hyperlinks.Add(GetHyperlinkViewModel(item));
            }

            return hyperlinks;
        }
        /// <summary>
        /// 获取超链接
        /// </summary>
        /// <param name="dataItem"></param>
        /// <returns></returns>
        private HyperlinkViewModel GetHyperlinkViewModel(DataItem dataItem)
        {
            string typeName = string.Empty;
            Bitmap typeImage = null;
            string group = string.Empty;
            // Tagged-value items go to the hyperlink group; everything else, such as owned
            // diagrams, goes to the owned-diagram group.
            if (dataItem.SchemaId.IsGeneralizationFrom("StringTaggedValue".ToSchemaId(SchemaOrigin.User))
                    || dataItem.SchemaId.IsGeneralizationFrom("ElementTaggedValue".ToSchemaId(SchemaOrigin.User)))
            {
                group = "超链接";
            }
            else
            {
                group = "拥有的图";
            }

            // Items with a "value" property are links. The rest are shown by their own caption and
            // schema icon.
            if (dataItem.TryGetDataProperty("value", out var dataProperty))
            {
                if (dataItem.SchemaId.IsGeneralizationFrom("ElementTaggedValue".ToSchemaId(SchemaOrigin.User)))
                {
                    // For an element link, the value holds the target's id and the row shows the
                    // target's caption and icon; an unresolved id leaves both empty.
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out DataItem hyperlink))
                    {
                        typeName = hyperlink.GetModelCaption(true);
                        typeImage = ProductImageService.Instance().GetImageBySchemaId(hyperlink.SchemaId);
                    }
                }
                else
                {
                    if (dataProperty.Value.StartsWith("file://"))
                    {
                        typeName = "文件";
                    }
                    else if (dataProperty.Value.StartsWith("http://"))
                    {
                        typeName = "URL";
                        typeImage = ProductImageService.Instance().GetImageByUrl("webUrl");
                    }
                }
            }
            else
            {
                typeName = dataItem.GetModelCaption(true);
                typeImage = ProductImageService.Instance().GetImageBySchemaId(dataItem.SchemaId);
            }

            // The initializer sets Active = false before the handler is attached below, so the
            // ActiveChanged it raises has no listener.
            HyperlinkViewModel hyperlink1 = new HyperlinkViewModel()
            {
                Active = false,
                DataId = dataItem.Id,
                Name = dataItem.Value,
                TypeName = typeName,
                TypeImage = typeImage,
                Group = group
            };

            // Every row's activation flows into this view model's ActiveChanged. The caller
            // decides whether to add the row to _gridRows.
            hyperlink1.ActiveChanged += ActiveChanged;
            return hyperlink1;
        }
        /// <summary>
        /// 文档路径改变后依次设置
        /// </summary>
        /// <param name="path"></param>
        private void RefreshHyperlink(string path)
        {
            //属性界面文档路径值设置
            MainData.TrySetDataPropertyValue("Active Hyperlink", path);

            // An empty path means the default row is active. The stored property is set to the
            // empty path and the map element is only laid out again.
            if (string.IsNullOrEmpty(path))
            {
                MainData.RefreshMapElement(MapRefreshFirstType.Layout, MapRefreshSecondType.None, new PropertyItem("", "", ""));
            }
            else
            {
                //设置图块的超链接
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, path, out var hyperlink))
                {
                    // When the path resolves to a link item, its image is applied to the map
                    // element; an unknown id falls back to a plain layout refresh.
                    HyperlinkService.SetHyperlinkImage(hyperlink, MainData);
                }
                else
                {
                    MainData.RefreshMapElement(MapRefreshFirstType.Layout, MapRefreshSecondType.None, new PropertyItem("", "", ""));
                }
            }
            // The property panel is asked to show MainData again after the change. The call is
            // skipped when no property operator is registered.
            GlobalInterfaceController.Instance().PropertyOperate?.ShowProperty(MainData);
        }

        /// <summary>
        /// 获取超链接字符串
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private string getHyperLinkStr(string id)
        {
            // Returns an empty string when the id is empty, does not resolve, or the item has no
            // "value" property.
            var result = string.Empty;
            if (!string.IsNullOrEmpty(id) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out DataItem hyper))
            {
                if ((hyper.TryGetDataProperty("value", out var value)))
                {
                    if (hyper.SchemaId.IsGeneralizationFrom("ElementTaggedValue".ToSchemaId(SchemaOrigin.User)))
                    {
                        result = "model://" + value.Value;
                    }
                    else
                    {
                        result = value.Value;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// 超链接激活事件处理
        /// </summary>
        /// <param name="dataId"></param>
        /// <param name="active"></param>
        private void ActiveChanged(string dataId, bool active)
        {
            // Ignores activations raised while rows are built, or while this handler itself sets
            // Active on other rows, which would otherwise recurse.
            if (!_isTrigger)
            {
                return;
            }

            try
            {
                // 开启命令队列（以防出现异常，从而导致命令队列无法终止）
                WholeCommandService.Instance().BeginTransactionCommandSet("激活超链接");

                // Turned off inside the try so that the finally always turns it back on and closes
                // the command set, even if a model call throws.
                _isTrigger = false;

                if (active)
                {
                    //去除其他激活项
                    var otherActiveDatas = _gridRows.FindAll(o => o.Active && o.DataId != dataId);
                    // Each row unticked here raises ActiveChanged again, but the guard above
                    // returns at once.
                    foreach (var item in otherActiveDatas)
                    {
                        item.Active = false;
                    }

                    //激活的数据Id
                    var activeId = dataId;
                    bool haveLink = false;
                    // Only the first HyperlinkRef relation from MainData is retargeted. For the
                    // default row activeId is empty, so an existing relation is pointed at an
                    // empty target.
                    if (DataExtends.TryGetDataRelationBySource(SingleApp.Instance().CurrentWork, MainData.Id, out List<DataRelation> relations))
                    {
                        foreach (DataRelation item in relations)
                        {
                            if (item.RelationType == "HyperlinkRef")
                            {
                                haveLink = true;
                                item.TargetId = activeId;
                                break;
                            }
                        }
                    }

                    // A new relation is created only for a real link id, and only when MainData
                    // has a package owner, in which the relation is stored.
                    if (!haveLink && !string.IsNullOrEmpty(activeId))
                    {
                        if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, MainData.Id, out BusinessModel vendorLibrary))
                        {
                            // 添加超链接关系
                            DataRelation relationData = new DataRelation() { SourceId = MainData.Id, TargetId = activeId, RelationType = "HyperlinkRef" };
                            DataStorageService.Instance().AddRelationData(relationData, vendorLibrary.Id);
                        }
                    }

                    // Runs for every activation, including the default row, so the stored "Active
                    // Hyperlink" value follows the active row.
                    RefreshHyperlink(activeId);
                }
                else
                {
                    // A row was switched off directly. Re-activating that row keeps
                    // exactly one row active, so unticking the active row leaves it ticked.
                    var untickedRow = _gridRows.Find(o => o.DataId == dataId);
                    // Setting Active here raises ActiveChanged again, which the cleared flag
                    // ignores.
                    if (untickedRow != null)
                    {
                        untickedRow.Active = true;
                    }
                }
            }
            finally
            {
                // Closes the command set opened at the start of the try.
                WholeCommandService.Instance().EndTransactionCommandSet("");

                _isTrigger = true;
            }
        }

        /// <summary>
        /// 打开功能
        /// </summary>
        private void OpenHyperlink()
        {
            // Only a selected row with a link id is opened; the default row has an empty id and is
            // ignored.
            if (SelectedDataModel is HyperlinkViewModel row)
            {
                if (string.IsNullOrEmpty(row.DataId))
                {
                    return;
                }

                HyperlinkService.TryOpenHyperlinkBy(row.DataId);
            }
        }

        /// <summary>
        /// 编辑超链接功能
        /// </summary>
        private async Task EditHyperlink()
        {
            if (SelectedDataModel is HyperlinkViewModel row)
            {
                if (string.IsNullOrEmpty(row.DataId))
                {
                    return;
                }

                // Opened only after the selection checks pass. It is closed at the end of the
                // method whether or not the dialog returns OK.
                WholeCommandService.Instance().BeginTransactionCommandSet("编辑超链接");

                var hyper = getHyperLinkStr(row.DataId);

                // 实例化编辑模型 
                var viewModel = new EditHyperLinkViewModel(hyper,MainData, false);

                //实例化编辑 
                var editHyperLinkView = new EditHyperLinkView(viewModel);
                editHyperLinkView.Topmost = true;
                // The dialog is owned by the desktop main window. It has no owner when the app
                // does not use the classic desktop lifetime.
                var owner = Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop ? desktop.MainWindow : null;
                var result = await editHyperLinkView.ShowDialog<Ursa.Controls.DialogResult>(owner);
                // Changes apply only when the dialog returns OK and produced a link item.
                if (result == Ursa.Controls.DialogResult.OK && viewModel.HyperLinkData != null)
                {
                    // IsExist means the dialog picked an item that is already listed. That row is
                    // activated unless it is active already, and no row is rebuilt.
                    if (viewModel.IsExist)
                    {
                        var hyperlink = _gridRows.Find(o => o.DataId == viewModel.HyperLinkData.Id && !o.Active);
                        if (hyperlink != null)
                        {
                            hyperlink.Active = true;
                        }
                    }
                    else
                    {
                        // Otherwise the old link item is deleted from the product tree and its row
                        // is replaced by a row for the new item. The saved Active state is carried
                        // over, so setting it on the new row retargets the relation and the stored
                        // property.
                        var wasActive = row.Active;
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, row.DataId, out DataItem dataItem))
                        {
                            ProductTreeServiceProxyer.Instance().DeleteTreeNode(dataItem);
                            // If the old item no longer resolves, its row stays in the list next
                            // to the new one.
                            _gridRows.Remove(row);
                        }

                        var newRow = GetHyperlinkViewModel(viewModel.HyperLinkData);
                        if (wasActive)
                        {
                            newRow.Active = true;
                        }
                        _gridRows.Add(newRow);
                        // Refresh makes the grid view read _gridRows again after the removal and
                        // the insert.
                        DataGridDataSource.Refresh();
                    }

                }

                WholeCommandService.Instance().EndTransactionCommandSet("");
            }
        }

        /// <summary>
        /// 添加超链接功能
        /// </summary>
        private async Task AddHyperlink()
        {
            // The command set is opened before the dialog and closed after it, whatever the dialog
            // returns.
            WholeCommandService.Instance().BeginTransactionCommandSet("添加超链接");

            // 实例化编辑模型
            var viewModel = new EditHyperLinkViewModel("", MainData, true); ;
            var editHyperLinkView = new EditHyperLinkView(viewModel);
            // Unlike edit, the owner is the active desktop window, falling back to the main
            // window.
            Avalonia.Controls.Window owner = Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop ? desktop.Windows.FirstOrDefault(w => w.IsActive) ?? desktop.MainWindow : null;
            var result = await editHyperLinkView.ShowDialog<Ursa.Controls.DialogResult>(owner);
            if (result == Ursa.Controls.DialogResult.OK && viewModel.HyperLinkData != null)
            {
                if (viewModel.IsExist)
                {
                    // Picking an item that is already listed just activates its row; the
                    // ActiveChanged handler writes the relation and property.
                    var hyperlink = _gridRows.Find(o => o.DataId == viewModel.HyperLinkData.Id && !o.Active);
                    if (hyperlink != null)
                    {
                        hyperlink.Active = true;
                    }
                }
                else
                {
                    // The new row is activated before it is added. ActiveChanged switches off all
                    // other rows and stores the new id, then the row is appended to the end of the
                    // list.
                    var newRow = GetHyperlinkViewModel(viewModel.HyperLinkData);
                    newRow.Active = true;
                    _gridRows.Add(newRow);
                    DataGridDataSource.Refresh();
                }
            }

            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        /// <summary>
        /// 删除超链接功能
        /// </summary>
        private void DeleteHyperlink()
        {
            // Nothing happens without a selected row whose link item resolves; in that case no
            // command set is opened.
            if (SelectedDataModel is HyperlinkViewModel row)
            {
                if (string.IsNullOrEmpty(row.DataId))
                {
                    return;
                }

                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, row.DataId, out DataItem dataItem))
                {
                    WholeCommandService.Instance().BeginTransactionCommandSet("删除模型：" + dataItem.Value);

                    // The link item is removed through the product tree service first. The row is
                    // removed from the grid afterwards, while it is still there for the activation
                    // step below.
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(dataItem);

                    // Deleting the active row hands activation to the default row. Its
                    // ActiveChanged switches off the deleted row, empties the relation target and
                    // clears the stored property.
                    if (row.Active)
                    {
                        // The default row is the one with an empty DataId; it is skipped if it is
                        // already active.
                        HyperlinkViewModel defaultActive = _gridRows.FirstOrDefault(o => string.IsNullOrEmpty(o.DataId) && !o.Active);
                        if (defaultActive != null)
                        {
                            defaultActive.Active = true;
                        }
                    }

                    _gridRows.Remove(row);

                    DataGridDataSource.Refresh();

                    WholeCommandService.Instance().EndTransactionCommandSet("");
                }
            }
        }
    }
    /// <summary>
    /// 超链接
    /// </summary>
    public class HyperlinkViewModel : ViewModelBase
    {
        private string _name;
        private string _typeName;
        private string _typeKind;
        private bool _active;
        private Bitmap _typeImage;

        /// <summary>
        /// Raised with the row's DataId and the new value on every Active assignment.
        /// UcHyperlinkViewModel subscribes to it for each row it builds.
        /// </summary>
        public event Action<string, bool> ActiveChanged;
        /// <summary>
        /// 数据Id
        /// </summary>
        public string DataId { get; set; }
        /// <summary>
        /// 激活
        /// </summary>
        public bool Active
        {
            get => _active;
            set
            {
                // The event fires after the notification, even when the value did not change; for
                // example, setting true on an already active row still calls the handler.
                this.RaiseAndSetIfChanged(ref _active, value);
                ActiveChanged?.Invoke(DataId, value);
            }
        }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }
        /// <summary>
        /// 类型名称
        /// </summary>
        public string TypeName
        {
            get => _typeName;
            set => this.RaiseAndSetIfChanged(ref _typeName, value);
        }
        /// <summary>
        /// 类型
        /// </summary>
        public string TypeKind
        {
            get => _typeKind;
            set => this.RaiseAndSetIfChanged(ref _typeKind, value);
        }
        /// <summary>
        /// 类型图标
        /// </summary>
        public Bitmap TypeImage
        {
            get => _typeImage;
            set => this.RaiseAndSetIfChanged(ref _typeImage, value);
        }
        /// <summary>
        /// 组
        /// </summary>
        public string Group { get; set; }
    }

    /// <summary>
    /// 常用元素表格
    /// </summary>
    public class UcInnerElementsTableViewModel : BaseTableViewModel
    {
        /// <summary>
        /// 初始化
        /// </summary>
        protected override void InitData()
        {
            // Defines two fixed columns whose captions CreateSysCellBy matches. A column with any
            // other caption goes to the base implementation.
            fixedCols = new List<TableColumnEntity>
            {
                new TableColumnEntity("名称","",""),
                new TableColumnEntity("类型","","")
            };
        }
        public override SysCell CreateSysCellBy(DataItem data, SysColumn column)
        {
            // The name column uses the editor registered for the "name" property's schema property
            // when both resolve. If no editor is registered, the cell is returned without one.
            if (column.Caption == "名称")
            {
                SysCell cell = new SysCell();
                cell.RowId = data.Id;
                cell.ColumnId = column.Key;
                var value = string.Empty;
                if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess))
                {
                    var nameProperty = dataPropertyAccess.GetDataPropertyBy(data, "name");
                    if (nameProperty != null)
                    {
                        if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, nameProperty.SchemaId, out SchemaPropertyItem schemaProperty))
                        {
                            var editor = GridEditorManager.Instance().GetEditorInstance(schemaProperty.Id, schemaProperty.Control.ControlType);
                            if (editor != null)
                            {

                                editor.Init(data, nameProperty, schemaProperty, MainData);
                                editor.InitDefaultValue();
                                cell.Editor = editor;
                            }
                            return cell;
                        }
                        else
                        {
                            // Without a schema property, the element's Value is shown in a plain
                            // string editor. Without a name property, or without the service, the
                            // string editor starts empty.
                            value = data.Value;
                        }
                    }
                }
                TableStringEditor stringEditor = new TableStringEditor();
                stringEditor.InstantiatedEditor();
                stringEditor.SetDefaultValue(value);
                cell.Editor = stringEditor;
                return cell;
            }
            else if (column.Caption == "类型")
            {

                List<DisplayModel> displayModels = new List<DisplayModel> ();
                // Meta types show the caption of their custom diagram, relation elements show
                // nothing, and every other type shows the caption of its customization item. A
                // failed lookup also leaves the list empty.
                switch (data.GetDataType())
                {
                    case EnumDataType.MetaAbstract:
                    case EnumDataType.MetaClass:
                    case EnumDataType.MetaDiagram:
                    case EnumDataType.MetaOperation:
                    case EnumDataType.MetaType:
                        {
                            if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, data.SchemaId, out MetaDiagram metaDiagram))
                            {
                                displayModels.Add(new DisplayModel { Icon = data.SchemaId, Text = metaDiagram.Caption, DataId = metaDiagram.Id });
                            }
                        }
                        break;
                    case EnumDataType.RelationElement:
                        break;
                    default:
                        if (CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, data.SchemaId, out CustomizationItem item))
                        {
                            displayModels.Add(new DisplayModel { Icon = data.SchemaId, Text = item.Caption, DataId = item.Id });
                        }
                        break;
                }

                SysCell cell = new SysCell() { RowId = data.Id, ColumnId = column.Key };

                // The editor is created and attached to the cell before its display list is
                // loaded; the list may be empty.
                TableMultiElementReadonlyEditor multiEditor = new TableMultiElementReadonlyEditor(true);
                multiEditor.InstantiatedEditor();
                cell.Editor = multiEditor;
                multiEditor.InitDefaultValue(displayModels);
                return cell;
            }
            // Any other column caption is handled by the base table view model.
            return base.CreateSysCellBy(data, column);
        }
    }
}
