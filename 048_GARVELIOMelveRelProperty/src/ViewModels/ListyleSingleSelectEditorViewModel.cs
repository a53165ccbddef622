/*
 * Builds the candidate list for a single-choice property editor and filters it by search text.
 * InitData stores the model item, property key and schema control, then loads candidates. For the
 * key "signature" it gathers Signal and Operation items from the current work; for other keys it
 * asks the data-access service for fill data for the control. Each candidate becomes an
 * MTreeNodeEntity named by its caption and path and is kept in a private full list. The bound
 * ListDataSource shows a leading "未指明" entry plus the candidates, and setting SearchText rebuilds
 * it from the full list, so InitData must run first for a search to find anything.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using DynamicData;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Language;

namespace GARVELIO.MelveRel.Property.ViewModels
{
    public class ListyleSingleSelectEditorViewModel : ViewModelBase
    {
        private DataItem MainData;
        private string name = string.Empty;
        private global::MelveRel.AppFrame.Interface.SchemaControl schemaControl;

        private string CurrentValue = string.Empty;

        /// <summary>
        /// Full, unfiltered candidate list, replaced by InitListBoxData and read by
        /// ApplySearchText, which filters it into ListDataSource without modifying it.
        /// </summary>
        List<MTreeNodeEntity> lstDataSource = new List<MTreeNodeEntity>();

        /// <summary>
        /// 数据源
        /// </summary>
        private ObservableCollection<MTreeNodeEntity> _listDataSource;
        public ObservableCollection<MTreeNodeEntity> ListDataSource
        {
            get { return _listDataSource; }
            set
            {
                this.RaiseAndSetIfChanged(ref _listDataSource, value, nameof(ListDataSource));
            }
        }

        private string _SearchText;
        /// <summary>
        /// 搜索框  输入条件
        /// </summary>
        public string SearchText
        {
            get => _SearchText;
            set
            {
                _SearchText = value;
                ApplySearchText();
            }
        }

        private MTreeNodeEntity _selectedEntity;
        /// <summary>
        /// Plain storage with no change notification, unlike the other bound properties here.
        /// </summary>
        public MTreeNodeEntity SelectedEntity
        {
            get => _selectedEntity;
            set => _selectedEntity = value;
        }

        public ListyleSingleSelectEditorViewModel() : base()
        {
            // Created here so InitControlData and ApplySearchText can add to it without a null
            // check on first use.
            _listDataSource = new ObservableCollection<MTreeNodeEntity>();
        }

        /// <summary>
        /// 设置当前的属性值
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="key"></param>
        /// <param name="control"></param>
        public void InitData(DataItem dataItem, string key, global::MelveRel.AppFrame.Interface.SchemaControl control)
        {
            MainData = dataItem;
            name = key;
            schemaControl = control;
            InitControlData();
        }


        /// <summary>
        /// 列表数据从数据库获取填充数据
        /// </summary>
        private void InitControlData()
        {
            var items = InitListBoxData();
            // The "unspecified" entry, with an empty DataId, always sits first, ahead of any
            // loaded candidates, so it is there even when nothing loads.
            ListDataSource.Add(new MTreeNodeEntity() { Name = "未指明", DataId = "", KindID = "unspecified", State = 0 });
            if (items?.Count > 0)
            {
                ListDataSource.AddRange(items);
            }
        }

        private string _CurrentToolTip = string.Empty;
        public string CurrentToolTip
        {
            get => _CurrentToolTip;
            set => this.RaiseAndSetIfChanged(ref _CurrentToolTip, value);
        }

        private string _SchemaNameAs;
        public string SchemaNameAs
        {
            get => _SchemaNameAs;
            set => this.RaiseAndSetIfChanged(ref _SchemaNameAs, value);
        }

        private List<MTreeNodeEntity> InitListBoxData()
        {
            // Replaced on each load, so a later search filters only the candidates from the latest
            // InitData call.
            lstDataSource = new List<MTreeNodeEntity>();
            if (ExtendMethodService.TryGetDataProperty(MainData, name, out global::MelveRel.AppFrame.Interface.DataProperty prop))
            {
                CurrentValue = prop.Value;
            }
            // Only the "signature" key takes candidates from the work's Signal and Operation
            // items; every other key uses the control's fill data.
            if (name == "signature")
            {
                string opertype = string.Empty;
                DataItem lldata = GetTargetLifeLine(MainData);
                if (lldata != null && (ExtendMethodService.TryGetDataProperty(lldata, "represents", out global::MelveRel.AppFrame.Interface.DataProperty prop2)) && SingleApp.Instance().CurrentWork.TryGetDataItem(prop2.Value, out DataItem lifelinedata) && ExtendMethodService.TryGetDataProperty(lifelinedata, "type", out global::MelveRel.AppFrame.Interface.DataProperty type))
                {
                    opertype = type.Value;
                }
                if (SingleApp.Instance().CurrentWork.TryGetDataItemsBySchemas(new string[] {
                 "Signal".ToSchemaId(),
                 "Operation".ToSchemaId()
                }, out List<DataItem> items, false))
                {
                    foreach (var p in items)
                    {
                        // Items whose schema derives from Operation are kept only when their
                        // OwnerId equals opertype; all other items pass this check.
                        if (p.SchemaId.IsGeneralizationFrom("Operation".ToSchemaId(), false, false) && p.OwnerId != opertype)
                            continue;

                        // This caption-and-path text is the Name that ApplySearchText matches
                        // against.
                        var captionAndPathName = CommonMethod.GetNodeCaptionAndPath(p.Id);

                        // Id is a fresh GUID on every load, so only DataId ties an entry back to
                        // its model item.
                        lstDataSource.Add(new MTreeNodeEntity() { Id = Guid.NewGuid().ToString(), DataId = p.Id, KindID = p.SchemaId, Name = captionAndPathName });
                    }
                }
            }
            else
            {
                // If the service cannot be obtained, no candidates are added and the list shows
                // only the "unspecified" entry.
                if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var instance))
                {
                    IEnumerable<DataItem> lstdata = instance.GetFillDataOfPropertyControl(MainData, schemaControl);
                    {
                        foreach (var data in lstdata)
                        {
                            var captionAndPathName = CommonMethod.GetNodeCaptionAndPath(data.Id);

                            lstDataSource.Add(new MTreeNodeEntity() { Id = Guid.NewGuid().ToString(), DataId = data.Id, KindID = data.SchemaId, Name = captionAndPathName });
                        }
                    }
                }

            }

            return lstDataSource;
        }

        /// <summary>
        /// 根据搜索条件过滤数据源
        /// </summary>
        private void ApplySearchText()
        {
            //根据搜索框内容，查找列表中人包含的建模元素

            List<MTreeNodeEntity> lstRightdata = new List<MTreeNodeEntity>();
            if (!String.IsNullOrEmpty(_SearchText))
            {
                // The match is case-sensitive and ordinal. An empty or null search keeps every
                // candidate.
                lstRightdata = lstDataSource.Where(o => o.Name.Contains(_SearchText)).ToList();
            }
            else
            {
                lstRightdata = lstDataSource.ToList();
            }

            // ListDataSource has a public setter, so it may have been set to null since
            // construction.
            if (ListDataSource == null)
            {
                ListDataSource = new ObservableCollection<MTreeNodeEntity>();
            }

            //填充所有包含的数据源
            ListDataSource.Clear();
            // The "unspecified" entry is added again after Clear, so filtering never hides it; for
            // example, a search matching nothing leaves just this one entry.
            ListDataSource.Add(new MTreeNodeEntity() { Name = "未指明", DataId = "", KindID = "unspecified", State = 0 });
            ListDataSource.AddRange(lstRightdata);
        }

        DataItem GetTargetLifeLine(DataItem dataItem)
        {
            return null;
        }
    }
}
