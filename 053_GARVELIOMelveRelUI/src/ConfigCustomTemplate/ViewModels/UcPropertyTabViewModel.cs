/*
 * Backs the template rule property panel. InitRuleData shows a rule's settings, and the enum
 * selections and picker commands then write changes straight back into that rule object. Ids
 * stored on the rule are turned into readable captions through the current work's data,
 * customization and schema lookups. Each command opens a modal dialog owned by the desktop main
 * window and updates the rule only when the dialog returns a usable result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using Avalonia.Controls.ApplicationLifetimes;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using ReactiveUI;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.UI.ConfigCustomTemplate.Views;
using GARVELIO.MelveRel.Word.DocTemplate;
using ViewModelBase = MelveRel.AppFrame.UI.ViewModels.ViewModelBase;

namespace GARVELIO.MelveRel.UI.ConfigCustomTemplate.ViewModels
{
    /// <summary>
    /// 模板配置的属性面板：编辑选中段落或域标签的规则（操作类型、数据格式、范围、数据类型、属性、填充规则），
    /// 修改直接写回当前规则对象
    /// </summary>
    public class UcPropertyTabViewModel : ViewModelBase
    {
        private MarkRuleItem _rule;
        private WordOperationType _selectedOperateType;
        private WordDataType _selectedContentDataType;
        private FillContentRule _selectedFillRule;
        private string _contentRange;
        private string _contentDataType;
        private string _elementProperty;

        public UcPropertyTabViewModel()
        {
            // Commands are created once for the panel's lifetime; each handler returns at once
            // while no rule has been loaded.
            SelectRangeCommand = ReactiveCommand.Create(SelectRange);
            SelectDataTypeCommand = ReactiveCommand.Create(SelectDataType);
            SelectPropertyCommand = ReactiveCommand.Create(SelectProperty);
        }

        public List<WordOperationType> DataSourceOfOperateType { get; private set; } = new List<WordOperationType>();
        public List<WordDataType> DataSourceOfContentDataType { get; private set; } = new List<WordDataType>();
        public List<FillContentRule> DataSourceOfFillRule { get; private set; } = new List<FillContentRule>();

        public ReactiveCommand<Unit, Unit> SelectRangeCommand { get; }
        public ReactiveCommand<Unit, Unit> SelectDataTypeCommand { get; }
        public ReactiveCommand<Unit, Unit> SelectPropertyCommand { get; }

        public WordOperationType SelectedOperateType
        {
            get => _selectedOperateType;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedOperateType, value);
                // RaiseAndSetIfChanged does not guard the next statement, so the rule is written
                // on every set, even when the value is unchanged.
                if (_rule != null) _rule.ContentOperationType = value;
            }
        }

        public WordDataType SelectedContentDataType
        {
            get => _selectedContentDataType;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedContentDataType, value);
                if (_rule != null) _rule.ContentDataType = value;
            }
        }

        public FillContentRule SelectedFillRule
        {
            get => _selectedFillRule;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedFillRule, value);
                if (_rule != null) _rule.RuleType = value;
            }
        }

        /// <summary>
        /// These three are display captions only; the ids behind them live on the rule and change
        /// only through the select commands.
        /// </summary>
        public string ContentRange { get => _contentRange; set => this.RaiseAndSetIfChanged(ref _contentRange, value); }
        public string ContentDataType { get => _contentDataType; set => this.RaiseAndSetIfChanged(ref _contentDataType, value); }
        public string ElementProperty { get => _elementProperty; set => this.RaiseAndSetIfChanged(ref _elementProperty, value); }

        /// <summary>
        /// 下拉列表取各枚举的全部值
        /// </summary>
        public void InitComBoxListData()
        {
            // The list properties raise no notices of their own, so replacing the lists needs the
            // explicit notices below for combo boxes to pick them up.
            DataSourceOfOperateType = Enum.GetValues<WordOperationType>().ToList();
            DataSourceOfContentDataType = Enum.GetValues<WordDataType>().ToList();
            DataSourceOfFillRule = Enum.GetValues<FillContentRule>().ToList();
            this.RaisePropertyChanged(nameof(DataSourceOfOperateType));
            this.RaisePropertyChanged(nameof(DataSourceOfContentDataType));
            this.RaisePropertyChanged(nameof(DataSourceOfFillRule));
        }

        /// <summary>
        /// 显示规则的当前值；之后的修改写回该规则
        /// </summary>
        public void InitRuleData(MarkRuleItem rule)
        {
            // Cleared first so that the setters called below only update the view and don't write
            // the loaded values into the previous rule or back into this one; storing the rule
            // last turns write-back on.
            _rule = null;
            SelectedOperateType = rule.ContentOperationType;
            SelectedContentDataType = rule.ContentDataType;
            SelectedFillRule = rule.RuleType;
            ContentRange = GetCaptions(rule.RangeDataIds);
            ContentDataType = GetSchemaCaption(rule.ContentDataSchemaId);
            ElementProperty = GetPropertyCaption(rule.ContentDataSchemaId, rule.PropertySchemaId);
            _rule = rule;
        }

        private static string GetCaptions(List<string> ids)
        {
            // A null list gives an empty string, and ids the current work can't resolve are
            // dropped, so three ids with one unknown join only two item values with ";".
            if (ids == null) return string.Empty;
            var names = new List<string>();
            foreach (var id in ids)
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem item))
                {
                    names.Add(item.Value);
                }
            }
            return string.Join(";", names);
        }

        private static string GetSchemaCaption(string schemaId)
        {
            if (string.IsNullOrEmpty(schemaId)) return string.Empty;
            // An unknown schema id is shown as the raw id rather than left blank.
            return SingleApp.Instance().CurrentWork.TryGetCustomizationItem(schemaId, out CustomizationItem item) ? item.Caption : schemaId;
        }

        private static string GetPropertyCaption(string schemaId, string propertyId)
        {
            if (string.IsNullOrEmpty(propertyId)) return string.Empty;
            // Searches the properties the lookup returns for the schema; if the lookup fails or
            // has no matching Id, the raw property id is shown.
            if (SchemaExtends.TryGetSchemaPropertyByStereotype(SingleApp.Instance().CurrentWork, schemaId, out List<SchemaPropertyItem> properties))
            {
                var property = properties.Find(o => o.Id == propertyId);
                if (property != null) return property.NameAs;
            }
            return propertyId;
        }

        private static Avalonia.Controls.Window GetOwner()
        {
            // Gives null when the app is not running under a classic desktop lifetime; the dialogs
            // below use it as their owner.
            return (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        }

        private async void SelectRange()
        {
            if (_rule == null) return;
            // The dialog works on a copy of the rule's ids, so closing it without a result leaves
            // the rule's list untouched; a null list starts with an empty selection.
            var viewModel = new MultiSelectionViewModel { SelectedDataIds = _rule.RangeDataIds?.ToList() ?? new List<string>() };
            var window = new ProjectTreeMultiSelectionView(viewModel) { Title = "选择内容数据范围" };
            var result = await window.ShowDialog<List<string>>(GetOwner());
            // A null result keeps the old range, while an empty list replaces it and leaves an
            // empty caption.
            if (result != null)
            {
                _rule.RangeDataIds = result;
                ContentRange = GetCaptions(result);
            }
        }

        /// <summary>
        /// 图表格式选图类型，其他格式选元素类型
        /// </summary>
        private async void SelectDataType()
        {
            if (_rule == null) return;
            string schemaId = null;
            // The current data format decides the picker: Diagram opens the diagram type dialog,
            // and only the first id it returns is kept.
            if (_rule.ContentDataType == WordDataType.Diagram)
            {
                var window = new MultipleSelectDiagramTypeView(new MultipleSelectDiagramTypeViewModel());
                var ids = await window.ShowDialog<List<string>>(GetOwner());
                schemaId = ids?.FirstOrDefault();
            }
            else
            {
                var viewModel = new ElementTypeSingleSelectionViewModel();
                var window = new ElementTypeSingleSelectionView(viewModel) { Title = "选择内容数据类型" };
                var node = await window.ShowDialog<MTreeNodeEntity>(GetOwner());
                schemaId = node?.Id;
            }

            // An empty choice leaves both the schema id and its caption as they were.
            if (!string.IsNullOrEmpty(schemaId))
            {
                _rule.ContentDataSchemaId = schemaId;
                ContentDataType = GetSchemaCaption(schemaId);
            }
        }

        private async void SelectProperty()
        {
            // A property can be chosen only after a content data type is set, because the picker
            // is filled with that schema's properties.
            if (_rule == null || string.IsNullOrEmpty(_rule.ContentDataSchemaId)) return;
            var viewModel = new SingleSelectSchemaPropertyViewModel();
            viewModel.InitData(_rule.ContentDataSchemaId);
            var window = new SingleSelectSchemaPropertyView(viewModel);
            var propertyId = await window.ShowDialog<string>(GetOwner());
            if (!string.IsNullOrEmpty(propertyId))
            {
                _rule.PropertySchemaId = propertyId;
                ElementProperty = GetPropertyCaption(_rule.ContentDataSchemaId, propertyId);
            }
        }
    }
}
