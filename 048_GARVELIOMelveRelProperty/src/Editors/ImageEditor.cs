/*
 * Edits an image-valued property: a preview sits in the left column, and three clickable icons on
 * the right pick an image from a library dialog, pick one from the file system, or remove it.
 * Picked images are decoded to an Avalonia Bitmap, re-encoded to bytes and stored in the current
 * work's project images under the data property's Id. FillEditorContent and GetDisplayValue read
 * the image back through that same Id. Each pick runs its store or remove step and the Value
 * assignment inside one Begin/EndTransactionCommandSet pair named "设置图片".
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.DiagramMap.Core.Common;
using Avalonia.Media.Imaging;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using System.Collections.Generic;
using System.IO;
using System;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Command.WholeCommand;
using Avalonia.Controls.ApplicationLifetimes;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.Property.Editors
{
    /// <summary>
    /// 图片编辑器
    /// </summary>
    public class ImageEditor : GridEditor
    {
        private Grid grid;
        private Image image;
        private Button button;
        public override void InstantiatedEditor()
        {
            // The layout is three fixed 25-pixel rows and two columns, a star column for the
            // preview and a 26-pixel column for the icons.
            grid = new Grid();
            RowDefinition rowDefinition_1 = new RowDefinition(25.0, GridUnitType.Pixel);
            RowDefinition rowDefinition_2 = new RowDefinition(25.0, GridUnitType.Pixel);
            RowDefinition rowDefinition_3 = new RowDefinition(25.0, GridUnitType.Pixel);
            grid.RowDefinitions.Add(rowDefinition_1);
            grid.RowDefinitions.Add(rowDefinition_2);
            grid.RowDefinitions.Add(rowDefinition_3);
            grid.ColumnDefinitions.Add(new ColumnDefinition(20.0, GridUnitType.Star));
            grid.ColumnDefinitions.Add(new ColumnDefinition(26.0, GridUnitType.Pixel));
            image = new Image { VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center, HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center };
            Grid.SetRow(image, 0);
            Grid.SetColumn(image, 0);
            grid.Children.Add(image);

            //图片库
            try
            {
                // All three icon bitmaps are loaded from relative paths inside one try. If one
                // fails to load, the icons after it are never added, but the preview and editCtl
                // are still set up.
                var libimage = new Image { Source = new Bitmap($"Images/Assets/lib.png"), Cursor = Cursors.Hand };
                Grid.SetRow(libimage, 0);
                Grid.SetColumn(libimage, 1);
                ToolTip.SetTip(libimage, "图形库");
                libimage.PointerPressed += LibButton_PointerPressed;
                libimage.Margin = new Thickness(3, 5, 3, 3);
                grid.Children.Add(libimage);
                var customimage = new Image { Source = new Bitmap($"Images/Assets/custom.png"), Cursor = Cursors.Hand };
                Grid.SetRow(customimage, 1);
                Grid.SetColumn(customimage, 1);
                customimage.Margin = new Thickness(3, 2, 3, 3);
                ToolTip.SetTip(customimage, "文件系统");
                customimage.PointerPressed += FileButton_PointerPressed;
                grid.Children.Add(customimage);
                //移除图片
                var deleteimage = new Image { Source = new Bitmap($"Images/Assets/remove.png"), Cursor = Cursors.Hand };
                Grid.SetRow(deleteimage, 2);
                Grid.SetColumn(deleteimage, 1);
                ToolTip.SetTip(deleteimage, "移除");
                deleteimage.PointerPressed += DeleteButton_PointerPressed;
                deleteimage.Margin = new Thickness(3, 2, 3, 5);
                grid.Children.Add(deleteimage);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }


            // editCtl is assigned outside the try, so the editor still gets its control when an
            // icon fails to load.
            editCtl = grid;
        }

        private void DeleteButton_PointerPressed(object sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            RemoveImage();
        }

        private async void FileButton_PointerPressed(object sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            // A null or empty path from the dialog takes the RemoveImage branch, so the stored
            // image is cleared and Value ends up null or empty.
            var fileOperateService = CommonServiceProvider.GetService<IFileOperateService>();
            var path = await fileOperateService.OpenFileAsync("请选择图片", "png图片|*.png;ico图标|*.ico;jpg图片|*.jpg;bmp图片|*.bmp");
            // The transaction is opened before the branch so that the image store or removal and
            // the Value assignment fall between the same Begin and End calls.
            WholeCommandService.Instance().BeginTransactionCommandSet("设置图片");
            if (string.IsNullOrEmpty(path))
                RemoveImage();
            else
            {
                SetPropertyValue(path);
            }

            Value = path;
            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        private async void LibButton_PointerPressed(object sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            ImageLibraryViewModel vm = new ImageLibraryViewModel();
            ImageLibraryView imageLibraryView = new ImageLibraryView(vm);
            var lifetime = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            // The library dialog is modal and is owned by the main window when a desktop lifetime
            // exists. Any result other than OK leaves the property untouched.
            if (await imageLibraryView.ShowDialog<Ursa.Controls.DialogResult>(lifetime?.MainWindow) == Ursa.Controls.DialogResult.OK)
            {
                var path = vm.SelectImagePath;
                WholeCommandService.Instance().BeginTransactionCommandSet("设置图片");
                if (string.IsNullOrEmpty(path))
                    RemoveImage();
                else
                {
                    SetPropertyValue(path);
                }
                Value =  path;
                WholeCommandService.Instance().EndTransactionCommandSet("");
            }
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            FileButton_PointerPressed(sender, null);
        }

        public override void FillEditorContent(object val)
        {
            // The editor height is fixed at 85 whenever content is filled, whether or not an image
            // is present.
            grid.Height = 85;
            // The preview is only filled when the project has stored bytes under this property's
            // Id; otherwise the preview is cleared.
            if (MainData!=null&&SingleApp.Instance().CurrentWork.ProjectMode!=null&&ExtendMethodService.TryGetDataProperty(MainData, name, out var prop)&&SingleApp.Instance().CurrentWork.ProjectMode.ProjectImages.TryGetValue(prop.Id,out var buf))
            {
                image.Source = buf.ToImage();
            }
            else
            {
                image.Source = null;
            }
        }

        public override List<DisplayModel> GetDisplayValue(object val)
        {
            // val is ignored. The result depends only on whether project image bytes exist for the
            // property found by name, for example Id "p1" gives the icon key "PropertyImg@p1", and
            // otherwise the result is null.
            ExtendMethodService.TryGetDataProperty(MainData, name, out var prop);
            if (prop!=null &&SingleApp.Instance().CurrentWork.ProjectMode!=null&& SingleApp.Instance().CurrentWork.ProjectMode.ProjectImages.TryGetValue(prop.Id, out _))
            {
                return
                [
                    new DisplayModel()
                    {
                        Icon = "PropertyImg@" + prop.Id
                    }
                ];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the decoded bitmap, or null when the data property is not found or SVG
        /// conversion fails. Bytes are stored only when a bitmap was produced.
        /// </summary>
        private Avalonia.Media.Imaging.Bitmap? SetPropertyValue(string path)
        {
            Bitmap? bitriicon = null;
            ExtendMethodService.TryGetDataProperty(MainData, SchemaProperty.Name, out var dataProperty);
            if (dataProperty != null)
            {
                if (Path.GetExtension(path) == ".svg")
                {
                    // SVG files are rasterised at size 16; if the conversion fails bitriicon stays
                    // null and nothing is stored.
                    if (ProductImageService.Instance().TrySvgConvertToBitMap(path, 16, out var svgIcon))
                    {
                        bitriicon = svgIcon;
                    }
                }
                else
                {
                    using FileStream fs = File.OpenRead(path);
                    // Non-SVG files are decoded directly from the file stream. The stream is
                    // disposed at the end of the method's scope, after the bitmap has been built
                    // and stored.
                    bitriicon = new(fs);
                }
                if (bitriicon != null)
                    DataExtends.ModifyImage(SingleApp.Instance().CurrentWork, dataProperty.Id, BitmapToBytes(bitriicon));
            }

            return bitriicon;
        }
        private void RemoveImage()
        {
            ExtendMethodService.TryGetDataProperty(MainData, SchemaProperty.Name, out var dataProperty);
            if (dataProperty != null)
            {
                // Passing null bytes to ModifyImage is how the stored image is removed. Value is
                // cleared only when the property exists.
                DataExtends.ModifyImage(SingleApp.Instance().CurrentWork, dataProperty.Id, null);
                Value = null;
            }
        }
        /// <summary>
        /// Saves the bitmap into a memory stream and returns a copy of its contents as a new array.
        /// </summary>
        public byte[] BitmapToBytes(Bitmap bitmap)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms);
                return ms.ToArray();
            }
        }
    }
}
