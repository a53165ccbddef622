/*
 * Keeps the validation-results panel: a tree grid whose top-level rows are one folder per rule
 * family (UML, UAF, SysML), each holding one row per element and rule that failed. Rows come from
 * a per-project cache or a validation.xml file in the project work directory. The checker then
 * edits them through the IValidationResultOperate members, which this instance registers for
 * globally. After each change the dataSource collection is handed back to the grid on the UI
 * thread, and the bottom bar gets a severity count summary. Map elements and tree nodes are
 * restyled with a level number: 0 clears the mark, and a severity's integer value plus 1 sets it.
 */
namespace GARVELIO.MelveRel.UI.ViewModels
{
    using global::MelveRel.AppFrame.Interface;
    using global::MelveRel.AppFrame.Core;
    using global::MelveRel.AppFrame.Core.Extends;
    using global::MelveRel.AppFrame.UI.ViewModels;
    using global::MelveRel.DiagramMap.Core.Common;
    using Avalonia.Controls;
    using Avalonia.Controls.Models.TreeDataGrid;
    using Avalonia.Controls.Selection;
    using Avalonia.Threading;
    using DynamicData;
    using ReactiveUI;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reactive;
    using System.Collections.ObjectModel;
    using GARVELIO.MelveRel.CommonClass;
    using GARVELIO.MelveRel.DataService;
    using GARVELIO.MelveRel.Interface;
    using GARVELIO.MelveRel.Extend;
    using GARVELIO.MelveRel.Property;


    /// <summary>
    /// Implements IValidationResultOperate explicitly, so those members are reached only through
    /// the interface reference it stores in GlobalInterfaceController during construction.
    /// </summary>
    public class ModelValidationViewModel : BaseChildViewModel, IValidationResultOperate
    {
        /// <summary>
        /// Last non-folder row picked in the grid; the go-to command reads it, and it becomes null
        /// when only folder rows are selected.
        /// </summary>
        private ValidationResultEntity focusedEntity;
        /// <summary>
        /// Backing rows for the grid. Several methods replace this collection outright, so each of
        /// them also reassigns ValidationSource.Items rather than relying on change notification
        /// alone.
        /// </summary>
        private ObservableCollection<ValidationResultEntity> dataSource;
        private bool canGoTo;

        /// <summary>
        /// UML检查规则存放节点
        /// </summary>
        private const string umlRootId = "4697E1E0-F80F-C89D-BA52-885D832B532E";

        /// <summary>
        /// SysML检查规则存放节点
        /// </summary>
        private const string sysmlRootId = "533F5CA3-4455-AB6E-B5BE-2C2643E1CB38";

        /// <summary>
        /// UAF检查规则存放节点
        /// </summary>
        private const string uafRootId = "8FF90476-9FD4-1E65-D7C1-72819D40B3E2";

        /// <summary>
        /// Moves the central product tree to the model behind focusedEntity; it does nothing while
        /// no element row is focused.
        /// </summary>
        public ReactiveCommand<Unit, Unit> GoToCentralTreeCommand { get; set; }

        /// <summary>
        /// The two IsIgnored values a row can hold; the code compares against these exact strings
        /// ("忽略" means ignored) to decide styling and counting.
        /// </summary>
        public List<string> ResultOptions { get; } = new List<string> { "未忽略", "忽略" };

        /// <summary>
        /// Raised on change so the view can enable or disable its go-to action; set only by the
        /// selection handler.
        /// </summary>
        public bool CanGoTo
        {
            get
            {
                return canGoTo;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref canGoTo, value);
            }
        }

        /// <summary>
        /// 校验结果
        /// </summary>
        public HierarchicalTreeDataGridSource<ValidationResultEntity> ValidationSource { get; private set; }

