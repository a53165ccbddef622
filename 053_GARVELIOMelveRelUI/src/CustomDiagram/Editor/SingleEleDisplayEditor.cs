/*
 * A read-only view of one referenced element. Value is an id that is looked up in the current
 * work. The element's schema icon comes from the tree image list and its value becomes the caption
 * and tooltip. The editor has no handler that changes Value.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using System.Collections.Generic;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Property.Editors;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Editor
{
    public class SingleEleDisplayEditor : PropertyEditor
    {
        private StackPanel stackPanel;
        private Image image;
        private TextBlock textBlock;
        public override void InstantiatedEditor()
        {
            stackPanel = new StackPanel()
            {

                VerticalAlignment = VerticalAlignment.Center
            };
            image = new Image();
            textBlock = new TextBlock();
            // The text block is created and added to the panel here.
            textBlock.IsEnabled = false;
            stackPanel.Children.Add(image);
            stackPanel.Children.Add(textBlock);
            editCtl = stackPanel;
        }

        public override List<DisplayModel> GetDisplayValue(object val)
        {
            var app = SingleApp.Instance();
            var work = app.CurrentWork;
            // A found item is cast to DataProperty, and that cast throws if the item is of another
            // type.
            if (work.TryGetDataItem(val?.ToString(), out var dataItem))
            {
                return new List<DisplayModel>()
                {
                    new DisplayModel{Icon=((DataProperty)dataItem).SchemaId,Text=((DataProperty)dataItem).Value,DataId=((DataProperty)dataItem).Id}
                };
            }
            // Returns null, not an empty list, when the id is not found.
            return null;
        }

        public override void FillEditorContent(object val)
        {
            var app = SingleApp.Instance();
            var work = app.CurrentWork;
            // An id that is not found leaves the image and text from any earlier fill in place.
            if (work.TryGetDataItem(val?.ToString(), out var dataItem))
            {
                //取图片
                if (ImageProvider.Instance().TreeImageList.TryGetValue(((DataProperty)dataItem).SchemaId, out var bmp))
                {
                    image.Source = bmp;
                }
                textBlock.Text = ((DataProperty)dataItem).Value;
                ToolTip.SetTip(textBlock, ((DataProperty)dataItem).Value);
            }
        }
    }
}
