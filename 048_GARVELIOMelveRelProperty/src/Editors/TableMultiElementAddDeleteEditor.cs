/*
 * Edits a value that holds several data-item ids joined by ';', shown as a list of icon-and-name
 * rows with add and delete buttons. GetDisplayValue parses newValue into DisplayModels cached in
 * the shared result field. FillEditorContent then builds rows from that cache, so it depends on
 * GetDisplayValue having run first. Adding is handed to CreateNewElementDataAction, and
 * AddEditorValue appends ids and rows to the list. Deleting removes the tree node inside a command
 * transaction, strips the id from newValue, drops the row and passes the id to
 * DeleteElementDataAction.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection.Metadata;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Platform.Storage;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Styling;
using Avalonia.VisualTree;
using Avalonia.Controls.Platform;
using Avalonia.Rendering;
using Avalonia.Utilities;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.PubControl;

namespace GARVELIO.MelveRel.Property.Editors
{
    public class TableMultiElementAddDeleteEditor : GridEditor
    {
        public Action<TableMultiElementAddDeleteEditor> CreateNewElementDataAction;
        public Action<TableMultiElementAddDeleteEditor,string> DeleteElementDataAction;

        /// <summary>
        /// Filled by GetDisplayValue and read by FillEditorContent; it is cleared and reused on
        /// every GetDisplayValue call.
        /// </summary>
        private List<DisplayModel> result = new List<DisplayModel>();
        private Grid grid;
        private Button button;
        private PixelPoint MousePosition;

        private ListBox listBox;

        public override void InstantiatedEditor()
        {
            grid = new Grid();
            // The list takes the remaining width, and the fixed 26-pixel column matches the width
            // of the add and delete buttons.
            grid.ColumnDefinitions.Add(new ColumnDefinition(50,GridUnitType.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(26,GridUnitType.Pixel));

            listBox = new ListBox();
            Grid.SetColumn(listBox, 0);
            grid.Children.Add(listBox);

            StackPanel stackPanel = new StackPanel();
            Button btnAdd = new Button() { Content = "＋", Width = 26, Padding=new Thickness(0) };
            btnAdd.VerticalAlignment = VerticalAlignment.Top;
            btnAdd.Click += BtnAdd_Click;
            Button btnDel = new Button() { Content = "－", Width = 26, Padding=new Thickness(0) };
            btnDel.VerticalAlignment = VerticalAlignment.Bottom;
            btnDel.Click += BtnDel_Click;
            stackPanel.Children.Add(btnAdd);
            stackPanel.Children.Add(btnDel);
            stackPanel.VerticalAlignment = VerticalAlignment.Top;
            Grid.SetColumn(stackPanel, 1);
            grid.Children.Add(stackPanel);

            editCtl = grid;
            editCtl.AddHandler(InputElement.PointerPressedEvent, this.OnPointerPressed, RoutingStrategies.Tunnel, false);
        }


        private void BtnAdd_Click(object? sender, RoutedEventArgs e)
        {
            CreateNewElementDataAction?.Invoke(this);
        }

        private void BtnDel_Click(object? sender, RoutedEventArgs e)
        {
            // Each list item is a StackPanel whose Tag carries its DisplayModel; any other
            // selection, or no selection, makes the delete button do nothing.
            if (listBox.SelectedItem != null)
            {
                StackPanel panel = listBox.SelectedItem as StackPanel;
                if (panel != null)
                {
                    DisplayModel model = panel.Tag as DisplayModel;
                    if (model != null)
                    {
                        // Order: the node and its id in newValue are removed first, then the
                        // visible row, and only then are listeners told which id went.
                        DeleteActivateNode(model.DataId);
                        listBox.Items.Remove(listBox.SelectedItem);
                        DeleteElementDataAction?.Invoke(this, model.DataId);
                    }
                }
            }
        }

        void OnPointerPressed(object sender, PointerPressedEventArgs e)
        {
        }

#pragma warning disable CS8604 // 引用类型参数可能为 null。
        public override List<DisplayModel> GetDisplayValue(object val)
        {
            result.Clear();

            // The value is read from newValue, not from val, and split on ';'; "a;b" gives two
            // entries.
            string[] guids  = newValue?.ToString()?.ToListBySplit(';');
            if (guids != null && guids.Length > 0)
            {
                for (int i = 0, count = guids.Length; i < count; i++)
                {
                    string guid = guids[i];
                    // Entries of 16 characters or fewer are skipped, which drops the empty pieces
                    // left by a stray ';'; ids not found in the current work are dropped as well.
                    if (guid.Length > 16)
                    {
                        // The caption with its path is the default text; it is replaced by the
                        // bare node caption unless IsShowFullPath is set.
                        string name = CommonMethod.GetNodeCaptionAndPath(guid);
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(guid, out DataItem data))
                        {
                            if (!IsShowFullPath)
                            {
                                name = data.GetCaptionOfNode();
                            
                            }
                            result.Add(new DisplayModel() { Icon = data.SchemaId, Text = name ,DataId = guid});
                        }
                    }
                }
            }

            // The same list instance is returned each time, so a later call clears and refills
            // what an earlier caller received.
            return result;
        }
#pragma warning restore CS8604 // 引用类型参数可能为 null。
        public override void FillEditorContent(object val)
        {
            // val is not used: rows are rebuilt from the cache that GetDisplayValue left in
            // result.
            listBox.Items.Clear();
            foreach (DisplayModel display in result)
            {
                StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal };
                panel.HorizontalAlignment = HorizontalAlignment.Left;
                panel.VerticalAlignment = VerticalAlignment.Center;
                // The icon is looked up by schema id and data id; when none is found the row holds
                // only the text.
                Bitmap? bmp = ImageProvider.Instance().GetImageBySchemaId(display.Icon, display.DataId);
                if (bmp != null)
                {
                    Image image = new Image() { Source = bmp };
                    panel.Children.Add(image);
                }
                panel.Children.Add(new TextBlock()
                {
                    Text = display.Text ,
                    VerticalAlignment =VerticalAlignment.Center,
                    TextAlignment = TextAlignment.Left,
                });

                // The Tag carries the model so the delete button can recover the row's id.
                panel.Tag = display;
                panel.Height = 13;
                listBox.Items.Add(panel);
            }

        }


        /// <summary>
        /// Appends one id without a duplicate check, so "A;B" plus C becomes "A;B;C". Its row
        /// always shows the caption with path, and its icon comes from the tree image list by
        /// schema id alone.
        /// </summary>
        public void AddEditorValue(DataItem createData)
        {
            List<string> guids =new List<string>();
            if (newValue != null)
            {
                // With no current value the list starts empty, so the first add stores just the
                // new id.
                guids = newValue.ToString().ToListBySplit(";").ToList();
            }
            guids.Add(createData.Id);
            newValue = string.Join(";", guids);

            StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal };
            panel.HorizontalAlignment = HorizontalAlignment.Left;
            panel.VerticalAlignment = VerticalAlignment.Center;
            if (ImageProvider.Instance().TreeImageList.TryGetValue(createData.SchemaId, out Bitmap? bmp))
            {
                Image image = new Image() { Source = bmp };
                panel.Children.Add(image);
            }
            string name =CommonMethod.GetNodeCaptionAndPath(createData.Id);
            panel.Children.Add(new TextBlock()
            {
                Text = name,
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Left,
            });
            panel.Tag = new DisplayModel { Icon = createData.SchemaId, Text = name, DataId = createData.Id };
            panel.Height = 13;
            listBox.Items.Add(panel);
        }

        /// <summary>
        /// Replaces all rows and newValue with the given items in order; a null or empty list
        /// leaves both unchanged.
        /// </summary>
        public void AddEditorValue(List<DataItem> datas)
        {
            if (datas?.Count > 0)
            {
                List<string> guids = new List<string>();
                listBox.Items.Clear();
                foreach (DataItem createData in datas)
                {
                    guids.Add(createData.Id);
                    StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal };
                    panel.HorizontalAlignment = HorizontalAlignment.Left;
                    panel.VerticalAlignment = VerticalAlignment.Center;
                    if (ImageProvider.Instance().TreeImageList.TryGetValue(createData.SchemaId, out Bitmap? bmp))
                    {
                        Image image = new Image() { Source = bmp };
                        panel.Children.Add(image);
                    }
                    string name = CommonMethod.GetNodeCaptionAndPath(createData.Id);
                    panel.Children.Add(new TextBlock()
                    {
                        Text = name,
                        VerticalAlignment = VerticalAlignment.Center,
                        TextAlignment = TextAlignment.Left,
                    });
                    panel.Tag = new DisplayModel { Icon = createData.SchemaId, Text = name, DataId=createData.Id };
                    panel.Height = 13;
                    listBox.Items.Add(panel);
                }
                newValue = string.Join(";", guids);
            }
        }

        /// <summary>
        /// Nothing happens unless the id names an item in the current work. The deletion, value
        /// update and property refresh are bracketed by one transaction command set labelled with
        /// the item's value.
        /// </summary>
        private void DeleteActivateNode(string id)
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem deleteItem))
            {
                WholeCommandService.Instance().BeginTransactionCommandSet("删除模型:"+deleteItem.Value);
                ProductTreeServiceProxyer.Instance().DeleteTreeNode(deleteItem, CommonClass.TreeOperate.History);
                if (newValue != null)
                {
                    //删除对应的值
                    var guids = newValue.ToString().ToListBySplit(";").Select(g => { return g.Trim(); })
                        .Where(g => !string.IsNullOrWhiteSpace(g) && !g.Equals(id, StringComparison.OrdinalIgnoreCase));
                    // Ids are trimmed, blanks dropped and the match ignores case, so deleting "B"
                    // from "A; b ;C" leaves "A;C".
                    newValue = string.Join(";", guids);
                }
                // The property view for MainData is reshown before the transaction is closed.
                GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(this.MainData);
                WholeCommandService.Instance().EndTransactionCommandSet("");
            }
        }
    }
}
