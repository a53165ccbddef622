/*
 * Builds the content for three menu entries in code: a login entry showing the user name, a
 * settings entry and a logout entry. Each method loads an icon from the app's embedded assets and
 * pairs it with a TextBlock whose text comes from a binding. It lays both out side by side and
 * stores the finished panel in its own field on SimpleControl. Each call builds a fresh panel and
 * replaces the one stored before.
 */
using MelveRel.Sim.UI;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Threading;
using LiveChartsCore;
using Microsoft.Extensions.Configuration;
using ReactiveUI;
using System;
using System.Diagnostics.Metrics;
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Serialization;
using GARVELIO.MelveRel.API;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService.Converters;
using GARVELIO.MelveRel.DataServices;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.ModelAdaptor;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.Page;
using GARVELIO.MelveRel.PubControl.ViewModels.Steps;
using GARVELIO.MelveRel.Reqif;
using GARVELIO.MelveRel.Save;
using GARVELIO.MelveRel.ServiceSource;
using GARVELIO.MelveRel.ShortcutService;
using GARVELIO.MelveRel.UI.StructControls.PathSelect;
using GARVELIO.MelveRel.UI.TypeLibrary;
using GARVELIO.MelveRel.ViewModels.MainWindow;
using GARVELIO.MelveRel.Word;
using GARVELIO.Melverel.AI;

namespace GARVELIO.MelveRel.App.Views;

public partial class MenuView : UserControl, IMenuViewOperate
{
    //****************登录项*****************
    private void  ShowLoginMenu()
    {

        // 1. 创建 StackPanel
        var stackPanel = new StackPanel
        {
            Orientation = Avalonia.Layout.Orientation.Horizontal,
        };

        // 2. 创建图标 Image
        var iconImage = new Image
        {
            Source = new Avalonia.Media.Imaging.Bitmap(AssetLoader.Open(new Uri("avares://GARVELIO.MelveRel.App/Assets/登录用户.png"))),
            Width = 16,
            Height = 16,
            Margin = new Avalonia.Thickness(0, 0, 3, 0),
            [Avalonia.Media.RenderOptions.BitmapInterpolationModeProperty] = Avalonia.Media.Imaging.BitmapInterpolationMode.HighQuality,
        };

        // 3. 创建文本 TextBlock，并绑定属性
        var textBlock = new TextBlock();
        // The binding has no Source, so the path resolves against the DataContext the TextBlock
        // inherits once the panel sits in a tree, and the text stays empty until then. Changes to
        // ActiveMenu.UserName reach the label only if the objects on that path raise change
        // notifications.
        textBlock.Bind(
            TextBlock.TextProperty, // 绑定目标属性
            new Binding("ActiveMenu.UserName") { } // 绑定路径（无转换器）
        );

        // 4. 将 Image 和 TextBlock 添加到 StackPanel
        stackPanel.Children.Add(iconImage);
        // Add order sets the layout: in a horizontal StackPanel the icon sits on the left, and its
        // right margin of 3 separates it from the name.
        stackPanel.Children.Add(textBlock);
        // This only builds the panel; whether it appears depends on where SimpleControl places
        // stackPanel.
        SimpleControl.stackPanel = stackPanel;

    }

    //******************登录设置*****************
    private void ShowLoginSettingMenu()
    {
        // 1. 创建 StackPanel
        var stackPanel = new StackPanel
        {
            Orientation = Avalonia.Layout.Orientation.Horizontal,
        };

        // 2. 创建图标 Image
        var iconImage = new Image
        {
            Source = new Avalonia.Media.Imaging.Bitmap(AssetLoader.Open(new Uri("avares://GARVELIO.MelveRel.App/Assets/菜单设定.png"))),
            Margin = new Avalonia.Thickness(0, 0, 5, 0),
            Stretch = Stretch.None,
        };

        // 3. 创建文本 TextBlock，并绑定属性
        var textBlock = new TextBlock();
        // The label follows the current translation set, so switching language relabels the entry
        // when the objects on this path raise change notifications.
        textBlock.Bind(
            TextBlock.TextProperty, // 绑定目标属性
            new Binding("LanguageService.CurrentTranslations.Menu.Setting") { } // 绑定路径（无转换器）
        );
        // Centering matters because the icon keeps its native pixel size with Stretch.None, so its
        // height can differ from the text line.
        textBlock.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;

        // 4. 将 Image 和 TextBlock 添加到 StackPanel
        stackPanel.Children.Add(iconImage);
        stackPanel.Children.Add(textBlock);
        // The settings panel goes to settingPanel, kept apart from the login panel's field.
        SimpleControl.settingPanel = stackPanel;
    }

    //******************注销*****************
    private void ShowLogoutMenu()
    {

        // 1. 创建 StackPanel
        var stackPanel = new StackPanel
        {
            Orientation = Avalonia.Layout.Orientation.Horizontal,
        };

        // 2. 创建图标 Image
        var iconImage = new Image
        {
            Source = new Avalonia.Media.Imaging.Bitmap(AssetLoader.Open(new Uri("avares://GARVELIO.MelveRel.App/Assets/注销.png"))),
            Margin = new Avalonia.Thickness(0, 0, 5, 0),
            Stretch = Stretch.None,
        };

        // 3. 创建文本 TextBlock，并绑定属性
        var textBlock = new TextBlock();
        // The same binding pattern as the settings entry, with a different translation key.
        textBlock.Bind(
            TextBlock.TextProperty, // 绑定目标属性
            new Binding("LanguageService.CurrentTranslations.Menu.UserLogout") { } // 绑定路径（无转换器）
        );
        textBlock.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;

        // 4. 将 Image 和 TextBlock 添加到 StackPanel
        stackPanel.Children.Add(iconImage);
        stackPanel.Children.Add(textBlock);
        // The logout panel goes to logoutPanel; the other two entries are stored in their own
        // separate fields.
        SimpleControl.logoutPanel = stackPanel;

    }
}
