/*
 * Lets a property refer to one data item that the editor itself can create or delete. The row
 * shows the referenced item's image and text. Its "..." button opens a context menu that is
 * rebuilt on every click: a delete entry for the item currently stored on MainData, then one
 * create entry per customization type allowed for the control's data source. The property that
 * holds the reference is the one named by SchemaProperty.AdditionalTarget when that lookup
 * succeeds, and SchemaProperty itself otherwise; the menu and CreateNewInstance choose it the same
 * way. Each create or delete runs between BeginTransactionCommandSet and EndTransactionCommandSet,
 * so it is grouped as one command set.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using ReactiveUI;
using Avalonia.ReactiveUI;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.DataCreation;

namespace GARVELIO.MelveRel.Property.Editors
{
    /// <summary>
    /// 弹出菜单编辑器。
    /// </summary>
    public class PopupMenuCreateEditor : GridEditor
    {
        /// <summary>
        /// 根容器开始。
        /// </summary>
        private Grid grid;
        /// <summary>
        /// 图片。
        /// </summary>
        private Image image;
        /// <summary>
        /// 文本块。
        /// </summary>
        private TextBlock textBlock;
        /// <summary>
        /// 按钮。
        /// </summary>
        private Button button;

        /// <summary>
        /// 初始化编辑器。
        /// </summary>
        public override void InstantiatedEditor()
        {
            grid = new Grid();
            #region 列定义

            // There are three columns: a fixed 20-pixel image slot, the only star column, which
            // takes all remaining width for the text, and a fixed 26-pixel button slot. The image
            // and button widths set below match these pixel sizes.
            grid.ColumnDefinitions.Add(
                new ColumnDefinition(20, GridUnitType.Pixel));
            grid.ColumnDefinitions.Add(
                new ColumnDefinition(50, GridUnitType.Star));
            grid.ColumnDefinitions.Add(
                new ColumnDefinition(26, GridUnitType.Pixel));
            #endregion
            image = new Image();
            image.Width = 20;
            Grid.SetColumn(image, 0);
            grid.Children.Add(image);
            textBlock = new TextBlock();
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(textBlock, 1);
            grid.Children.Add(textBlock);
            button = new Button
            {
                Content = "..."
            };
            button.Width = 26;
            button.Padding = new Thickness(0);
            Grid.SetColumn(button, 2);
            grid.Children.Add(button);
            button.Click += Button_Click;
            // The grid as a whole becomes the edit control, so image, text and button are laid out
            // together in the property cell.
            editCtl = grid;
        }

        /// <summary>
        /// 获取用于在只读状态下显示的值。
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public override List<DisplayModel> GetDisplayValue(object val)
        {
            // The stored value is treated as a data item id. Icon receives the item's schema id
            // rather than an image, and DataId carries the item id.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(val?.ToString(), out DataItem dataItem))
            {
                return new List<DisplayModel>
                {
                    new DisplayModel
                    {
                        Icon = dataItem.SchemaId,
                        Text = dataItem.Value,
                        DataId = dataItem.Id
                    }
                };
            }
            // A value that does not resolve to a data item yields null rather than an empty list.
            return null;

        }

        /// <summary>
        /// 填充编辑器内容。
        /// </summary>
        /// <param name="val"></param>
        public override void FillEditorContent(object val)
        {
            // When the id does not resolve, neither the image nor the text is touched, so content
            // from an earlier fill stays visible.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(val?.ToString(), out DataItem dataItem))
            {
                image.Source = ImageProvider.Instance().GetImageBySchemaId(dataItem.SchemaId, dataItem.Id);
                textBlock.Text = dataItem.Value;
            }
        }

        /// <summary>
        /// 初始化默认值。
        /// </summary>
        public override void InitDefaultValue()
        {
            // When AdditionalFeature equals 2, the default is copied from MainData and
            // base.InitDefaultValue is skipped. newValue stays null if either lookup below fails.
            if (SchemaProperty.AdditionalFeature == 2)
            {
                newValue = null;
                if (SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(SchemaProperty.AdditionalTarget, out SchemaPropertyItem schemaProperty))
                {
                    // The property is matched here by the schema entry's Name, while the other
                    // methods match MainData properties by SchemaId.
                    if (MainData.TryGetDataProperty(schemaProperty.Name, out DataProperty dProperty))
                    {
                        newValue = dProperty.Value;
                        return;
                    }
                }
            }
            else
            {
                base.InitDefaultValue();
            }
        }

        /// <summary>
        /// 创建按钮的单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            // Because a fresh menu is built on each click, the delete entry and the create list
            // reflect MainData as it is at that moment.
            ContextMenu contextMenu = new ContextMenu();
            string schemaId = string.Empty;
            if (SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(SchemaProperty.AdditionalTarget, out SchemaPropertyItem schemaPropertyItem))
            {
                schemaId = schemaPropertyItem.Id;
            }
            else
            {
                schemaId = SchemaProperty.Id;
            }
            DataProperty dataProperty = MainData.DataProperties.Find(o => o.SchemaId == schemaId);
            // The delete entry appears only when the stored value is non-empty and resolves to an
            // existing data item.
            if (dataProperty != null
                && !string.IsNullOrEmpty(dataProperty.Value)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(dataProperty.Value, out DataItem dataItem))
            {
                // The caption falls back to the item's own value when no customization entry
                // exists for its schema id.
                string caption = dataItem.Value;
                if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(dataItem.SchemaId, out CustomizationItem customizationItem))
                {
                    caption = customizationItem.Caption;
                }
                MenuItem item = new MenuItem()
                {
                    Header = caption
                };
                item.Icon = new Image()
                {
                    Source = new Bitmap("Images/Assets/删除.png"),
                };
                // This runs later, when the entry is picked, using the captured dataItem and
                // schemaId. It deletes the tree node without prompting, clears the property to an
                // empty string and re-shows MainData so the editor reflects the cleared value, all
                // inside one transaction.
                item.Command = ReactiveCommand.Create(() =>
                {
                    WholeCommandService.Instance().BeginTransactionCommandSet("删除模型：" + dataItem.Value);
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(dataItem, TreeOperate.NoAskAndAuthor);
                    ExtendMethodService.TrySetDataPropertyValueBy(this.MainData, schemaId, "");

                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(this.MainData);
                    WholeCommandService.Instance().EndTransactionCommandSet("");
                });
                contextMenu.Items.Add(item);
            }
            // If the customization service cannot be obtained, the menu holds at most the delete
            // entry.
            if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out ICustomizationAccess customizationAccess))
            {
                foreach (CustomizationItem ci in customizationAccess.GetAllowCreateTypeBy(SchemaProperty.Control.DataSourceType))
                {
                    // Each command's closure passes its own customization id to CreateNewInstance,
                    // which uses it to pick the creation service.
                    string id = ci.Id;
                    MenuItem item = new MenuItem()
                    {
                        Header = ci.Caption,
                        Icon = ImageProvider.Instance().GetImageBy(id)
                    };
                    item.Command = ReactiveCommand.Create(() =>
                    {
                        CreateNewInstance(id);
                    });
                    contextMenu.Items.Add(item);
                }
            }
            // The menu opens anchored to the clicked button.
            contextMenu.Open(sender as Button);
        }

        /// <summary>
        /// 创建一个新的实例。
        /// </summary>
        /// <param name="schemaId"></param>
        private void CreateNewInstance(string schemaId)
        {
            // The schemaId parameter is a customization id that selects the creation service. It
            // is not the schema id of the property being written.
            WholeCommandService.Instance().BeginTransactionCommandSet("创建数据");
            if (SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(SchemaProperty.AdditionalTarget, out SchemaPropertyItem schema))
            {
                // The old referenced item is deleted before the new one is created, whatever the
                // result of creation. Its id is kept for the trigger call below.
                DataItem oldValue = DeleteOldValue(schema.Id);
                // The new item gets MainData.Id, an empty string and NonBOM. A null result skips
                // every update, but the transaction is still ended.
                DataItem dataItem = DataCreationService.GetService<INonRelationalDataCreation>(schemaId)
                .CreateNew(MainData.Id, "", LogicalMark.NonBOM);
                if (dataItem != null)
                {
                    DataCreationService.GetService<INonRelationalDataCreation>(schemaId)
                        .SpecialProcessingAfterGeneralCreation(dataItem);
                    // The new id is written straight into the target property on MainData, because
                    // that property can differ from this editor's own property.
                    ExtendMethodService.TrySetDataPropertyValueBy(this.MainData, schema.Id, dataItem.Id);

                    DataProperty dp = MainData.DataProperties.Find(o => o.SchemaId == schema.Id);
                    // Property triggers receive the new id and the previous one, which is null
                    // when nothing was deleted.
                    PropertyTriggerServiceProxyer.Instance().RefreshDataByPropertyValueChanged(
                        MainData, schema, dataItem.Id, oldValue?.Id);
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(this.MainData);
                    // PropertyGroupData is refreshed when it is set; otherwise MainData is.
                    GlobalInterfaceController.Instance().MainViewOperate.RefreshPropertyGroup(PropertyGroupData == null ? MainData : PropertyGroupData);
                }
            }
            else
            {
                // No trigger call uses the old id in this branch, so the returned item is not
                // kept.
                DeleteOldValue(SchemaProperty.Id);
                DataItem dataItem = DataCreationService.GetService<INonRelationalDataCreation>(schemaId)
                .CreateNew(MainData.Id, "", LogicalMark.NonBOM);
                if (dataItem != null)
                {
                    DataCreationService.GetService<INonRelationalDataCreation>(schemaId)
                        .SpecialProcessingAfterGeneralCreation(dataItem);
                    // Here the target is this editor's own property, so the new id goes through
                    // Value.
                    Value = dataItem.Id;
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(this.MainData);

                    GlobalInterfaceController.Instance().MainViewOperate.RefreshPropertyGroup(PropertyGroupData == null ? MainData : PropertyGroupData);
                }
            }
            // The command set is closed in both branches, including when creation returned null.
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        /// <summary>
        /// 删除旧值
        /// </summary>
        /// <param name="schemaId"></param>
        private DataItem DeleteOldValue(string schemaId)
        {
            // Returns the item that was deleted, or null when the property is missing, empty or
            // points to an unknown item. The property's stored value is not cleared here;
            // CreateNewInstance overwrites it afterwards.
            DataItem deleteChild = null;
            DataProperty dataProperty = MainData.DataProperties.Find(o => o.SchemaId == schemaId);
            if (dataProperty != null
                && !string.IsNullOrEmpty(dataProperty.Value)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(dataProperty.Value, out DataItem dataItem))
            {
                deleteChild = dataItem;
                ProductTreeServiceProxyer.Instance().DeleteTreeNode(dataItem, TreeOperate.NoAskAndAuthor);
            }
            return deleteChild;
        }
    }
}
