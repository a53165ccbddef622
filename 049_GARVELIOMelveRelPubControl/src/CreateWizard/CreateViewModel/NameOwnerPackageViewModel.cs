/*
 * Backs the wizard step that asks for a chart name and an owning item chosen from a
 * single-selection tree. SelectedData passes straight through to the nested
 * SingleSelectionViewModel. InitData must be called to hand over the schema filter, load the tree
 * and preselect the given parent id.
 */
using MelveRel.AppFrame.Core.Extends;
using ReactiveUI;
using System.Collections.Generic;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.PubControl.CreateWizard.CreateViewModel
{
    public class NameOwnerPackageViewModel : ViewModelBase
    {
        private string _SelectedData;
        public List<string> FilterSchemaIds = new List<string>();
        SingleSelectionViewModel _SingleViewModel = new SingleSelectionViewModel();
        private string _ChartName;

        public NameOwnerPackageViewModel()
        {
            
        }

        /// <summary>
        /// 选中数据Id
        /// </summary>
        public string SelectedData
        {
            get
            {
                // Reads the child's current selection on every access; _SelectedData only caches
                // the last value read.
                _SelectedData = SingleViewModel?.SelectedDataId;
                return _SelectedData;
            }

            set
            {
                // Writes straight to the child without raising a change notification on this view
                // model.
                SingleViewModel.SelectedDataId = value;
            }
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string ChartName
        {
            get { return _ChartName; }
            set { this.RaiseAndSetIfChanged(ref _ChartName, value); }
        }

        /// <summary>
        /// 单选视图模型
        /// </summary>
        public SingleSelectionViewModel SingleViewModel
        {
            get { return _SingleViewModel; }
            set { this.RaiseAndSetIfChanged(ref _SingleViewModel, value); }
        }

        /// <summary>
        /// 初始树数据
        /// </summary>
        public void InitData(string pid)
        {
            // The filter list is shared by reference and handed over before LoadData, and the
            // preselection is applied only after loading.
            _SingleViewModel.FilterSchemaIds = FilterSchemaIds;
            _SingleViewModel.LoadData();
            _SingleViewModel.SelectedDataId = pid;
        }


    }
}
