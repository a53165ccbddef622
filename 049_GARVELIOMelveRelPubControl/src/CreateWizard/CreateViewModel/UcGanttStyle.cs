/*
 * Backs a property grid for a Gantt chart's style, turning four settings (bar color, horizontal
 * grid lines, bar labelling and icons) into editable text rows and reading edited rows back into
 * the typed properties. BindData builds the rows from the current property values, words their
 * names by the chart's schema id, and rebuilds the grouped DataGridCollectionView the grid binds
 * to. GetData parses the rows back, so it depends on BindData having filled the list first.
 * GanttStylePropertyData is the row type, raising change notifications for its name and value.
 */
using Avalonia.Collections;
using Avalonia.Media;
using ReactiveUI;
using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.PubControl.CreateWizard.CreateViewModel
{
    /// <summary>
    /// 设置甘特图样式的UserControl视图模型
    /// </summary>
    public class UcGanttStyleViewModel : ViewModelBase
    {
        /// <summary>
        /// 设置甘特图样式的属性编辑框的视图模型
        /// </summary>
        private GanttStylePropertyData _SelectedPropertyDataEntity = null!;
        /// <summary>
        /// Replaced as a whole by BindingDataSource; the setter notifies so the grid picks up the
        /// new view.
        /// </summary>
        private DataGridCollectionView _DataGridPropertyDataSource = null!;
        /// <summary>
        /// 设置甘特图样式的属性数据源
        /// </summary>
        private List<GanttStylePropertyData> ListPropertyDataEntitys = new List<GanttStylePropertyData>();
        /// <summary>
        /// Starts with an ungrouped view over the still-empty list, which BindData later replaces.
        /// </summary>
        public UcGanttStyleViewModel()
        {
            DataGridPropertyDataSource = new DataGridCollectionView(ListPropertyDataEntitys);
        }

        #region Getset方法
        /// <summary>
        /// 甘特图条的颜色
        /// </summary>
        public Color BarColor { get; set; }
        /// <summary>
        /// 是否显示网格水平线
        /// </summary>
        public bool ShowHGridLine { get; set; }
        /// <summary>
        /// 甘特图条上的显示内容字符串，逗号分割
        /// </summary>
        public string BarsLabeling { get; set; } = null!;
        /// <summary>
        /// 是否显示图标
        /// </summary>
        public bool ShowIcons { get; set; }
        #endregion
        /// <summary>
        /// 方法：给设置甘特图布局的表格数据填充数据方法
        /// </summary>
        public void BindData(string schemaId)
        {
            // objectName words the bar color and bar label rows, and objectName2 words the icon
            // row; an id in the third branch yields "能力提供条颜色" and "显示能力图标".
            string objectName = schemaId;
            string objectName2 = string.Empty;
            if (schemaId == "43b741a7-9be0-4bcb-9c05-7cbf391ee458" || schemaId == "25bb0ee1-c5b0-e4c2-ef84-c4862192ea7b")
            {
                objectName = "资源";
                objectName2 = "配置版本";
            }
            else if (schemaId == "1c05dedd-21ab-4ce6-af6a-d25edfb18e2a")
            {
                objectName = "实际战略阶段";
                objectName2 = objectName;
            }
            else if (schemaId == "52617D14-AB94-445B-B7AD-85012CA52BE4" || schemaId == "3e7df40d-67b6-3136-6cda-ef04c8ba16e8" || schemaId == "9a402ca7-a1b5-4219-8557-74bc805c76a9" || schemaId == "2e162a53-3560-4a43-9e0f-c42f0814dbad")
            {
                objectName = "能力提供";
                objectName2 = "能力";
            }
            else if (schemaId == "C108E8E0-81C3-425D-AD32-94DA89C3A4E4" || schemaId == "f91780ce-7c05-d9f9-c170-4be6bcd0cae3" || schemaId == "3a3a1592-2462-440e-8e83-9a64565fb61f" || schemaId == "0aa4b202-4ff1-46d8-a405-42849f7568d9")
            {
                objectName = "项目";
                objectName2 = "项目";
            }
            else if (schemaId == "D6288B47-FE51-4E34-8CC2-C4112AC46F1C" || schemaId == "b39a22e5-133b-1992-3b3e-982c905ebefc" || schemaId == "c04eb9cd-bb25-4955-86c4-38593e9e95d9" || schemaId == "9c7e1ce0-eaac-4927-9cb6-341caee82199")
            {
                objectName = "资源";
                objectName2 = "配置版本";
            }
            else if (schemaId == "A837502A-D4B8-4FFC-AB82-687EF053B975")
            {
                objectName = "实际战略阶段";
                objectName2 = objectName;
            }
            else
            {
                // Any id not listed above gets the same strategic-phase wording as the two
                // branches that name it.
                objectName = "实际战略阶段";
                objectName2 = objectName;
            }
            // Clearing first lets BindData run again without duplicating rows.
            ListPropertyDataEntitys.Clear();
            // Values are stored as text, with the color from Color.ToString and the booleans as
            // "True" or "False", and GetData parses them back.
            var barColor = new GanttStylePropertyData
            {
                PropertyId = "BarColor",
                PropertyName = objectName + "条颜色",
                PropertyValue = BarColor.ToString(),
                Group = "图属性",
                EditControlType = "ColorPicker",
                PropertyTag = "BarColor"
            };
            ListPropertyDataEntitys.Add(barColor);
            var ShowHGridLin = new GanttStylePropertyData
            {
                PropertyId = "ShowHGridLine",
                PropertyName = "显示水平网格线",
                PropertyValue = ShowHGridLine.ToString(),
                Group = "图属性",
                EditControlType = "CheckBox",
                PropertyTag = "ShowHGridLine"
            };
            ListPropertyDataEntitys.Add(ShowHGridLin);
            // BarsLabeling is stored unchanged, so a null property gives a null row value.
            var barsLabeling = new GanttStylePropertyData
            {
                PropertyId = "BarsLabeling",
                PropertyName = objectName + "条标签",
                PropertyValue = BarsLabeling,
                Group = "图属性",
                EditControlType = "ComboBox",
                PropertyTag = "BarsLabeling"
            };
            ListPropertyDataEntitys.Add(barsLabeling);
            var showIcons = new GanttStylePropertyData
            {
                PropertyId = "ShowIcons",
                PropertyName = "显示" + objectName2 + "图标",
                PropertyValue = ShowIcons.ToString(),
                Group = "图属性",
                EditControlType = "CheckBox",
                PropertyTag = "ShowIcons"
            };
            ListPropertyDataEntitys.Add(showIcons);
            // A new view is built on every call so the grid receives a fresh source grouped by
            // Group; all four rows share one group.
            BindingDataSource();
        }
        /// <summary>
        /// 绑定数据
        /// </summary>
        private void BindingDataSource()
        {
            //1.创建表格视图数据源
            DataGridPropertyDataSource = new DataGridCollectionView(ListPropertyDataEntitys);
            //2.数据分组
            DataGridPropertyDataSource.GroupDescriptions.Add(new DataGridPathGroupDescription(nameof(GanttStylePropertyData.Group)));
        }

        #region Getset

        /// <summary>
        /// 表格选中值
        /// </summary>
        public GanttStylePropertyData SelectedPropertyDataEntity
        {
            get { return _SelectedPropertyDataEntity; }
            set
            {
                // Stores the grid's selected row without raising a change notification.
                _SelectedPropertyDataEntity = value;
            }
        }
        /// <summary>
        /// 表格数据源
        /// </summary>
        public DataGridCollectionView DataGridPropertyDataSource
        {
            get { return _DataGridPropertyDataSource; }
            set { this.RaiseAndSetIfChanged(ref _DataGridPropertyDataSource, value); }
        }
        #endregion
        /// <summary>
        /// Copies row values back into the typed properties by PropertyTag; BarsLabeling is copied
        /// unparsed and becomes null if its row is missing.
        /// </summary>
        public void GetData()
        {
            //甘特图条的颜色
            var barColor = this.ListPropertyDataEntitys.Find(o => o.PropertyTag == "BarColor")?.PropertyValue;
            // An empty, missing or unparsable value leaves the current property unchanged.
            if (!string.IsNullOrEmpty(barColor))
            {
                if (Color.TryParse(barColor, out var color))
                {
                    this.BarColor = color;
                }
            }
            //是否显示水平网格线
            var ShowHGridLine = this.ListPropertyDataEntitys.Find(o => o.PropertyTag == "ShowHGridLine")?.PropertyValue;
            if (!string.IsNullOrEmpty(ShowHGridLine))
            {
                // Boolean.TryParse ignores case, so the "True" or "False" written by BindData
                // parses back.
                if (Boolean.TryParse(ShowHGridLine, out var ShowHGridLin))
                {
                    this.ShowHGridLine = ShowHGridLin;
                }
            }

            //设置条标签可选布局
            this.BarsLabeling = this.ListPropertyDataEntitys.Find(o => o.PropertyTag == "BarsLabeling")?.PropertyValue!;
            //显示图标
            var showIcons = this.ListPropertyDataEntitys.Find(o => o.PropertyTag == "ShowIcons")?.PropertyValue;
            if (!string.IsNullOrEmpty(showIcons))
            {
                if (Boolean.TryParse(showIcons, out var showIcon))
                {
                    this.ShowIcons = showIcon;
                }
            }
        }
    }

    /// <summary>
    /// 甘特图布局设置界面的属性
    /// </summary>
    public class GanttStylePropertyData : ViewModelBase
    {
        /// <summary>
        /// Only the name and value raise change notifications; the other properties are assigned
        /// once when BindData builds the row.
        /// </summary>
        private string _PropertyName = null!;
        private string _PropertyValue = null!;
        /// <summary>
        /// 属性Id
        /// </summary>
        public string PropertyId {  get; set; }
        /// <summary>
        /// 属性名
        /// </summary>
        public string PropertyName
        {
            get { return _PropertyName; }
            set { this.RaiseAndSetIfChanged(ref _PropertyName, value); }
        }
        /// <summary>
        /// 属性值
        /// </summary>
        public string PropertyValue
        {
            get { return _PropertyValue; }
            set { this.RaiseAndSetIfChanged(ref _PropertyValue, value); }
        }
        /// <summary>
        /// 属性分组
        /// </summary>
        public string Group { get; set; }
        /// <summary>
        /// 属性编辑控件类型
        /// </summary>
        public string EditControlType { get; set; }
        /// <summary>
        /// 属性标记
        /// </summary>
        public string PropertyTag {  get; set; }
    }
}
