/*
 * Backs a single value editor that shows a check box when the value text parses as a boolean and a
 * combo box otherwise, and reports changes through two callbacks. InitValueData picks the control
 * and loads the value. IsCheckedValue passes every assignment out through CheckedValueChanged as
 * text, and StyleData passes every assignment to StyleDataChanged. The combo box starts with the
 * single preset item THIS and gains any other value it is given.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;
using ReactiveUI;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using GARVELIO.MelveRel.CommonClass;
using static System.Net.Mime.MediaTypeNames;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel
{
    public class UcWithValueOfChildViewModel : ViewModelBase
    {
        /// <summary>
        /// Receives each value assigned to StyleData, including null.
        /// </summary>
        public Action<DataStyleEntity> StyleDataChanged;
        /// <summary>
        /// 选中值改变时
        /// </summary>
        public Action<string> CheckedValueChanged;

        private DataStyleEntity? _StyleData;
        private string _OperationName;
        private string? _LineStyleName;

        private ObservableCollection<string>? _ComboBoxItemSource;

        private string? _SelectedBoxValue;
        private bool _IsCheckedValue;
        private bool _IsVisibleComboBox;
        private bool _IsVisibleCheckBox;

        public UcWithValueOfChildViewModel()
        {
            LineStyleName = "实线";

            this.ComboBoxItemSource = new ObservableCollection<string>()
            {
                "THIS"
            };
        }

        /// <summary>
        /// 数据样式
        /// </summary>
        public DataStyleEntity? StyleData
        {
            get => _StyleData;
            set
            {
                _StyleData = value;
                // The setter raises no property change, so bindings to StyleData are not
                // refreshed; only the callback learns of the value, even when the same value is
                // set again.
                OperationNameAndStyleDataStyleChanged(value);
            }
        }

        /// <summary>
        /// 操作名称
        /// </summary>
        public string OperationName
        {
            get => _OperationName;
            set => this.RaiseAndSetIfChanged(ref _OperationName, value);
        }

        /// <summary>
        /// 线型的名称
        /// </summary>
        public string? LineStyleName
        {
            get => _LineStyleName;
            set => this.RaiseAndSetIfChanged(ref _LineStyleName, value);
        }

        /// <summary>
        /// 组合选择项
        /// </summary>
        public ObservableCollection<string>? ComboBoxItemSource
        {
            get => _ComboBoxItemSource;
            set => this.RaiseAndSetIfChanged(ref _ComboBoxItemSource, value);
        }

        /// <summary>
        /// 选中的组合框的值
        /// </summary>
        public string? SelectedBoxValue
        {
            get => _SelectedBoxValue;
            set => this.RaiseAndSetIfChanged(ref _SelectedBoxValue, value);
        }

        public bool IsCheckedValue
        {
            get => _IsCheckedValue;
            set
            {
                this.RaiseAndSetIfChanged(ref _IsCheckedValue, value);
                // Runs on every assignment, even when the value is unchanged; the text is True or
                // False, which bool.TryParse in InitValueData reads back.
                if (CheckedValueChanged != null)
                {
                    CheckedValueChanged?.Invoke(value.ToString());
                }
            }
        }

        public bool IsVisibleComboBox
        {
            get => _IsVisibleComboBox;
            set => this.RaiseAndSetIfChanged(ref _IsVisibleComboBox, value);
        }

        public bool IsVisibleCheckBox
        {
            get => _IsVisibleCheckBox;
            set => this.RaiseAndSetIfChanged(ref _IsVisibleCheckBox, value);
        }

        /// <summary>
        /// 初始化值
        /// </summary>
        /// <param name="value"></param>
        public void InitValueData(string value)
        {
            // A null or empty value leaves the visibility flags as they were, both false on a new
            // instance.
            if (!string.IsNullOrEmpty(value))
            {
                // For example, true shows the check box ticked and reports True; abc shows the
                // combo box, reports False when a callback is set, adds abc to the items once and
                // selects it.
                if (bool.TryParse(value, out var bValue))
                {
                    IsVisibleComboBox = false;
                    IsVisibleCheckBox = true;
                    IsCheckedValue = bValue;
                }
                else
                {
                    IsVisibleComboBox = true;
                    IsVisibleCheckBox = false;
                    IsCheckedValue = false;

                    if (!this.ComboBoxItemSource.Contains(value))
                    {
                        this.ComboBoxItemSource.Add(value);
                    }
                    this.SelectedBoxValue = value;
                }
            }
        }

        /// <summary>
        /// 操作名称和样式改变
        /// </summary>
        /// <param name="changedData"></param>
        private void OperationNameAndStyleDataStyleChanged(DataStyleEntity? changedData)
        {
            if (StyleDataChanged != null)
            {
                StyleDataChanged(changedData);
            }
        }
    }
}
