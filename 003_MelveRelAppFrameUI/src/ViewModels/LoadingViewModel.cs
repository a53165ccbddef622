/*
 * Drives the startup splash screen. The constructor loads application settings and the background
 * image, and Init starts one sequential pipeline that reports progress and a status text through
 * bound properties. The pipeline reads the local XML config to choose between local and remote
 * licensing and checks the configuration folder. It then validates the license and runs the
 * overridable config, resource and cache steps before invoking ToMainAction. A failed license
 * check shows a message box, may launch the external license tool, and shuts the desktop
 * application down. NotificationService is a separate, lazily created singleton that shows toast
 * notifications in the main window.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using ReactiveUI;
using Serilog;
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Xml;
using Ursa.Controls;
namespace MelveRel.AppFrame.UI.ViewModels
{
    public class LoadingViewModel : ViewModelBase
    {
        public event Action LoadFailedEvent;

        // 许可证来源(是否远端)
        private string isRemoteLicense;
        // 许可证服务器IP
        private string remoteHost;
        // 许可证服务器port
        private string remotePort;
        // 加载进度
        private double progress = 10;
        // 描述
        private string name = "正在初始化程序...";
        // 版本
        private string ver = "Avalonia 1.0";
        // 背景
        private Bitmap backgroundImg;
        public LoadingViewModel()
        {
            // Must run first because the next line and the whole UpdateProgress pipeline read
            // Configuration.AppSettings.
            Configuration.Init();
            Version = Configuration.AppSettings["Version"];
            // SetBackgroundImage is virtual, so a derived splash can replace the image; it runs
            // from the base constructor, before any derived constructor body.
            SetBackgroundImage();
        }
        /// <summary>
        /// Progress uses a 0 to 100 scale; UpdateProgress moves it 10, 30, 35, 50, 70, 90, 100 in
        /// that order.
        /// </summary>
        public double Progress { get => progress; set => this.RaiseAndSetIfChanged(ref progress, value); }

        public string Name { get => name; set => this.RaiseAndSetIfChanged(ref name, value); }
        public string Version { get => ver; set => this.RaiseAndSetIfChanged(ref ver, value); }
        public Bitmap BackgroundImage { get => backgroundImg; set => this.RaiseAndSetIfChanged(ref backgroundImg, value); }
        /// <summary>
        /// Set by the owner before Init runs; it is invoked once when the pipeline reaches 100 and
        /// is skipped while still null.
        /// </summary>
        public Action ToMainAction { get; set; }

        #region Functions

        /// <summary>
        /// UpdateProgress is started without being awaited, so Init returns at the pipeline's first
        /// real await and the remaining steps continue on their own.
        /// </summary>
        public void Init()
        {
            UpdateProgress();
        }

        public virtual void SetBackgroundImage()
        {
            // The avares URI resolves a PNG embedded as an Avalonia resource in the
            // MelveRel.AppFrame.UI assembly; AssetLoader.Open throws if it is not there.
            BackgroundImage = new Bitmap(AssetLoader.Open(new Uri("avares://MelveRel.AppFrame.UI/Assets/MelveRel统一启动页.png")));
        }

        /// <summary>
        /// The four virtual steps are empty hooks for derived classes. UpdateProgress awaits
        /// VersionUpdateTask before licensing, then InitConfig, InitResources and InitCache in that
        /// order.
        /// </summary>
        public virtual async Task VersionUpdateTask()
        {
        }

        public virtual async Task InitConfig()
        {
        }

        public virtual async Task InitCache()
        {
            // 初始化缓存
        }

        public virtual async Task InitResources()
        {
            // 初始化资源
        }

        private async Task UpdateProgress()
        {
            // 执行版本升级插件更新
            string message = string.Empty;
            // 默认合法
            bool isOK = true;
            await VersionUpdateTask();
            // 对服务进行初始化,启动会话服务
            SingleApp.Instance().InitalizeService();
            // 本地授权
            progress = 30;
            // Fills isRemoteLicense, remoteHost and remotePort from LocalConfiger.xml; any that
            // the file does not provide stay null.
            ReadLocalConfig();
            // A missing or non-boolean value makes TryParse fail and leaves isRemote false. For
            // example, null or "yes" both select local licensing, and only text such as "true" or
            // "True" selects the remote path.
            var isOkSuccess = bool.TryParse(isRemoteLicense, out bool isRemote);

            // 如果程序没有配置本地文件目录
            string directoryPath = Configuration.AppSettings["localConfiguratorPath"];
            // With no localConfiguratorPath setting, the Documents folder is used, which is the
            // same base folder ReadLocalConfig used.
            if (string.IsNullOrEmpty(directoryPath))
            {
                directoryPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
            // 判断当前用户有无本程序保存配置信息的路径
            if (!Directory.Exists(directoryPath))
            {
                // ReadLocalConfig has already created a subfolder under this base with
                // Directory.CreateDirectory, which also creates missing parents, so this dialog
                // appears only when the base is still absent, for instance after that creation
                // failed and was logged.
                await SelectPath();
            }
            // Writes the field and not the property, so the bound progress bar is not notified of
            // 30 or 35; the next visible update is Progress = 50.
            progress = 35;
            Name = "正在检查授权文件...";
            Name = "正在验证授权...";
            // 本地授权文件判断
            if (!isRemote)
            {
                // Local mode has no host or port to check, so it starts as valid and
                // CheckLocalLicense alone decides.
                isOK = true;
            }
            else
            {
                // 远端授权文件判断
                isOK = CheckLicenseRemoteHostAndPort(out message);
            }

            // The &= keeps the earlier failure. For example, in remote mode a bad IP leaves isOK
            // false even if CheckRemoteLicense succeeds. The message, however, is taken from this
            // second check.
            if (!isRemote)
            {
                isOK &= CheckLocalLicense(out message);
            }
            else // 远端授权判断
            {
                var (ok, msg) = await CheckRemoteLicense();
                message = msg;
                isOK &= ok;
            }
            Progress = 50;
            // On failure InitFailedAsync ends by shutting the application down, and the message
            // text decides which dialog it shows.
            if (!isOK)
            {
                await InitFailedAsync(message);
            }
            //加载配置信息
            Name = "正在初始化配置...";
            await InitConfig();

            Progress = 70;
            // 加载静态资源
            Name = "正在初始化资源...";
            await InitResources();
            Progress = 90;
            Name = "正在初始化缓存...";
            // 加载服务初始化缓存
            await InitCache();
            Progress = 100;
            ToMainAction?.Invoke();
        }

        /// <summary>
        /// Messages containing "授权文件？", such as the one CheckRemoteLicense builds, get an OK/Cancel
        /// box, and OK launches the license import tool from the app's base directory. All other
        /// messages get a plain OK box.
        /// </summary>
        private async Task InitFailedAsync(string message)
        {
            if (message.Contains("授权文件？"))
            {
                MessageBoxResult result = await MessageBox.ShowAsync(message, "提示", MessageBoxIcon.Information, MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    string executableName;
                    // The tool's file name differs only by the .exe suffix on Windows; any other
                    // platform throws before anything is launched or shut down.
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        executableName = "License.Desktop.exe";
                    }
                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    {
                        executableName = "License.Desktop";
                    }
                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                    {
                        executableName = "License.Desktop";
                    }
                    else
                    {
                        throw new PlatformNotSupportedException("Unsupported operating system");
                    }
                    string currentDirectory = SydevikEnvironment.BaseDirectory;
                    string fullPath = Path.Combine(currentDirectory, executableName);
                    // Makes the binary executable before launching it on Linux; on other systems
                    // SetExecutePermission does nothing.
                    SetExecutePermission(fullPath);
                    // 调用程序，导入授权
                    try
                    {
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        {
                            // The tool receives, as its command-line argument, the same folder
                            // name that ToLocalPath gives ReadLocalConfig.
                            System.Diagnostics.Process.Start(fullPath, ToLocalPath(SydevikEnvironment.VersionKind));
                        }
                        else
                        {
                            // Outside Windows the tool starts without the shell, with the app base
                            // directory as its working directory and its output streams
                            // redirected.
                            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo
                            {
                                FileName = fullPath,
                                Arguments = ToLocalPath(SydevikEnvironment.VersionKind),
                                UseShellExecute = false,
                                RedirectStandardOutput = true,
                                RedirectStandardError = true,
                                WorkingDirectory = SydevikEnvironment.BaseDirectory
                            };
                            System.Diagnostics.Process.Start(startInfo);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A launch failure is only written to the console; the shutdown below
                        // still runs.
                        Console.WriteLine("Failed to start process: " + ex.Message);
                    }

                }
            }
            else
            {
                await MessageBox.ShowAsync(message, "提示", MessageBoxIcon.Information, MessageBoxButton.OK);
            }
            //退出程序
            IClassicDesktopStyleApplicationLifetime lifetime = Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            // Reached after either dialog, so Cancel also exits; the cast expects a classic
            // desktop lifetime.
            lifetime.Shutdown();
        }

        /// <summary>
        /// 读取本地配置文件
        /// </summary>
        private void ReadLocalConfig()
        {
            // Any failure, including malformed XML or a folder that cannot be created, is logged
            // and leaves the three fields as they were.
            try
            {
                string directoryPath = string.Empty;
                if (!string.IsNullOrEmpty(Configuration.AppSettings["localConfiguratorPath"]))
                {
                    // Example: the setting D:\Cfg with the default VersionKind gives
                    // D:\Cfg\GARVELIO MelveRel, and LocalConfiger.xml is looked up inside that
                    // folder.
                    directoryPath = Path.Combine(Configuration.AppSettings["localConfiguratorPath"], ToLocalPath(SydevikEnvironment.VersionKind));
                }
                else
                {
                    directoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ToLocalPath(SydevikEnvironment.VersionKind));
                }
                // 判断当前用户有无本程序保存配置信息的路径
                if (!Directory.Exists(directoryPath))
                {
                    if (!string.IsNullOrWhiteSpace(directoryPath))
                    {
                        Directory.CreateDirectory(directoryPath);
                    }
                }
                var localConfigPath = Path.Combine(directoryPath, "LocalConfiger.xml");
                if (File.Exists(localConfigPath))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(localConfigPath);
                    // Each node is optional, and an absent node leaves its field unchanged rather
                    // than clearing it.
                    XmlNode node = xmlDoc.SelectSingleNode("/LocalConfiger/AuthorityConfig/IsRemoteLicense");
                    if (node != null)
                    {
                        isRemoteLicense = node.InnerText;
                    }
                    XmlNode nodeHost = xmlDoc.SelectSingleNode("/LocalConfiger/AuthorityConfig/RemoteHost");
                    if (nodeHost != null)
                    {
                        remoteHost = nodeHost.InnerText;
                    }
                    XmlNode nodePort = xmlDoc.SelectSingleNode("/LocalConfiger/AuthorityConfig/RemotePort");
                    if (nodePort != null)
                    {
                        remotePort = nodePort.InnerText;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "读取LocalConfiger文件异常");
            }

        }

        /// <summary>
        /// The default VersionKind maps to "GARVELIO MelveRel". Every other kind maps to "MelveRel".
        /// </summary>
        private string ToLocalPath(VersionKind kind)
        {
            // The result is used both as the configuration subfolder name and as the license
            // tool's argument.
            if (kind == default(VersionKind))
            {
                return "GARVELIO MelveRel";
            }
            return "MelveRel";
        }

        private static void SetExecutePermission(string filePath)
        {
            // 确保文件存在并且操作系统是Linux
            if (File.Exists(filePath) && RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // 使用chmod命令来赋予执行权限
                // +x 表示添加执行权限
                try
                {
                    var chmodProcess = System.Diagnostics.Process.Start("chmod", $"+x \"{filePath}\"");
                    // Waiting ensures the permission is in place before the caller starts the
                    // file; chmod errors are ignored and the launch is still attempted.
                    chmodProcess?.WaitForExit(); // 等待chmod命令执行完毕
                }
                catch
                {
                    // 跳过该异常
                }
            }
        }

        /// <summary>
        /// Delegates to the current license object and passes its message through unchanged for the
        /// failure dialog.
        /// </summary>
        private bool CheckLocalLicense(out string message)
        {
            // 本地授权
            if (!SingleApp.Instance().CurrentLisence.ValidingLocalLicense(out message))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks run in order, missing values first, then IP syntax, then port, and the first
        /// failure sets the message and returns. For example, host "localhost" fails because
        /// IPAddress.TryParse accepts only literal addresses, while port "70000" passes because
        /// only integer parsing is checked.
        /// </summary>
        private bool CheckLicenseRemoteHostAndPort(out string message)
        {
            message = string.Empty;
            if (string.IsNullOrEmpty(remoteHost) || string.IsNullOrEmpty(remotePort))
            {
                message = "许可证服务器地址和端口没有配置";
                return false;
            }

            if (!IPAddress.TryParse(remoteHost, out IPAddress ipAddr))
            {
                message = "许可证服务器IP地址配置错误";
                return false;
            }
            if (!int.TryParse(remotePort, out int portNum))
            {
                message = "许可证服务器端口配置错误";
                return false;
            }
            return true;
        }

        private async Task<(bool, string)> CheckRemoteLicense()
        {
            string message = string.Empty;
            string lic = string.Empty;
            AuthCooperationResult rtn = await SingleApp.Instance().CurrentLisence.TryApplyAuthLink(remoteHost, int.Parse(remotePort), "YOUR_APPLICATION_ID");
            // Any flag other than Success fails, and the message ends with the import question
            // that InitFailedAsync looks for before offering the license tool.
            if (rtn.Flag != AuthResultFlag.Success)
            {
                message = "服务器授权错误。\r\n" + rtn.MsgValue + "\r\n是否导入新的授权文件？";
                return (false, message);
            }

            return (true, string.Empty);
        }
        /// <summary>
        /// Shows the folder dialog modally over the main window and awaits the string it closes
        /// with. An empty result exits the application; a chosen path is saved as
        /// localConfiguratorPath, and a failed save also exits.
        /// </summary>
        private async Task SelectPath()
        {
            SetConfigPathView view = new SetConfigPathView();
            var mainWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;

            var resultPath = await view.ShowDialog<string>(mainWindow);
            if (!string.IsNullOrEmpty(resultPath))
            {
                if (!Configuration.UpdateAppSettings("localConfiguratorPath", resultPath))
                {
                    await SysMessageBox.Show("存储路径配置失败！", "提示");
                    IClassicDesktopStyleApplicationLifetime lifetime = Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                    lifetime.Shutdown();
                }
            }
            else
            {
                IClassicDesktopStyleApplicationLifetime lifetime = Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                lifetime.Shutdown();
            }

        }
        #endregion
    }

    /// <summary>
    /// A lazily created singleton that binds a WindowNotificationManager to whatever main window
    /// exists at the first Instance() call; later calls reuse that manager.
    /// </summary>
    public class NotificationService
    {
        private Avalonia.Controls.Notifications.WindowNotificationManager _manager;
        private static NotificationService instance = null;
        private NotificationService()
        {
            Window window = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            TopLevel topLevel = TopLevel.GetTopLevel(window);
            // At most three toasts stay visible, stacked in the bottom-right corner.
            _manager = new Avalonia.Controls.Notifications.WindowNotificationManager(topLevel)
            {
                MaxItems = 3,
                Position = Avalonia.Controls.Notifications.NotificationPosition.BottomRight
            };
        }
        public static NotificationService Instance()
        {
            if (instance == null)
                instance = new NotificationService();
            return instance;
        }
        public void Show(Avalonia.Controls.Notifications.NotificationType type, string content)
        {
            // The title comes from ConverTo and the body from content. The type is passed to Show
            // separately, while the Notification itself is built with Information.
            _manager?.Show(new Avalonia.Controls.Notifications.Notification(ConverTo(type), content, Avalonia.Controls.Notifications.NotificationType.Information), type);
        }

        /// <summary>
        /// Success and any unlisted value fall to the default title.
        /// </summary>
        string ConverTo(Avalonia.Controls.Notifications.NotificationType type)
        {
            switch (type)
            {
                case Avalonia.Controls.Notifications.NotificationType.Information:
                    return "提示";
                case Avalonia.Controls.Notifications.NotificationType.Warning:
                    return "警告";
                case Avalonia.Controls.Notifications.NotificationType.Error:
                    return "错误";
                default:
                    return "成功";
            }
        }
    }
}
