/*
 * Acts as the property panel: it owns the property, tags, model library, style and annotation tab
 * view models plus an overview thumbnail created on first use, and implements IPropertyOperate so
 * other modules can drive it. The constructor registers the instance on GlobalInterfaceController,
 * so interface calls reach whichever instance was constructed last. Most interface methods forward
 * to a tab and set a bindable flag such as StyleIsVisible, ShowModelib, ShowAnnotate, IsSelected
 * or IsShowThumbnail that the view uses to show the matching area.
 */
using MelveRel.AppFrame.Interface;
using Avalonia.Layout;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.Modelib.ViewModels;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.Property.Models;
using MelveRel.DiagramMap.Core.Controls;
using MelveRel.DiagramMap.Core.Views;
using ReactiveUI;
using System;
using Avalonia.Controls;
using Avalonia.Media;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Property.PropertyGroups;
using DynamicData;

namespace GARVELIO.MelveRel.Property.ViewModels
{
    public class PropertyContainerViewModel : ViewModelBase, IPropertyOperate
    {
        /// <summary>
        /// 允许显示样式属性
        /// </summary>
        private bool isAllow = true;
        /// <summary>
        /// 是否显示模型素材库
        /// </summary>
        bool showModelib;

        public PropertyContainerViewModel()
        {
            PropertyTab = new PropertyViewModel();
            TagsTab = new TagsViewModel();
            ModelibTab = new ModelibViewModel();
            StyleTab = new StyleViewModel();
            AnnotateTab = new AnnotateViewModel();
            // Registration happens after all tabs are created, so calls arriving through the
            // controller find them in place.
            GlobalInterfaceController.Instance().PropertyOperate = this;
        }
        /// <summary>
        /// 属性标签页
        /// </summary>
        public PropertyViewModel PropertyTab { get; set; }
        /// <summary>
        /// The constructor replaces this initializer's instance with a new StyleViewModel.
        /// </summary>
        private StyleViewModel _StyleTab = new StyleViewModel();

        public StyleViewModel StyleTab
        {
            get => _StyleTab;
            set => this.RaiseAndSetIfChanged(ref _StyleTab, value);
        }

        /// <summary>
        /// 标签页
        /// </summary>
        public TagsViewModel TagsTab { get; set; }
        /// <summary>
        /// 是否显示模型素材
        /// </summary>
        public bool ShowModelib
        {
            get => showModelib;
            set => this.RaiseAndSetIfChanged(ref showModelib, value);
        }

        private bool _StyleIsVisible;

        public bool StyleIsVisible
        {
            get => _StyleIsVisible;
            set => this.RaiseAndSetIfChanged(ref _StyleIsVisible, value);
        }

        /// <summary>
        /// 是否显示批注
        /// </summary>
        bool showAnnotate;
        /// <summary>
        /// 显示批注
        /// </summary>
        public bool ShowAnnotate
        {
            get => showAnnotate;
            set => this.RaiseAndSetIfChanged(ref showAnnotate, value);
        }
        /// <summary>
        /// 数据选中
        /// </summary>
        bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            set => this.RaiseAndSetIfChanged(ref isSelected, value);
        }
        public ModelibViewModel ModelibTab { get; set; }

        /// <summary>
        /// 标注
        /// </summary>
        public AnnotateViewModel AnnotateTab { get; set; }
        /// <summary>
        /// 是否显示整体概览
        /// </summary>
        bool isShowThumbnail;
        public bool IsShowThumbnail
        {
            get => isShowThumbnail;
            set => this.RaiseAndSetIfChanged(ref isShowThumbnail, value);
        }
        /// <summary>
        /// 整体概览界面
        /// </summary>
        ThumbnailDgm thumbNail;
        public ThumbnailDgm ThumbNail
        {
            get => thumbNail;
            set => this.RaiseAndSetIfChanged(ref thumbNail, value);
        }
        public void sizeChanged() 
        {
            // Resizes the thumbnail to fill its parent's current bounds. ThumbNail must already
            // exist, i.e. ShowThumbnail must have run, and nothing happens while the thumbnail has
            // no Control parent.
            var parentControl = ThumbNail.Parent as Control;
            if (parentControl != null)
            {
                ThumbNail.Height = parentControl.Bounds.Height;
                ThumbNail.Width = parentControl.Bounds.Width;
            }
        }
        /// <summary>
        /// 初始化整体概览界面
        /// </summary>
        void InitThumbnail()
        {
            // Aligned top-left with a transparent background; ShowThumbnail and sizeChanged set
            // its size.
            var thumbNailDgm = new ThumbnailDgm
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Background = Brushes.Transparent,
            };
            ThumbNail = thumbNailDgm;
        }
        void IPropertyOperate.ShowThumbnail(Diagram canvas)
        {
            // The thumbnail is created once and then reused. Each call resets it to 350 by 250, so
            // sizeChanged is needed afterwards to fit it to its parent.
            if (ThumbNail == null)
            {
                InitThumbnail();
            }
            ThumbNail.Height = 250;
            ThumbNail.Width = 350;
            // A null canvas hides the overview but is still passed to Binding.
            IsShowThumbnail = canvas != null;
            ThumbNail.Binding(canvas);
        }

        /// <summary>
        /// 展示属性视图
        /// </summary>
        /// <param name="dataItem"></param>
        void IPropertyOperate.ShowProperty(DataItem dataItem)
        {
            // Read-only state is looked up only for a non-null element. A null element gives false
            // and also hides the style tab below.
            bool readOnly = dataItem != null && DataReadOnlyService.IsReadOnlyBy(dataItem?.Id);
            // 展现属性
            PropertyTab.Show(dataItem, readOnly);
            TagsTab.Show(dataItem, readOnly);
            if (dataItem == null)
            {
                StyleIsVisible = false;
            }
        }
        /// <summary>
        /// 展现样式属性
        /// </summary>
        /// <param name="canvas">当前画布</param>
        /// <param name="map">选中数据的数据内容</param>
        /// <param name="readOnly">是否只读</param>
        void IPropertyOperate.ShowStyleProperty(Diagram canvas, object map, bool readOnly)
        {
            // Style visibility is set directly here, not through TabStylePageVisible, so isAllow
            // has no effect on it.
            StyleIsVisible = true;
            StyleTab.ShowProperty(canvas, map, readOnly);
        }

        bool IPropertyOperate.TabStylePageVisible
        {
            get => StyleIsVisible;
            set
            {
                // Assignments through the interface are ignored while isAllow is false; reads
                // return StyleIsVisible.
                if (isAllow)
                {
                    StyleIsVisible = value;
                }
            }
        }
       
        async void IPropertyOperate.ShowModelib()
        {
            // Because this is async void, callers cannot await it. The library view is shown only
            // after InitModelibData completes and returns true, and an exception from that call
            // escapes to the synchronization context.
            if (await ModelibTab.InitModelibData())
            {
                ShowModelib = true;
            }
        }

        async void IPropertyOperate.ShowAnnotate()
        {
            // The annotation area becomes visible only after the annotate tab has finished its
            // work.
            await AnnotateTab.ShowAnnotate();
            ShowAnnotate = true;
        }
        void IPropertyOperate.HideAnnotate()
        {
            ShowAnnotate = false;
        }

        void IPropertyOperate.SelectedProperty()
        {
            // IsSelected is set to true here, and nothing in this class sets it back to false.
            IsSelected = true;
        }

        void IPropertyOperate.RefreshPropertyRow(string schemaProperty, DataItem dataItem = null)
        {
        }
    }
}