        public ModelValidationViewModel()
        {
            // Closes over the field rather than a copy, so it uses whatever row is focused at the
            // moment the command runs.
            GoToCentralTreeCommand = ReactiveCommand.Create(() =>
            {
                if (focusedEntity == null)
                {
                    return;
                }

                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(focusedEntity.DataId, "Central");
            });

            dataSource = new ObservableCollection<ValidationResultEntity>();
            // Built empty; rows arrive later through Items. The first column is the expander
            // column whose x => x.Children selector gives the tree its depth. The "是否忽略" column
            // uses a separate edit template, so IsIgnored can be changed in the grid.
            ValidationSource = new HierarchicalTreeDataGridSource<ValidationResultEntity>(Array.Empty<ValidationResultEntity>())
            {
                Columns =
                {
                    new HierarchicalExpanderColumn<ValidationResultEntity>(
                        new TemplateColumn<ValidationResultEntity>("模型", "ElementCell","ElementCell",
                        new GridLength(1, GridUnitType.Star),
                        new TemplateColumnOptions<ValidationResultEntity>()
                        {
                            IsTextSearchEnabled = true,
                            TextSearchValueSelector = x => x.Element,
                        }), x => x.Children),
                    new TextColumn<ValidationResultEntity, string>("错误标识",x=>x.Abbreviation),
                    new TextColumn<ValidationResultEntity, string>("严重程度",x => x.Severity ),
                    new TextColumn<ValidationResultEntity, string>("消息提示",x =>x.Message),
                    new TemplateColumn<ValidationResultEntity>("是否忽略","IgnoredCell","IgnoredEditCell",
                    new GridLength(1, GridUnitType.Star),
                    new TemplateColumnOptions<ValidationResultEntity>()
                    {
                        IsTextSearchEnabled = true,
                        TextSearchValueSelector = x => x.IsIgnored,
                    }),
                },
            };

            // Single selection keeps the handler's FirstOrDefault meaningful: at most one row
            // decides focusedEntity.
            ValidationSource.RowSelection.SingleSelect = true;
            ValidationSource.RowSelection.SelectionChanged += RowSelection_SelectionChanged;
            // Registers this instance as the global results handler; a later-built instance would
            // replace it, and calls from the checker would then go to that one.
            GlobalInterfaceController.Instance().ValidationResultOperate = this;
        }

        /// <summary>
        /// TreeDataGrid 选项改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RowSelection_SelectionChanged(object? sender, TreeSelectionModelSelectionChangedEventArgs<ValidationResultEntity> e)
        {
            // An empty selection leaves the previous focusedEntity and CanGoTo as they were.
            if (e.SelectedItems.Count <= 0)
            {
                return;
            }

            // Folder rows carry DataId "root" and have no model to go to, so they are skipped;
            // selecting only a folder yields null and turns CanGoTo off.
            focusedEntity = e.SelectedItems.FirstOrDefault(o => o.DataId != "root");
            if (focusedEntity != null)
            {
                CanGoTo = true;
                return;
            }

            CanGoTo = false;
        }

        /// <summary>
        /// Sets the panel's ID and caption from the data item, then fills the grid from the cache
        /// only when it has no rows yet and a project is open.
        /// </summary>
        public override void InitData(DataItem dataItem, bool readOnly)
        {
            this.ID = dataItem.Id;
            this.Caption = dataItem.Value;

            // Rows already present are kept, so reopening the panel does not overwrite results the
            // checker has pushed in the meantime.
            if (dataSource.Count == 0 && SingleApp.Instance().CurrentWork.ProjectMode != null)
            {
                var cacheItem = ModelValidationCache.Instance.GetCache(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key);
                if (cacheItem != null)
                {
                    dataSource = new ObservableCollection<ValidationResultEntity>(cacheItem);
                    ValidationSource.Items = dataSource;
                }
            }
        }

        /// <summary>
        /// Writes the results to validation.xml before the base closing logic runs; the base return
        /// value decides whether closing goes ahead.
        /// </summary>
        public override bool OnClosing()
        {
            ((IValidationResultOperate)this).SaveValidationResult();
            return base.OnClosing();
        }

        /// <summary>
        /// After the base close, asks the main view to close the validation operate area too.
        /// </summary>
        public override void OnClosed()
        {
            base.OnClosed();
            GlobalInterfaceController.Instance().MainViewOperate.CloseOperateArea(OperateAreaType.Validation);
        }

