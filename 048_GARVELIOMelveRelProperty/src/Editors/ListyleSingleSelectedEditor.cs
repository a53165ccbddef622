/*
 * Edits a property that holds a data item id: it shows the item's schema icon and value, and a
 * "..." button opens a modal picker whose returned string becomes the new Value. A tunnel-routed
 * pointer handler records a screen position for a 350 by 450 popup, clamped by
 * PopupWindowClass.ClampPopupPosition.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Avalonia;
using ReactiveUI;
using System;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using System.Collections.Generic;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Property.Views;

namespace GARVELIO.MelveRel.Property.Editors
{
    public class ListyleSingleSelectedEditor : GridEditor
    {
        private Grid grid;
        private Image image;
        private TextBlock textBlock;
        private Button button;
        private PixelPoint MousePosition;

        



        /// <summary>
        /// The layout has three columns: a 20-pixel icon, a star-sized text block, and a 26-pixel
        /// button.
        /// </summary>
        public override void InstantiatedEditor()
        {
            grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition(20.0, GridUnitType.Pixel));
            grid.ColumnDefinitions.Add(new ColumnDefinition(50.0, GridUnitType.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(26.0, GridUnitType.Pixel));
            image = new Image() { Width = 20.0 };
            Grid.SetColumn(image, 0);
            grid.Children.Add(image);
            textBlock = new TextBlock() { VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center };
            Grid.SetColumn(textBlock, 1);
            grid.Children.Add(textBlock);
            button = new Button() { Content = "...", Width = 26.0, Padding = new Avalonia.Thickness(0) };
            Grid.SetColumn(button, 2);
            grid.Children.Add(button);
            button.Click += Button_Click;
            
            editCtl = grid;
            // The handler is registered on the tunnel route of the whole grid, so it sees presses
            // on any child before that child handles them.
            editCtl.AddHandler(InputElement.PointerPressedEvent, OnPointerPressed, RoutingStrategies.Tunnel); 
        }

        private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // The press point is taken relative to editCtl, converted to screen coordinates, and
            // then clamped.
            var common = e.GetPosition(editCtl);
            var p = editCtl.PointToScreen(common);
            MousePosition = PopupWindowClass.ClampPopupPosition(editCtl, p, 350, 450);
        }

        public override List<DisplayModel> GetDisplayValue(object val)
        {
            // val is treated as an item id. When no item matches, null is returned. Otherwise one
            // model is returned carrying the schema id as icon, either the caption with its path
            // or the plain caption depending on IsShowFullPath, and the item id.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(val?.ToString(), out var dataItem))
            {
                var str = IsShowFullPath ? CommonMethod.GetNodeCaptionAndPath(dataItem.Id) : dataItem.GetCaptionOfNode();
                return
                [
                    new DisplayModel()
                    {
                        Icon = dataItem.SchemaId,
                       Text = str,
                        DataId=dataItem.Id
                    }
                ];
            }
            else
            {
                return null;
            }
        }

        public override void FillEditorContent(object val)
        {
            var res = SingleApp.Instance().CurrentWork.TryGetDataItem(val?.ToString(), out var dataItem);
            // When the id does not resolve, the icon and text keep whatever they showed before.
            if (res)
            {
                image.Source = ImageProvider.Instance().GetImageBySchemaId(dataItem.SchemaId, dataItem.Id);
                {
                    textBlock.Text = dataItem.Value;
                }
            }
        }
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
               
                var viewModel = new ListyleSingleSelectEditorViewModel();
                // The picker is initialised from the main data, the property name and the schema
                // control, and is titled with "选择" plus the schema's display name.
                viewModel.InitData(MainData, name, SchemaProperty.Control);
                viewModel.SchemaNameAs = SchemaProperty.NameAs;
                var view = new ListyleSingleSelectEditorView(viewModel);
                view.Title = "选择" + SchemaProperty.NameAs;
                // The dialog is placed at the button's top-left corner in screen coordinates,
                // clamped using the view's own width and height.
                view.Position = PopupWindowClass.ClampPopupPosition(editCtl, (sender as Button).PointToScreen(new Point(0, 0)), (int)view.Width, (int)view.Height);

                var val = await view.ShowDialog<string>(
                    Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifeTime ?
                      lifeTime.MainWindow : null);
                // A null result, such as a cancelled dialog, leaves Value unchanged.
                if (val != null)
                {
                    Value = val;
                }

            }
            catch (System.Exception ex)
            {
                // Any exception from building or showing the picker is written to the console with
                // this prefix and not rethrown.
                Console.WriteLine("ShowMutilSelect异常:" + ex.Message);
            }
        }
    }
}
