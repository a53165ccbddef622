/*
 * Runs a step-by-step license setup screen whose state is which panel is visible. The user picks
 * an operation on the selection panel, and the Next button then shows the import, server or
 * machine-code panel and relabels itself. On later clicks the same button performs that panel's
 * action. Importing checks the chosen file by parsing its key:value lines, copies it to
 * license.lic and saves the config as local. Server setup validates against the remote host and
 * saves its host and port as remote. Both successful paths close the main window and may start the
 * desktop application again.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using License.ViewModels;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Ursa.Controls;
using MessageBox = Ursa.Controls.MessageBox;

namespace License.Views;

public partial class MainView : UserControl
{
    public MainView()
    {
        InitializeComponent();
        // The screen opens on the selection panel, so the back button has nothing to return to
        // yet.
        btnPreview.IsVisible = false;
        Configuration.Init();
    }

    /// <summary>
    /// The back button returns to the selection step by hiding the three operation panels and
    /// restoring the Next caption.
    /// </summary>
    private void Button_Click(object sender, RoutedEventArgs e)
    {
        ucConfigServer.IsVisible = false;
        ucImportLic.IsVisible = false;
        ucCopyMac.IsVisible = false;
        ucSelectOpt.IsVisible = true;
        
        btnPreview.IsVisible = false;
        btnNext.Content = "下一步";
    }

    /// <summary>
    /// The branch taken depends on which panel is visible, tested in the order selection, import,
    /// server, copy. The handlers here keep at most one of them visible.
    /// </summary>
    private async void Button_Click_1(object sender, RoutedEventArgs e)
    {
        #region 选择操作
        if (ucSelectOpt.IsVisible)
        {
            var model = ucSelectOpt.DataContext as UCSelectOptModel;
            // Without a selection model nothing changes and the screen stays on the selection
            // step.
            if(model == null) return;
            ucSelectOpt.IsVisible = false;
            btnPreview.IsVisible = true;
            // An operation type outside these three cases leaves every panel hidden but the back
            // button visible, so the user can still return.
            switch (model.OptType)
            {
                case OperateType.ImportLic:
                    ucImportLic.IsVisible = true;
                    btnNext.Content = "导  入";
                    break;
                case OperateType.ConfigServer:
                    ucConfigServer.IsVisible = true;
                    btnNext.Content = "确  定";
                    break;
                case OperateType.GetMac:
                    ucCopyMac.IsVisible = true;
                    btnNext.Content = "拷  贝";
                    break;

            }
        }
        #endregion
        #region 导入授权文件
        else if (ucImportLic.IsVisible)
        {
            // DoImport is async void and is not awaited, so this handler returns at DoImport's
            // first await.
            DoImport();
        }
        #endregion
        #region 确定配置服务器
        else if (ucConfigServer.IsVisible)
        {
            DoConfigServer();
        }
        #endregion
        #region 复制机器码
        else if (ucCopyMac.IsVisible)
        {
            var model = ucCopyMac.DataContext as UCCopyMacModel;
            if (model == null) return;
            if (string.IsNullOrEmpty(model.MacAddress)) return;
            // If no top-level clipboard is available, the copy is silently skipped.
            var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
            if (clipboard != null) await clipboard.SetTextAsync(model.MacAddress);
        }
        #endregion
    }

    /// <summary>
    /// The exit button closes the desktop main window when one exists. Otherwise the click does
    /// nothing.
    /// </summary>
    private void Button_Click_2(object sender, RoutedEventArgs e)
    {
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop && desktop.MainWindow != null)
        {
            desktop.MainWindow.Close();
        }
    }

    /// <summary>
    /// 确定配置服务器
    /// </summary>
    private async void DoConfigServer()
    {
        // The checks run in order, and each shows a prompt and stops at the first failure: missing
        // IP, empty port, then a port that is not an integer.
        var model = ucConfigServer.DataContext as UCConfigServerModel;
        if (model == null) return;
        if (string.IsNullOrEmpty(model.IpAddress?.ToString()))
        {
            await MessageBox.ShowAsync("请输入IP地址", "提示",icon:MessageBoxIcon.None);
            return;
        }
        if (string.IsNullOrEmpty(model.Port))
        {
            await MessageBox.ShowAsync("请输入端口号", "提示", icon: MessageBoxIcon.None);
            return;
        }
        // For example, "8080" parses to 8080, while "80a" fails and shows the invalid-port prompt.
        if (!int.TryParse(model.Port, out int port))
        {
            await MessageBox.ShowAsync("请输入正确的端口", "提示", icon: MessageBoxIcon.None);
            return;
        }

        // The server is validated before anything is saved, so a failed attempt leaves the stored
        // configuration unchanged.
        var result = await SingleApp.Instance().CurrentLisence.TryRemotingValidating(model.IpAddress.ToString(), port);
        if (result.Flag != AuthResultFlag.Success)
        {
            await MessageBox.ShowAsync($"配置license服务器失败\r\n{result.MsgValue}", "提示", icon: MessageBoxIcon.None);

            return;
        }
        // Passing true marks the license as remote and stores this panel's host and port.
        SaveLicenseConfig(true);
        await MessageBox.ShowAsync($"配置license服务器成功", "提示", icon: MessageBoxIcon.None);
        
        // On Linux the bare name without ".exe" is used instead of the path in the base directory.
        var exeName = Path.Combine(SydevikEnvironment.BaseDirectory, "GARVELIO.MelveRel.App.Desktop.exe");
        if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
        {
            exeName = "GARVELIO.MelveRel.App.Desktop";
        }

        // The window is closed before the optional relaunch.
        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop && desktop.MainWindow != null)
        {
            desktop.MainWindow.Close();
        }

        var args = Environment.GetCommandLineArgs().ToList();
        // List.Contains compares whole arguments. The application is therefore restarted only when
        // both exact marker strings were passed as separate command-line arguments.
        if (args.Contains("GARVELIO") && args.Contains("MelveRel"))
        {
            Process.Start(exeName);
        }
    }

    /// <summary>
    /// 导入License文件
    /// </summary>
    private async void DoImport()
    {
        // With no model or an empty path, the click does nothing.
        var model = ucImportLic.DataContext as UCImportLicModel;
        if (model == null || string.IsNullOrEmpty(model.Path))
        {
            return;
        }

        try
        {
            // The destination is always license.lic in the application's base directory.
            var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license.lic");
            if (File.Exists(filePath))
            {
                // Resetting an existing file's attributes, such as read-only, lets the overwriting
                // copy below replace it.
                File.SetAttributes(filePath, FileAttributes.Normal);
            }
            // The chosen file is checked before copying, so an invalid file never overwrites the
            // current license.
            if (!CheckLicense(model.Path))
            {
                var res = await MessageBox.ShowAsync("导入license文件无效，是否重新导入？", "无效", icon: MessageBoxIcon.Error,button:MessageBoxButton.YesNo);
                // Choosing No closes the window. Choosing Yes leaves the import panel open so
                // another file can be picked.
                if (MessageBoxResult.No == res)
                {
                    if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop && desktop.MainWindow != null)
                    {
                        desktop.MainWindow.Close();
                    }
                }
                return;
            }
            // If the user picked the destination file itself, the copy is skipped.
            if (model.Path != filePath)
            {
                File.Copy(model.Path, filePath, true);
            }
            var result = await MessageBox.ShowAsync("license文件导入成功", "提示", icon: MessageBoxIcon.None);
            if (MessageBoxResult.OK == result)
            {
                var exeName = Path.Combine(SydevikEnvironment.BaseDirectory, "GARVELIO.MelveRel.App.Desktop.exe");
                if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
                {
                    exeName = "GARVELIO.MelveRel.App.Desktop";
                }

                // Passing false marks the license as local. The stored remote host and port are
                // left as they were.
                SaveLicenseConfig(false);
                if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop && desktop.MainWindow != null)
                {
                    desktop.MainWindow.Close();
                }

                var args = Environment.GetCommandLineArgs().ToList();
                if (args.Contains("GARVELIO") && args.Contains("MelveRel"))
                {
                    Process.Start(exeName);
                }

            }
        }
        catch(Exception ex)
        {

        }
    }

    /// <summary>
    /// Every AuthProduct entry must pass IsValidLicense, and a parsed file with no product entries
    /// is rejected. Any exception thrown while parsing, such as a non-numeric AuthNum, yields
    /// false.
    /// </summary>
    private bool CheckLicense(string fileName)
    {
        try
        {
            if (TryReadLicenseView(fileName, out LicenseView view))
            {
                if (view.Lisences.Count == 0)
                {
                    return false;
                }
                foreach (var item in view.Lisences)
                {
                    if (!view.IsValidLicense(item.AuthProduct))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        catch
        {
            return false;
        }

    }

    private bool TryReadLicenseView(string fileName, out LicenseView view)
    {
        // view stays null when the name is empty or the file does not exist.
        view = null;
        if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
        {
            var txts = File.ReadAllText(fileName, Encoding.UTF8);

            using (StringReader sr = new StringReader(txts))
            {

                view = new LicenseView();
                while (true)
                {
                    if (sr.Peek() >= 0)
                    {
                        // Each trimmed line is split on ':', and array[0] must equal a key
                        // exactly. For example, "AuthNum: 5" gives key "AuthNum" and value "5".
                        string[] array = sr.ReadLine().Trim().Split(':');
                        // Lines with no colon are skipped.
                        if (array.Length >= 2)
                        {
                            switch (array[0])
                            {
                                case "AuthFileID":
                                    view.AuthFileID = array[1].Trim();
                                    break;
                                case "AuthMac":
                                    view.AuthMac = array[1].Trim();
                                    break;
                                case "ApplyValue":
                                    view.ApplyValue = array[1].Trim();
                                    break;
                                // Each AuthProduct line starts a new entry, and the Auth lines
                                // after it fill in the most recent entry. An AuthStart line before
                                // any product indexes position -1 and throws.
                                case "AuthProduct":
                                    view.Lisences.Add(new MelveRel.AppFrame.Interface.Lisence()
                                    {
                                        AuthProduct = array[1].Trim()
                                    });
                                    break;
                                case "AuthStart":
                                    view.Lisences[view.Lisences.Count - 1].AuthStart = array[1].Trim();
                                    break;
                                case "AuthStop":
                                    view.Lisences[view.Lisences.Count - 1].AuthStop = array[1].Trim();
                                    break;
                                case "AuthNum":
                                    // int.Parse throws on a non-numeric value, and the exception
                                    // propagates to the caller.
                                    view.Lisences[view.Lisences.Count - 1].AuthNum = int.Parse(array[1].Trim());
                                    break;
                                case "AuthCode":
                                    view.Lisences[view.Lisences.Count - 1].AuthCode = array[1].Trim();
                                    break;
                                default:
                                    // A key not listed here ends parsing at once and reports
                                    // success with whatever has been read so far.
                                    return true;
                            }
                        }
                        continue;
                    }
                    // Peek returns -1 at the end of the text, which ends the loop.
                    break;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// The existing config is read first so that settings other than these fields survive the write
    /// back. Only the remote flag and, for a remote license, the host and port are changed.
    /// </summary>
    private void SaveLicenseConfig(bool isRemoteLicense)
    {
        try
        {
            LocalConfiger.Instance().ReadConfig();

            LocalConfiger.Instance().AuthorityConfig.IsRemoteLicense = isRemoteLicense;

            var model = ucConfigServer.DataContext as UCConfigServerModel;
            if (model != null)
            {
                if (isRemoteLicense)
                {
                    // The host is taken from the server panel, which DoConfigServer has already
                    // checked for a non-empty IP.
                    LocalConfiger.Instance().AuthorityConfig.RemoteHost = model.IpAddress.ToString();
                    LocalConfiger.Instance().AuthorityConfig.RemotePort = model.Port;
                }
            }
            LocalConfiger.Instance().WriteConfig();
        }
        catch (Exception)
        {

            throw;
        }
    }
}
