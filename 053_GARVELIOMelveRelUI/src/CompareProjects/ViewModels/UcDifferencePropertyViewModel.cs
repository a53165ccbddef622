/*
 * Builds the rows of a grouped property grid comparing the differing properties of one data item.
 * ShowProperty stores the item and its difference list, then rebuilds the grid source.
 * GetDataItemSchemaProperty picks the item's schema properties named in that list and filters them
 * by a visibility level taken from the Visibility choice. It then applies per-schema visibility
 * overrides, an optional name sort and the search text. Each remaining property becomes a
 * CompareGridEditor row. Visibility and SearchText take effect only on the next ShowProperty call,
 * because their setters do not rebuild the rows.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Collections;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.Compare;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.UI.CompareProjects.Editor;

namespace GARVELIO.MelveRel.UI.CompareProjects.ViewModels
{
    /// <summary>
    /// View model for the difference property grid. Callers must set BaseService before
    /// ShowProperty, since the schema lookup reads it.
    /// </summary>
    public class UcDifferencePropertyViewModel : ViewModelBase, ICompareProperty
    {
        private DataItem _mainDataItem;
        private bool _readOnly;
        private List<DifferenceProperty> _properties;
        /// <summary>
        /// When true, rows are sorted by NameAs instead of by configured order; nothing shown here
        /// sets it.
        /// </summary>
        private bool _isSortAZ;

        /// <summary>
        /// Fetched lazily on the first GetSchemaPropertiesByConfig call and reused afterwards.
        /// </summary>
        private ICustomizationAccess? customizationAccess;
        public ICurrentService CurrentService { get; set; }
        public ICurrentService BaseService { get; set; }
        /// <summary>
        /// Holds one of the three VisivilityItems strings, which select visibility levels 1, 2 and
        /// 3 in that order. Any other value matches no case, so the grid comes out empty.
        /// </summary>
        private string _controlVisibiltyFlag = "标准";
        public List<string> VisivilityItems { get; } = new List<string>() { "标准", "专家", "所有" };
        /// <summary>
        /// Only stores the value; there is no change notification and no rebuild.
        /// </summary>
        public string Visibility
        {
            get => _controlVisibiltyFlag;
            set
            {
                if (_controlVisibiltyFlag != value)
                {
                    this._controlVisibiltyFlag = value;
                }
            }
        }
        private DataGridCollectionView _dataGridDataSource;
        public DataGridCollectionView DataGridDataSource
        {
            get { return _dataGridDataSource; }
            set
            {
                this.RaiseAndSetIfChanged(ref _dataGridDataSource, value);
            }
        }

        private CompareGridEditor _selectedDataModel;

        /// <summary>
        /// Plain setter with no RaiseAndSetIfChanged, so bindings are not told when it changes.
        /// </summary>
        public CompareGridEditor SelectedDataModel
        {
            get { return _selectedDataModel; }
            set
            {
                _selectedDataModel = value;
            }
        }

        private string searchText;
        /// <summary>
        /// Read only while rows are built, so a new value filters the grid only after the next
        /// ShowProperty.
        /// </summary>
        public string SearchText
        {
            get { return searchText; }
            set
            {
                this.RaiseAndSetIfChanged(ref searchText, value);
            }
        }

        public UcDifferencePropertyViewModel()
        {
        }

        /// <summary>
        /// Always replaces the stored item and list. A null dataItem leaves the previous
        /// DataGridDataSource in place.
        /// </summary>
        public void ShowProperty(DataItem dataItem, List<DifferenceProperty> properties, bool readOnly)
        {
            this._mainDataItem = dataItem;
            this._properties = properties;
            if (dataItem != null)
            {
                this.DataGridDataSource = new DataGridCollectionView(GetDataItemSchemaProperty());
                // Rows are grouped on each editor's Group property, which
                // GetDataItemSchemaProperty fills.
                this.DataGridDataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));
            }
        }

        /// <summary>
        /// Returns an empty collection when there is no item, an empty difference list, or a failed
        /// schema lookup.
        /// </summary>
        private ObservableCollection<CompareGridEditor> GetDataItemSchemaProperty()
        {
            ObservableCollection<CompareGridEditor> datacollection = new ObservableCollection<CompareGridEditor>();
            if (_mainDataItem == null)
            {
                return datacollection;
            }
            Dictionary<string, int> modelToGroupIndex = new Dictionary<string, int>();
            int modelIndex = 0;
            List<SchemaPropertyItem> actural = null;
            if (_properties == null || _properties.Count == 0)
            {
                return datacollection;
            }
            List<SchemaPropertyItem> properties;
            // The lookup goes through BaseService. The result keeps only schema properties whose
            // Id is some difference's SchemaId.
            if (SchemaExtends.TryGetActualSchemaProperty(BaseService, _mainDataItem.Id, out properties))
            {
                actural = properties.Where(o =>
                {
                    return _properties.Select(p => p.SchemaId).Contains(o.Id);
                }).ToList();
            }
            if (actural == null)
            {
                return datacollection;
            }

            List<SchemaPropertyItem> sortproperties = new List<SchemaPropertyItem>();
            // Maps the visibility choice to level 1, 2 or 3. The selection is then adjusted by the
            // per-schema overrides.
            switch (_controlVisibiltyFlag)
            {
                case "标准":
                    sortproperties = GetSchemaPropertiesByConfig(this._mainDataItem, actural, 1);
                    break;

                case "专家":
                    sortproperties = GetSchemaPropertiesByConfig(this._mainDataItem, actural, 2);
                    break;

                case "所有":
                    sortproperties = GetSchemaPropertiesByConfig(this._mainDataItem, actural, 3);
                    break;
            }
            SetPropertyVisibleByConfig(actural, sortproperties);
            if (this._isSortAZ)
            {
                // string.Compare here is culture-sensitive and ordered by NameAs.
                sortproperties.Sort((SchemaPropertyItem x, SchemaPropertyItem y) =>
                {
                    return string.Compare(x.NameAs, y.NameAs);
                });
            }
            foreach (var schemaProperty in sortproperties)
            {
                // The search is a case-sensitive substring match on NameAs. An empty or null
                // search keeps every row.
                if (string.IsNullOrEmpty(this.searchText) || schemaProperty.NameAs.Contains(this.searchText))
                {
                    // The result can be null when no difference carries this Id; Init receives it
                    // either way.
                    var differenceProperty = _properties.Find(o => o.SchemaId == schemaProperty.Id);
                    // Properties whose control has no ControlType get no row.
                    if (schemaProperty != null && !string.IsNullOrEmpty(schemaProperty.Control.ControlType))
                    {
                        // The key comes from the single main item, so every row gets the same
                        // caption and group index 0.
                        string modelKey = ExtendMethodService.GetModelCaption(this._mainDataItem, true);
                        string group1 = modelKey;
                        string editorKey = "";
                        if (!modelToGroupIndex.ContainsKey(modelKey))
                        {
                            modelToGroupIndex[modelKey] = modelIndex;
                            modelIndex++;
                        }

                        // An empty editor key is passed. When the manager returns null for this Id
                        // and control type, the property is skipped.
                        var edtiorInstance = CompareGridEditorManager.Instance().GetEditorInstance(schemaProperty.Id, schemaProperty.Control.ControlType, editorKey);
                        if (edtiorInstance != null)
                        {
                            edtiorInstance.Init(_mainDataItem, schemaProperty, differenceProperty);
                            // Both branches assign the same caption, because group1 equals
                            // modelKey.
                            if (_isSortAZ)
                            {
                                edtiorInstance.Group = group1;
                            }
                            else
                            {
                                edtiorInstance.Group = modelKey;
                            }

                            int groupIndex;
                            if (modelToGroupIndex.TryGetValue(edtiorInstance.Group, out groupIndex))
                            {
                                edtiorInstance.GroupIndex = groupIndex;
                            }
                            // The editor is initialised and its default value set before it is
                            // added to the collection.
                            edtiorInstance.InitDefaultValue();
                            datacollection.Add(edtiorInstance);
                        }
                    }
                }
            }
            return datacollection;
        }
        /// <summary>
        /// Adds or removes properties in sortproperties in place, using the per-schema visibility
        /// entries. Properties it adds go to the end, after the ordered ones.
        /// </summary>
        private void SetPropertyVisibleByConfig(List<SchemaPropertyItem> properties, List<SchemaPropertyItem> sortproperties)
        {
            // Level 3 keeps everything, so overrides are not consulted.
            if (_controlVisibiltyFlag == "所有")
            {
                return;
            }
            Dictionary<string, int> d = new Dictionary<string, int>();
            try
            {
                // The override set is found by the main item's SchemaId. Without one, nothing
                // changes.
                VisibilityConfigerItem? visibilityConfigerItem = GARVELIO.MelveRel.ConfigurationCache.PropertyVisibilityConfigerView.Instance().VisibilityConfigerItems.Find(o => o.Key == this._mainDataItem.SchemaId);
                if (visibilityConfigerItem != null)
                {
                    foreach (var item in visibilityConfigerItem.VisibilityEntities)
                    {
                        SchemaPropertyItem? schemaPropertyItem = properties.Find(m => m.Id == item.Id);
                        // Dictionary.Add throws on a repeated Id. The catch below then stops any
                        // further adjustment.
                        if (schemaPropertyItem != null)
                            d.Add(schemaPropertyItem.Id, item.Visibility);
                    }
                    if (d.Count > 0)
                    {
                        bool isExisted = false;
                        SchemaPropertyItem? existedSchemaProperty = null;
                        foreach (var kvp in d)
                        {
                            // existedSchemaProperty always comes from properties, because only Ids
                            // found there were put in d.
                            isExisted = sortproperties.Exists(o => o.Id == kvp.Key);
                            existedSchemaProperty = properties.Find(o => o.Id == kvp.Key);
                            switch (_controlVisibiltyFlag)
                            {
                                case "标准":
                                    // Standard view keeps only override value 1. For example,
                                    // value 2 removes a property that the config lookup had kept.
                                    if (kvp.Value == 1)
                                    {
                                        if (!isExisted)
                                            sortproperties.Add(existedSchemaProperty);
                                    }
                                    else
                                    {
                                        if (isExisted)
                                            sortproperties.Remove(existedSchemaProperty);
                                    }
                                    break;

                                case "专家":
                                    // Expert view keeps override values 1 and 2 and drops any
                                    // other value.
                                    if (kvp.Value == 1 || kvp.Value == 2)
                                    {
                                        if (!isExisted)
                                            sortproperties.Add(existedSchemaProperty);
                                    }
                                    else
                                    {
                                        if (isExisted)
                                            sortproperties.Remove(existedSchemaProperty);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only written to the console. Any adjustments already made stay.
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Returns the properties that match level config, ordered by their position in the
        /// customization map. Properties without an entry come last in their original order.
        /// </summary>
        private List<SchemaPropertyItem> GetSchemaPropertiesByConfig(DataItem data, List<SchemaPropertyItem> properties, int config)
        {
            List<SchemaPropertyItem> sortproperties = new List<SchemaPropertyItem>();
            if (customizationAccess == null)
                DataAccessService.GetProxy().GetService<ICustomizationAccess>(out customizationAccess);
            //读取用户定制的信息
            var dataDic = customizationAccess.GetStandardAndExpertConfig(data.SchemaId!);
            // When the schema has no customization, the customization of its inherited meta class
            // is used, if one is found.
            if (dataDic.Count == 0)
            {
                SchemaDataItem inheritedsdi;
                SchemaDataItem[] cousinDataItem;
                if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(SingleApp.Instance().CurrentWork, data.SchemaId!, out inheritedsdi, out cousinDataItem) && inheritedsdi != null)
                {
                    dataDic = customizationAccess.GetStandardAndExpertConfig(inheritedsdi.Id);
                }
            }

            List<SchemaPropertyItem>? alsp;
            // This lookup uses CurrentWork, not BaseService. Ids missing from the map get their
            // control's default Visblity, so uncustomized properties still have a level.
            if (SchemaExtends.TryGetActualSchemaProperty(SingleApp.Instance().CurrentWork, data.Id, out alsp))
            {
                if (alsp.Count != dataDic.Count)
                {
                    var standerProerties = alsp.FindAll(o => !dataDic.ContainsKey(o.Id));
                    foreach (var item in standerProerties)
                    {
                        dataDic[item.Id] = item.Control.Visblity;
                    }
                }
            }
            if (dataDic.Count > 0)
            {
                if (config == 1 || config == 2)
                {
                    foreach (var o in properties)
                    {
                        int visible;
                        // A level counts when 0 < level <= config. For example, level 2 passes
                        // config 2 but not config 1, and level 0 never passes.
                        if (dataDic.TryGetValue(o.Id, out visible) && 0 < visible && visible <= config)
                        {
                            sortproperties.Add(o);
                        }
                    }
                }
                else
                {
                    // At level 3 the customization map is ignored, and the control's own Visblity
                    // must simply be non-zero.
                    sortproperties = properties.FindAll(o => o.Control.Visblity != 0).ToList();
                }
            }
            else//没有定制
            {
                // With no customization at all, the control defaults decide: 1 only, 1 or 2, or
                // any non-zero value.
                switch (config)
                {
                    case 1:
                        sortproperties = properties.FindAll(o => o.Control.Visblity == 1).ToList();
                        break;

                    case 2:
                        sortproperties = properties.FindAll(o => o.Control.Visblity == 1 || o.Control.Visblity == 2).ToList();
                        break;

                    default:
                        sortproperties = properties.FindAll(o => o.Control.Visblity != 0).ToList();
                        break;
                }
            }
            return sortproperties.OrderBy((SchemaPropertyItem a) =>
            {
                int num = 0;
                // The index is the key's position in dataDic.Keys. The key array is rebuilt for
                // every element.
                num = Array.IndexOf(dataDic.Keys.ToArray(), a.Id);
                if (num == -1)
                {
                    // int.MaxValue sorts unmapped properties last. OrderBy is stable, so they keep
                    // their relative order.
                    return int.MaxValue;
                }

                return num;
            }).ToList();
        }
    }
}
