/*
 * Drives a two-step wizard for creating instances: first the user picks parts in a tree, then
 * picks a package to hold the result. InitData must run first; it builds both child view models
 * and their views and opens the parts step. The two step flags exclude each other, and each switch
 * raises WizardStepChanged so the host can swap the visible control. Selection events from both
 * children feed the Back, Next, Finish and package-checkbox enable flags. On finish, the part
 * selections are turned into the config item list, pruning items for unselected nodes.
 */
namespace GARVELIO.MelveRel.UI.CreateInstance.ViewModels
{
    using global::MelveRel.AppFrame.Core.Extends;
    using global::MelveRel.AppFrame.Interface;
    using Avalonia.Media.Imaging;
    using ReactiveUI;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using GARVELIO.MelveRel.CommonClass;
    using GARVELIO.MelveRel.Interface;
    using GARVELIO.MelveRel.Language;
    using GARVELIO.MelveRel.PubControl.ViewModels;
    using GARVELIO.MelveRel.PubControl.Views;

    public class CreateInstanceWizardViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised with the step the host should show; it must be subscribed before InitData to see
        /// the first step.
        /// </summary>
        public Action<CreateInstanceWizard> WizardStepChanged;
        /// <summary>
        /// Holds "1" on the parts step and "2" on the package step; it stays empty until InitData
        /// runs.
        /// </summary>
        public string currentStep = string.Empty;
        DataItem _MainData;
        /// <summary>
        /// Ensures the package tree is loaded only on the first visit to the package step.
        /// </summary>
        bool IsLoadedPackageData;
        /// <summary>
        /// Set on the first visit to the package step and never cleared, so Finish stays possible
        /// after going back to the parts step.
        /// </summary>
        private bool IsSelectStepOfPacakge;
        List<CreateInstanceConfigItem> _CreateInstanceConfigItems;
        List<MTreeNodeEntity> _TreeNodeEntitys;
        /// <summary>
        /// Reads through to the package selector, so it is valid only after InitData has created
        /// that selector.
        /// </summary>
        public string SelectPackageDataId => SingleSelectionVM.SelectedDataId;
        /// <summary>
        /// Lazily creates an empty list, so callers never get null even before finishing.
        /// </summary>
        public List<CreateInstanceConfigItem> CreateInstanceConfigItems
        {
            get
            {
                if (_CreateInstanceConfigItems == null)
                {
                    _CreateInstanceConfigItems = new List<CreateInstanceConfigItem>();
                }
                return _CreateInstanceConfigItems;
            }
        }
        public List<MTreeNodeEntity> TreeNodeEntitys
        {
            get => _TreeNodeEntitys;
            set
            {
                _TreeNodeEntitys = value;
            }
        }
        private TitleViewModel titleViewModel = new TitleViewModel();

        public TitleViewModel TitleViewModel
        {
            get => titleViewModel;
            set => this.RaiseAndSetIfChanged(ref titleViewModel, value);
        }

        UcSelectPartViewModel UcSelectPartVM;
        public UcSelectPartView UcSelectPart;
        SingleSelectionViewModel SingleSelectionVM;
        public SingleSelectionView SingleSelectionView;

        bool _partIsChecked;
        bool _selectPackageIsChecked;

        bool _btnBackIsEnabled;

