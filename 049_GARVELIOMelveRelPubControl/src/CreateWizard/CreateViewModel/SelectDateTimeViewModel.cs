/*
 * Backs a dialog that picks an existing dated entry on a timeline in the current project, or
 * creates a new one. The constructor fills three lists: timelines and stored date entries from the
 * project, and a fixed set of display formats. Choosing a format or a calendar day selects a
 * stored entry or appends an unsaved placeholder flagged for creation. InitControlData then points
 * the dialog at a given entry id. Reading DateTimeDataId commits the choice, and the selection
 * setters share the id fields and IsCreateNewData, so the order of assignments matters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia.Controls;
using ReactiveUI;
using GARVELIO.MelveRel.CommonClass;
using ViewModelBase = GARVELIO.MelveRel.Interface.ViewModelBase;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.PubControl.CreateWizard.CreateViewModel
{
    public class SelectDateTimeViewModel : ViewModelBase
    {
        /// <summary>
        /// Format code copied from the selected format item; GetDateTimeFormate switches on it to
        /// pick the output pattern.
        /// </summary>
        private string SelectDateFormat = string.Empty;
        /// <summary>
        /// Id of the chosen timeline; GetISODateTimeId creates new entries under it, and
        /// ConditionVerification refuses to continue while it is null or empty.
        /// </summary>
        public string? SelectTimeLineId = string.Empty;
        /// <summary>
        /// Id of the selected date entry, returned by DateTimeDataId when nothing is flagged for
        /// creation; it can be a Guid that exists only in the local list.
        /// </summary>
        private string SelectISO8601DateId = string.Empty;
        /// <summary>
        /// True while the selected date entry exists only in the lists and must be created on the
        /// next read of DateTimeDataId.
        /// </summary>
        private bool IsCreateNewData = false;
        /// <summary>
        /// Last id handed out by DateTimeDataId, seeded by InitControlData; it is returned
        /// unchanged whenever the timeline check fails.
        /// </summary>
        private string _DateTimeDataId = null!;
        public string DateTimeDataId
        {
            get { return GetISODateTimeId(); }
        }

        /// <summary>
        /// The latest combined date and time as DateTime.ToString() text, or the current time on
        /// the first format selection; GetDateTimeFormate reparses it when an entry is created.
        /// </summary>
        private string newDateDataValue = string.Empty;

        /// <summary>
        /// Owner context set by InitControlData; when it is null, new timelines are created under
        /// the project root key.
        /// </summary>
        public DataItem? MainData = null;
        /// <summary>
        /// 时间线列表数据
        /// </summary>
        private ObservableCollection<CustomItem> _TimeLineDataSource = new ObservableCollection<CustomItem>();
        /// <summary>
        /// 选择的时间线数据
        /// </summary>
        private CustomItem _SelectedTimeLineEntity = null!;

        /// <summary>
        /// 日期时间数据集
        /// </summary>
        private ObservableCollection<CustomItem> _ISO8601DateTimeDataSource = new ObservableCollection<CustomItem>();
        /// <summary>
        /// 选择的数据源数据
        /// </summary>
        private CustomItem _SelectedISO8601TimeEntity = null!;

        /// <summary>
        /// 日期格式数据集
        /// </summary>
        private ObservableCollection<CustomItem> _DateFormatDataSource = new ObservableCollection<CustomItem>();
        /// <summary>
        /// 选择的日期格式数据
        /// </summary>
        private CustomItem _SelectedDateFormatEntity = null!;

        private System.DateTime _CalendarSelectDate;
        /// <summary>
        /// The time parts are kept as picker text and parsed with int.TryParse wherever they are
        /// used, so text that does not parse counts as 0.
        /// </summary>
        private string _HourNum = string.Empty;
        private string _MinuteNum = string.Empty;
        private string _SecondNum = string.Empty;

        /// <summary>
        /// Backing lists for the three collections; each change rebuilds a new ObservableCollection
        /// from its list and assigns it, so bindings receive a whole new collection.
        /// </summary>
        private List<CustomItem> TimeLineCustomEntitys = new List<CustomItem>();
        private List<CustomItem> ISO8601TimeCustomEntitys = new List<CustomItem>();
        private List<CustomItem> DateFormatCustomEntitys = new List<CustomItem>();

        /// <summary>
        /// The lists are filled before the commands and the clock values. InitComBox_SetDate must
        /// run before InitComBox_DateFormat, because selecting the default format appends a
        /// placeholder that a later SetDate call would discard. Setting the hour, minute and second
        /// here only refreshes TimeFormatStr; CalendarSelectDate keeps its default.
        /// </summary>
        public SelectDateTimeViewModel()
        {
            InitComBoxData();
            InitCommand();

            DateTime NowDateTime = DateTime.Now;
            HourNum = NowDateTime.Hour.ToString();
            MinuteNum = NowDateTime.Minute.ToString();
            SecondNum = NowDateTime.Second.ToString();
        }

        ///<summary>
        ///创建时间线command
        ///</summary>
        public ReactiveCommand<Unit, Unit> CreateTimeLineCommand { get; set; } = null!;

        ///<summary>
        ///昨天command
        ///</summary>
        public ReactiveCommand<Unit, Unit> YesterdayCommand { get; set; } = null!;

        ///<summary>
        ///今天command
        ///</summary>
        public ReactiveCommand<Unit, Unit> TodayCommand { get; set; } = null!;

        ///<summary>
        ///明天command
        ///</summary>
        public ReactiveCommand<Unit, Unit> TomorrowCommand { get; set; } = null!;

        /// <summary>
        /// 时间线列表数据
        /// </summary>
        public ObservableCollection<CustomItem> TimeLineDataSource
        {
            get => _TimeLineDataSource;
            set
            {
                this.RaiseAndSetIfChanged(ref _TimeLineDataSource, value);
            }
        }

        /// <summary>
        /// 选择的时间线数据
        /// </summary>
        public CustomItem SelectedTimeLineEntity
        {
            get => _SelectedTimeLineEntity;
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectedTimeLineEntity, value);
                // A null selection leaves SelectTimeLineId at its previous value.
                if ( value != null )
                {
                    SelectTimeLineId = _SelectedTimeLineEntity.Value;
                }
            }
        }

        /// <summary>
        /// 日期时间数据集
        /// </summary>
        public ObservableCollection<CustomItem> ISO8601DateTimeDataSource
        {
            get => _ISO8601DateTimeDataSource;
            set
            {
                this.RaiseAndSetIfChanged(ref _ISO8601DateTimeDataSource, value);
            }
        }

        /// <summary>
        /// 选择的数据源数据
        /// </summary>
        public CustomItem SelectedISO8601TimeEntity
        {
            get => _SelectedISO8601TimeEntity;
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectedISO8601TimeEntity, value);
                // Any assignment, even null, clears the creation flag, so code that selects a
                // placeholder must set IsCreateNewData afterwards, as the format setter and
                // DateValueChanged do.
                IsCreateNewData = false;
                if ( value != null )
                {
                    SelectISO8601DateId = _SelectedISO8601TimeEntity.Value;
                }
            }
        }

        /// <summary>
        /// 日期格式数据集
        /// </summary>
        public ObservableCollection<CustomItem> DateFormatDataSource
        {
            get => _DateFormatDataSource;
            set
            {
                this.RaiseAndSetIfChanged(ref _DateFormatDataSource, value);
            }
        }

        /// <summary>
        /// 选择的日期格式数据
        /// </summary>
        public CustomItem SelectedDateFormatEntity
        {
            get => _SelectedDateFormatEntity;
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectedDateFormatEntity, value);
                if ( value != null )
                {
                    // Each format choice appends a new placeholder with a fresh Guid, dated from
                    // newDateDataValue (the current time if no day was picked yet), selects it and
                    // flags it; earlier placeholders stay in the list. Example: the item with code
                    // "6" shows a four-digit year, a dash and a two-digit month.
                    SelectDateFormat = _SelectedDateFormatEntity.Value;
                    string dateValueGuid = Guid.NewGuid().ToString();
                    if ( string.IsNullOrEmpty(newDateDataValue) )
                    {
                        newDateDataValue = DateTime.Now.ToString();
                    }
                    string dateValue = GetDateTimeFormate(newDateDataValue);
                    var tempItem = new CustomItem
                    {
                        Text = dateValue,
                        Value = dateValueGuid
                    };

                    ISO8601TimeCustomEntitys.Add(tempItem);
                    ISO8601DateTimeDataSource = new ObservableCollection<CustomItem>(ISO8601TimeCustomEntitys);
                    SelectedISO8601TimeEntity = tempItem;
                    // Set after the selection above, because the entity setter clears the flag.
                    IsCreateNewData = true;
                }
            }
        }

        public System.DateTime CalendarSelectDate
        {
            get => _CalendarSelectDate;
            set
            {
                this.RaiseAndSetIfChanged(ref _CalendarSelectDate, value);
                // Runs on every assignment, including the quick-day buttons and SetSelectDateTime,
                // and recomputes the chosen entry from the day plus the current time fields.
                this.DateValueChanged(value);
            }
        }

        public string HourNum
        {
            get => _HourNum;
            set
            {
                this.RaiseAndSetIfChanged(ref _HourNum, value);
                // A time change only rebuilds TimeFormatStr; the selected entry is recomputed on
                // the next CalendarSelectDate assignment.
                this.NumPickerOnValueChanged();
            }
        }

        public string MinuteNum
        {
            get => _MinuteNum;
            set
            {
                this.RaiseAndSetIfChanged(ref _MinuteNum, value);
                this.NumPickerOnValueChanged();
            }
        }

        public string SecondNum
        {
            get => _SecondNum;
            set
            {
                this.RaiseAndSetIfChanged(ref _SecondNum, value);
                this.NumPickerOnValueChanged();
            }
        }

        /// <summary>
        /// Plain auto property, so updates to it raise no change notification.
        /// </summary>
        public string TimeFormatStr { get; set; } = string.Empty;

        #region 初始化

        /// <summary>
        /// Call after construction with the entry id to preselect. SetSelectDateTime restores that
        /// entry, or assigns a new Guid when the id is not found in the project.
        /// </summary>
        public void InitControlData(DataItem? mainData, string dateTimeId)
        {
            MainData = mainData;
            _DateTimeDataId = dateTimeId;
            SetSelectDateTime(dateTimeId);
        }

        private void InitComBoxData()
        {
            this.InitComBox_TimeLine();
            this.InitComBox_SetDate();
            this.InitComBox_DateFormat();
        }

        private void InitCommand()
        {
            this.CreateTimeLineCommand = ReactiveCommand.Create(this.Btn_CreateTimeLine_Click);
            this.YesterdayCommand = ReactiveCommand.Create(this.YesterdayBtnClick);
            this.TodayCommand = ReactiveCommand.Create(this.TodayBtnClick);
            this.TomorrowCommand = ReactiveCommand.Create(this.TomorrowBtnClick);
        }

        /// <summary>
        /// 初始时间线列表
        /// </summary>
        public void InitComBox_TimeLine()
        {
            // Public, and each call discards the previous list and reselects the first timeline,
            // if there is one.
            TimeLineCustomEntitys = new List<CustomItem>();

            if ( DataExtends.TryGetDataItemsBySchemas(SingleApp.Instance().CurrentWork,
                    [CustomizationExtend.ToSchemaId("TimeLine")], out var nodeDataList) )
            {
                foreach ( var nodeData in nodeDataList )
                {
                    // Text is the node's Value and Value is its node id, which the selection
                    // setter copies into SelectTimeLineId.
                    TimeLineCustomEntitys.Add(new CustomItem
                    {
                        Text = nodeData.Value,
                        Value = nodeData.Id
                    });
                }
            }

            TimeLineDataSource = new ObservableCollection<CustomItem>(TimeLineCustomEntitys);
            // With no timelines nothing is selected and SelectTimeLineId stays empty, so
            // ConditionVerification blocks DateTimeDataId.
            if ( TimeLineCustomEntitys.Count > 0 )
            {
                SelectedTimeLineEntity = TimeLineCustomEntitys.First();
            }
        }

        /// <summary>
        /// 初始时间数据集合
        /// </summary>
        private void InitComBox_SetDate()
        {
            ISO8601TimeCustomEntitys = new List<CustomItem>();

            if ( DataExtends.TryGetDataItemsBySchemas(SingleApp.Instance().CurrentWork,
                    [CustomizationExtend.ToSchemaId("ISO8601DateTime")], out var nodeDataList) )
            {
                foreach ( var nodeData in nodeDataList )
                {
                    // Nodes without a "value" property are skipped; Text shows that stored text
                    // and Value holds the node id.
                    if ( nodeData.TryGetDataProperty("value", out var dataProperty) )
                    {
                        ISO8601TimeCustomEntitys.Add(new CustomItem
                        {
                            Text = dataProperty.Value,
                            Value = nodeData.Id
                        });
                    }
                }
            }

            ISO8601DateTimeDataSource = new ObservableCollection<CustomItem>(ISO8601TimeCustomEntitys);
            if ( ISO8601TimeCustomEntitys.Count > 0 )
            {
                // Selecting the first entry clears IsCreateNewData; the format step that follows
                // sets it again.
                SelectedISO8601TimeEntity = ISO8601TimeCustomEntitys.First();
            }
        }

        /// <summary>
        /// 初始日期格式数据集合
        /// </summary>
        private void InitComBox_DateFormat()
        {
            // Value is the code GetDateTimeFormate switches on, and DateValueChanged also passes
            // Text directly to ToString as a format pattern.
            DateFormatCustomEntitys = new List<CustomItem>
            {
                new ()
                {
                    Text = "yyyy",
                    Value = "4"
                },
                new ()
                {
                    Text = "yyyy-MM",
                    Value = "6"
                },
                new ()
                {
                    Text = "yyyy-MM-dd",
                    Value = "8"
                },
                new ()
                {
                    Text = "yyyy-MM-dd HH:mm",
                    Value = "12"
                },
                new ()
                {
                    Text = "yyyy-MM-dd HH:mm:ss",
                    Value = "14"
                }
            };

            DateFormatDataSource = new ObservableCollection<CustomItem>(DateFormatCustomEntitys);
            // Index 2 makes yyyy-MM-dd the default, and its setter appends the first placeholder,
            // dated now.
            SelectedDateFormatEntity = DateFormatCustomEntitys[2];
        }

        #endregion

        #region Command

        /// <summary>
        /// 创建时间线
        /// </summary>
        private void Btn_CreateTimeLine_Click()
        {
            // A new timeline goes under the owner of MainData, or under the project root key when
            // no MainData was given.
            string ownerId = MainData == null ? SingleApp.Instance().CurrentWork.ProjectMode.Key : MainData.OwnerId;
            var dataItem = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork,
                CustomizationExtend.ToSchemaId("TimeLine"), ownerId);
            if ( dataItem != null )
            {
                // GetIncrementName picks a name based on the schema caption that no sibling of the
                // same schema already uses.
                dataItem.Value = GetIncrementName(dataItem);

                // Added under the owner's package when one is found, otherwise directly under the
                // owner id.
                if ( DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, ownerId, out var pakObj) )
                {
                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, pakObj.Id, dataItem);
                }
                else
                {
                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, ownerId, dataItem);
                }

                ProductTreeServiceProxyer.Instance().AddTreeNode(dataItem, TreeOperate.AddTree);

                var tempItem = new CustomItem
                {
                    Text = dataItem.Value,
                    Value = dataItem.Id
                };
                // Appended and then selected, so the combo box shows it and SelectTimeLineId
                // points at it.
                TimeLineCustomEntitys.Add(tempItem);
                TimeLineDataSource = new ObservableCollection<CustomItem>(TimeLineCustomEntitys);

                SelectedTimeLineEntity = tempItem;
                SelectTimeLineId = dataItem.Id;
            }
        }

        /// <summary>
        /// Returns an empty string when the schema asks for an empty initial name. Otherwise the
        /// base name is specifiedName, or the customization caption, or, for a custom diagram, the
        /// parent's Value or else the diagram caption. If none of these applies, the base stays
        /// empty.
        /// </summary>
        private string GetIncrementName(DataItem dataItem, string specifiedName = "")
        {
            if ( NameCheckService.Instance().IsEmptyInitialName(dataItem.SchemaId) )
            {
                return string.Empty;
            }

            string itemName = specifiedName;
            if ( string.IsNullOrEmpty(specifiedName) )
            {
                if ( CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, dataItem.SchemaId,
                        out var customizationItem) )
                {
                    itemName = customizationItem.Caption;
                }
                else if ( MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, dataItem.SchemaId,
                             out var metaDiagram) )
                {
                    if ( DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.OwnerId,
                            out var parent) )
                    {
                        itemName = parent.Value;
                    }
                    else
                    {
                        itemName = metaDiagram.Caption;
                    }
                }
            }

            string ownerId = dataItem.OwnerId;
            if ( DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ownerId, out var owner) )
            {
                int num = 0;
                string strName = "";
                if ( DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, ownerId,
                        out var childDataItems) )
                {
                    strName = itemName ?? "";
                    // Appends an increasing counter until no sibling of the same schema has the
                    // name. Example: base "TimeLine" with siblings "TimeLine" and "TimeLine1"
                    // tries "TimeLine1", then yields "TimeLine2".
                    for ( ;
                         childDataItems.Exists(o => o.Value == strName && o.SchemaId == dataItem.SchemaId);
                         strName = $"{itemName}{++num}" )
                    {
                    }

                    if ( num == 0 )
                    {
                        // A name that needed no suffix is kept whole, for example "Line10" stays
                        // "Line10".
                        return strName;
                    }

                    return strName;
                }

                // The owner exists but the child lookup failed, so the base name is used without a
                // suffix.
                return itemName ?? "";
            }

            // The owner cannot be found, so the item keeps the Value it was created with.
            return dataItem.Value;
        }

        private void YesterdayBtnClick()
        {
            // Each quick-day button sets midnight of its day; DateValueChanged then adds the
            // picked time.
            System.DateTime DateTemp = DateTime.Today.AddDays(-1);
            CalendarSelectDate = DateTemp;
        }

        private void TodayBtnClick()
        {
            System.DateTime DateTemp = DateTime.Today;
            CalendarSelectDate = DateTemp;
        }

        private void TomorrowBtnClick()
        {
            System.DateTime DateTemp = DateTime.Today.AddDays(1);
            CalendarSelectDate = DateTemp;
        }

        #endregion

        /// <summary>
        /// Adds the picked time to the day and stores the result in newDateDataValue. It then
        /// selects a stored entry whose "value" matches that day, or appends a placeholder
        /// formatted with the selected pattern. Example: midnight plus HourNum "9", MinuteNum "5"
        /// and SecondNum "x" gives 09:05:00, because the bad seconds parse as 0.
        /// </summary>
        private void DateValueChanged(System.DateTime newValue)
        {
            int.TryParse(HourNum, out var hourNum);
            int.TryParse(MinuteNum, out var minuteNum);
            int.TryParse(SecondNum, out var secondNum);

            var selectDateValue = newValue.AddHours(hourNum)
                .AddMinutes(minuteNum)
                .AddSeconds(secondNum);
            newDateDataValue = selectDateValue.ToString();
            // IsExistDateData compares only the yyyy-MM-dd form, so a stored entry written with
            // another format, such as yyyy-MM-dd HH:mm, does not match.
            bool existData = IsExistDateData(selectDateValue.ToString(), out DataItem? existDateData);
            if ( existDateData != null )
            {
                var dateItemENtity = ISO8601TimeCustomEntitys.Find(o => o.Value == existDateData.Value);
                if ( dateItemENtity != null )
                {
                    SelectedISO8601TimeEntity = dateItemENtity;
                }

                SelectISO8601DateId = existDateData.Id;
            }

            // Value holds a node id or a Guid; an existing entry is looked up by its node id,
            // otherwise a new placeholder item is usually added on the calendar change.
            var dateItemEntity = ISO8601TimeCustomEntitys.Find(x => x.Value == (existDateData?.Id ?? newDateDataValue));
            if ( dateItemEntity == null )
            {
                // The format item's Text is the ToString pattern, so yyyy-MM-dd HH:mm shows the
                // hours and minutes of the combined value.
                string dateShowValue = selectDateValue.ToString(SelectedDateFormatEntity.Text);
                dateItemEntity = new CustomItem
                {
                    Text = dateShowValue,
                    Value = existDateData?.Id ?? Guid.NewGuid().ToString()
                };
                ISO8601TimeCustomEntitys.Add(dateItemEntity);
                ISO8601DateTimeDataSource = new ObservableCollection<CustomItem>(ISO8601TimeCustomEntitys);
            }

            SelectedISO8601TimeEntity = dateItemEntity;
            // Flagged for creation only when no stored entry matched; this is set last because the
            // selection above clears the flag.
            IsCreateNewData = existData == false;
        }

        private void NumPickerOnValueChanged()
        {
            int.TryParse(HourNum, out var hourNum);
            int.TryParse(MinuteNum, out var minuteNum);
            int.TryParse(SecondNum, out var secondNum);
            // No zero padding is applied: hour 9, minute 5 and second 0 give "9:5:0".
            TimeFormatStr = $"{hourNum}:{minuteNum}:{secondNum}";
        }

        /// <summary>
        /// For a known id, selects its entry and restores the time fields and the day from its
        /// stored value. The time fields are set before the day because the day setter reads them.
        /// </summary>
        private void SetSelectDateTime(string dataId)
        {
            if ( DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataId, out var dataItem) )
            {
                var dateItemEntity = ISO8601TimeCustomEntitys.Find(o => o.Value == dataId);
                if ( dateItemEntity != null )
                {
                    SelectedISO8601TimeEntity = dateItemEntity;
                }

                if ( dataItem.TryGetDataProperty("value", out var dataProperty) )
                {
                    if ( DateTime.TryParse(dataProperty.Value, out var dt) )
                    {
                        HourNum = dt.Hour.ToString();
                        MinuteNum = dt.Minute.ToString();
                        SecondNum = dt.Second.ToString();
                        CalendarSelectDate = dt.Date;
                    }

                    // Cleared after the calendar assignment, which may have flagged a placeholder,
                    // so the known entry is reused; this happens even if the stored text did not
                    // parse.
                    IsCreateNewData = false;
                    SelectISO8601DateId = dataId;
                }
            }
            else
            {
                // An unknown id gets a new Guid as the selected id, and IsCreateNewData keeps
                // whatever value it had before.
                string dateTimeId = Guid.NewGuid().ToString();
                SelectISO8601DateId = dateTimeId;
            }
        }

        /// <summary>
        /// Reparses the text and formats it by the code in SelectDateFormat; unknown codes fall
        /// back to yyyy-MM-dd. Text that does not parse, or an empty code, gives an empty string.
        /// </summary>
        private string GetDateTimeFormate(string dateTimeData)
        {
            string dateTime = string.Empty;
            if ( DateTime.TryParse(dateTimeData, out var LocationDate) )
            {
                if ( !string.IsNullOrEmpty(SelectDateFormat) )
                {
                    switch ( SelectDateFormat )
                    {
                        case "4":
                            dateTime = LocationDate.ToString("yyyy");
                            break;
                        case "6":
                            dateTime = LocationDate.ToString("yyyy-MM");
                            break;
                        case "8":
                            dateTime = LocationDate.ToString("yyyy-MM-dd");
                            break;
                        case "12":
                            dateTime = LocationDate.ToString("yyyy-MM-dd HH:mm");
                            break;
                        case "14":
                            dateTime = LocationDate.ToString("yyyy-MM-dd HH:mm:ss");
                            break;
                        default:
                            dateTime = LocationDate.ToString("yyyy-MM-dd");
                            break;
                    }
                }
            }

            return dateTime;
        }

        /// <summary>
        /// Shows a prompt and returns false when no timeline id is set; otherwise it returns true.
        /// </summary>
        private bool ConditionVerification()
        {
            bool returnValue = false;

            if ( string.IsNullOrEmpty(this.SelectTimeLineId) )
            {
                SysMessageBox.Show("请选择时间线！");
                returnValue = false;
            }
            else
            {
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// Every read of DateTimeDataId runs this, so each read can show the timeline prompt, and
        /// the first read while IsCreateNewData is true creates and adds a date entry to the
        /// project and tree.
        /// </summary>
        private string GetISODateTimeId()
        {
            if ( ConditionVerification() )
            {
                // IsCreateNewData is set by the format setter and by DateValueChanged, and cleared
                // by the entity setter, SetSelectDateTime and entry creation, so it reflects
                // whichever of those ran last.
                if ( this.IsCreateNewData )
                {
                    string dateTimeValue = newDateDataValue;
                    string dateTimeFormate = GetDateTimeFormate(dateTimeValue);

                    // The entry is created under the selected timeline, with the format chosen at
                    // the time of this read applied to newDateDataValue.
                    var dataProperty = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork,
                        CustomizationExtend.ToSchemaId("ISO8601DateTime"), SelectTimeLineId)!;

                    if ( dataProperty != null )
                    {
                        string parentId = string.Empty;
                        if ( DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, SelectTimeLineId,
                                out var dataItem) )
                        {
                            parentId = dataItem.Id;
                        }

                        // When the timeline has a package owner the entry is added under it;
                        // otherwise it is added under the project root package.
                        if ( DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, parentId,
                                out var pakObj) )
                        {
                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, pakObj.Id, dataProperty);
                        }
                        else
                        {
                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, SingleApp.Instance().CurrentWork.ProjectMode.Key, dataProperty);
                        }

                        // The formatted text is written to both the "value" property and Value;
                        // InitComBox_SetDate and IsExistDateData read the property.
                        dataProperty.TrySetDataPropertyValue("value", dateTimeFormate);
                        dataProperty.Value = dateTimeFormate;
                        // The new id replaces any placeholder Guid, and clearing the flag makes
                        // later reads return this id instead of creating another entry.
                        this._DateTimeDataId = dataProperty.Id;
                        this.SelectISO8601DateId = dataProperty.Id;
                        this.IsCreateNewData = false;
                        ProductTreeServiceProxyer.Instance().AddTreeNode(dataProperty, TreeOperate.AddTree);
                    }
                }
                else
                {
                    // With no creation pending, the selected entry's id is handed out, and it may
                    // be a Guid that is not stored in the project.
                    _DateTimeDataId = this.SelectISO8601DateId;
                }
            }

            // When the timeline check fails, this is the id from the previous read or from
            // InitControlData.
            return _DateTimeDataId;
        }

        /// <summary>
        /// 判断相关配置数据集是否存在数据
        /// </summary>
        /// <param name="date">被检测时间数据</param>
        /// <param name="existData">被检测数据对象</param>
        /// <returns></returns>
        private bool IsExistDateData(string date, out DataItem? existData)
        {
            existData = null;
            bool existState = false;
            string dateValue = string.Empty;
            if ( DateTime.TryParse(date, out var LocationDate) )
            {
                dateValue = LocationDate.ToString("yyyy-MM-dd");
            }

            if ( DataExtends.TryGetDataItemsBySchemas(SingleApp.Instance().CurrentWork,
                    [CustomizationExtend.ToSchemaId("ISO8601DateTime")], out var nodeDataList) )
            {
                foreach ( var nodeData in nodeDataList )
                {
                    if ( nodeData.TryGetDataProperty("value", out var dataProperty) )
                    {
                        if ( dataProperty.Value.Equals(dateValue) )
                        {
                            existData = nodeData;
                            existState = true;
                            break;
                        }
                    }
                }
            }

            return existState;
        }
    }
}
