/*
 * Shows a floating, draggable window where the user picks one tree-node value for one property of
 * a data item, and writes that choice back. OnShow builds a fresh view model, sets its schema
 * filters through SetCondition, loads the data, and places the window inside the working area of
 * the screen that contains the given point. Confirming by button or double-click writes the value
 * inside a command transaction, then refreshes the tree node and fires property-change triggers.
 * Losing activation hides the window instead of closing it.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform; 
using Avalonia.ReactiveUI;
using System;
using System.Collections.Generic; 
using System.Linq;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.DataService.Converters;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.PubControl.Views;

public partial class FloatingSingleSelectionView : ReactiveWindow<SingleSelectionViewModel>
{
    public FloatingSingleSelectionView()
    {
        InitializeComponent();

        // Tunnel routing lets the window start a drag from a press anywhere in it, because the
        // window receives the event before its child controls do.
        this.AddHandler(PointerPressedEvent, Window_PointerPressed, RoutingStrategies.Tunnel);//鼠标点击实现拖动
        this.AddHandler(PointerMovedEvent, Window_PointerMoved, RoutingStrategies.Tunnel);
    }

    private void Window_Deactivated(object sender, EventArgs e)
    {
        // Hiding rather than closing keeps this window instance usable for a later OnShow, since
        // Avalonia cannot show a closed window again.
        this.Hide();
        Topmost = false;
    }

    private DataItem mainData = null;
    string currentProperty = null;
    SingleSelectionViewModel viewModel = null;
    public void OnShow(DataItem dataItem, string propertyName, PixelPoint p)
    {
        // Each call creates a new view model, and the handlers below are attached to that new
        // instance.
        viewModel = new SingleSelectionViewModel();
        mainData = dataItem;
        currentProperty = propertyName;
        // Must run after mainData and currentProperty are set and viewModel exists, and before
        // LoadData, so the filters apply to the loaded data.
        SetCondition();
        viewModel.MainData = dataItem;

        viewModel.VerifiedSelectionChanged += ViewModel_VerifiedSelectionChanged;
        viewModel.OnItemDoubleClicked += ViewModel_OnItemDoubleClicked;
        this.singleSelectionView.DataContext = viewModel;
        this.ViewModel = viewModel;
        this.ViewModel.LoadData();
        this.Topmost = true;

        var screen = Screens.All.FirstOrDefault(s => s.Bounds.Contains(p));
        // If no screen contains the point, the window shows at its previous position.
        if (screen != null)
        {
            // 获取缩放比例
            double scaling = screen.Scaling;

            // 根据缩放比例调整窗口尺寸
            int windowWidth = (int)(this.Width * scaling * 1.2);
            int windowHeight = (int)(this.Height * scaling) ;
            // 调整坐标，确保窗口完全位于屏幕内
            int x = p.X;
            int y = p.Y;

            // 确保右边缘不超出屏幕
            if (x + windowWidth > screen.WorkingArea.Right)
            {
                // Right and bottom are clamped before left and top, so a window larger than the
                // working area keeps its top-left corner visible. Example: with the right edge at
                // 1920, x 1800 and width 540, x becomes 1380.
                x = screen.WorkingArea.Right - windowWidth;
            }

            // 确保下边缘不超出屏幕
            if (y + windowHeight > screen.WorkingArea.Bottom)
            {
                y = screen.WorkingArea.Bottom - windowHeight;
            }

            // 确保左边缘不超出屏幕
            if (x < screen.WorkingArea.X)
            {
                x = screen.WorkingArea.X;
            }

            // 确保顶部边缘不超出屏幕
            if (y < screen.WorkingArea.Y)
            {
                y = screen.WorkingArea.Y;
            }

            // 设置调整后的位置
            this.Position = new PixelPoint(x, y);
        }
        this.Show();
    }

    private void ViewModel_OnItemDoubleClicked(MTreeNodeEntity obj)
    {
        // A double-click confirms through the same path as the OK button, with null arguments.
        OK_Click(null, null);
    }

    private void ViewModel_VerifiedSelectionChanged(MTreeNodeEntity obj)
    {
        // OK stays disabled until the view model reports a verified selection.
        this.sureBtn.IsEnabled = obj is not null;
    }

    private void StackPanel_SizeChanged(object? sender, SizeChangedEventArgs e)
    {
    }

    private void Window_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        this.BeginMoveDrag(e);
    }

    private void Window_PointerMoved(object sender, PointerEventArgs e)
    {

    }

    private void ItemControl_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        e.Handled = true;
    }

    void SetCondition()
    {
        // Stays empty if any lookup below fails, so no schema filter is derived.
        List<string> filterSchemaIds = new List<string>();
        //根据属性过滤数据
        if (SchemaExtends.TryGetActualSchemaProperty(SingleApp.Instance().CurrentWork, mainData.Id, out var properties))
        {
            DataProperty? dataProperty = null ;
            if (DataExtends.TryGetDataProperty(SingleApp.Instance().CurrentWork, mainData, currentProperty, out dataProperty, false)) 
            {
                var find = properties.Find(o => o.Id == dataProperty.SchemaId);
                if (find is not null)
                {
                    // The data source type is either parsed as a list of ids, or used as a single
                    // schema id that becomes the only filter.
                    if( find.Control.DataSourceType.IsGuids(out var tn ))
                    {
                        filterSchemaIds = tn;
                    }
                    else
                    {
                        filterSchemaIds = new List<string>() { find.Control.DataSourceType };
                    }
                } 
            }
        }
        viewModel.FilterSchemaIds = filterSchemaIds;

        //如果是类型,加载扩展类的确认
        if (this.currentProperty== "type")
        {
            // For the "type" property of Property or Port descendants, the unspecified entry is
            // left out.
            if(mainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property"))
                || mainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
            {
                viewModel.IncludeUnspecified = false;
            }
        }
    }

    private void OK_Click(object sender, RoutedEventArgs e)
    {
        // The transaction opens first, and every exit path ends it, including the early return for
        // an unchanged value.
        WholeCommandService.Instance().BeginTransactionCommandSet("类型修改");

        var value = "";
        //数据属性设置
        string newSchemaId = this.viewModel.SelectedDataId;
        //检查数据属性
        if (DataExtends.TryGetDataProperty(SingleApp.Instance().CurrentWork, mainData, currentProperty, out var dataProperty, false))
        {
            // The old value is kept so the trigger service receives both the new value and the
            // previous one.
            value= dataProperty.Value;
            // A null stored value counts as an empty string, so choosing the same value leaves the
            // data untouched.
            if ((dataProperty.Value??"") == this.viewModel.SelectedDataId)
            {
                WholeCommandService.Instance().EndTransactionCommandSet("");
                return ;
            } 
            if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, dataProperty.SchemaId, out var pro))
            {
               mainData.TrySetDataPropertyValue(currentProperty, this.viewModel.SelectedDataId);

                //刷新GUI显示的节点 
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(mainData);

                //通知触发属性发生改变了
                PropertyTriggerServiceProxyer.Instance().RefreshDataByPropertyValueChanged(mainData, pro, newSchemaId, value);
            }
        }

        WholeCommandService.Instance().EndTransactionCommandSet("");

        this.Hide();
        Topmost = false;
    }
}