        /// <summary>
        /// 机器人初始化校验结果
        /// </summary>
        void IValidationResultOperate.InitDataSource()
        {
            var cacheItem = ModelValidationCache.Instance.GetCache(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key);
            if (cacheItem != null)
            {
                dataSource = new ObservableCollection<ValidationResultEntity>(cacheItem);
            }
            else
            {
                // Results loaded from the file are repaired by CompatibleOldData and then cached,
                // so later calls for the same project key skip the file.
                var validationFile = Path.Combine(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.WorkDir, "validation.xml");
                if (File.Exists(validationFile))
                {
                    // 反序列化validation.xml文件
                    var source = XmlService.Instance().DeserializeFromXml<List<ValidationResultEntity>>(validationFile);
                    var dataSourceTmp = CompatibleOldData(source);
                    // When the repair finds no referenced parent rows it returns an empty list,
                    // and the deserialized list is used as it stands.
                    dataSource = new ObservableCollection<ValidationResultEntity>(dataSourceTmp.Count == 0 ? source : dataSourceTmp);
                    ModelValidationCache.Instance.AddCache(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key, dataSource);
                }
                else
                {
                    dataSource = new ObservableCollection<ValidationResultEntity>();
                }
            }

            // 设置控件源需要在UI线程操作
            Dispatcher.UIThread.Post(() =>
            {
                ValidationSource.Items = dataSource;
            });

            GlobalInterfaceController.Instance().BottomMenuOperate.RefreshError(GetErrorResult());
        }

        /// <summary>
        /// 兼容旧数据
        /// </summary>
        /// <param name="lst"></param>
        /// <returns></returns>
        private List<ValidationResultEntity> CompatibleOldData(List<ValidationResultEntity> lst)
        {
            var newData = new List<ValidationResultEntity>();
            if (lst == null || lst.Count == 0)
            {
                return newData;
            }

            // First pass: for each Pid with no matching Id in the list, a category row is taken
            // from TryGetParent by the first child's abbreviation, the group is added under it,
            // and the row is appended to lst so the second pass can find it.
            var dicCate = lst.Where(x => !string.IsNullOrEmpty(x.Pid)).GroupBy(x => x.Pid).ToDictionary(g => g.Key, g => g.ToList());
            foreach (var group in dicCate)
            {
                if (lst.Find(o => o.Id == group.Key) == null)
                {
                    // Guard against an empty group; GroupBy never yields one here, but First()
                    // below would throw on it.
                    if (group.Value.Count == 0)
                    {
                        continue;
                    }

                    if (TryGetParent(group.Value.First().Abbreviation, out ValidationResultEntity cateNode))
                    {
                        cateNode.Children.AddRange(group.Value);
                        lst.Add(cateNode);
                    }
                }
            }

            // Second pass regroups after the additions. Example: lst = [F(Id=r1), a(Pid=r1),
            // b(Pid=r1), c(Pid=x)] with x unknown; pass one adds a category row whose Id may not
            // be x, so pass two returns [F] plus that category row only if its Id is x.
            var dicFix = lst.Where(x => !string.IsNullOrEmpty(x.Pid)).GroupBy(x => x.Pid).ToDictionary(g => g.Key, g => g.ToList());
            foreach (var dicData in dicFix)
            {
                var fixData = lst.Find(o => o.Id == dicData.Key);
                if (fixData == null)
                {
                    continue;
                }

                newData.Add(fixData);
            }

            return newData;
        }

