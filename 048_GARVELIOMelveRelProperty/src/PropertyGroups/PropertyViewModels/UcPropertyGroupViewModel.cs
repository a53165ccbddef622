/*
 * Holds the property groups for one data item and shows the view model bound to the selected
 * group. InitUI must run after MainData, PropertyTabType and IsReadOnly are set. It reloads the
 * groups, subscribes to each bound view model's edit-page event and selects a starting group.
 * Selecting a group through SelectedPropertyItem updates the title and calls Show on that group's
 * view model. Edit-page requests from the bound view models are passed on through
 * CreatePopupEvent.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using ReactiveUI;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Property.Models;
using DynamicData;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels
{
    public class UcPropertyGroupViewModel : ViewModelBase
    {
        public DataItem MainData { get; set; }
        public PropertyTabType PropertyTabType { get; set; }
        private TitleViewModel titleViewModel = new TitleViewModel();
        public TitleViewModel TitleViewModel
        {
            get
            {
                return titleViewModel;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref titleViewModel, value);
            }
        }

        private BasePropertyItemViewModel currentViewModel;
        public BasePropertyItemViewModel CurrentViewModel
        {
            get
            {
                return currentViewModel;
            }
            private set
            {
                this.RaiseAndSetIfChanged(ref currentViewModel, value);
            }
        }
        private PropertyGroupItem selectedPropertyItem;
        public PropertyGroupItem SelectedPropertyItem
        {
            get
            {
                return selectedPropertyItem;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref selectedPropertyItem, value);
                OnSelectionChanged();
            }
        }
        public bool IsReadOnly { get; set; }
        public ObservableCollection<PropertyGroupItem> PropertyGroups { get; set; }

        /// <summary>
        /// Raised with the same arguments a group's bound view model passes to its edit-page event.
        /// </summary>
        public event Action<DataItem, bool, PropertyTabType> CreatePopupEvent;

        public UcPropertyGroupViewModel()
        {
            PropertyGroups = new ObservableCollection<PropertyGroupItem>();
        }
        public void InitUI()
        {
            PropertyGroups.Clear();
            if (MainData != null)
            {
                var groups = PropertyGroupManager.Instance().GetPropertyGroupItems(MainData);
                foreach (var group in groups)
                {
                    if (group.BandingViewModel != null)
                    {
                        group.BandingViewModel.CreateEditPageEvent += CreateEditPageEvent;
                    }
                }
                PropertyGroups.AddRange(groups);
                // On the link tab the group with one fixed caption is chosen; if none matches, the
                // selection becomes null and the current view model and title stay as they were.
                if (PropertyTabType == PropertyTabType.Link)
                {
                    this.SelectedPropertyItem = PropertyGroups.FirstOrDefault(o => o.Caption == "导航/超链接");
                }
                else
                {
                    this.SelectedPropertyItem = PropertyGroups.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Runs on every set of SelectedPropertyItem, even to the same item, so each set shows the
        /// group again.
        /// </summary>
        private void OnSelectionChanged()
        {
            if (SelectedPropertyItem == null)
            {
                return;
            }
            CurrentViewModel = SelectedPropertyItem.BandingViewModel;
            TitleViewModel.Title = SelectedPropertyItem.Title;
            TitleViewModel.Description = SelectedPropertyItem.Description;
            CurrentViewModel?.Show(MainData, IsReadOnly);
        }
        /// <summary>
        /// Shows the current group again only when the item has the same Id as MainData; MainData
        /// must be non-null here.
        /// </summary>
        public void RefreshProperty(DataItem dataItem)
        {
            if (dataItem.Id != MainData.Id)
            {
                return;
            }
            OnSelectionChanged();
        }

        private void CreateEditPageEvent(DataItem dataItem,
            bool readOnly, PropertyTabType propertyTab)
        {
            CreatePopupEvent.Invoke(dataItem, readOnly, propertyTab);
        }
    }
}
