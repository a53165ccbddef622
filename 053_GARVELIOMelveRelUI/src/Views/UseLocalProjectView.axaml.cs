/*
 * A dialog for opening a local project, either by picking a project file or by choosing from a
 * list of project folders. Two radio handlers switch between these modes. One shows the file path
 * box, its button and grid row 2, and hides the folder list, folder button and profiles border;
 * the other reverses that. The folder button edits the folder list in a child dialog. OK closes
 * with DialogResult.OK; Cancel closes without a result.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.UI.ViewModels;
using System.Linq;
using Avalonia.Layout;
using Avalonia.Media;
using GARVELIO.MelveRel.Language;
using System;
using GARVELIO.MelveRel.CommonClass;
using System.Collections.Generic;
using DynamicData;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.UI.Views;

public partial class UseLocalProjectView : ReactiveWindow<UseLocalProjectViewModel>
{
    public UseLocalProjectView()
    {
        InitializeComponent();
        txt_SelectProjectFile.IsVisible = false;
        btn_SelectProjectFile.IsVisible = false;
        // Row 2 holds the file-selection controls, so it takes no space until file-system mode
        // sets it to 30 pixels.
        grid_Project.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Pixel);
    }
    public UseLocalProjectView(UseLocalProjectViewModel vm)
        : this()
    {
        ViewModel = vm;
        // InitData has to fill FolderDataSource first, because First() throws on an empty list.
        vm.InitData();
        listBox_Folder.SelectedItem = ViewModel.FolderDataSource.First();
    }
    private void FileSystem_Checked(object? sender, RoutedEventArgs e)
    {
        if (sender is RadioButton radioButton)
        {
            // IsChecked is a nullable bool, so comparing to true skips both the unchecked and the
            // indeterminate states.
            if (radioButton.IsChecked == true)
            {
                txt_FileName.Text = ("工程文件");
                txt_SelectProjectFile.IsVisible = true;
                btn_SelectProjectFile.IsVisible = true;
                grid_Project.RowDefinitions[2].Height = new GridLength(30, GridUnitType.Pixel);
                scrollViewer.IsVisible = false;
                btn_Folder.IsVisible = false;
                border_Profiles.IsVisible = false;
            }
        }
    }
    private void PredefinedLocation_Checked(object? sender, RoutedEventArgs e)
    {
        if (sender is RadioButton radioButton)
        {
            if (radioButton.IsChecked == true)
            {
                txt_FileName.Text = ("使用工程路径");
                txt_SelectProjectFile.IsVisible = false;
                btn_SelectProjectFile.IsVisible = false;
                grid_Project.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Pixel);
                scrollViewer.IsVisible = true;
                btn_Folder.IsVisible = true;
                border_Profiles.IsVisible = true;
            }
        }
    }
    private async void BtnSelectProjectFile_Click(object? sender, RoutedEventArgs e)
    {
        var res = await CommonServiceProvider.GetService<IFileOperateService>().OpenFileAsync("请选择打开的工程文件", "工程文件|*.garvelio");
        // A null or empty path, such as from a cancelled picker, keeps the previous text.
        if (!string.IsNullOrEmpty(res))
        {
            txt_SelectProjectFile.Text = res;
        }
    }

    private async void BtnFolder_Click(object? sender, RoutedEventArgs e)
    {
        EditProjectPathViewModel viewModel = new();
        // ToList hands the editor a new list, so FolderDataSource itself changes only when the
        // editor returns a result.
        viewModel.InitData(ViewModel.FolderDataSource.ToList());
        EditProjectPathView win = new(viewModel);

        var result = await win.ShowDialog<List<MTreeNodeEntity>>(
            (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);

        // A null result leaves the folders unchanged. FirstOrDefault selects nothing if the
        // returned list is empty.
        if (result != null)
        {
            ViewModel.FolderDataSource.Clear();
            ViewModel.FolderDataSource.AddRange(result);
            listBox_Folder.SelectedItem = ViewModel.FolderDataSource.FirstOrDefault();
        }
    }

    private void OK_Click(object? sender, RoutedEventArgs e)
    {
        this.Close(DialogResult.OK);
    }

    private void Cancel_Click(object? sender, RoutedEventArgs e)
    {
        // Closing without a value gives the ShowDialog caller the default result instead of
        // DialogResult.OK.
        this.Close();
    }
}
