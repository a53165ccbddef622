using System;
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

        public abstract void Show(DataItem dataItem, bool readOnly);
    }
}
