/*
 * Edits a reference to a single element, shown as an icon, a caption and a "..." button. The value
 * is an id. It is resolved first as a schema property, which uses the fixed Property schema icon
 * and its NameAs. Otherwise it is resolved as a data item, which uses its own schema icon and its
 * caption with path. The button opens a project-tree selection dialog. The dialog is limited to
 * InstanceSpecification elements and, where the edited item gives one, to a classifier. The chosen
 * id becomes Value.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Property;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Editor
{
    public class TreeSingleSelectEditor : PropertyEditor
    {
        private Grid grid;
        private Image image;
        private TextBlock textBlock;
        private Button button;

        public override void InstantiatedEditor()
        {

            grid = new Grid();
            // The columns are a 20-pixel icon column, a star-sized caption column, and a 40-pixel
            // button column.
            grid.ColumnDefinitions.Add(new ColumnDefinition(20, GridUnitType.Pixel));
            grid.ColumnDefinitions.Add(new ColumnDefinition(50, GridUnitType.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(40, GridUnitType.Pixel));

            image = new Image()
            {
                Width = 20

            };
            Grid.SetColumn(image, 0);
            grid.Children.Add(image);

            textBlock = new TextBlock()
            {
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
            };
            Grid.SetColumn(textBlock, 1);
            grid.Children.Add(textBlock);

            button = new Button()
            {
                Content = "..."
            };

            // These style classes only change the button's look if the active theme defines them.
            button.Classes.Add("Primary");
            button.Classes.Add("Small");
            Grid.SetColumn(button, 2);
            grid.Children.Add(button);

            button.Click += Button_Click;
            editCtl = grid;
        }

        public override List<DisplayModel> GetDisplayValue(object val)
        {
            // Schema properties are checked before data items, so an id present in both is treated
            // as a schema property.
            if (SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(val?.ToString(), out var schemaItem))
            {
                return new List<DisplayModel>()
                {
                    new DisplayModel{Icon=CustomizationExtend.ToSchemaId("Property"),Text=schemaItem.NameAs,DataId=schemaItem.Id}
                };
            }
            else if (SingleApp.Instance().CurrentWork.TryGetDataItem(val?.ToString(), out var dataItem))
            {
                return new List<DisplayModel>()
                {
                    new DisplayModel{Icon=((DataProperty)dataItem).SchemaId,Text=CommonMethod.GetNodeCaptionAndPath(((DataProperty)dataItem).Id),DataId=((DataProperty)dataItem).Id}
                };
            }
            // Null is returned when the id matches neither a schema property nor a data item.
            return null;
        }

        public override void FillEditorContent(object val)
        {
            // This uses the same lookup order as GetDisplayValue, so the cell and the display list
            // describe the same element.
            if (SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(val?.ToString(), out var schemaItem))
            {
                //取图片
                if (ImageProvider.Instance().TreeImageList.TryGetValue(CustomizationExtend.ToSchemaId("Property"), out var bmp))
                {
                    image.Source = bmp;
                }
                textBlock.Text = schemaItem.NameAs;
            }
            else if (SingleApp.Instance().CurrentWork.TryGetDataItem(val?.ToString(), out var dataItem))
            {
                //取图片
                if (ImageProvider.Instance().TreeImageList.TryGetValue(((DataProperty)dataItem).SchemaId, out var bmp))
                {
                    image.Source = bmp;
                }
                textBlock.Text = CommonMethod.GetNodeCaptionAndPath(((DataProperty)dataItem).Id);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // ControlType has to be assigned through its setter; for any other value, the button
            // does nothing.
            if (ControlType == "TreestyleSingleSelectEdit")
            {
                ShowProjectTree();
            }
        }
        private async void ShowProjectTree()
        {
            var vm = new SingleSelectionViewModel();
            vm.IncludeUnspecified = false;
            // Only InstanceSpecification elements are offered for selection.
            vm.FilterSchemaIds = new List<string> { CustomizationExtend.ToSchemaId("InstanceSpecification") };
            if (MainDataItem != null)
            {
                string classifier = string.Empty;
                // The Class check runs first, so a schema that generalizes from both Class and
                // Property uses the item's own id.
                if (((DataProperty)MainDataItem).SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class")))
                {
                    classifier = ((DataProperty)MainDataItem).Id;
                }
                else if (((DataProperty)MainDataItem).SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property")) && MainDataItem.TryGetDataProperty("type", out var subProp))
                {
                    // For a Property, the classifier is the id held in its "type" property.
                    classifier = subProp.Value;
                }
                // When no classifier is found, no rule is added and every InstanceSpecification is
                // offered.
                if (!string.IsNullOrEmpty(classifier))
                {
                    vm.FilterRules = new List<FilterRuleEntity>()
                    {
                        new FilterRuleEntity("classifier", new string[] { classifier })
                    };
                }
            }


            vm.MainData = MainDataItem;
            vm.PropertyKey = name;
            var dialog = new ProjectTreeSingleSelectionView(vm);
            // The title is "选择" ("Select") followed by the display name from the dictionary.
            dialog.Title = "选择" + NameAs;
            var app = Avalonia.Application.Current;
            var classicDesktop = app?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
            var mainWindow = classicDesktop?.MainWindow;
            // The owner is null when the app has no classic desktop lifetime.
            var id = await dialog.ShowDialog<string>(mainWindow);
            // A null result leaves Value unchanged; any other id, including an empty string, is
            // assigned.
            if (id != null)
            {
                Value = id;
            }


        }
    }
}
