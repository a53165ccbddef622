/*
 * Holds a schema's inherent properties with a used flag for each, lets a grid filter them by name,
 * and turns the flagged ones back into a semicolon-separated id string. InitData loads every
 * inherent property unflagged, flags those whose id appears in the incoming string, and shows the
 * full list. The grid always gets a new collection holding the same PropertyUsedItem objects as
 * SourceListData. Flags edited in a filtered view therefore persist when the filter changes, and
 * NotUsedUMLProperty reports them.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Collections.Concurrent;
using GARVELIOInterface = GARVELIO.MelveRel.Interface;
using GARVELIOInterfaceAccess = GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.Property.ViewModels
{
    public class UMLPropertyConfigViewModel: GARVELIOInterface.ViewModelBase
    {
        //原始数据
        List<PropertyUsedItem> SourceListData;
        //选中数据
        List<string> SelectListdata;

        //治理平台没有勾选的数据
        public string NotUsedUMLProperty
        {
            get
            {
                return GetSelectedPropertyData();
            }
        }

        /// <summary>
        /// The lists start empty, so searching or reading NotUsedUMLProperty before InitData gives
        /// an empty grid or an empty string.
        /// </summary>
        public UMLPropertyConfigViewModel()
        {
            SourceListData = new List<PropertyUsedItem>();
            SelectListdata = new List<string>();
            DataGridPropertyDataSource = new ObservableCollection<PropertyUsedItem>();
        }


        ObservableCollection<PropertyUsedItem> _DataGridPropertyDataSource;
        /// <summary>
        /// 属性列表
        /// </summary>
        public ObservableCollection<PropertyUsedItem> DataGridPropertyDataSource
        {
            get { return _DataGridPropertyDataSource; }
            set
            {
                this.RaiseAndSetIfChanged(ref _DataGridPropertyDataSource, value);
            }
        }

        PropertyUsedItem _SelectPropertyData;
        public PropertyUsedItem SelectPropertyData
        {
            get { return _SelectPropertyData; }
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectPropertyData, value);
            }
        }


        string _SearchText;
        public string SearchText
        {
            get { return _SearchText; }
            set
            {
                this.RaiseAndSetIfChanged(ref _SearchText, value);
                // Filtering runs after the notification, on every change, including when the box
                // is cleared.
                SearchTextChanged();
            }
        }

        /// <summary>
        /// Items are appended to whatever SourceListData already holds. If the lookup fails or
        /// returns nothing, the flagging still runs and the grid still gets shown.
        /// </summary>
        public void InitData(string schemaId, string jsonData)
        {
            List<SchemaPropertyItem> lsit;
            if (SchemaExtends.TryGetInherentSchemaProperty(SingleApp.Instance().CurrentWork, schemaId, out lsit))
            {
                if (lsit?.Count > 0)
                {
                    foreach (SchemaPropertyItem item in lsit)
                    {
                        SourceListData.Add(new PropertyUsedItem()
                        {
                            Id = item.Id,
                            NameAs = item.NameAs,
                            IsUsed = 0
                        });
                    }
                }
            }
            ModifyPropertyUsed(jsonData);
            CreateDataTable2GridControl(SourceListData);
        }



        /// <summary>
        /// Splits on ';' rather than parsing JSON, so "p1;p3" flags p1 and p3. Ids with no matching
        /// property stay in SelectListdata but flag nothing, and repeated ids are appended again.
        /// </summary>
        private void ModifyPropertyUsed(string json)
        {
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    List<string> list = json.Split(';').ToList();

                    if (list != null)
                    {
                        foreach (string id in list)
                        {
                            SelectListdata.Add(id);
                        }
                    }
                    // Walks all of SelectListdata, so ids kept from an earlier call are applied
                    // again.
                    foreach (string id in SelectListdata)
                    {
                        PropertyUsedItem item = SourceListData.Find(o => { return o.Id == id; });
                        if (item != null)
                        {
                            item.IsUsed = 1;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("JSON转对象异常:" + ex.Message);
                }
            }
        }

        //DataTable转换成GridControl绑定的集合对象
        private void CreateDataTable2GridControl(List<PropertyUsedItem> usedItems)
        {
            DataGridPropertyDataSource = new ObservableCollection<PropertyUsedItem>(usedItems);
        }



        private void SearchTextChanged()
        {
            // A null or empty search shows the full list.
            if (string.IsNullOrEmpty(_SearchText))
            {
                CreateDataTable2GridControl(SourceListData);
                return;
            }
            // string.Contains is ordinal and case-sensitive, so "Name" does not match "name".
            List<PropertyUsedItem> usedItems = SourceListData.FindAll(o => { return o.NameAs.Contains(_SearchText); });
            CreateDataTable2GridControl(usedItems);
        }

        /// <summary>
        /// Joins the ids with IsUsed 1 in SourceListData order. For example, p1 (1), p2 (0), p3 (1)
        /// gives "p1;p3", the same format InitData reads. If nothing is flagged, it returns an
        /// empty string.
        /// </summary>
        private string GetSelectedPropertyData()
        {
            string notUsedUMLProperty = string.Empty;
            List<string> selectList = SourceListData.FindAll(o => { return o.IsUsed == 1; })?.Select(p => p.Id).ToList();
            if (selectList?.Count > 0)
            {
                notUsedUMLProperty = string.Join(";", selectList);
            }
            return notUsedUMLProperty;
        }
    }

    
    /// <summary>
    /// One grid row. Id sends no change notification, while NameAs and IsUsed notify the bound
    /// grid.
    /// </summary>
    public class PropertyUsedItem : GARVELIOInterface.ViewModelBase
    {
        public string Id { get; set; }

        string _NameAs;
        /// <summary>
        /// 属性名称
        /// </summary>
        public string NameAs
        {
            get { return _NameAs; }
            set { this.RaiseAndSetIfChanged(ref _NameAs, value); }
        }

        int _IsUsed;

        /// <summary>
        /// 0:不使用 1:使用
        /// </summary>
        public int IsUsed
        {
            get { return _IsUsed; }
            set { this.RaiseAndSetIfChanged(ref _IsUsed, value); }
        }


    }


}
