/*
 * Edits a choice property with a drop-down whose items depend on the property's name.
 * InstantiatedEditor creates the combo box once. The first FillEditorContent fills it through
 * SetComboBoxItems, selects the item matching the value and opens the list, and a later user
 * selection writes the item's text to Value. The isInit flag is shared so that selections made
 * while loading are not written back. Items are built only while the list is empty, so the first
 * successful build is reused on later fills.
 */
using MelveRel.DiagramMap.Core.Common;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.UI.CustomDiagram.MapPropertyBuild;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Editor
{
    public class ComboSelectEditor : PropertyEditor
    {
        private ComboBox comboBox;

        private bool isInit = false;



        /// <summary>
        /// 实例化编辑器
        /// </summary>
        public override void InstantiatedEditor()
        {
            if (comboBox == null)
            {
                comboBox = new ComboBox();
                comboBox.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
                comboBox.SelectionChanged += ComboBox_SelectionChanged;
            }

            this.editCtl = comboBox;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isInit)
            {
                return;
            }
            var comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                // The item is stored as text, so an enum item such as a LineType member is written
                // as its name, not as the enum value.
                this.Value = comboBox.SelectedItem.ToString();
            }

        }

        /// <summary>
        /// 显示的值
        /// </summary>
        /// <param name="val">值</param>
        /// <returns></returns>
        public override List<DisplayModel> GetDisplayValue(object? val)
        {
            return new List<DisplayModel>()
            {
                new DisplayModel()
                {
                    Text = val?.ToString()
                }
            };
        }
        public override void FillEditorContent(object? val)
        {
            isInit = true;
            // If no rule in SetComboBoxItems matches the name, the list stays empty and the build
            // is tried again on the next fill.
            if (comboBox.Items.Count == 0)
            {
                SetComboBoxItems();
            }
            // Selection picks the item whose text matches the value's text, so string and enum
            // items are both found.
            comboBox.SelectedItem = comboBox.Items.Cast<object>().FirstOrDefault(item => item?.ToString() == val?.ToString());
        
            // If no item matched, SelectedItem was set to null above, so the list opens with
            // nothing selected; isInit is still set, so nothing here is written back.
            comboBox.IsDropDownOpen = true;
            isInit = false;
        }

        /// <summary>
        /// 设置枚举类型的下拉框
        /// </summary>
        private void SetComboBoxItems()
        {
            // The else-if chain compares the whole name, so at most one of these string lists is
            // used; the later checks are independent substring tests, so one name can add several
            // enum sets as well. Example: a name equal to "Layout" gets just "Tree" and "Radial".
            this.comboBox.Items.Clear();
            List<string> names=null;
            if (this.name == nameof(TranslateExt.LegendLocation))
            {
                names = new List<string> { "Top-Left Corner", "Above Column Header", "Do Not Display" };

            }
            else if (this.name == nameof(TranslateExt.Direction))
            {
                names = new List<string> { "Row to column", "Column to row", "Both" };
            }else if(this.name==nameof(TranslateExt.ColumnOwnerDisplayMode) || this.name == nameof(TranslateExt.RowOwnerDisplayMode))
            {
                //出现所属者头的是树 或图
                names = new List<string> { "Compact tree","Hidden","Full qualified name","Complete tree" };

            }
            else if (this.name==nameof(TranslateExt.ColumnTextDirection))
            {
                names = new List<string> { "Vertical", "Horizontal" };

            }else if(this.name== nameof(TranslateExt.RowSortingMode)  || this.name == nameof(TranslateExt.ColumnSortingMode))
            {
                //行排列
                names = new List<string> { "Ascending", "Descending", "Custom" };

            }else if(this.name==nameof(TranslateExt.ShowElement))
            {
                //默认元素
                names = new List<string> { "All", "With relations", "Winthout relations", "Columns without relations", "Row without relations" };

            }else if(this.name == nameof(TranslateExt.Layout))
            {
                names = new List<string>() { "Tree", "Radial" };
            }
            if(names != null)
            {
                foreach (var name in names)
                {
                    //重复不添加
                    if (this.comboBox.Items.Contains(name))
                    {
                        continue;
                    }
                    this.comboBox.Items.Add(name);
                }
            }
            //Text的大类型判断
            if (name.Contains(nameof(ColumnConstantLabel.VisibleStyle)))
            {
                var values = Enum.GetValues(typeof(StereotypeVisibleStyle));
                foreach (var value in values)
                {
                    if (this.comboBox.Items.Contains(value))
                    {
                        continue;
                    }
                    this.comboBox.Items.Add(value);
                }
            }
            //线的大类型判断
            if (name.Contains(nameof(GARVELIO.MelveRel.UI.CustomDiagram.MapPropertyBuild.LineStyleProperty.LineType)))
            {
                var values = Enum.GetValues(typeof(LineType));
                foreach (var value in values)
                {
                    if (this.comboBox.Items.Contains(value))
                    {
                        continue;
                    }
                    this.comboBox.Items.Add(value);
                }
            }
            //位置上的 填充方式
            if (name.Contains("FillMode"))
            {
                var values = Enum.GetValues(typeof(FillPattern.RegionFillMode));
                foreach (var value in values)
                {
                    if (this.comboBox.Items.Contains(value))
                    {
                        continue;
                    }
                    this.comboBox.Items.Add(value);
                }
            }
            //箭头类型
            if (name.Contains(nameof(LineCap)))
            {
                // Items here come from LineCap.Values rather than Enum.GetValues, with the same
                // duplicate check.
                foreach (var value in LineCap.Values)
                {
                    if (this.comboBox.Items.Contains(value))
                    {
                        continue;
                    }
                    this.comboBox.Items.Add(value);
                }
            }

            if(name.Contains(nameof(TranslateExt.FontStyle)))
            {
                // FontStyle members are added as enum values and later written back as their
                // names.
                var values = Enum.GetValues(typeof(FontStyle));
                foreach (var value in values)
                {
                    if (this.comboBox.Items.Contains(value))
                    {
                        continue;
                    }
                    this.comboBox.Items.Add(value);
                }
            }
            //虚线实线
            if (name.Contains(nameof(TranslateExt.DashStyle)))
            {
                // These two strings are added without a duplicate check; the Clear at the start
                // keeps repeated builds from doubling them.
                this.comboBox.Items.Add("虚线");
                this.comboBox.Items.Add("实线");
            }
        }
    }
}
