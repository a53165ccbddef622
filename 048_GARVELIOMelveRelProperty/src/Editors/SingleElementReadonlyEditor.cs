/*
 * Shows a data item, found by the id passed in as a value, as a read-only icon and text.
 * InstantiatedEditor must run before FillEditorContent, because FillEditorContent writes into the
 * image and text block that it creates. GetDisplayValue does the same lookup but returns the icon
 * and caption as data.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using System.Collections.Generic;
using Avalonia.Layout;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.PubControl;

namespace GARVELIO.MelveRel.Property.Editors
{
    public class SingleElementReadonlyEditor : GridEditor
    {
        private Grid grid;
        private Image image;
        private TextBlock textBlock;
        public override void InstantiatedEditor()
        {
            grid = new Grid();
            // The fixed 20-pixel column matches the image width, and the only star column takes
            // all the remaining width.
            grid.ColumnDefinitions.Add(new ColumnDefinition(20, GridUnitType.Pixel));
            grid.ColumnDefinitions.Add(new ColumnDefinition(50, GridUnitType.Star));

            image = new Image() { Width = 20 };
            Grid.SetColumn(image, 0);
            grid.Children.Add(image);

            textBlock = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(textBlock, 1);
            grid.Children.Add(textBlock);
            // The grid becomes the editor's control in editCtl.
            editCtl = grid;
        }

        public override List<DisplayModel> GetDisplayValue(object val)
        {
            // The value's ToString text is the id, and a null value passes a null id.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(val?.ToString(), out var result))
            {
                // IsShowFullPath picks the caption together with the node's path, or the node's
                // caption alone.
                string caption = IsShowFullPath ? CommonMethod.GetNodeCaptionAndPath(result.Id) : result.GetCaptionOfNode();
                return new List<DisplayModel>(new[]
                {
                    new DisplayModel { Icon = result.SchemaId, Text = caption,DataId= result.Id },
                });
            }
            // An id that is not found gives null, not an empty list.
            return null;
        }

        public override void FillEditorContent(object val)
        {
            // When the id is not found, the image, text and tooltip are left empty.
            image.Source = null;
            textBlock.Text = null;
            ToolTip.SetTip(textBlock, null);
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(val?.ToString(), out var result))
            {
                var bitmap = ImageProvider.Instance().GetImageBySchemaId(result.SchemaId, result.Id);
                if (bitmap != null)
                {
                    image.Source = bitmap;
                }
                // The item's Value, not the caption used in GetDisplayValue, is shown and repeated
                // as the tooltip.
                textBlock.Text = result.Value;
                ToolTip.SetTip(textBlock, result.Value);
            }
        }

    }
}
