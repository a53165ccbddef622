/*
 * Edits the list of toolbox groups shown in a grid. Callers pass groups and map templates to
 * InitData or the ListToolbarGroupResult setter, which builds one grid row per group, and they
 * read the edited groups back through the ListToolbarGroupResult getter. ListToolbarGroupData
 * holds the groups and ListGroupEntitys holds the rows; each row is linked to its group because
 * the row's DataId equals the group's Id. The add, edit, remove and move commands change both
 * lists and then replace the grid view. Selecting a row recomputes which edit and move buttons are
 * enabled, and adding or editing a group refreshes its cached toolbar bitmap in ImageProvider.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using Avalonia.Collections;
using Avalonia.Media.Imaging;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UI.CustomDiagram.Views;

namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels
{
    /// <summary>
    /// 工具箱管理
    /// </summary>
    public class UcToolBarsManagerViewModel : ViewModelBase
    {
        /// <summary>
        /// 工具箱结果
        /// </summary>
        public List<ToolBarGroup> ListToolbarGroupData = new List<ToolBarGroup>();

        /// <summary>
        /// 图类型模板
        /// </summary>
        public List<MapTemplate> CustomMapTemplates = new List<MapTemplate>();

        /// <summary>
        /// 工具箱列表数据
        /// </summary>
        private DataGridCollectionView _DataGridToolBarDataSource;
        /// <summary>
        /// 工具箱列表实体集合
        /// </summary>
        private List<MTreeNodeEntity> ListGroupEntitys = new List<MTreeNodeEntity>();
        /// <summary>
        /// 工具箱列表选择的实体
        /// </summary>
        private MTreeNodeEntity _SelectedToolBarDataEntity;
        /// <summary>
        /// 编辑数据按钮是否可用
        /// </summary>
        private bool _EditIsEnabled;
        /// <summary>
        /// 上移数据按钮是否可用
        /// </summary>
        private bool _UpIsEnabled;
        /// <summary>
        /// 下移数据按钮是否可用
        /// </summary>
        private bool _DownIsEnabled;
        /// <summary>
        /// Commands are created and the button flags cleared before any data arrives. The grid
        /// starts bound to an empty row list until InitData supplies groups.
        /// </summary>
        public UcToolBarsManagerViewModel()
        {
            InitCommand();

            InitBtnEnabled();

            ListToolbarGroupData = new List<ToolBarGroup>();
            CustomMapTemplates = new List<MapTemplate>();

            DataGridToolBarDataSource = new DataGridCollectionView(new List<MTreeNodeEntity>());
        }

        /// <summary>
        /// 获取和设置工具箱配置
        /// </summary>
        public List<ToolBarGroup> ListToolbarGroupResult
        {
            // Every read removes matching buttons from the stored groups in place and returns that
            // same list, so the result is ListToolbarGroupData itself after filtering, not a copy.
            get { return GetBarGroupResult(ListToolbarGroupData); }
            set
            {
                // InitData assigns the list again and rebuilds the grid rows, keeping whatever
                // CustomMapTemplates currently holds; to replace the templates as well, call
                // InitData directly.
                ListToolbarGroupData = value;
                InitData(value, CustomMapTemplates);
            }
        }

        /// <summary>
        /// 获取工具箱返回结果
        /// </summary>
        /// <param name="groups"></param>
        /// <returns></returns>
        private List<ToolBarGroup> GetBarGroupResult(List<ToolBarGroup> groups)
        {
            // A button is dropped when its Name is "分组" or its Id is "RootId", and each remaining
            // button whose MarkId is "RootId" gets an empty MarkId. For example, buttons [分组, X
            // with MarkId RootId, Y] become [X with empty MarkId, Y].
            foreach (ToolBarGroup group in groups)
            {
                // Groups with a null button list are returned unchanged.
                if (group.ToolBarButtons != null)
                {
                    //去掉“分组”图元(存在其他图元时删除此图元)
                    group.ToolBarButtons = group.ToolBarButtons.FindAll(o => o.Name != "分组" && o.Id != "RootId");

                    foreach (ToolBarButton button in group.ToolBarButtons)
                    {
                        if (button.MarkId == "RootId")
                        {
                            button.MarkId = string.Empty;
                        }
                    }
                }
            }
            return groups;
        }

        /// <summary>
        /// 工具箱列表数据
        /// </summary>
        public DataGridCollectionView DataGridToolBarDataSource
        {
            get { return _DataGridToolBarDataSource; }
            // The commands assign a new DataGridCollectionView instead of editing rows in place.
            // The new reference makes RaiseAndSetIfChanged notify the grid, which a plain List
            // cannot do by itself.
            set { this.RaiseAndSetIfChanged(ref _DataGridToolBarDataSource, value); }
        }
        /// <summary>
        /// 工具箱列表选择的实体
        /// </summary>
        public MTreeNodeEntity SelectedToolBarDataEntity
        {
            get { return _SelectedToolBarDataEntity; }
            set
            {
                // The enabled flags depend on where the selected row sits in ListGroupEntitys, so
                // they are recomputed on every selection change, including a change to null.
                this.RaiseAndSetIfChanged(ref _SelectedToolBarDataEntity, value);
                //设置按钮是否可用
                SetBtnEnable();
            }
        }
        /// <summary>
        /// 编辑数据按钮是否可用
        /// </summary>
        public bool EditIsEnabled
        {
            get { return _EditIsEnabled; }
            set { this.RaiseAndSetIfChanged(ref _EditIsEnabled, value); }
        }
        /// <summary>
        /// 上移数据按钮是否可用
        /// </summary>
        public bool UpIsEnabled
        {
            get { return _UpIsEnabled; }
            set { this.RaiseAndSetIfChanged(ref _UpIsEnabled, value); }
        }
        /// <summary>
        /// 下移数据按钮是否可用
        /// </summary>
        public bool DownIsEnabled
        {
            get { return _DownIsEnabled; }
            set { this.RaiseAndSetIfChanged(ref _DownIsEnabled, value); }
        }

        /// <summary>
        /// 添加工具箱数据
        /// </summary>
        public ReactiveCommand<Unit, Unit> AddToolBarCommand { get; set; }

        /// <summary>
        /// 编辑工具箱数据
        /// </summary>
        public ReactiveCommand<Unit, Unit> EditToolBarCommand { get; set; }

        /// <summary>
        /// 移除工具箱数据
        /// </summary>
        public ReactiveCommand<Unit, Unit> RemoveToolBarCommand { get; set; }

        /// <summary>
        /// 上移工具箱数据
        /// </summary>
        public ReactiveCommand<Unit, Unit> UpToolBarCommand { get; set; }

        /// <summary>
        /// 下移工具箱数据
        /// </summary>
        public ReactiveCommand<Unit, Unit> DownToolBarCommand { get; set; }

        /// <summary>
        /// 初始化命令行
        /// </summary>
        private void InitCommand()
        {
            // ReactiveCommand.Create wraps each handler with no can-execute condition, so whether
            // an action is available is left to the separate enabled flags.
            AddToolBarCommand = ReactiveCommand.Create(AddToolBarData);
            EditToolBarCommand = ReactiveCommand.Create(EditToolBarData);
            RemoveToolBarCommand = ReactiveCommand.Create(RemoveToolBarData);
            UpToolBarCommand = ReactiveCommand.Create(UpToolBarData);
            DownToolBarCommand = ReactiveCommand.Create(DownToolBarData);

        }
        /// <summary>
        /// 初始化按钮是否可用
        /// </summary>
        private void InitBtnEnabled()
        {
            // Writes the backing fields directly, so this method raises no property-change
            // notification.
            _EditIsEnabled = false;
            _UpIsEnabled = false;
            _DownIsEnabled = false;
        }
        /// <summary>
        /// 初始化数据
        /// </summary>
        public void InitData(List<ToolBarGroup> groups, List<MapTemplate> templates)
        {
            // Both references are stored as given, so the commands below edit the caller's lists.
            // FillDataToGridControl then discards the old rows and builds new ones.
            ListToolbarGroupData = groups;
            CustomMapTemplates = templates;
            //填充数据到表格控件
            FillDataToGridControl();
        }

        /// <summary>
        /// 添加工具箱数据
        /// </summary>
        /// <returns></returns>
        private async void AddToolBarData()
        {
            try
            {
                // async void lets the command await the modal dialog. Any exception is only
                // written to the console, because the caller cannot observe it.
                AddOrEditToolBarViewModel vm = new AddOrEditToolBarViewModel();
                AddOrEditToolBarView window = new AddOrEditToolBarView(vm);
                // The dialog is owned by the desktop main window; when the application has no
                // classic desktop lifetime, the owner expression is null.
                if (await window.ShowDialog<Ursa.Controls.DialogResult>(
                      (Avalonia.Application.Current?.ApplicationLifetime
                      as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow)
                        == Ursa.Controls.DialogResult.OK)
                {
                    ToolBarGroup? barGroup = new ToolBarGroup();
                    // A fresh GUID becomes the group Id, which is used both as the grid row's
                    // DataId and as the image cache key.
                    barGroup.Id = Guid.NewGuid().ToString();
                    barGroup.Name = vm.ToolbarName;
                    barGroup.Icon = vm.LowerPicURL;
                    barGroup.SVGIcon = vm.HighPicURL;
                    barGroup.IsExpanded = false;
                    barGroup.ToolBarButtons = new List<ToolBarButton>();

                    //更新工具箱图片数据
                    UpdateToolBarImgData(barGroup);

                    // The name check guards only the group list; the row below is appended whether
                    // or not a group with that name already existed.
                    if (!ListToolbarGroupData.Exists(o => o.Name == barGroup.Name))
                    {
                        ListToolbarGroupData.Add(barGroup);
                    }

                    MTreeNodeEntity? NodeEntity = new MTreeNodeEntity { Id = Guid.NewGuid().ToString(), DataId = barGroup.Id, Name = barGroup.Name, IsExpanded = barGroup.IsExpanded, KindID = barGroup.Id };
                    ListGroupEntitys.Add(NodeEntity);

                    DataGridToolBarDataSource = new DataGridCollectionView(ListGroupEntitys);
                }
            }
            catch (Exception ex)
            {

                Console.WriteLine("AddToolBarData()异常:" + ex.Message);
            }
        }

        /// <summary>
        /// 编辑工具箱数据
        /// </summary>
        /// <returns></returns>
        private async void EditToolBarData()
        {
            try
            {
                if (_SelectedToolBarDataEntity != null)
                {
                    // The selected row is matched to its group through DataId; if no group
                    // matches, the command does nothing.
                    ToolBarGroup? group = ListToolbarGroupData.Find(o => o.Id == _SelectedToolBarDataEntity.DataId);
                    if (group != null)
                    {
                        AddOrEditToolBarViewModel vm = new AddOrEditToolBarViewModel();
                        vm.InitDefaultData(group);
                        AddOrEditToolBarView window = new AddOrEditToolBarView(vm);
                        if (await window.ShowDialog<Ursa.Controls.DialogResult>(
                              (Avalonia.Application.Current?.ApplicationLifetime
                              as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow)
                                == Ursa.Controls.DialogResult.OK)
                        {
                            // The group object is edited in place, so ListToolbarGroupData sees
                            // the change without its entry being replaced. The Id stays the same,
                            // which keeps the row link and the image cache key valid.
                            group.Name = vm.ToolbarName;
                            group.Icon = vm.LowerPicURL;
                            group.SVGIcon = vm.HighPicURL;

                            //更新工具箱图片数据
                            UpdateToolBarImgData(group);
                            // Only the row's Name is copied back; the view is then recreated so
                            // the grid shows the new text.
                            _SelectedToolBarDataEntity.Name = vm.ToolbarName;
                            DataGridToolBarDataSource = new DataGridCollectionView(ListGroupEntitys);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                Console.WriteLine("EditToolBarData()异常:" + ex.Message);
            }
        }

        /// <summary>
        /// 移除工具箱数据
        /// </summary>
        private void RemoveToolBarData()
        {
            if (_SelectedToolBarDataEntity != null)
            {
                // The row below is removed from the grid even when no group matches its DataId.
                ToolBarGroup? group = ListToolbarGroupData.Find(o => o.Id == _SelectedToolBarDataEntity.DataId);
                if (group != null)
                {
                    foreach (ToolBarButton item in group.ToolBarButtons)
                    {
                        // Each button removes at most one template, the first one with the same
                        // MapType, before the group itself is dropped.
                        MapTemplate? mapTemplate = CustomMapTemplates.Find(o => o.MapType == item.MapType);
                        if (mapTemplate != null)
                        {
                            CustomMapTemplates.Remove(mapTemplate);
                        }
                    }
                    ListToolbarGroupData.Remove(group);
                }
                ListGroupEntitys.Remove(_SelectedToolBarDataEntity);

                DataGridToolBarDataSource = new DataGridCollectionView(ListGroupEntitys);
            }
        }

        /// <summary>
        /// 上移工具箱数据
        /// </summary>
        private void UpToolBarData()
        {
            try
            {
                if (_SelectedToolBarDataEntity != null)
                {
                    // The row index and the group index are found separately. With rows [A, B, C]
                    // and B selected, index is 1 and both lists become [B, A, C].
                    int index = ListGroupEntitys.IndexOf(_SelectedToolBarDataEntity);
                    // Index 0 (the first row) and -1 (a row not in the list) leave both lists
                    // unchanged.
                    if (index > 0)
                    {
                        ToolBarGroup? group = ListToolbarGroupData.Find(o => o.Id == _SelectedToolBarDataEntity.DataId);
                        if (group != null)
                        {
                            // The group is swapped with its own predecessor in
                            // ListToolbarGroupData. This matches the row swap as long as both
                            // lists keep the same order.
                            int tmpindex = ListToolbarGroupData.IndexOf(group);
                            ToolBarGroup? prder = ListToolbarGroupData[tmpindex - 1];
                            ListToolbarGroupData[tmpindex - 1] = group;
                            ListToolbarGroupData[tmpindex] = prder;
                        }

                        MTreeNodeEntity? prevEntity = ListGroupEntitys[index - 1];
                        ListGroupEntitys[index - 1] = _SelectedToolBarDataEntity;
                        ListGroupEntitys[index] = prevEntity;

                        DataGridToolBarDataSource = new DataGridCollectionView(ListGroupEntitys);
                    }
                }
            }
            catch (Exception ex)
            {

                Console.WriteLine("UpToolBarData()异常:" + ex.Message);
            }
        }

        /// <summary>
        /// 下移工具箱数据
        /// </summary>
        private void DownToolBarData()
        {
            try
            {
                if (_SelectedToolBarDataEntity != null)
                {
                    int index = ListGroupEntitys.IndexOf(_SelectedToolBarDataEntity);
                    // This only checks that the row is present. For the last row, index + 1 is
                    // past the end; SetBtnEnable turns Down off there, and a call made anyway ends
                    // in the catch below once the list indexer throws.
                    if (index > -1)
                    {
                        ToolBarGroup? group = ListToolbarGroupData.Find(o => o.Id == _SelectedToolBarDataEntity.DataId);
                        if (group != null)
                        {
                            int tmpindex = ListToolbarGroupData.IndexOf(group);

                            // With groups [A, B, C] and A selected, tmpindex is 0 and the list
                            // becomes [B, A, C].
                            ToolBarGroup? next = ListToolbarGroupData[tmpindex + 1];
                            ListToolbarGroupData[tmpindex + 1] = group;
                            ListToolbarGroupData[tmpindex] = next;
                        }

                        MTreeNodeEntity? preEntity = ListGroupEntitys[index + 1];
                        ListGroupEntitys[index + 1] = _SelectedToolBarDataEntity;
                        ListGroupEntitys[index] = preEntity;

                        DataGridToolBarDataSource = new DataGridCollectionView(ListGroupEntitys);
                    }
                }
            }
            catch (Exception ex)
            {

                Console.WriteLine("DownToolBarData()异常:" + ex.Message);
            }
        }

        /// <summary>
        /// 填充数据到列表控件
        /// </summary>
        private void FillDataToGridControl()
        {
            // The row list is built from scratch each time, so rows get new GUID Ids and any
            // previously selected row object is no longer in the list.
            ListGroupEntitys = new List<MTreeNodeEntity>();
            // A null or empty group list produces an empty grid.
            if (ListToolbarGroupData?.Count > 0)
            {
                foreach (ToolBarGroup toolBarGroup in ListToolbarGroupData)
                {
                    // DataId and KindID both carry the group Id; DataId is what the commands use
                    // to find the group again.
                    MTreeNodeEntity NodeEntity = new MTreeNodeEntity { Id = Guid.NewGuid().ToString(), DataId = toolBarGroup.Id, Name = toolBarGroup.Name, IsExpanded = toolBarGroup.IsExpanded, KindID = toolBarGroup.Id };
                    ListGroupEntitys.Add(NodeEntity);
                }
            }
            DataGridToolBarDataSource = new DataGridCollectionView(ListGroupEntitys);
        }

        /// <summary>
        /// 设置按钮是否可用
        /// </summary>
        private void SetBtnEnable()
        {
            if (_SelectedToolBarDataEntity != null)
            {
                // Rows named "通用" or "字典" cannot be edited; any other name enables editing.
                EditIsEnabled = !(_SelectedToolBarDataEntity.Name == "通用" || _SelectedToolBarDataEntity.Name == "字典");
                // The checks below run in order, and later ones override earlier ones. With three
                // rows, the middle row gets Up and Down on, the first row gets only Down, and the
                // last row gets only Up. A single row is both first and last, so the count check
                // turns both off.
                MTreeNodeEntity? FirstEntity = ListGroupEntitys.First();
                MTreeNodeEntity? LastEntity = ListGroupEntitys.Last();
                bool flag = FirstEntity != _SelectedToolBarDataEntity && LastEntity != _SelectedToolBarDataEntity;
                if (flag)
                {
                    UpIsEnabled = true;
                    DownIsEnabled = true;
                }
                if (FirstEntity == _SelectedToolBarDataEntity)
                {
                    UpIsEnabled = false;
                    DownIsEnabled = true;
                }
                if (LastEntity == _SelectedToolBarDataEntity)
                {
                    UpIsEnabled = true;
                    DownIsEnabled = false;
                }
                if (ListGroupEntitys.Count == 1)
                {
                    UpIsEnabled = false;
                    DownIsEnabled = false;
                }
            }
            else
            {
                // A null selection resets the edit, up and down flags to false.
                InitBtnEnabled();
            }
        }

        /// <summary>
        /// 更新工具箱图片数据
        /// </summary>
        /// <param name="barGroup"></param>
        private void UpdateToolBarImgData(ToolBarGroup barGroup)
        {
            try
            {
                // Any cached bitmap for this group Id is removed first, so an edit that changes or
                // clears the icon does not keep the old image. With an empty Icon, the group ends
                // up with no cache entry.
                if (ImageProvider.Instance().ToolbarImageList.ContainsKey(barGroup.Id))
                {
                    ImageProvider.Instance().ToolbarImageList.Remove(barGroup.Id);
                }
                if (!string.IsNullOrEmpty(barGroup.Icon))
                {
                    // Every "svg" in the icon name becomes "png", so "tool.svg" looks up
                    // "tool.png".
                    string Name = barGroup.Icon.Replace("svg", "png");
                    // The file is looked for under Images\Custom in the application base
                    // directory, and the path is built with backslash separators.
                    string svgfilePath = $@"{AppDomain.CurrentDomain.BaseDirectory}Images\Custom\{Name}";
                    // When the file exists, it is registered with the image service before the
                    // lookup. Otherwise the name must already be known to the service, and any
                    // exception from the lookup is logged below.
                    if (System.IO.File.Exists(svgfilePath))
                    {
                        //添加图片资源
                        (SingleApp.Instance().ResourceManager.ImageService as ImageFileResourceService).TryAddImage(svgfilePath);
                        Bitmap image = SingleApp.Instance().ResourceManager.ImageService[Name].ToImage();
                        // TryAdd does not overwrite an existing key; the removal above is what
                        // lets the new image take this key.
                        ImageProvider.Instance().ToolbarImageList.TryAdd(barGroup.Id, image);
                    }
                    else
                    {
                        Bitmap image = SingleApp.Instance().ResourceManager.ImageService[Name].ToImage();
                        ImageProvider.Instance().ToolbarImageList.TryAdd(barGroup.Id, image);
                    }
                }

            }
            catch (Exception ex)
            {

                Console.WriteLine("UpdateToolBarImgData(ToolBarGroup barGroup)异常:" + ex.Message);
            }


        }
    }

}
