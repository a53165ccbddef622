using MelveRel.AppFrame.Interface;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using GARVELIO.MelveRel.Language;
using Avalonia.Controls;
using Avalonia.Layout;
using MelveRel.AppFrame.Core;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Property.Views;
using Avalonia.Media.Imaging;
using Avalonia.Media;
using Avalonia.Controls.ApplicationLifetimes;
using MelveRel.AppFrame.Core.Extends;

namespace GARVELIO.MelveRel.Property.Editors;

public class HyperlinkEditor : GridEditor
{
    Grid grid;
    Avalonia.Controls.Image image;
    TextBlock textBlock;
    Button button;

    /// <summary>
    /// Lays the row out in three columns: a 20-pixel icon, the text filling the remaining width,
    /// and a 40-pixel button.
    /// </summary>
    public override void InstantiatedEditor()
    {
        grid = new Grid();
        grid.ColumnDefinitions.Add(new() { Width = new GridLength(20, GridUnitType.Pixel) });
        grid.ColumnDefinitions.Add(new() { Width = new GridLength(50, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new() { Width = new GridLength(40, GridUnitType.Pixel) });
        image = new Avalonia.Controls.Image() { Width = 20 };
        Grid.SetColumn(image, 0);
        grid.Children.Add(image);
        textBlock = new TextBlock() { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(textBlock, 1);
        grid.Children.Add(textBlock);
        button = new Button() { Content = "...", Width = 40 };
        Grid.SetColumn(button, 2);
        grid.Children.Add(button);
        button.Click += Button_Click;

        editCtl = grid;
    }

    /// <summary>
    /// Returns a single entry in every case. When the link is empty or cannot be resolved, that
    /// entry's text is the link string itself, which may be empty.
    /// </summary>
    public override List<DisplayModel> GetDisplayValue(object val)
    {
        var link = getHyperLinkStr(val?.ToString());
        if (!string.IsNullOrEmpty(link))
        {
            // The prefix is removed before looking up the target item; if it does not resolve, the
            // raw link is shown.
            if (link.StartsWith("model://"))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(link.Replace("model://", ""), out var data))
                {
                    return new List<DisplayModel>() { new DisplayModel() { Icon = data.SchemaId, Text = CommonMethod.GetNameAndPath(data.Id), DataId = data.Id } };
                }
            }
            else if (link.StartsWith("file://"))
            {
                return new List<DisplayModel>() { new DisplayModel() { Text = link } };
            }
        }
        return new List<DisplayModel>() { new DisplayModel() { Text = link } };

    }

    /// <summary>
    /// The icon is set only when a model link resolves and the image provider returns a bitmap.
    /// </summary>
    public override void FillEditorContent(object val)
    {
        var link = getHyperLinkStr(val?.ToString());
        if (!string.IsNullOrEmpty(link))
        {
            if (link.StartsWith("model://"))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(link.Replace("model://", ""), out var data))
                {
                    var bitmap = ImageProvider.Instance().GetImageBySchemaId(data.SchemaId, data.Id);
                    if (bitmap != null)
                    {
                        image.Source = bitmap;
                    }
                    textBlock.Text = CommonMethod.GetNameAndPath(data.Id);
                    return;
                }
            }
        }
        textBlock.Text = link;
    }

    /// <summary>
    /// When the stored property value is empty, the add dialog opens directly. Otherwise a menu
    /// offers edit, delete or open.
    /// </summary>
    private void Button_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(dataProperty.Value))
        {
            HyperLinkerEdit(true);
            return;
        }
        ContextMenu contextMenu = new ContextMenu();
        contextMenu.Items.Add(new MenuItem()
        {
            Header = "编辑",
            Command = ReactiveCommand.Create(() => HyperLinkerEdit(false))
        });
        // Clearing goes through the Value setter, so it is saved in a transaction and triggers the
        // usual refreshes.
        contextMenu.Items.Add(new MenuItem()
        {
            Header = "删除",
            Command = ReactiveCommand.Create(() => Value = string.Empty)
        });
        contextMenu.Items.Add(new MenuItem()
        {
            Header = "打开",
            Command = ReactiveCommand.Create(() =>
            {
                return HyperlinkService.TryOpenHyperlinkBy(dataProperty.Value);
            })
        });

        contextMenu.Open(sender as Button);

    }
    /// <summary>
    /// The dialog is owned by the desktop main window when one exists. Only an OK result carrying
    /// link data stores the new link item's id as the value.
    /// </summary>
    public async Task HyperLinkerEdit(bool isAdd)
    {
        var curLink = getHyperLinkStr(newValue?.ToString());
        EditHyperLinkViewModel viewModel = new EditHyperLinkViewModel(curLink, MainData, isAdd);
        EditHyperLinkView editDocFIfrm = new EditHyperLinkView(viewModel);
        if (await editDocFIfrm.ShowDialog<Ursa.Controls.DialogResult>(Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop ? desktop.MainWindow : null) == Ursa.Controls.DialogResult.OK)
        {
            if (viewModel.HyperLinkData != null)
            {
                Value = viewModel.HyperLinkData.Id;
            }
        }
    }

    private string getHyperLinkStr(string? id)
    {
        var result = string.Empty;
        if (!string.IsNullOrEmpty(id) && SingleApp.Instance().CurrentWork.TryGetDataItem(id, out DataItem mainData))
        {
            if (ExtendMethodService.TryGetDataProperty(mainData, "value", out DataProperty v))
            {
                if (mainData.SchemaId.IsGeneralizationFrom("ElementTaggedValue".ToSchemaId()))
                {
                    result = "model://" + v.Value;
                }
                else
                    result = v.Value;
            }else
                result = "model://" + mainData.Id;
        }
        return result;
    }

}
