/*
 * Runs MATLAB scripts through a single COM automation engine that is shared process-wide through
 * static fields. Start launches the engine once, on the UI thread, behind a loading indicator. Run
 * clears the workspace, optionally changes folder, runs the script and reads back the requested
 * variables. It then returns MATLAB to its root folder. Close quits the engine and releases the
 * COM object, and Run needs Start to have produced an instance first.
 */
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia.Threading;
using Serilog;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace GARVELIO.MelveRel.Matlab;

public class MatlabService
{
    /// <summary>
    /// Backs Service and is created on first access.
    /// </summary>
    private static MatlabService _service;

    //Matlab实例

    private static dynamic? _matlabInstance;
    /// <summary>
    /// Holds the pending or finished startup. A completed task is replaced, so after a failed start
    /// the next Start call tries again.
    /// </summary>
    private static Task<dynamic?>? _startTask;
    /// <summary>
    /// Run clears and returns this same dictionary, so a caller holding a previous result sees it
    /// emptied by the next Run.
    /// </summary>
    private readonly Dictionary<string, dynamic> _dirObjects = new();


    /// <summary>
    ///     构造函数
    /// </summary>
    public MatlabService()
    {
    }


    public static MatlabService Service => _service ??= new MatlabService();

    public dynamic? Start()
    {
        // Only the first call launches the engine; later calls reuse the shared instance or the
        // startup already under way.
        if (_matlabInstance != null) return _matlabInstance;
        if (_startTask == null || _startTask.IsCompleted) _startTask = StartMatlab();
        // Waiting on the UI thread would block the dispatched startup, so there the task is returned.
        return Dispatcher.UIThread.CheckAccess() ? _startTask : _startTask.GetAwaiter().GetResult();
    }

    /// <summary>
    /// A missing ProgID is logged and exceptions are logged instead of thrown, so on failure
    /// callers get null.
    /// </summary>
    private async Task<dynamic?> StartMatlab()
    {
        if (_matlabInstance == null)
            try
            {
                await Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    return await ProgressService.Instance()
                        .RunWithLoadingAsync("正在启动Matlab引擎", async () =>
                        {
                            // 启动 Matlab
                            var matlabType = Type.GetTypeFromProgID("Matlab.Application");
                            if (matlabType != null)
                            {
                                _matlabInstance = Activator.CreateInstance(matlabType);

                                if (_matlabInstance != null)
                                    // 初始化 Matlab，隐藏界面以节省资源
                                    _matlabInstance.Visible = 0;
                            }
                            else
                            {
                                Log.Error("无法获取 Matlab.Application 的类型。");
                                return false;
                            }

                            return true;
                        });
                });
            }
            catch (Exception ce)
            {
                Log.Error("Matlab启动异常:" + ce.Message);
            }

        return _matlabInstance;
    }


    /// <summary>
    ///     运行
    /// </summary>
    public Dictionary<string, object> Run(string script, Action<string, object> updateAction,
        Dictionary<string, object> dic, out string info, string wrokPath = "")
    {
        // Quotes are doubled so the path stays one MATLAB string literal; for example, C:\it's is
        // sent as 'C:\it''s'.
        if (!string.IsNullOrWhiteSpace(wrokPath))
            // 设置脚本工作目录上下文
            _matlabInstance.Execute("cd('" + wrokPath.Replace("'", "''") + "');");
        // Clearing first stops a previous run's variables from being read back as results.
        _matlabInstance.Execute("clear");

        // 运行脚本
        info =
            _matlabInstance.Execute(script);

        _dirObjects.Clear();
        // 获取脚本中的变量
        _matlabInstance.Execute("who");
        // Only the keys of dic are used, and each variable read is reported through updateAction
        // as well as stored.
        foreach (var de in dic)
        {
            var result =
                _matlabInstance.GetVariable(de.Key, "base");
            updateAction(de.Key, result);
            _dirObjects[de.Key] = result;
        }

        // matlabroot leaves the install path in ans, which resets the current folder so the next
        // run does not start in the script's folder.
        _matlabInstance.Execute("matlabroot");
        string temp =
            _matlabInstance.GetVariable("ans", "base");
        _matlabInstance.Execute("cd('" + (temp ?? string.Empty).Replace("'", "''") + "');");
        return _dirObjects;
    }

    public void Close()
    {
        try
        {
            if (_matlabInstance != null)
            {
                // 关闭 Matlab
                _matlabInstance.Quit();
                Marshal.ReleaseComObject(_matlabInstance);
                _matlabInstance = null;

                // 强制垃圾回收并等待垃圾回收完成
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }
        catch (Exception ex)
        {
            // 错误处理或记录
            Log.Error("Matlab退出异常" + ex.Message);
        }
        finally
        {
            // This is cleared even when Quit throws, so the next Start launches a fresh engine.
            _matlabInstance = null;
        }
    }
}
