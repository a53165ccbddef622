/*
 * View-model state for a table view, built on ReactiveUI: each public property writes its backing
 * field through RaiseAndSetIfChanged so bound Avalonia controls update, and several setters also
 * change related state. Setting FilterText re-filters the rows, setting IsElementTypeVisible
 * resizes a grid column, and setting IsMetricTableTable to true hides the create button. The
 * commands for navigation, row editing, export, refresh and column or row visibility are declared
 * here with public setters and stay null until another part of the class assigns them.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface;
using Avalonia.Controls;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    /// <summary>
    /// 表格ViewModel
    /// </summary>
    public partial class TableViewModel : BaseChildViewModel, ITableMatrixOperate
    {
        #region 属性设置
        //表格关联数据
        private DataItem MainData = null;

        /// <summary>
        /// 表格元素数据
        /// </summary>
        private List<DataItem> TableDataResult = null;

        /// <summary>
        /// 唯一标识
        /// </summary>
        private string DefaultOwnerElementId = "";

        /// <summary>
        /// 变量仅配置包含关系数据
        /// <para>默认true</para>
        /// </summary>
        private bool isTypeIncludeSubtypes = true;
        /// <summary>
        /// 属性数据
        /// </summary>
        private IDataPropertyAccess dataPropertyAccess = null;

        /// <summary>
        /// 当前视图
        /// </summary>
        private DiagramTable CurrentTableDiagram;

        /// <summary>
        /// 过滤值
        /// </summary>
        public string ElementType { get => eleType; set => this.RaiseAndSetIfChanged(ref eleType, value); }
        private string eleTypeValue = "";
        /// <summary>
        /// Backing field of ElementType; eleTypeValue is a separate field that the ElementType
        /// property neither reads nor writes.
        /// </summary>
        private string eleType = "";

        /// <summary>
        /// 名称显示
        /// </summary>
        private string rangeValue = "";
        /// <summary>
        /// Backing field of Range; rangeValue is a separate field that the Range property neither
        /// reads nor writes.
        /// </summary>
        private string range = "";
        public string Range
        {
            get => range; set => this.RaiseAndSetIfChanged(ref range, value);
        }


        private string _FilterText;
        /// <summary>
        /// Search text applied to the table rows.
        /// </summary>
        public string FilterText
        {
            get => _FilterText;
            set
            {
                this.RaiseAndSetIfChanged(ref _FilterText, value);
                FilterTableRowData();
            }
        }
        private bool _IsElementTypeVisible;
        /// <summary>
        /// 设置元素类型和范围是否显示
        /// <para>true：显示</para>
        /// <para>false：隐藏</para>
        /// </summary>
        public bool IsElementTypeVisible
        {
            get => _IsElementTypeVisible;
            // Also drives ColumnWidth, so one assignment both raises the visibility notification
            // and resizes the column.
            set
            {
                this.RaiseAndSetIfChanged(ref _IsElementTypeVisible, value);
                // True gives the column one star share of the space left over, while false
                // collapses it to zero width. For example, setting false hides the element type
                // and range area without removing it from the layout.
                ColumnWidth = value ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
            }
        }
        /// <summary>
        /// 元素类型名称
        /// </summary>
        public string ElementTypeName
        {
            get => _ElementTypeName;
            set => this.RaiseAndSetIfChanged(ref _ElementTypeName, value);
        }

        public string RangeName
        {
            get => _RangeName;
            set
            {
                this.RaiseAndSetIfChanged(ref _RangeName, value);
            }
        }

        /// <summary>
        /// 头部在主页面中是否显示
        /// True：显示
        /// False：隐藏
        /// </summary>
        public bool IsVisibleHead
        {
            get => _isVisibleHead;
            set => this.RaiseAndSetIfChanged(ref _isVisibleHead, value);
        }

        /// <summary>
        /// 普通菜单附加设置
        /// </summary>
        public string PresentationAddInfo { private get; set; }

        /// <summary>
        ///  菜单是否显示
        /// </summary>
        public bool IsVisibleMenu
        {
            get => _IsVisibleMenu;
            set => this.RaiseAndSetIfChanged(ref _IsVisibleMenu, value);
        }

        public bool IsShowSet
        {
            get => _isShowSet;
            set => this.RaiseAndSetIfChanged(ref _isShowSet, value);
        }



        /// <summary>
        /// Holds whatever IsElementTypeVisible last chose until that property is first set.
        /// </summary>
        private GridLength _ColumnWidth;  //表示列宽

        public GridLength ColumnWidth
        {
            get => _ColumnWidth;
            set => this.RaiseAndSetIfChanged(ref _ColumnWidth, value);
        }

        /// <summary>
        /// 表格数据
        /// </summary>
        private Property.ViewModels.BaseTableViewModel _BaseTable;
        /// <summary>
        /// Nested table view model that holds the grid data; replacing the instance raises a change
        /// notification so bindings pick up the new table.
        /// </summary>
        public Property.ViewModels.BaseTableViewModel BaseTable
        {
            get => this._BaseTable;
            set => this.RaiseAndSetIfChanged(ref _BaseTable, value);
        }

        private bool backEnable;
        /// <summary>
        /// 返回控制
        /// </summary>
        public bool BackEnable
        {
            get => backEnable;
            set => this.RaiseAndSetIfChanged(ref backEnable, value);
        }

        private bool forwardEnable;
        /// <summary>
        /// 前进控制
        /// </summary>
        public bool ForwardEnable
        {
            get => forwardEnable;
            set => this.RaiseAndSetIfChanged(ref forwardEnable, value);
        }

        /// <summary>
        /// 创建/添加按钮显示控制属性
        /// </summary>
        private bool _BtnCreateVisible;
        public bool BtnCreateVisible
        {
            get => _BtnCreateVisible;
            set => this.RaiseAndSetIfChanged(ref _BtnCreateVisible, value);
        }

        private bool _IsMetricTable;
        /// <summary>
        /// 是否是自定义表格
        /// </summary>
        public bool IsMetricTableTable
        {
            get => _IsMetricTable;
            set
            {
                this.RaiseAndSetIfChanged(ref _IsMetricTable, value);
                // Only the true branch acts: setting true forces BtnCreateVisible to false, but
                // setting false leaves BtnCreateVisible as it was. A table switched back from
                // metric mode therefore keeps its create button hidden until something sets
                // BtnCreateVisible again.
                if (value)
                {
                    BtnCreateVisible = !value;
                }
            }
        }

        private bool _BtnAddVisible;
        /// <summary>
        /// 创建/添加按钮显示控制属性
        /// </summary>
        public bool BtnAddVisible
        {
            // Independent of IsMetricTableTable; switching to metric mode hides only the create
            // button, not this one.
            get { return _BtnAddVisible; }
            set => this.RaiseAndSetIfChanged(ref _BtnAddVisible, value);
        }
        #endregion

        #region 切换命令

        //选择元素类型

        public ReactiveCommand<Unit, Unit> ElementTypeCommand { get; set; }

        //过滤范围
        public ReactiveCommand<Unit, Unit> RangeCommand { get; set; }

        public ReactiveCommand<Unit, Unit> DoBackCommand { get; set; }

        public ReactiveCommand<Unit, Unit> DoForwardCommand { get; set; }


        public ReactiveCommand<Unit, Unit> FixDataCommand { get; set; }

        //新增行

        public ReactiveCommand<Unit, Unit> AddDataCommand { get; set; }

        //删除行

        public ReactiveCommand<Unit, Unit> DeleteDataCommand { get; set; }

        //移除

        public ReactiveCommand<Unit, Unit> RemoveFromViewCommand { get; set; }

        //上移

        public ReactiveCommand<Unit, Unit> UpDataCommand { get; set; }

        //下移

        public ReactiveCommand<Unit, Unit> DownDataCommand { get; set; }


        public ReactiveCommand<Unit, Unit> ExportDataCommand { get; set; }

        /// <summary>
        /// 刷新表格
        /// </summary>
        public ReactiveCommand<Unit, Task> RefreshCommand { get; set; }

        /// <summary>
        /// 隐藏列设置
        /// </summary>
        public ReactiveCommand<Unit, Unit> HideSetCommand { get; set; }
        /// <summary>
        /// 展示隐藏行
        /// </summary>
        public ReactiveCommand<Unit, Unit> DisplaySetCommand { get; set; }

        #endregion
    }
}
