/*
 * Shows a file value as text beside a "..." button that opens a file picker. For data deriving
 * from AttachedFile, in the editor's "file" property, the chosen file is copied into the project
 * as an attachment and only its file name is stored. In every other case the full path is stored.
 * The editor text and the display value both show the value's string form.
 */
using MelveRel.AppFrame.Core.Extends;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using System;
using System.Collections.Generic;
using System.IO;

namespace GARVELIO.MelveRel.Property.Editors
{
    /// <summary>
    /// 文件选择编辑器
    /// </summary>
    public class FileSelectEditor : GridEditor
    {
        private Grid grid;
        private TextBlock textBlock;
        private Button button;

        public override void InstantiatedEditor()
        {
            grid = new Grid();
            // The text takes the remaining width and the button gets a fixed 26-pixel column.
            grid.ColumnDefinitions.Add(new ColumnDefinition(50, GridUnitType.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(26, GridUnitType.Pixel));
            textBlock = new TextBlock() { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(textBlock, 0);
            grid.Children.Add(textBlock);

            button = new Button() { Content = "...", Width = 26d,Padding=new Avalonia.Thickness(0) };
            Grid.SetColumn(button, 1);
            grid.Children.Add(button);

            button.Click += Button_Click;

            this.editCtl = grid;
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            var path = await CommonServiceProvider.GetService<IFileOperateService>().OpenFileAsync("请选择文件", "");
            // A null or empty path, as when the picker is cancelled, leaves the value unchanged.
            if (!string.IsNullOrEmpty(path))
            {
                // Both conditions must hold; other properties of an attachment store the full
                // path.
                if (CustomizationExtend.IsGeneralizationFrom(this.MainData.SchemaId, CustomizationExtend.ToSchemaId("AttachedFile"), false, false) && this.name == "file")
                {
                    FileOperationService.Instance().CopyFileToProject(FileType.附件, path, this.MainData.Id);
                    // Only the name is kept, so a path such as C:\docs\a.pdf is stored as "a.pdf".
                    this.Value = new FileInfo(path).Name;
                }
                else
                {
                    this.Value = path;
                }

            }
        }
        /// <summary>
        /// 填充编辑器内容
        /// </summary>
        /// <param name="val"></param>
        public override void FillEditorContent(object val)
        {
            // A null val clears the text.
            this.textBlock.Text = val?.ToString();
        }
        /// <summary>
        /// 获取展示值
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public override List<DisplayModel> GetDisplayValue(object val)
        {
            return new List<DisplayModel>
            {
                new DisplayModel()
                {
                    Text = val?.ToString()
                }
            };
        }
    }
}
