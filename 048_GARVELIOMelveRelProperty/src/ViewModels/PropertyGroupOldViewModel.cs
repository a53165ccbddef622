/*
 * Shows one element's properties as a list of groups, each group carrying its own page view model.
 * Callers set MainData, IsReadOnly and PropertyTabType, then call InitUI, which fills
 * PropertyGroups from PropertyGroupManager and selects an initial group. Each assignment to
 * SelectedPropertyItem swaps CurrentViewModel, copies the group's title and description into the
 * title bar, and shows MainData on that page. RefreshProperty shows the current page again for the
 * same element.
 */
using Avalonia.Media.Imaging;
using GARVELIO.MelveRel.Property.Models;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.Property.ViewModels;
using DynamicData;
using ReactiveUI;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Property.PropertyGroups;
using MelveRel.DiagramMap.Core;
using System.Reactive.Linq;


namespace GARVELIO.MelveRel.Property.ViewModels
{
    public class PropertyGroupOldViewModel : ViewModelBase
    {
        public PropertyGroupOldViewModel()
        {
            PropertyGroups = new ObservableCollection<PropertyGroupItem>();
        }

        /// <summary>
        /// 准备显示的主元素
        /// </summary>
        public DataItem MainData { get; set; }
        /// <summary>
        /// 标题栏
        /// </summary>
        private TitleViewModel titleViewModel = new TitleViewModel();
        /// <summary>
        /// 标题栏
        /// </summary>
        public TitleViewModel TitleViewModel
        {
            get => titleViewModel;
            set => this.RaiseAndSetIfChanged(ref titleViewModel, value);
        }
        /// <summary>
        /// 属性选项卡
        /// </summary>
        public PropertyTabType PropertyTabType { get; set; }
        /// <summary>
        /// 当前显示的视图对象
        /// </summary>
        private BasePropertyItemViewModel currentViewModel;
        public BasePropertyItemViewModel CurrentViewModel
        {
            get => currentViewModel;
            private set => this.RaiseAndSetIfChanged(ref currentViewModel, value);
        }
        /// <summary>
        /// 选项值
        /// </summary>
        PropertyGroupItem selectedPropertyItem;
        /// <summary>
        /// 选项值
        /// </summary>
        public PropertyGroupItem SelectedPropertyItem
        {
            get => selectedPropertyItem;
            set
            { 
                this.RaiseAndSetIfChanged(ref selectedPropertyItem, value);
                // OnSelectionChanged runs on every assignment, even when the same item is set
                // again, so reassigning the item shows the page again.
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// 是否只读
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// 属性组
        /// </summary>
        public ObservableCollection<PropertyGroupItem> PropertyGroups { get; set; }

        public void InitUI()
        {
            // Groups are cleared first, so with a null MainData the list is empty while the
            // previous selection and page stay as they were.
            PropertyGroups.Clear();
            if (MainData != null)
            {
                PropertyGroups.AddRange(PropertyGroupManager.Instance().GetPropertyGroupItems(MainData));
                // The hyperlink tab selects the group whose Caption equals the literal below. If
                // no group matches, the selection becomes null and the page and title are cleared.
                if (PropertyTabType == PropertyTabType.Hyperlink)
                {
                    SelectedPropertyItem = PropertyGroups.FirstOrDefault(o => o.Caption == "导航/超链接");
                }
                else
                {
                    SelectedPropertyItem = PropertyGroups.FirstOrDefault();
                }
            }
        }

        private void OnSelectionChanged()
        {
            CurrentViewModel = SelectedPropertyItem?.BandingViewModel;
            TitleViewModel.Title = SelectedPropertyItem?.Title;
            TitleViewModel.Description = SelectedPropertyItem?.Description;
            // The page is shown after the title update, with whatever MainData and IsReadOnly hold
            // at that moment.
            CurrentViewModel?.Show(MainData, IsReadOnly);
        }

        /// <summary>
        /// 刷新属性
        /// </summary>
        public void RefreshProperty(DataItem dataItem)
        {
            // Refreshes only the element already shown; MainData and dataItem must both be
            // non-null here.
            if (dataItem.Id != MainData.Id)
            { return; }
            OnSelectionChanged();
        }
    }
}