        /// <summary>
        /// 机器人更新校验结果数据源
        /// </summary>
        /// <param name="failedResults">最新校验失败的结果集</param>
        /// <param name="successedResults">最新校验成功的结果集</param>
        void IValidationResultOperate.UpdateValidationResults(List<ValidationResult> failedResults, List<ValidationResult> successedResults)
        {
            // Allows this call to arrive before InitDataSource has built the collection.
            if (dataSource == null)
            {
                dataSource = new ObservableCollection<ValidationResultEntity>();
            }

            // 插入校验失败的新数据
            var diffResult = new List<ValidationResult>();
            // A failure is kept only when its element still resolves to a model and the same rule
            // did not also pass for that element in this run; a pair in both lists counts as
            // passed.
            foreach (var item in failedResults)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.Element, out DataItem model) &&
                    !successedResults.Exists(o => o.RuleId == item.RuleId && o.Element == item.Element))
                {
                    diffResult.Add(item);
                }
            }

            foreach (var validationResult in diffResult)
            {
                // TryGetParent always returns true, creating the folder if it is missing, so this
                // branch always runs; the node can still be null when the element no longer
                // resolves.
                if (TryGetParent(validationResult.Abbreviation, out ValidationResultEntity parent))
                {
                    var node = ConvertTo(validationResult, parent.Id);
                    if (node == null)
                    {
                        continue;
                    }

                    // Rows are keyed by model Id plus RuleId, so a repeat failure of the same rule
                    // on the same element is not added twice and its element is not restyled
                    // again.
                    if (parent.Children.Where(o => o.Id == node.Id).Count() == 0)
                    {
                        parent.Children.Add(node);
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, validationResult.Element, out DataItem dataItem))
                        {
                            // Style level is the severity's integer value plus 1, so 0 stays free
                            // to mean "no mark".
                            ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.Check, MapRefreshSecondType.VerifyStyle,
                                new PropertyItem[] { new PropertyItem("", "", ((int)validationResult.Severity + 1).ToString()) });
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeStyle(dataItem);
                        }
                    }
                }
            }

            // 删除通过校验的结果集
            foreach (var validationResult in successedResults)
            {
                // Looks only at direct children of each top-level folder, using Element plus
                // RuleId, the same concatenation ConvertTo builds from the model Id.
                foreach (var data in dataSource)
                {
                    var remove = data.Children.FirstOrDefault(o => o.Id == validationResult.Element + validationResult.RuleId);
                    if (remove != null)
                    {
                        data.Children.Remove(remove);
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, validationResult.Element, out DataItem dataItem))
                        {
                            // Level 0 clears the element's mark. It is cleared even if another
                            // rule still fails for the same element.
                            ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.Check,
                                MapRefreshSecondType.VerifyStyle, new PropertyItem[] { new PropertyItem("", "", "0") });
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeStyle(dataItem);
                        }
                    }
                }
            }

            // 删除空的文件夹
            foreach (var item in dataSource.Where(o => o.DataId == "root" && o.Children.Count == 0).ToList())
            {
                dataSource.Remove(item);
            }

            // 设置控件源需要在UI线程操作
            Dispatcher.UIThread.Post(() =>
            {
                ValidationSource.Items = dataSource;
            });

            GlobalInterfaceController.Instance().BottomMenuOperate.RefreshError(GetErrorResult());
            // The cache holds this same collection object, so later edits to dataSource also
            // appear in the cache entry.
            ModelValidationCache.Instance.AddCache(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key, dataSource);
        }

        /// <summary>
        /// 删除模型对应的校验结果
        /// </summary>
        /// <param name="dataId"></param>
        void IValidationResultOperate.Refresh(string dataId, DataOperate oper)
        {
            if (oper == DataOperate.Copy)
            {
                // 复制模型，则新模型会产生校验结果
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataId, out DataItem model) &&
                    ((IValidationResultOperate)this).IsExistValidationResult(dataId, out SeverityKind severity))
                {
                    ExtendMethodService.RefreshMapElement(model, MapRefreshFirstType.Check, MapRefreshSecondType.VerifyStyle,
                        new PropertyItem[] { new PropertyItem("", "", ((int)severity + 1).ToString()) });
                }
            }
            else if (oper == DataOperate.Delete)
            {
                if (dataSource == null)
                {
                    return;
                }

                foreach (var list in dataSource)
                {
                    // Checks only direct children of top-level rows. After RemoveAt the index is
                    // stepped back, so the element that moved into slot i is still checked.
                    for (int i = 0; i < list.Children.Count; i++)
                    {
                        if (list.Children[i].DataId == "root")
                        {
                            continue;
                        }

                        if (!DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, list.Children[i].DataId, out DataItem node))
                        {
                            list.Children.RemoveAt(i);
                            i--;
                        }
                    }
                }

                // 删除空的文件夹
                foreach (var item in dataSource.Where(o => o.DataId == "root" && o.Children.Count == 0).ToList())
                {
                    dataSource.Remove(item);
                }
            }
            else
            {
                if (dataSource == null)
                {
                    return;
                }

                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataId, out DataItem model))
                {
                    // FindNodeBy returns only the first row for this model, so when several rules
                    // failed on it, only that row's caption is refreshed.
                    var item = FindNodeBy(model.Id);
                    if (item != null)
                    {
                        item.Element = ProductTreeServiceProxyer.Instance().GetTreeNodeName(model.Id);
                    }
                }
            }

            // 设置控件源需要在UI线程操作
            Dispatcher.UIThread.Post(() =>
            {
                ValidationSource.Items = dataSource;
            });

            GlobalInterfaceController.Instance().BottomMenuOperate.RefreshError(GetErrorResult());
        }

        /// <summary>
        /// 当前模型是否存在校验结果，并取出最大的 SeverityKind
        /// </summary>
        bool IValidationResultOperate.IsExistValidationResult(string dataId, out SeverityKind severity)
        {
            severity = SeverityKind.Debug;
            if (dataSource == null)
            {
                return false;
            }

            List<ValidationResultEntity> list = FindNodes(o => o.DataId == dataId && o.IsIgnored == "未忽略");
            if (list.Count() > 0)
            {
                // 获取最大的 Severity
                foreach (var item in list)
                {
                    // Captions are mapped back to the enum; a caption not in the table counts as
                    // Information.
                    SeverityKind curSeverity = GetSeverityByCaption(item.Severity);
                    if (curSeverity > severity)
                    {
                        severity = curSeverity;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// 忽略校验结果
        /// </summary>
        /// <param name="data">要忽略校验结果的块数据</param>
        void IValidationResultOperate.IgnoreValidationResult(DataItem data)
        {
            List<ValidationResultEntity> items = FindNodes(o => o.DataId == data.Id);
            if (items.Count > 0)
            {
                items.ForEach(o => o.IsIgnored = "忽略");
                ExtendMethodService.RefreshMapElement(data, MapRefreshFirstType.Check, MapRefreshSecondType.VerifyStyle,
                    new PropertyItem[] { new PropertyItem("", "", "0") });
                ProductTreeServiceProxyer.Instance().RefreshTreeNodeStyle(data);
            }
        }

        /// <summary>
        /// 保存校验结果，并清理根节点(validation.xml)
        /// 不能随便调用
        /// </summary>
        void IValidationResultOperate.SaveValidationResult()
        {
            // An empty list is written only when the open project's cached results are empty, i.e.
            // validation emptied them; closing drops the cache first, so the file on disk is kept then.
            if (dataSource != null && (dataSource.Count > 0 || ModelValidationCache.Instance.GetCache(SingleApp.Instance().CurrentWork.ProjectMode?.ProjectService?.Key ?? "")?.Any() == false))
            {
                foreach (var item in dataSource.Where(o => o.DataId == "root" && o.Children.Count == 0).ToList())
                {
                    dataSource.Remove(item);
                }

                // Overwrites validation.xml in the project work directory with the current
                // top-level rows; their children are written only as far as the XML serializer
                // follows the Children property.
                var file = Path.Combine(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.WorkDir, "validation.xml");
                XmlService.Instance().SerializeToXml(file, dataSource.ToList(), true);
            }
        }

        /// <summary>
        /// 清除校验结果数据源
        /// </summary>
        void IValidationResultOperate.ClearValidationResult()
        {
            if (SingleApp.Instance().CurrentWork.ProjectMode == null)
            {
                return;
            }

            ModelValidationCache.Instance.RemoveCache(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key);
            dataSource?.Clear();

            // 设置控件源需要在UI线程操作
            Dispatcher.UIThread.Post(() =>
            {
                ValidationSource.Items = dataSource;
            });
        }

        /// <summary>
        /// 刷新单个校验结果
        /// </summary>
        /// <param name="entity"></param>
        public void RereshValidationResult(ValidationResultEntity entity)
        {
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, entity.DataId, out DataItem model))
            {
                // 忽略
                if (entity.IsIgnored == "忽略")
                {
                    ExtendMethodService.RefreshMapElement(model, MapRefreshFirstType.Check, MapRefreshSecondType.VerifyStyle, new PropertyItem[] { new PropertyItem("", "", "0") });
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeStyle(model);
                }
                else
                {
                    ExtendMethodService.RefreshMapElement(model, MapRefreshFirstType.Check, MapRefreshSecondType.VerifyStyle,
                        new PropertyItem[] { new PropertyItem("", "", ((int)GetSeverityByCaption(entity.Severity) + 1).ToString()) });
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeStyle(model);
                }
            }
        }

        /// <summary>
        /// 根据唯一标识查找节点
        /// </summary>
        /// <param name="dataId"></param>
        /// <returns></returns>
        public ValidationResultEntity FindNodeBy(string dataId)
        {
            foreach (var item in dataSource)
            {
                if (item.DataId == dataId)
                {
                    return item;
                }

                var searchItem = RecursiveFindNodeBy(item, dataId);
                if (searchItem != null)
                {
                    return searchItem;
                }
            }

            return null;
        }

        /// <summary>
        /// 查找符合条件的节点
        /// </summary>
        /// <param name="match"></param>
        /// <returns></returns>
        public List<ValidationResultEntity> FindNodes(Predicate<ValidationResultEntity> match)
        {
            var items = new List<ValidationResultEntity>();
            foreach (var item in dataSource)
            {
                if (match(item))
                {
                    items.Add(item);
                    continue;
                }

                var searchItem = RecursiveFindNodes(item, match);
                if (searchItem != null)
                {
                    items.AddRange(searchItem);
                }
            }

            return items;
        }

        /// <summary>
        /// Same rule as FindNodes, applied to the children of one row; always returns a list, empty
        /// when nothing matches.
        /// </summary>
        private List<ValidationResultEntity> RecursiveFindNodes(ValidationResultEntity parent, Predicate<ValidationResultEntity> match)
        {
            var items = new List<ValidationResultEntity>();
            foreach (var item in parent.Children)
            {
                if (match(item))
                {
                    items.Add(item);
                    continue;
                }

                var child = RecursiveFindNodes(item, match);
                if (child.Count > 0)
                {
                    items.AddRange(child);
                }
            }

            return items;
        }

        /// <summary>
        /// 根据唯一标识查找（takes O（n），performance is poor）
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="dataId"></param>
        /// <returns></returns>
        private ValidationResultEntity RecursiveFindNodeBy(ValidationResultEntity parent, string dataId)
        {
            foreach (var item in parent.Children)
            {
                if (item.DataId == dataId)
                {
                    return item;
                }

                var finItem = RecursiveFindNodeBy(item, dataId);
                if (finItem != null)
                {
                    return finItem;
                }
            }

            return null;
        }

        /// <summary>
        /// 将校验结果实体
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private ValidationResultEntity ConvertTo(ValidationResult result, string pid)
        {
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, result.Element, out DataItem model))
            {
                return new ValidationResultEntity()
                {
                    Id = model.Id + result.RuleId, // 根据校验规则区分相同的块
                    Pid = pid,
                    DataId = model.Id,
                    Element = GetCaption(model),
                    Kind = model.SchemaId,
                    Severity = GetCaptionOfSeverity(result.Severity),
                    Abbreviation = result.Abbreviation,
                    Message = result.ChineseMessage,
                    IsIgnored = result.IsIgnored ? "忽略" : "未忽略"
                };
            }

            return null;
        }

        /// <summary>
        /// Component items show their relation node caption; all other items show their own node
        /// caption.
        /// </summary>
        private string GetCaption(DataItem model)
        {
            if (model.GetDataType() == EnumDataType.Component)
            {
                return model.GetRelationNodeCaption();
            }

            return model.GetCaptionOfNode();
        }

        /// <summary>
        /// 根据校验种类获取显示标题
        /// </summary>
        /// <param name="kind"></param>
        /// <returns></returns>
        private string GetCaptionOfSeverity(SeverityKind kind)
        {
            switch (kind)
            {
                case SeverityKind.Debug:
                    return "调试";

                case SeverityKind.Fatal:
                    return "致命";

                case SeverityKind.Error:
                    return "错误";

                case SeverityKind.Warning:
                    return "警告";

                default:
                    return "信息";
            }
        }

        /// <summary>
        /// 获取校验严重性类型
        /// </summary>
        /// <param name="kind"></param>
        /// <returns></returns>
        private SeverityKind GetSeverityByCaption(string kind)
        {
            switch (kind)
            {
                case "调试":
                    return SeverityKind.Debug;

                case "致命":
                    return SeverityKind.Fatal;

                case "错误":
                    return SeverityKind.Error;

                case "警告":
                    return SeverityKind.Warning;

                default:
                    return SeverityKind.Information;
            }
        }

        /// <summary>
        /// 尝试获取父节点数据
        /// </summary>
        /// <param name="abbreviation"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        private bool TryGetParent(string abbreviation, out ValidationResultEntity parent)
        {
            string rootId = string.Empty;
            string rootTitle = string.Empty;

            if (abbreviation.StartsWith("UCOR"))
            {
                rootId = umlRootId;
                rootTitle = "UML 检查规则";
            }
            else if (abbreviation.StartsWith("ACOR"))
            {
                rootId = uafRootId;
                rootTitle = "UAF 检查规则";
            }
            else
            {
                rootId = sysmlRootId;
                rootTitle = "SysML 检查规则";
            }

            parent = dataSource.FirstOrDefault(o => o.Id == rootId);
            if (parent == null)
            {
                // New folders get DataId "root", the marker that selection, deletion, pruning and
                // saving use to tell folders from element rows.
                parent = new ValidationResultEntity()
                {
                    Id = rootId,
                    Pid = string.Empty,
                    DataId = "root",
                    Element = rootTitle,
                    Kind = CustomizationExtend.ToSchemaId("Package", SchemaOrigin.Gw),
                };

                dataSource.Add(parent);
            }

            return true;
        }

        /// <summary>
        /// Counts the descendants of every top-level row by severity text; the top-level rows
        /// themselves are not counted. Example: 2 fatal and 3 warning rows give "2 F,3 W", and no
        /// rows give an empty string.
        /// </summary>
        private string GetErrorResult()
        {
            int fatal = 0;
            int error = 0;
            int warning = 0;
            int info = 0;
            int debug = 0;

            Action<ValidationResultEntity> recursiveCalc = null;
            recursiveCalc = curEntity =>
            {
                foreach (var smallEntity in curEntity.Children)
                {
                    if (smallEntity.Severity == "致命")
                    {
                        fatal++;
                    }
                    else if (smallEntity.Severity == "错误")
                    {
                        error++;
                    }
                    else if (smallEntity.Severity == "警告")
                    {
                        warning++;
                    }
                    else if (smallEntity.Severity == "信息")
                    {
                        info++;
                    }
                    else if (smallEntity.Severity == "调试")
                    {
                        debug++;
                    }

                    // Recursion goes on below every child, so nested rows at any depth are
                    // counted.
                    recursiveCalc(smallEntity);
                }
            };

            if (dataSource?.Count > 0)
            {
                foreach (var item in dataSource)
                {
                    recursiveCalc(item);
                }
            }

            string result = string.Empty;
            if (fatal > 0)
            {
                result += $"{fatal} F,";
            }

            if (error > 0)
            {
                result += $"{error} E,";
            }

            if (warning > 0)
            {
                result += $"{warning} W,";
            }

            if (info > 0)
            {
                result += $"{info} I,";
            }

            if (debug > 0)
            {
                result += $"{debug} D,";
            }

            // Each part ends with a comma; trimming removes only the final one.
            return result.TrimEnd(',');
        }
    }
}
