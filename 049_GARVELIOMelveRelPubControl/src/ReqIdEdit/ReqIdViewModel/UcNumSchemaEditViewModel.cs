/*
 * Backs an editor for one numbering rule, shown as a single grid row. InitData stores the schema
 * filter, then builds the grid from a serialized rule, and finally fills the element-type combo
 * box. The grid is built only when the owner in DisplaySelectDataId has child items of that
 * schema, so DisplaySelectDataId must be set before InitData. When a cell edit ends,
 * DataGridCellValueChanged copies the edited value from the selected row into NumberingRuleData
 * and raises NumberingRuleChanged only if the value differs. Scheme display texts are translated
 * to and from the NumberingScheme enum on both paths.
 */
using Avalonia.Collections;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MelveRel.AppFrame.Core;
using Newtonsoft.Json.Linq;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core.Extends;

namespace GARVELIO.MelveRel.PubControl.ReqIdEdit.ReqIdViewModel
{
    public class UcNumSchemaEditViewModel : ViewModelBase
    {
        /// <summary>
        /// The rule being edited. CreateDataTable2Grid replaces it, and DataGridCellValueChanged
        /// changes it in place, so listeners always receive this same instance.
        /// </summary>
        public NumberingRule? NumberingRuleData;
        /// <summary>
        /// Receives the changed property's name (Separator, Prefix or NumberingScheme) and the
        /// updated rule.
        /// </summary>
        public Action<string,NumberingRule>? NumberingRuleChanged;
        public Action<string>? ElementTypeChanged;
        public UcNumSchemaEditViewModel()
        {
            this.ModelTypeDataSource = new ObservableCollection<CboItemEntity>();
            
        }
       
        /// <summary>
        /// 数据模型类型
        /// </summary>
        private ObservableCollection<CboItemEntity> _ModelTypeDataSource;
        private ObservableCollection<CboItemEntity> ModelTypeDataSource
        {
            get { return _ModelTypeDataSource; }
            set { this.RaiseAndSetIfChanged(ref  _ModelTypeDataSource, value); }
        }

        private CboItemEntity _SelectedModeType;

        public CboItemEntity SelectedModeType
        {
            get { return _SelectedModeType; }
            set { this.RaiseAndSetIfChanged(ref _SelectedModeType, value); }
        }
        private DataGridCollectionView _NumConfigEntityDataSource;

        public DataGridCollectionView NumConfigEntityDataSource
        {
            get { return _NumConfigEntityDataSource; }
            set { this.RaiseAndSetIfChanged(ref _NumConfigEntityDataSource, value); }
        }
        private NumConfigEntity _SelectedNumConfigEntity;

        public NumConfigEntity SelectedNumConfigEntity
        {
            get { return _SelectedNumConfigEntity; }
            set { this.RaiseAndSetIfChanged(ref _SelectedNumConfigEntity, value); }
        }
        /// <summary>
        /// Read by CreateDataTable2Grid, so InitData assigns it before building the grid.
        /// </summary>
        string? filterSchemaId = string.Empty;
        /// <summary>
        /// Owner whose child items are searched when the grid is built; it must be set before
        /// InitData.
        /// </summary>
        public string DisplaySelectDataId = string.Empty;
        public void InitData(string? ruleData, string? filterSchemaId)
        {
            this.filterSchemaId = filterSchemaId;
            CreateDataTable2Grid(ruleData);
            InitElementType2ComboBoxItems(filterSchemaId);
        }
        /// <summary>
        /// Gives the grid one blank row without touching NumberingRuleData.
        /// </summary>
        public void InitEmptyRuleData() {
            List<NumConfigEntity> configEntityList = new List<NumConfigEntity>() { new NumConfigEntity() };
            NumConfigEntityDataSource = new DataGridCollectionView(configEntityList);
        }
        /// <summary>
        /// colHeader is the grid column's header text and selects which field is compared. An
        /// unmatched header leaves hasChanged false, so no event fires.
        /// </summary>
        public void DataGridCellValueChanged(string colHeader)
        {
            try
            {
                bool hasChanged = false;
                if (SelectedNumConfigEntity!=null)
                {
                    string changeType = string.Empty;
                    switch (colHeader)
                    {
                        case "分隔符":
                            hasChanged = NumberingRuleData.Separator != SelectedNumConfigEntity.Separator;
                            if (hasChanged)
                                NumberingRuleData.Separator = SelectedNumConfigEntity.Separator;
                            changeType = "Separator";
                            break;
                        case "前缀":
                            hasChanged = NumberingRuleData.Prefix != SelectedNumConfigEntity.Prefix;
                            if (hasChanged)
                                NumberingRuleData.Prefix = SelectedNumConfigEntity.Prefix;
                            changeType = "Prefix";
                            break;
                        case "编号方案":
                            // Only the exact text 多层级 maps to Hierarchy; any other value,
                            // including 连续性 or an empty string, becomes NonHierarchy. Example: the
                            // rule is NonHierarchy and the cell reads 多层级, so the rule becomes
                            // Hierarchy and listeners get ("NumberingScheme", rule).
                            NumberingScheme scheme =  SelectedNumConfigEntity.NumberingScheme == "多层级"? NumberingScheme.Hierarchy : NumberingScheme.NonHierarchy;
                            hasChanged = NumberingRuleData.NumberingScheme != scheme;
                            if(hasChanged)
                                NumberingRuleData.NumberingScheme = scheme;
                            changeType = "NumberingScheme";
                            break;
                    }
                    if (hasChanged)
                        NumberingRuleChanged?.Invoke(changeType, NumberingRuleData);
                }
                    
            }
            catch (Exception ex) 
            {
                // Errors are only logged to the console; the caller is not told that the edit
                // failed.
                Console.WriteLine($"DataGridCellValueChanged(string colHeader)异常:" + ex.Message);
            }
        }


