/*
 * Runs the project backup on a repeating timer whose interval comes from the auto-save
 * configuration. Instance() must be called first, because it creates the shared timer and
 * cancellation source that ReStartTimer, StopTimer and Dispose act on. Each tick reads the current
 * static cancellation source, so a source replaced by ReStartTimer takes effect on the next
 * backup.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.ConfigurationCache;

namespace GARVELIO.MelveRel.DataService
{
    public class AutorunService
    {
        private static AutorunService _instance = null;
        private static CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Set and cleared only by the timer callback, so a tick that arrives during a running
        /// backup does nothing.
        /// </summary>
        private static bool _isBackupInProgress = false; // 防止重复执行备份
        public static AutorunService Instance()
        {
            if (_instance == null)
            {
               _instance= new AutorunService();
                // The configured cycle is in minutes and the timer takes milliseconds, so a cycle
                // of 5 gives 300000.
                period = LocalConfiger.Instance().AutoSaveConfig.AutoSaveCycle * 1000 * 60;
                _cancellationTokenSource = new CancellationTokenSource();
                autoSaveTimer = new Timer(async obj =>
                {
                    if (_isBackupInProgress) return; // 防止多次执行
                    try
                    {
                        _isBackupInProgress = true; // 标记为正在执行

                        await Task.Run(async () =>
                        {
                            await DataStorageService.Instance().BackupProjectDataAsync(_cancellationTokenSource.Token);
                        }, _cancellationTokenSource.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        //  这里说明是正常退出
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        _isBackupInProgress = false; // 重置标志
                    }
                }, null, period, period);
            }
            return _instance;
        }
        public void ReStartTimer()
        {
            if (LocalConfiger.Instance().AutoSaveConfig.IsAutoSaveBackup)
            {
                _cancellationTokenSource = new CancellationTokenSource();
                period = LocalConfiger.Instance().AutoSaveConfig.AutoSaveCycle * 1000 * 60;
                // The timer keeps its callback and gets only the new due time and period.
                autoSaveTimer!.Change(period, period);
            }
            
        }
        public void StopTimer()
        {
            _cancellationTokenSource.Cancel();
            // A due time of -1 means the timer does not fire again until Change is called with a
            // new due time.
            autoSaveTimer!.Change(-1, period);
        }
        public void Dispose()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            autoSaveTimer?.Dispose();
        }
        #region 定时器备份
        private static Timer autoSaveTimer = null;
        /// <summary>
        /// One minute, used until Instance() reads the configured cycle.
        /// </summary>
        private static int period = 1000 * 60;
        #endregion
    }
}
