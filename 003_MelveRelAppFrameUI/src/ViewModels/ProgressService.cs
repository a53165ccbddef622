/*
 * Shows modal loading dialogs over the main window. Show and Close manage one shared dialog kept
 * in a static field and reuse it while it is visible. Each RunWithLoadingAsync call opens its own
 * dialog, runs the work on the thread pool once the dialog opens, and closes the dialog when the
 * work ends. The Func<Task> overload wraps its work for the bool overload.
 */
using MelveRel.AppFrame.UI.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace MelveRel.AppFrame.UI.ViewModels
{
    public class ProgressService
    {
        private static LoadWaitingView loadWaiting = null;
        private static ProgressService instance = null;
        private ProgressService() { }
        public static ProgressService Instance()
        {
            if (instance == null)
                instance = new ProgressService();
            return instance;
        }
        /// <summary>
        /// Awaiting Show completes only when the dialog closes, because that is when ShowDialog's
        /// task ends; a call made while the dialog is visible just replaces the caption and content
        /// and returns at once.
        /// </summary>
        public async Task Show(string caption, string content = "")
        {
            if (loadWaiting == null || !loadWaiting.IsVisible)
            {
                loadWaiting = new LoadWaitingView();
                loadWaiting.Init(caption, content);
                loadWaiting.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                var mainWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                await loadWaiting.ShowDialog(mainWindow);
            }
            else
            {
                loadWaiting.Init(caption, content);
            }
        }
        public async Task RunWithLoadingAsync(string caption,Func<Task> task)
        {
            // The plain task reports true when it finishes. Any exception it throws is rethrown after the dialog closes.
            ExceptionDispatchInfo error = null;
            await RunWithLoadingAsync(caption, async () =>
            {
                try
                {
                    await task();
                }
                catch (Exception ex)
                {
                    error = ExceptionDispatchInfo.Capture(ex);
                    // Rethrowing makes the bool overload treat the run as failed, and the captured
                    // info keeps the original stack trace for error?.Throw below.
                    throw;
                }
                return true;
            });
            error?.Throw();
        }
        /// <summary>
        /// Returns the task's bool, or false if the task threw or if the dialog closed first while
        /// the task was still running.
        /// </summary>
        public async Task<bool> RunWithLoadingAsync(string caption, Func<Task<bool>> task)
        {
            var mainWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;

            var loadingWindow = new LoadWaitingView();
            loadingWindow.Init(caption, "");
            loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            loadingWindow.CanResize = false;
            // 使用 TaskCompletionSource 来同步等待长时间任务完成
            var tcs = new TaskCompletionSource<bool>();

            // 定义一个变量来保存异步任务的结果
            bool result = false;

            // 启动任务
            loadingWindow.Opened += async (sender, e) =>
            {
                // Task.Run moves the work off the UI thread, so the dialog keeps rendering while
                // it runs.
                try
                {
                    // 执行绑定的异步操作，并将结果保存到result中
                    result = await Task.Run(task);
                }
                catch
                {
                    // 捕获异常并设置result为false
                    result = false;
                }
                finally
                {
                    // 设置 TaskCompletionSource 的结果，表示长时间任务已完成
                    tcs.SetResult(true);
                }
            };


            // 启动受阻断的对话框
            var dialogTask = loadingWindow.ShowDialog(mainWindow);

            // 等待长时间任务完成
            await Task.WhenAny(dialogTask, tcs.Task);

            // 关闭loadWaiting弹框
            if (loadingWindow.IsVisible)
            {
                // Closing here ends dialogTask; if the user closed the dialog first, the work is
                // not cancelled and result keeps its value at that moment.
                loadingWindow.Close();
            }
            // 返回任务执行的布尔结果
            return result;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public void Close()
        {
            // Affects only the shared dialog created by Show; dialogs from RunWithLoadingAsync are
            // not tracked here.
            if (loadWaiting != null)
            {
                loadWaiting.Close();
                loadWaiting = null;
            }
        }
    }
}