        /// <summary>
        /// 初始化元素类型
        /// </summary>
        private void InitElementType2ComboBoxItems(string filterSchemaId)
        {
            // Cleared first, so a lookup that finds nothing leaves an empty list while
            // SelectedModeType keeps its earlier value.
            this.ModelTypeDataSource.Clear();
            List<CboItemEntity> eleTypeList = new List<CboItemEntity>();
            CustomizationItem customizationItem;
            if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(filterSchemaId, out customizationItem))
            {
                SchemaDataItem? schemaData;
                // Only the first customization target is used, so the list holds at most one
                // entry. Its display text is the schema's NameAs and its value is filterSchemaId.
                if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy(customizationItem.CustomizationTarget[0], out schemaData))
                {
                    CboItemEntity schemaentity = new CboItemEntity(schemaData.NameAs, filterSchemaId);
                    eleTypeList.Add(schemaentity);

                }
            }
            if(eleTypeList.Count>0)
            {
                this.ModelTypeDataSource = new ObservableCollection<CboItemEntity>(eleTypeList);
                this.SelectedModeType = eleTypeList.First();
            }
        }

        /// <summary>
        /// Builds the single grid row from ruleData. When the owner has no matching items, the grid
        /// gets no rows and NumberingRuleData is not reassigned.
        /// </summary>
        private void CreateDataTable2Grid(string? ruleData)
        {
            try
            {
                List<NumConfigEntity> configEntityList = new List<NumConfigEntity>() ;
                var dataList = GetSchemaDataByOwner(DisplaySelectDataId, filterSchemaId);

                if (dataList.Count>0)
                {
                    // If deserialization yields null, separator and prefix stay null and the
                    // scheme text keeps its default of 多层级.
                    var eguiptype = ElementNumberingService.Instance().DeserializeToRuleData(ruleData);
                    this.NumberingRuleData = eguiptype!;
                    string? separator = eguiptype?.Separator;
                    string? prefix = eguiptype?.Prefix;
                    string? numberingScheme = "多层级";
                    if (eguiptype?.NumberingScheme != null)
                    {
                        switch (eguiptype?.NumberingScheme)
                        {
                            case NumberingScheme.NonHierarchy:
                                numberingScheme = "连续性";
                                break;
                            case NumberingScheme.Hierarchy:
                                numberingScheme = "多层级";
                                break;
                        }
                    }
                    // The row holds display texts only; edits reach NumberingRuleData through
                    // DataGridCellValueChanged.
                    configEntityList.Add(new NumConfigEntity(separator, prefix, numberingScheme));
                }
                NumConfigEntityDataSource = new DataGridCollectionView(configEntityList);
                // Ensures later edits have a rule to write into. If none is held yet, it falls
                // back to an empty separator and prefix with Hierarchy.
                if(NumberingRuleData == null)//数据异常
                {
                    NumberingRuleData = new NumberingRule("", "", NumberingScheme.Hierarchy);
                }
                
            }
            catch (Exception ex) 
            {
                // If the exception is thrown before the grid assignment, the grid keeps its
                // previous source; the error is only logged.
                Console.WriteLine($"CreateDataTable2Grid(string? ruleData)异常:" + ex.Message);
            }
        }
        /// <summary>
        /// Returns the children of ownerId for which SchemaId.IsGeneralizationFrom(schemaId) holds.
        /// A failed lookup returns an empty list.
        /// </summary>
        private List<DataItem> GetSchemaDataByOwner(string ownerId,string schemaId)
        {
            List<DataItem> tempResult = new List<DataItem>();
            List<DataItem>? resultList;
            var res = SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(ownerId, out resultList);
            if (res)
            {
                foreach (DataItem data in resultList)
                {
                    if (data.SchemaId.IsGeneralizationFrom(schemaId, false, false))
                    {
                        // Drops later items with an Id already kept, so matching children A, B, A
                        // give [A, B].
                        bool exists = tempResult.Exists(o => o.Id == data.Id);
                        if (!exists)
                        {
                            tempResult.Add(data);
                        }
                    }
                }
            }
            return tempResult;
        }
    }


    /// <summary>
    /// One grid row holding the rule's display strings, whose setters notify the grid. The
    /// parameterless constructor starts every field as an empty string.
    /// </summary>
    public class NumConfigEntity : ViewModelBase
    {
        public NumConfigEntity()
        {
            _Separator = string.Empty;
            _Prefix = string.Empty;
            _NumberingScheme = string.Empty;
        }
        public NumConfigEntity(string separator, string prefix, string numberingScheme)
        {
            _Separator = separator;
            _Prefix = prefix;
            _NumberingScheme = numberingScheme;
        }
        private string _Separator;
        public string Separator
        {
            get
            {
                return _Separator;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _Separator, value);
            }
        }
        private string _Prefix;
        public string Prefix
        {
            get
            {
                return _Prefix;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _Prefix, value);
            }
        }

        private string _NumberingScheme;

        public string NumberingScheme
        {
            get { return _NumberingScheme; }
            set { this.RaiseAndSetIfChanged(ref _NumberingScheme, value); }
        }
    }
}