        /// <summary>
        /// The handler runs on every set, even when the value is unchanged, but it acts only when
        /// the value is true.
        /// </summary>
        public bool PartIsChecked
        {
            get
            {
                return this._partIsChecked;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref _partIsChecked, value);
                // Turning this on clears SelectPackageIsChecked; that nested call gets false and
                // does nothing, so the two setters do not loop.
                this.checkEdit_Parts_CheckedChanged(value);
            }
        }

        public bool SelectPackageIsChecked
        {
            get
            {
                return this._selectPackageIsChecked;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref _selectPackageIsChecked, value);
                this.checkEdit_SelectPackage_CheckedChanged(value);
            }
        }



        public bool BtnBackIsEnabled
        {
            get
            {
                return this._btnBackIsEnabled;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref _btnBackIsEnabled, value);
            }
        }

        bool _btnNextIsEnabled;
        public bool BtnNextIsEnabled
        {
            get
            {
                return this._btnNextIsEnabled;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref _btnNextIsEnabled, value);
            }
        }
        bool _BtnSureIsEnable;
        public bool BtnSureIsEnable
        {
            get { return _BtnSureIsEnable; }
            set
            {
                this.RaiseAndSetIfChanged(ref _BtnSureIsEnable, value);
            }
        }
        bool _CheckBoxSelectPackageIsEnable;
        public bool CheckBoxSelectPackageIsEnable
        {
            get { return _CheckBoxSelectPackageIsEnable; }
            set
            {
                this.RaiseAndSetIfChanged(ref _CheckBoxSelectPackageIsEnable, value);
            }
        }

        /// <summary>
        /// Any failure while building the child controls or loading the title image is caught and
        /// only written to the console, so the wizard may open partly built.
        /// </summary>
        private void InitUIData()
        {
            try
            {
                InitUserControl();
                TitleViewModel.Image = new Bitmap("Images/Assets/L_自定义通用表向导.png");
            }
            catch (Exception ex)
            {
                Console.WriteLine("自定义图InitUIData()异常：" + ex.Message);
            }

        }

        private void InitUserControl()
        {
            // New view models are built on each call, so calling InitData again discards earlier
            // selections.
            UcSelectPartVM = new UcSelectPartViewModel();
            UcSelectPartVM.InitPartsData(_MainData);
            // Unsubscribing before subscribing keeps the handler attached once.
            UcSelectPartVM.SelectTreeNodeChanged -= SetButtonBySelecteNodeChanged;
            UcSelectPartVM.SelectTreeNodeChanged += SetButtonBySelecteNodeChanged;
            UcSelectPart = new UcSelectPartView() { DataContext = UcSelectPartVM };

            // Limits the selector to the single schema id built from "Package", so only nodes of
            // that schema can be picked.
            SingleSelectionVM = new SingleSelectionViewModel() { FilterSchemaIds = new List<string>(1) { "Package".ToSchemaId(SchemaOrigin.Doors) } };
            SingleSelectionVM.VerifiedSelectionChanged += SingleSelectionVM_VerifiedSelectionChanged;
            SingleSelectionView = new SingleSelectionView() { DataContext = SingleSelectionVM };
        }

        /// <summary>
        /// Ignores null selections, and it enables Finish from the package id alone, without
        /// re-checking the part selection.
        /// </summary>
        private void SingleSelectionVM_VerifiedSelectionChanged(MTreeNodeEntity obj)
        {
            if (obj != null)
            {
                BtnSureIsEnable = SingleSelectionVM.SelectedDataId != null;
            }
        }

        public void InitData(DataItem dataItem)
        {
            _MainData = dataItem;
            InitUIData();
            // The part-step handler sets titles, the Next and Back flags and the step event, so it
            // needs the child view models from InitUIData.
            PartIsChecked = true;
            // The package step stays locked until a part node is selected (see
            // SetButtonBySelecteNodeChanged).
            CheckBoxSelectPackageIsEnable = false;

        }

        void checkEdit_Parts_CheckedChanged(bool isChecked)
        {
            if (isChecked)
            {
                currentStep = "1";
                SelectPackageIsChecked = false;
                BtnBackIsEnabled = false;
                BtnNextIsEnabled = true;
                TitleViewModel.Title = "选择属性";
                TitleViewModel.Description = "选择要实例化的属性，选中一个复选框以递归选择属性。更改基本属性的默认值或在树下的编辑器中选择属性的子类型。此外，您可以通过更改其名称并添加自定义构造型作为元属性来修改实例。";
                ChangRightContentControl(CreateInstanceWizard.Parts);
            }
        }

        void checkEdit_SelectPackage_CheckedChanged(bool isChecked)
        {
            if (isChecked)
            {
                currentStep = "2";
                PartIsChecked = false;
                BtnBackIsEnabled = true;
                BtnNextIsEnabled = false;
                TitleViewModel.Title = "选择挂载包";
                TitleViewModel.Description = "选择一个包来保存要创建的实例规约。此向导提供系统或系统部件的复合结构的自动实例化。实例广泛用于仿真环境以及定义不同的系统配置和测试用例。";
                if (!IsLoadedPackageData)
                {
                    // Set before the first LoadData so that load leaves out the unspecified entry.
                    SingleSelectionVM.IncludeUnspecified = false;
                    SingleSelectionVM.LoadData();
                    IsLoadedPackageData = true;
                }
                IsSelectStepOfPacakge = true;
                ChangRightContentControl(CreateInstanceWizard.OwnerPackage);
            }
        }

        private void ChangRightContentControl(CreateInstanceWizard wizardStep)
        {
            if (WizardStepChanged != null)
            {
                WizardStepChanged(wizardStep);
            }
        }

        /// <summary>
        /// Always returns true, so the caller gets no failure signal from the organizing step.
        /// </summary>
        public bool BtnFinishSaveData()
        {

            OrganizationCreateInstanceConfigItems();
            return true;
        }

        /// <summary>
        /// A null list makes the lifted comparison null &gt; 0 false, so every flag turns off, the
        /// same as an empty list.
        /// </summary>
        void SetButtonBySelecteNodeChanged(List<string>? selectNodes)
        {
            CheckBoxSelectPackageIsEnable = (selectNodes?.Count > 0);
            BtnNextIsEnabled = (selectNodes?.Count > 0);

            // Finish requires a node selection, a visit to the package step and a chosen package.
            BtnSureIsEnable = (selectNodes?.Count > 0 && IsSelectStepOfPacakge && SingleSelectionVM?.SelectedDataId != null);
        }
        /// <summary>
        /// Produces the final config items from the part view model. If no property ids are
        /// selected, nothing here changes and the items from earlier stay in place.
        /// </summary>
        void OrganizationCreateInstanceConfigItems()
        {

            _TreeNodeEntitys = UcSelectPartVM.TreeNodeEntitys;
            List<string>? selectedPropertyIds = UcSelectPartVM.SelectedPropertyIds;
            List<MTreeNodeEntity> selectEntity = UcSelectPartVM.SelectNodeEntitys;
            // Unselected nodes are the whole tree minus the selected ones, compared with the node
            // type's own equality.
            List<MTreeNodeEntity> UnselectEntity = _TreeNodeEntitys.Except(selectEntity).ToList();
            if (selectedPropertyIds?.Count > 0)
            {
                _CreateInstanceConfigItems = UcSelectPartVM.ConfigInstanceItems;
                foreach (var selectEntity1 in selectEntity)
                {
                    // Each selected node is made sure to own a value entry; then the entry whose
                    // id equals the model id is merged into the main dictionary and removed from
                    // the list. For node "abc" with model "abc", the entry just added is the one
                    // merged and removed. For node "x_abc", entry "x_abc" stays, and only an
                    // existing "abc" entry is merged.
                    var configItem = GetConfigItemByNodeEntity(selectEntity1);
                    if (configItem != null)
                    {
                        //若自定义内容属性对象中不带有当前属性值
                        if (!configItem.PropertyValueDicList.Exists(o => o.EntityDataId == selectEntity1.DataId))
                        {
                            PropertyCustomValueEntity dic = new PropertyCustomValueEntity() { EntityDataId = selectEntity1.DataId };
                            configItem.PropertyValueDicList.Add(dic);
                        }
                        var customEntity = configItem.PropertyValueDicList.Find(x => x.EntityDataId == configItem.ModelData.Id);
                        if (customEntity != null)
                        {
                            // A null PropertyValueDic is replaced first, because the helper does
                            // not assign back.
                            if (configItem.PropertyValueDic == null)
                                configItem.PropertyValueDic = new Dictionary<string, string>();
                            UpdateMainPropertyDicByListDic(configItem.PropertyValueDic, customEntity);
                            configItem.PropertyValueDicList.Remove(customEntity);
                        }
                        else
                        {
                            // With no model-level entry, the main dictionary is reset to empty,
                            // dropping earlier Name and Value.
                            configItem.PropertyValueDic = new Dictionary<string, string>();
                        }
                    }
                }
                if (UnselectEntity != null && UnselectEntity.Count() > 0)
                {
                    foreach (var UnEntity in UnselectEntity)
                    {
                        var configItem = GetConfigItemByNodeEntity(UnEntity);
                        if (configItem != null)
                        {
                            // A child node (multiplicity) drops only its own value entry, and the
                            // item goes only when no entries remain; any other unselected node
                            // removes its item outright.
                            if (IsMultiplicityNode(UnEntity))
                            {
                                var customEntity = configItem.PropertyValueDicList.Find(o => o.EntityDataId == UnEntity.DataId);
                                if (customEntity != null)
                                {
                                    configItem.PropertyValueDicList.Remove(customEntity);
                                }
                                if (configItem.PropertyValueDicList.Count == 0)
                                {
                                    _CreateInstanceConfigItems.Remove(configItem);
                                }
                            }
                            else
                            {
                                _CreateInstanceConfigItems.Remove(configItem);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only when Tag2 is a FlagEntity whose IsChildNode is set; a null node, a null Tag2
        /// or any other tag type gives false.
        /// </summary>
        private bool IsMultiplicityNode(MTreeNodeEntity nodeEntity)
        {
            bool result = false;
            if (nodeEntity != null && nodeEntity.Tag2 != null)
            {
                var flag = nodeEntity.Tag2 as FlagEntity;
                if (flag != null)
                {
                    result = flag.IsChildNode;
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the parent node's Id, not its DataId, found by matching Id to the node's Pid; a
        /// root or unknown parent gives an empty string, which matches items whose PEntityId is
        /// empty.
        /// </summary>
        private string GetParentNodeDataId(MTreeNodeEntity nodeEntity)
        {
            string result = string.Empty;
            if (nodeEntity != null)
            {
                var parentEntity = _TreeNodeEntitys.Find(o => o.Id == nodeEntity.Pid);
                if (parentEntity != null)
                {
                    result = parentEntity.Id;
                }
            }
            return result;
        }

        private CreateInstanceConfigItem GetConfigItemByNodeEntity(MTreeNodeEntity nodeEntity)
        {
            CreateInstanceConfigItem result = null;
            if (nodeEntity != null)
            {
                // Keeps the text after the last underscore, so "p1_p2_abc" looks up model "abc"
                // and a DataId without underscores is used as it is.
                string? dataId = nodeEntity.DataId.Contains("_") ? nodeEntity.DataId.Split('_').Last() : nodeEntity.DataId;

                // Ordinary nodes must also match the parent id, because one model can appear under
                // several parents; child nodes match on the model id alone and take the first hit.
                if (!IsMultiplicityNode(nodeEntity))
                {
                    string PEntityId = GetParentNodeDataId(nodeEntity);
                    result = _CreateInstanceConfigItems.Find(o => o.ModelData.Id == dataId && o.PEntityId == PEntityId);
                }
                else
                {
                    result = _CreateInstanceConfigItems.Find(o => o.ModelData.Id == dataId);
                }
            }
            return result;
        }

        /// <summary>
        /// Mirrors the entity into the Name and Value keys: a non-empty value overwrites the key,
        /// an empty or null one removes it. For NameVal "Motor" and an empty ValueVal, Name becomes
        /// "Motor" and Value is removed.
        /// </summary>
        private void UpdateMainPropertyDicByListDic(Dictionary<string, string> mainDic, PropertyCustomValueEntity entity)
        {
            if (mainDic == null)
                mainDic = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(entity.NameVal))
            {
                mainDic["Name"] = entity.NameVal;
            }
            else if (mainDic.ContainsKey("Name"))
            {
                mainDic.Remove("Name");
            }
            if (!string.IsNullOrEmpty(entity.ValueVal))
            {
                mainDic["Value"] = entity.ValueVal;
            }
            else if (mainDic.ContainsKey("Value"))
            {
                mainDic.Remove("Value");
            }

        }
    }
}
