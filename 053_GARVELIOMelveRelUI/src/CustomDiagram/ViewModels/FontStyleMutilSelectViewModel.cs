/*
 * Offers two fixed font styles, Italic and Bold, as checkable items and collects the checked ones.
 * InitData stores a property dictionary and key, rebuilds the items, then pre-checks each style
 * whose name appears in that property's value text. ApplySelectItems turns the checked items into
 * Selections, which stays null until it is first called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ReactiveUI;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UI.CustomDiagram.Models;

namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels
{
    public class FontStyleMutilSelectViewModel : ViewModelBase
    {
        /// <summary>
        /// Dictionary passed to InitData; it is only read, to pre-check items.
        /// </summary>
        Dictionary<string, CustomProperty> keyValuePairs;
        private string KeyName = string.Empty;
        public List<string> Selections { get; private set; }
        private ObservableCollection<NodeItemData> _NodeItemDatas;
        public ObservableCollection<NodeItemData> NodeItemDatas
        {
            get { return _NodeItemDatas; }
            set { this.RaiseAndSetIfChanged(ref _NodeItemDatas, value); }
        }
        List<string> DataSource = new List<string>();
        List<string> FontStyleDataSource = new List<string>() { "Italic", "Bold" };

        public FontStyleMutilSelectViewModel()
        {
            _NodeItemDatas = new ObservableCollection<NodeItemData>();
        }

        public void InitData(Dictionary<string, CustomProperty> mainDataDic, string key)
        {
            keyValuePairs = mainDataDic;
            KeyName = key;
            InitListBoxData();
            SetCheckItems();
        }
        private void InitListBoxData()
        {
            _NodeItemDatas?.Clear();
            List<NodeItemData> DataList = new List<NodeItemData>();
            foreach (var item in FontStyleDataSource)
            {
                NodeItemData nodeItemData = new NodeItemData()
                {
                    Id = Guid.NewGuid().ToString(),
                    Name = item
                };
                DataList.Add(nodeItemData);
            }
            // The collection is replaced through the setter so bound views are notified; items get
            // new Guid ids on every InitData.
            NodeItemDatas = new ObservableCollection<NodeItemData>(DataList);
        }
        private void SetCheckItems()
        {
            // Items stay unchecked when the key is missing, the property is null or its value is
            // empty.
            if (keyValuePairs.Keys.Contains(KeyName))
            {
                CustomProperty customProperty = keyValuePairs[KeyName];
                if (customProperty != null)
                {
                    if (!string.IsNullOrEmpty(customProperty.PropertyValue?.ToString()))
                    {
                        foreach (var item in NodeItemDatas)
                        {
                            // Substring match: a value of "Bold,Italic" checks both items, while
                            // "Bold" checks only Bold.
                            item.IsChecked = customProperty.PropertyValue.ToString().Contains(item.Name);
                        }
                    }
                }
            }
        }
        public void ApplySelectItems()
        {
            // Rebuilt on each call; a null IsChecked counts as unchecked.
            Selections = new List<string>();
            foreach (var item in NodeItemDatas)
            {
                if (item.IsChecked.GetValueOrDefault())
                {
                    Selections.Add(item.Name);
                }
            }
        }
    }
}
