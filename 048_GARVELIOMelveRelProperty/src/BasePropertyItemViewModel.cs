using System;
using System.Collections.Generic;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using ReactiveUI;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.Property
{
    /// <summary>
    /// Base of the view models of the property panel's groups: each is found by Key, shows one data
    /// item through Show, and tells its owner through CreateEditPageEvent when an edit page for a
    /// data item is wanted.
    /// </summary>
    public abstract class BasePropertyItemViewModel : ReactiveObject
    {
        private bool isReadOnly;

        public event Action<DataItem, bool, PropertyTabType> CreateEditPageEvent;

        public abstract string Key { get; }

        public bool IsReadOnly
        {
            get => isReadOnly;
            set => this.RaiseAndSetIfChanged(ref isReadOnly, value);
        }

        private string caption;
        /// <summary>
        /// 所显示数据项的名称
        /// </summary>
        public string Caption
        {
            get => caption;
            set => this.RaiseAndSetIfChanged(ref caption, value);
        }

        private Avalonia.Media.IImage image;
        /// <summary>
        /// 所显示数据项的图标
        /// </summary>
        public Avalonia.Media.IImage Image
        {
            get => image;
            set => this.RaiseAndSetIfChanged(ref image, value);
        }

        /// <summary>
        /// 所在属性分组的标题（PropertyGroupItem.Title）
        /// </summary>
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// 所在属性分组的附加数据（PropertyGroupItem.Additional）
        /// </summary>
        public object Additional { get; set; }

        private DataItem newDataItem;
        /// <summary>
        /// 最近在本分组中新建的数据项
        /// </summary>
        public DataItem NewDataItem
        {
            get => newDataItem;
            set => this.RaiseAndSetIfChanged(ref newDataItem, value);
        }

        public abstract void Show(DataItem dataItem, bool readOnly);

        /// <summary>
        /// 按语义列表顺序，取第一个名为 name 的属性（含继承）；都没有时为 null
        /// </summary>
        protected static SchemaPropertyItem GetSchemaProperty(List<string> schemaIds, string name)
        {
            foreach (string item in schemaIds ?? new List<string>())
            {
                if (SchemaExtends.TryGetInherentSchemaProperty(SingleApp.Instance().CurrentWork, item, out List<SchemaPropertyItem> schemaItems))
                {
                    SchemaPropertyItem findItem = schemaItems?.Find(o => o.Name == name);
                    if (findItem != null)
                    {
                        return findItem;
                    }
                }
            }
            return null;
        }
    }
}
