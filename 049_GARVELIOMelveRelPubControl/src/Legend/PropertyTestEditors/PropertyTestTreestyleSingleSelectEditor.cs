/*
 * Shows one referenced item, either a schema property or a data item, as an icon and caption, and
 * lets the user pick another from a tree dialog. InstantiatedEditor builds the image, text and
 * button controls, and it must run before FillEditorContent, which writes into them.
 * GetDisplayValue and FillEditorContent resolve a value the same way: first as a schema property
 * of the current work, then as a data item. The button opens a selection dialog filtered by
 * GetFilterSchemaIds, and a non-null choice is assigned to Value.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media.Imaging;
using ReactiveUI;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.PubControl.Legend.PropertyTestEditors
{
    public class PropertyTestTreestyleSingleSelectEditor : PropertyTestEditor
    {
        Grid grid;
        Image image;
        TextBlock textBlock;
        Button button;
        public override void InstantiatedEditor()
        {
            grid = new Grid();
            // Three columns: a fixed 20px icon, a star column that takes the remaining width for
            // the caption, and a fixed 26px column matching the button width.
            grid.ColumnDefinitions.Add(new ColumnDefinition(20, GridUnitType.Pixel));
            grid.ColumnDefinitions.Add(new ColumnDefinition(50, GridUnitType.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(26, GridUnitType.Pixel));
            image = new Image { Width=20};
            Grid.SetColumn(image, 0);
            grid.Children.Add(image);
            textBlock = new TextBlock { VerticalAlignment =VerticalAlignment.Center};
            Grid.SetColumn(textBlock, 1);
            grid.Children.Add(textBlock);
            button = new Button { Content="...",Width = 26,Padding=new Avalonia.Thickness(0) };
            Grid.SetColumn(button, 2);
            grid.Children.Add(button);
            button.Click += Button_Click;
            // The whole grid is exposed as the editor control, so the icon, caption and button
            // stay together.
            editCtl = grid;

        }
        /// <summary>
        /// Builds a one-element list. A schema property match uses the fixed "Property" schema icon
        /// and the property's NameAs. A data item match uses the item's own SchemaId as the icon
        /// and its node caption.
        /// </summary>
        public override List<AdornmentDisplayModel> GetDisplayValue(object val)
        {
            SchemaPropertyItem schemaPropertyItem;
            if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, val?.ToString(), out schemaPropertyItem))
            {
                return new List<AdornmentDisplayModel>() { new AdornmentDisplayModel { Icon = "Property".ToSchemaId(), Text = schemaPropertyItem.NameAs, DataId = schemaPropertyItem.Id } };
            }
            else
            {
                DataItem dataItem;
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, val?.ToString(), out dataItem))
                {
                    string texts = dataItem.GetCaptionOfNode();
                    return new List<AdornmentDisplayModel>() { new AdornmentDisplayModel { Icon = dataItem.SchemaId, Text = texts, DataId = dataItem.Id } };
                }
            }
            // Neither lookup matched, including a null val, so the result is null rather than an
            // empty list.
            return default;
        }
        public override void FillEditorContent(object val)
        {
                SchemaPropertyItem schemaPropertyItem;
                if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, val?.ToString(), out schemaPropertyItem))
                {
                    // The icon is set only when a bitmap is found. Otherwise the previous image
                    // stays, and the same applies to the null check on the data item image below.
                    if (ImageProvider.Instance().TreeImageList.TryGetValue("Property".ToSchemaId(), out Bitmap bitmap))
                    {
                        image.Source = bitmap;
                    }
                    textBlock.Text = schemaPropertyItem.NameAs;
                }
                else
                {
                DataItem dataItem;
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, val?.ToString(), out dataItem))
                {
                    var bmp = ImageProvider.Instance().GetImageBySchemaId(dataItem.SchemaId, dataItem.Id);
                    if (bmp != null)
                    {
                        image.Source = bmp;
                    }
                    // Unlike GetDisplayValue, the caption here includes the node's path.
                    textBlock.Text = CommonMethodClass.GetNodeCaptionAndPath(dataItem.Id);
                }
                else
                {
                    // An unresolved value clears both controls so no stale item stays visible.
                    image.Source = null;
                    textBlock.Text = string.Empty;
                }
            }
        }
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            // The dialog allows an unspecified choice, restricts the tree to the filter schema
            // ids, and is keyed by this editor's property name.
            var projecttreeview = new ProjectTreeSingleSelectionView(new SingleSelectionViewModel() { IncludeUnspecified = true, FilterSchemaIds = GetFilterSchemaIds(SchemaProperty.Control.DataSourceType,this.name), MainData = null, PropertyKey = name });
            // Because + binds tighter than ??, the ?? applies to the already concatenated string.
            // A null NameAs therefore leaves just the prefix.
            projecttreeview.Title = "选择" + SchemaProperty.NameAs ?? "";

            // The owner is the main window under a classic desktop lifetime, and null otherwise.
            var result = await projecttreeview.ShowDialog<string>(Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop ? desktop.MainWindow : null);
            // A null result leaves Value unchanged.
            if (result != null)
            {
                Value = result;
            }
        }

        /// <summary>
        /// dataSourceType可能是某种节点的Id,可能是多个Id的一个字符串集合，即Regex.IsMatch(text, @"^\[.*\]$")时就是列表形式，可以用GeneralExtensionClass的IsGuids方法获取。
        /// 属性以executionTarget为例，比较特殊
        /// </summary>
        private List<string> GetFilterSchemaIds(string datasourceType, string propertyName)
        {
            // executionTarget ignores the data source type and always filters to the same five
            // schema kinds.
            if(propertyName == "executionTarget")
            {
                return new List<string> { "Activity".ToSchemaId(), "StateMachine".ToSchemaId() , "Interaction".ToSchemaId() ,  "Class".ToSchemaId() , "InstanceSpecification".ToSchemaId() };
            }
            // When DataSourceType parses as a list of ids, that list is the filter. Otherwise the
            // raw string is used as a single id.
            if (GeneralExtensionClass.IsGuids(SchemaProperty.Control.DataSourceType, out List<string> ids))
            {
                return ids;
            }
            else
            {
                return new List<string> { SchemaProperty.Control.DataSourceType };
            }
        }
    }
}
