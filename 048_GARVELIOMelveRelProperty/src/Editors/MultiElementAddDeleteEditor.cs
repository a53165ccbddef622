/*
 * Edits a property whose value is a ';'-separated list of element ids. It shows each id as an
 * icon-and-caption row and offers buttons that create or delete the referenced elements inside one
 * undoable command set. GetDisplayValue parses the value into the shared result list, and
 * FillEditorContent must run after it to turn that list into ListBox rows whose Tag holds the
 * DisplayModel. A pointer press that no child control handles records a screen position and opens
 * a checkbox or tree multi-select dialog, depending on the control type. Any change is written
 * back by assigning Value.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using DynamicData;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using Ursa.Controls;

namespace GARVELIO.MelveRel.Property.Editors
{
    /// <summary>
    /// 多元素增删编辑器 - 管理原件数组类属性（如私有属性、State等）
    /// </summary>
    public class MultiElementAddDeleteEditor : GridEditor
    {
        #region 字段
        private Grid grid;                // 根容器
        private ItemsControl itemsControl;  // 顶部状态栏（空）
        private Button button;
        /// <summary>
        /// Written by OnPointerPressed and read by ShowCheckBoxMultiSelectAsync, so the checkbox
        /// dialog opens near the last unhandled press.
        /// </summary>
        private PixelPoint MousePosition;   // 鼠标位置（用于弹出对话框）
        private ListBox listBox;            // 数据项列表
        /// <summary>
        /// Shared between GetDisplayValue, which clears and refills it, and FillEditorContent,
        /// which builds rows from it; the list instance is reused rather than replaced.
        /// </summary>
        private List<DisplayModel> result = new List<DisplayModel>(); // 解析后的显示数据
        #endregion

        #region 初始化
        /// <summary>
        /// Builds the control tree once: a two-column grid with the list on the left and a stacked
        /// add/delete button pair on the right.
        /// </summary>
        public override void InstantiatedEditor()
        {
            grid = new Grid();
            // Column 0 is the only star column, so it takes all remaining width; column 1 is Auto
            // and sizes to the 26-wide buttons.
            grid.ColumnDefinitions.Add(new ColumnDefinition(50, GridUnitType.Star)); // 左：ListBox（大）
            grid.ColumnDefinitions.Add(new ColumnDefinition(26, GridUnitType.Auto));    // 右：按钮列
            itemsControl = new ItemsControl()
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Right,
            };

            listBox = new ListBox();
            Grid.SetColumn(listBox, 0);
            grid.Children.Add(listBox);

            // 右列：两个独立按钮（+ / -）垂直排列
            var btnPanel = new StackPanel();

            Button btnAdd = new Button() { Content = "＋", Width = 26, Padding = new Avalonia.Thickness(0) };
            btnAdd.VerticalAlignment = VerticalAlignment.Top;
            btnAdd.Click += BtnAdd_Click;

            Button btnDel = new Button() { Content = "－", Width = 26, Padding = new Avalonia.Thickness(0) };
            btnDel.VerticalAlignment = VerticalAlignment.Bottom;
            btnDel.Click += BtnDel_Click;


            btnPanel.Children.Add(btnAdd);
            btnPanel.Children.Add(btnDel);
            btnPanel.VerticalAlignment = VerticalAlignment.Top;

            Grid.SetColumn(btnPanel, 1);
            grid.Children.Add(btnPanel);

            // 兼容基类：editCtl 指向 grid，供 SetBounds 统一设置位置
            editCtl = grid;
            // Registered for the bubble phase without handledEventsToo, so clicks consumed by the
            // buttons or list rows do not reach OnPointerPressed.
            editCtl.AddHandler(InputElement.PointerPressedEvent, OnPointerPressed, RoutingStrategies.Bubble);
        }
        /// <summary>
        /// Deletes the element behind the selected row; nothing happens when no row is selected or
        /// the row was not built by FillEditorContent with a DisplayModel tag.
        /// </summary>
        private void BtnDel_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (listBox.SelectedItem != null)
            {
                var panel = listBox.SelectedItem as StackPanel;
                if (panel != null)
                {
                    var data = panel.Tag as DisplayModel;
                    if (data != null)
                    {
                        DeleteActivateNode(data.DataId);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses which element type to create: none means return, exactly one is created
        /// directly, and several are offered in a context menu anchored to the clicked button.
        /// </summary>
        private void BtnAdd_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            List<CustomizationItem> items = new();

            if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out var customizationAccess))
            {
                //取属性区可创建的元素类型
                items = customizationAccess.GetCreateElemnetsInPropertyArea(MainData.SchemaId, [SchemaProperty.Control.DataSourceType]);

                // 没有可创建类型且为Slot元素时，取ValueSpecification的泛化类型
                if (items.Count == 0 && MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Slot")))
                {
                    // This fallback runs only when the first query found nothing and the main
                    // element generalizes from Slot; it lists types generalized from
                    // ValueSpecification.
                    items = customizationAccess.GetCustomizationItemByGeneralized([CustomizationExtend.ToSchemaId("ValueSpecification")]);
                }

                if (items.Count <= 0)
                {
                    return;
                }

                //如果只有一种元素类型，直接添加
                if (items.Count == 1)
                {
                    AddNewItem(items[0].Id);
                }
                else //弹出菜单选择
                {
                    ContextMenu contextMenu = new ContextMenu();
                    foreach (var item in items)
                    {
                        // Each menu command captures its own loop item, because a foreach variable
                        // is fresh per iteration, so each entry creates its own type.
                        contextMenu.Items.Add(new MenuItem()
                        {
                            Header = item.Caption,
                            Icon = ImageProvider.Instance().GetImageBy(item.Id),
                            Command = ReactiveUI.ReactiveCommand.Create(() =>
                            {
                                AddNewItem(item.Id);
                            })
                        });
                    }
                    contextMenu.Open(sender as Button);
                }
            }
        }
        /// <summary>
        /// 捕获鼠标按下事件（冒泡阶段，仅子控件未处理时）
        /// 作用：记录鼠标位置，用于后续弹出对话框时定位
        /// </summary>
        private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Converts the press from editor-relative coordinates to screen pixels so it can serve
            // as a window position.
            var point = e.GetPosition(editCtl);
            var pointOnScreen = editCtl.PointToScreen(point);
            // Shifts the position 350 pixels left when the press is at least that far from the
            // screen's left edge. For example, X=500 gives 150 and X=200 stays 200, so X never
            // goes negative.
            if (pointOnScreen.X >= 350)
            {
                MousePosition = new Avalonia.PixelPoint(pointOnScreen.X - 350, pointOnScreen.Y);
            }
            else
            {
                MousePosition = new Avalonia.PixelPoint(pointOnScreen.X, pointOnScreen.Y);
            }
            // A pointer press in the editor that no child control (button, list row) has handled
            // opens the selection dialog for the control type; types other than the two handled
            // cases open nothing.
            Button_Click(null, null);
        }
        #endregion

        #region 核心方法
        /// <summary>
        /// 将原始值转换为UI显示模型
        /// 支持：Transition的visibleState处理、state显示完整路径
        /// </summary>
        public override List<DisplayModel> GetDisplayValue(object? val)
        {
            result.Clear();
            // Reads the base editor's current newValue rather than the val argument. For example,
            // "id1;id2" becomes a two-element array, and a null value gives a null array and an
            // empty result.
            var strlist = newValue?.ToString().ToListBySplit(';')?.ToArray();

            //visibleState - 根据端口属性过滤
            if (this.SchemaProperty.AdditionalFeature == 2)
            {
                // The Port override applies only when AdditionalFeature is 2, the main element
                // derives from Transition or AcceptEventAction, and the data source type derives
                // from Port. It replaces the id list with the "port" property of the first owned
                // child that derives from Trigger.
                if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Transition")) ||
                    MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("AcceptEventAction")))
                {
                    if (SchemaProperty.Control.DataSourceType.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))//端口
                    {
                        DataItem? trigger = null;
                        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(this.MainData.Id, out var itemList))
                        {
                            trigger = itemList.FirstOrDefault(o => o.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Trigger")));
                        }
                        if (trigger != null && DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var triggerAccess))
                        {
                            var portPro = triggerAccess.GetDataPropertyBy(trigger, "port");
                            if (portPro != null)
                            {
                                // If the trigger's port value is null, strlist becomes null and no
                                // rows are produced.
                                strlist = portPro.Value?.ToListBySplit(";");
                            }
                        }
                    }

                }
            }

            if (strlist != null && strlist.Length > 0)
            {
                int cnt = strlist!.Length;
                for (int i = 0; i < cnt; i++)
                {
                    var dataId = strlist[i];
                    // Ids of 16 characters or fewer are skipped without a lookup, and ids that do
                    // not resolve to a data item are dropped silently, so the result can be
                    // shorter than the split list.
                    if (dataId.Length > 16 && SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out var item))
                    {
                        // IsShowFullPath picks between caption-plus-path text and the bare node
                        // caption.
                        var text = IsShowFullPath ? CommonMethod.GetNodeCaptionAndPath(item.Id) : item.GetCaptionOfNode();
                        result.Add(new DisplayModel()
                        {
                            Icon = item.SchemaId,
                            Text = text,
                            DataId = dataId
                        });
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// 根据解析后的数据填充UI列表
        /// </summary>
        public override void FillEditorContent(object? val)
        {
            // Rebuilds every row from result, so this must follow GetDisplayValue for the same
            // value; otherwise it shows the previous parse.
            listBox.Items.Clear();
            foreach (var item in result)
            {
                var cell = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };
                // Each row is 13 high, with an optional icon followed by the caption text.
                cell.Height = 13;

                // The icon is looked up by schema id and data id; rows with no image show text
                // only.
                var data = ImageProvider.Instance().GetImageBySchemaId(item.Icon, item.DataId);
                if (data != null)
                {
                    var img = new Avalonia.Controls.Image() { Source = data };
                    cell.Children.Add(img);
                }
                //文本
                cell.Children.Add(new TextBlock()
                {
                    Text = item.Text,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextAlignment = TextAlignment.Center,
                });

                // The Tag carries the DisplayModel that BtnDel_Click reads back to find the id to
                // delete.
                cell.Tag = item;
                listBox.Items.Add(cell);
            }
        }

        private void StackPanel_DoubleTapped(object? sender, Avalonia.Input.TappedEventArgs e)
        {
            var source = e.Source;
        }


        /// <summary>
        /// Dispatches on the control type name; any other control type falls through the switch and
        /// opens no dialog.
        /// </summary>
        private async void Button_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs? e)
        {
            switch (SchemaProperty.Control.ControlType)
            {
                case "CheckBoxMultiSelectEdit":
                    {
                        await ShowCheckBoxMultiSelectAsync();
                        break;
                    }
                case "TreestyleMultiSelectEdit":
                    {
                        await ShowTreeMultiSelectAsync();
                        break;
                    }
            }

        }
        /// <summary>
        /// 显示CheckBox多选对话框
        /// 用于：属性/功能/参数/接収事件/发送事件
        /// </summary>
        private async Task ShowCheckBoxMultiSelectAsync()
        {
            try
            {
                //单个属性项，处理多选
                MultipleCheckBoxSelectEditorViewModel vm = new MultipleCheckBoxSelectEditorViewModel();
                // The view model is initialised with the property name, its control settings and
                // the single main element.
                vm.InitData(name, SchemaProperty.Control, [MainData]);

                MultipleCheckBoxSelectEditorView editor = new MultipleCheckBoxSelectEditorView(vm);
                editor.Title = "选择" + SchemaProperty.NameAs;
                //鼠标位置
                editor.Position = MousePosition;
                // Shown modally over the desktop main window; if there is no classic desktop
                // lifetime, the owner passed is null.
                var dr = await editor.ShowDialog<DialogResult>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);

                // 如果是确认
                if (dr == DialogResult.OK)
                {
                    // Value changes only when the dialog returns OK; cancel leaves the property
                    // untouched.
                    Value = vm.SelectDataIds;
                }
            }
            catch (Exception ex)
            {
                // Failures while building or showing the dialog are written to the console and
                // otherwise swallowed, leaving Value unchanged.
                Console.WriteLine("ShowMutilSelect异常:" + ex.Message);
            }
        }
        /// <summary>
        /// 显示树形多选对话框
        /// </summary>
        private async Task ShowTreeMultiSelectAsync()
        {
            MultiSelectionViewModel vm = new();
            // Restricts the tree to elements of the property's data source type.
            vm.FilterSchemaIds = new List<string>() { SchemaProperty.Control.DataSourceType };
            // The preselection prefers the property value stored on the main element and falls
            // back to the editor's Value string when the element has no such property.
            if (MainData.TryGetDataProperty(name, out var realPro))
            {
                vm.SelectedDataIds = realPro.Value.ToListBySplit(';').ToList();
            }
            else
            {
                vm.SelectedDataIds = Value.ToString().ToListBySplit(';').ToList();
            }
            vm.MainData = MainData;
            vm.PropertyKey = this.name;
            Avalonia.Controls.Window editor = new ProjectTreeMultiSelectionView(vm);
            editor.Title = "选择" + SchemaProperty.NameAs;
            var dr = await editor.ShowDialog<List<string>>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
            // A null result leaves Value unchanged; a list such as ["a","b"] is stored as "a;b".
            if (dr != null)
            {
                this.Value = string.Join(";", dr);
            }
        }
        #endregion

        #region 对象操作
        /// <summary>
        /// 新建实体数据
        /// </summary>
        private void AddNewItem(string schemaId)
        {
            // Obtains the creation service registered for the chosen schema id and creates the
            // element under MainData.
            var service = DataCreationService.GetService<INonRelationalDataCreation>(schemaId);

            // Begin and end bracket creation, post-processing and the Value write as one command
            // set. The end call also runs when CreateNew returns null.
            WholeCommandService.Instance().BeginTransactionCommandSet("创建数据");
            var newItem = service.CreateNew(MainData.Id, "", LogicalMark.Normal);

            if (newItem != null)
            {
                service.SpecialProcessingAfterGeneralCreation(newItem);

                // For a property named connectionPoint, the new element's kind is set to exitPoint
                // and its tree icon is refreshed to match.
                if (this._schemaProperty.Name == "connectionPoint")
                {
                    newItem.TrySetDataPropertyValue("kind", "exitPoint");
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeImage(newItem);
                }


                // Re-reads the property's real value after creation, so it can already reflect
                // changes made by the creation step.
                var data = GetDataBySpecification();

                if (this.SchemaProperty.Control.SpecPurpose != 2) //正向赋值
                {
                    if (data != null)
                    {
                        // In forward mode the new id is appended: "a;b" becomes "a;b;newId", and a
                        // null value becomes just "newId".
                        data += ";" + newItem.Id;
                    }
                    else
                    {
                        data = newItem.Id;
                    }
                    this.Value = data;
                }
                else if (!string.IsNullOrEmpty(data)) //反向赋值,拥有者必须也有需要赋值的属性
                {
                    // In reverse mode (SpecPurpose 2) the re-read value is used as it is, and only
                    // when it is non-empty.
                    this.Value = data;
                }
            }

            WholeCommandService.Instance().EndTransactionCommandSet("");
        }
        /// <summary>
        /// 添加显示项
        /// </summary>
        private void AddListBoxItem(DataItem data)
        {
            // Uses caption-and-path text and icons from TreeImageList, unlike FillEditorContent,
            // which uses the schema/data image lookup and the IsShowFullPath choice.
            var text = CommonMethod.GetNodeCaptionAndPath(data.Id);
            DisplayModel dismodel = new DisplayModel()
            {
                Icon = data.SchemaId,
                Text = text,
                DataId = data.Id
            };
            var cell = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center };
            cell.Height = 13;

            if (ImageProvider.Instance().TreeImageList.TryGetValue(dismodel.Icon, out var bitmapSource))
            {
                var img = new Avalonia.Controls.Image() { Source = bitmapSource };
                cell.Children.Add(img);
            }
            //文本
            cell.Children.Add(new TextBlock()
            {
                Text = dismodel.Text,
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Center,
            });

            cell.Tag = dismodel;
            listBox.Items.Add(cell);
        }
        /// <summary>
        /// 删除实体数据
        /// </summary>
        private void DeleteActivateNode(string id)
        {
            // An id that no longer resolves to a data item does nothing and opens no command set.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out var item))
            {
                WholeCommandService.Instance().BeginTransactionCommandSet("删除模型:" + item.Value);

                // Deletes the element through the product tree across all paths, then re-reads the
                // property, since the deletion can change its stored value.
                ProductTreeServiceProxyer.Instance().DeleteTreeNode(item, TreeOperate.AllPath);

                var newdata = GetDataBySpecification();
                this.Value = newdata;
                // Redisplays the main element's properties so the editors rebuild from the updated
                // data before the command set closes.
                GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(this.MainData);
                WholeCommandService.Instance().EndTransactionCommandSet("");
            }
        }
        /// <summary>
        /// 反向关系字符串
        /// </summary>
        /// <returns></returns>
        private string? GetDataBySpecification()
        {
            // Returns the property's real value computed from the main element, or an empty string
            // when the data property service is unavailable.
            if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataAccess))
            {
                return dataAccess.GetRealValueOfProperty(this.MainData, this.SchemaProperty);
            }
            return string.Empty;
        }
        #endregion


    }
}
